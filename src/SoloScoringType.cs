/// <summary>
/// Nine solo scoring cases, numbered 0 to 8 in declaration order.
/// </summary>
public enum SoloScoringType
{
    WasteToFoundation,
    TableToFoundation,
    WasteToTable,
    FlipTable,
    RecycleWaste,
    Every30Sec,
    FoundationToTable,
    Undo,
    BaseBonusForTime
}
