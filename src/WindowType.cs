/// <summary>
/// Window types, with None first so it is the default value, zero.
/// </summary>
public enum WindowType
{
    None,
    Value,
    Model,
    Graph,
    ContactPoint,
	ContactPointList
}
