/// <summary>
/// Tells a sub-item that is a clip from one that is an item.
/// </summary>
public enum AudioSubItemType
{
    Clip = 0,
    Item = 1,
}
