/// <summary>
/// The result of a rating update: the player's rating after the game.
/// </summary>
public class ELOResult
{
    public int rating;
}
