/// <summary>
/// Tournament stages, numbered 0 to 3 in declared order.
/// </summary>
public enum TournamentStage
{
    Quater = 0,
    Semi = 1,
    Final = 2,
    Won = 3
}
