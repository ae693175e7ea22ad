/*
 * Lets a caller show values it keeps elsewhere in a property grid without writing a class for each
 * set of properties. Specs are added to Properties. Each call to GetProperties builds a fresh
 * descriptor for every spec, carrying the spec's category and description as attributes. Reading
 * or writing a property through a descriptor raises the bag's GetValue or SetValue event with that
 * spec, so the handlers decide every value; the bag itself stores none.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

/// <summary>
/// Describes one property of a <see cref="PropertyBag"/>: its name, type, category and
/// description.
/// </summary>
public class PropertySpec
{
    private string Name_p;
    private Type Type_p;
    private string Category_p;
    private string Description_p;

    public PropertySpec(string name, Type type, string category, string description)
    {
        Name_p = name;
        Type_p = type;
        Category_p = category;
        Description_p = description;
    }

    public string Name
    {
        get { return Name_p; }
    }

    public Type Type
    {
        get { return Type_p; }
    }

    public string Category
    {
        get { return Category_p; }
    }

    public string Description
    {
        get { return Description_p; }
    }
}

/// <summary>
/// The property asked for or set, and its value: a GetValue handler fills Value in, a SetValue
/// handler reads it.
/// </summary>
public class PropertySpecEventArgs : EventArgs
{
    private PropertySpec Property_p;
    private object Value_p;

    public PropertySpecEventArgs(PropertySpec property, object value)
    {
        Property_p = property;
        Value_p = value;
    }

    public PropertySpec Property
    {
        get { return Property_p; }
    }

    public object Value
    {
        get { return Value_p; }
        set { Value_p = value; }
    }
}

/// <summary>
/// An object whose properties are the specs in <see cref="Properties"/>. It describes itself to a
/// PropertyGrid with one property per spec, whose value is asked of <see cref="GetValue"/> and set
/// through <see cref="SetValue"/>.
/// </summary>
public class PropertyBag : ICustomTypeDescriptor
{
    /// <summary>
    /// Descriptors are built in the order of this list, and nothing here checks for two specs with
    /// the same name.
    /// </summary>
    private List<PropertySpec> Properties_p = new List<PropertySpec>();

    public List<PropertySpec> Properties
    {
        get { return Properties_p; }
    }

    /// <summary>Raised when a property's value is read.</summary>
    public event PropertySpecEventHandler GetValue;

    /// <summary>Raised when a property's value is set.</summary>
    public event PropertySpecEventHandler SetValue;

    #region PropertySpecDescriptor

    /// <summary>One spec as a property of the bag.</summary>
    private class PropertySpecDescriptor : PropertyDescriptor
    {
        private PropertyBag bag;
        private PropertySpec spec;

        /// <summary>
        /// The grid takes the category and the description text from these attributes, so a spec's
        /// Category and Description reach it only this way.
        /// </summary>
        public PropertySpecDescriptor(PropertySpec spec, PropertyBag bag)
            : base(spec.Name, new Attribute[] { new CategoryAttribute(spec.Category), new DescriptionAttribute(spec.Description) })
        {
            this.bag = bag;
            this.spec = spec;
        }

        public override Type ComponentType
        {
            // The bag's runtime type is the component type, so the bag itself is what the grid
            // passes as the component.
            get { return bag.GetType(); }
        }

        public override bool IsReadOnly
        {
            // Every spec is writable; whether a write has any effect depends on a SetValue
            // handler.
            get { return false; }
        }

        public override Type PropertyType
        {
            get { return spec.Type; }
        }

        public override bool CanResetValue(object component)
        {
            return false;
        }

        public override void ResetValue(object component)
        {
        }

        public override bool ShouldSerializeValue(object component)
        {
            return false;
        }

        public override object GetValue(object component)
        {
            // Value starts as null, so with no handler, or with handlers that skip this spec, the
            // grid gets null.
            PropertySpecEventArgs e = new PropertySpecEventArgs(spec, null);
            // An event with no subscribers is null, and raising it would throw.
            if (bag.GetValue != null)
                bag.GetValue(bag, e);
            return e.Value;
        }

        public override void SetValue(object component, object value)
        {
            // With no SetValue handler the new value is dropped.
            if (bag.SetValue != null)
                bag.SetValue(bag, new PropertySpecEventArgs(spec, value));
        }
    }

    #endregion

    #region ICustomTypeDescriptor

    public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
    {
        // The attributes filter is ignored, so every spec is returned whatever attributes the
        // caller asks for.
        List<PropertyDescriptor> descriptors = new List<PropertyDescriptor>();
        foreach (PropertySpec spec in Properties_p)
        {
            descriptors.Add(new PropertySpecDescriptor(spec, this));
        }
        return new PropertyDescriptorCollection(descriptors.ToArray());
    }

    public PropertyDescriptorCollection GetProperties()
    {
        // The overload with no filter takes the same path with an empty filter.
        return GetProperties(new Attribute[0]);
    }

    public AttributeCollection GetAttributes()
    {
        // Passing true makes TypeDescriptor use the default reflection-based information instead
        // of calling back into this ICustomTypeDescriptor, which would recurse.
        return TypeDescriptor.GetAttributes(this, true);
    }

    public string GetClassName()
    {
        return TypeDescriptor.GetClassName(this, true);
    }

    public string GetComponentName()
    {
        return TypeDescriptor.GetComponentName(this, true);
    }

    public TypeConverter GetConverter()
    {
        return TypeDescriptor.GetConverter(this, true);
    }

    public EventDescriptor GetDefaultEvent()
    {
        return TypeDescriptor.GetDefaultEvent(this, true);
    }

    public PropertyDescriptor GetDefaultProperty()
    {
        return null;
    }

    public object GetEditor(Type editorBaseType)
    {
        return TypeDescriptor.GetEditor(this, editorBaseType, true);
    }

    public EventDescriptorCollection GetEvents(Attribute[] attributes)
    {
        return TypeDescriptor.GetEvents(this, attributes, true);
    }

    public EventDescriptorCollection GetEvents()
    {
        return TypeDescriptor.GetEvents(this, true);
    }

    public object GetPropertyOwner(PropertyDescriptor pd)
    {
        // The bag owns every property; the descriptors ignore the component they are given and use
        // their own bag reference.
        return this;
    }

    #endregion
}
