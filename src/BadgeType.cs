/// <summary>
/// Badge levels from lowest to highest, matching the order of BadgeProvider's thresholds.
/// </summary>
public enum BadgeType
{
    None,
    Rookie,
    Amateur,
    Pro,
    Expert,
    Master,
    Legend
}
