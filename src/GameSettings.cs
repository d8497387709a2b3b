/// <summary>
/// Options for one game, including tournament stage, speed factor, saved game and opponent avatar.
/// </summary>
public class GameSettings
{
    public GameType type;
    public bool isTournament;
    public TournamentStage tournamentStage;
    public float speedModifyer = 1;
    public PlayfabGamesSaver.PlayfabSavedGame writtenGame;
    public UIAvatarModel opponentModel;
}
