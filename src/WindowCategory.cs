/// <summary>
/// Four window categories, numbered from zero in declaration order.
/// </summary>
public enum WindowCategory
{
    Model,
    ContactPoint,
    Graph,
    Transmission
}
