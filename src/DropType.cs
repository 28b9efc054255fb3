/// <summary>
/// Five drop placements: four edges plus the center.
/// </summary>
public enum DropType
{
    Left,
    Right,
    Top,
    Bottom,
    Center
}
