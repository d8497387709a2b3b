/// <summary>
/// Kinds of player profile data a save can target.
/// </summary>
public enum SaveProfileType
{
    Inventory,
    WT,
    Quests
}
