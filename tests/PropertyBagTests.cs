/*
 * Checks that a PropertyBag appears through TypeDescriptor as one property per spec, carrying the
 * spec's category, description and type, and that each value comes from the GetValue handler.
 */
using System.ComponentModel;
using Xunit;

namespace VideoConverter.Tests
{
    public class PropertyBagTests
    {
        [Fact]
        public void GridSeesEachSpecWithTheValueOfGetValue()
        {
            PropertyBag pbag = new PropertyBag();
            pbag.GetValue += delegate(object sender, PropertySpecEventArgs e)
            {
                if (e.Property.Name == "File name")
                    e.Value = "clip.mov";
            };
            pbag.Properties.Add(new PropertySpec("Duration", typeof(int), "General", "Duration of media."));
            pbag.Properties.Add(new PropertySpec("File name", typeof(string), "General", "Media file physical name."));
            pbag.Properties.Add(new PropertySpec("Bit Rate", typeof(string), "Video", "Bit rate of video."));

            // The filter asks for browsable properties, but the bag ignores filters, so all three
            // specs come back.
            PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(pbag, new System.Attribute[] { BrowsableAttribute.Yes });

            Assert.Equal(3, properties.Count);
            PropertyDescriptor fileName = properties["File name"];
            Assert.Equal("General", fileName.Category);
            Assert.Equal("Media file physical name.", fileName.Description);
            Assert.Equal(typeof(string), fileName.PropertyType);
            Assert.Equal("clip.mov", fileName.GetValue(pbag));
            Assert.Equal("Video", properties["Bit Rate"].Category);
            // The handler fills Value only for File name, so Duration keeps the null that the
            // descriptor's GetValue starts with.
            Assert.Null(properties["Duration"].GetValue(pbag));
        }
    }
}
