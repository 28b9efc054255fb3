/// <summary>
/// Four window modes, numbered from zero in declaration order.
/// </summary>
public enum WindowMode
{
    ProtoType,
    Index,
    Thumb,
    Gripper
}
