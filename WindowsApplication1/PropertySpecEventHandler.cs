/// <summary>
/// Handler signature taking the sender and its PropertySpecEventArgs payload.
/// </summary>
public delegate void PropertySpecEventHandler(object sender, PropertySpecEventArgs e);
