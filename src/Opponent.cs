/// <summary>
/// Base opponent that, when constructed, subscribes its virtual hooks to the win, card-scored and
/// finished actions of the GameScript singleton; the base hooks and Update do nothing.
/// </summary>
public class Opponent
{
    public Opponent()
    {
        SingleScript<GameScript>.I.playerWonGameAction += FinishGame;
        SingleScript<GameScript>.I.playerScoredCardAction += PlayerScoredCard;
        SingleScript<GameScript>.I.playerFinishedGameAction += PlayerFinishedGame;
    }
    public virtual void Update(float time)
    {

    }

    public virtual void FinishGame()
    {

    }

    protected virtual void PlayerScoredCard(string card, int curPoints)
    {
        
    }

    protected virtual void PlayerFinishedGame()
    {
        
    }
}
