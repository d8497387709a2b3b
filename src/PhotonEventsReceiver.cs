/*
 * A static hub of actions for room and game events. NetworkManager installs OnEvent as Photon's
 * event handler. OnEvent casts the byte code to NetworkEventType and invokes the matching action
 * with the event content. Each action starts as an empty delegate, so it can be invoked before
 * anything subscribes.
 */
using System;

public static class PhotonEventsReceiver
{
    public static Action<object> roomCreatedAction = delegate { };
    public static Action<object> playersConnectedAction = delegate { };
    public static Action<object> gameStartedAction = delegate { };
    public static Action<object> cardScoredAction = delegate { };
    public static Action<object> opponentFinishedGameAction = delegate { };
    public static Action<object> allKingsGotAction = delegate { };

    public static void OnEvent(byte eventCode, object content, int senderId)
    {
        // A code with no matching case is dropped without any action.
        switch ((NetworkEventType)eventCode)
        {
            case NetworkEventType.GameStarted:
                gameStartedAction(content);
                break;
            case NetworkEventType.CardScored:
                cardScoredAction(content);
                break;
            case NetworkEventType.OpponentFinishedGame:
                opponentFinishedGameAction(content);
                break;
            case NetworkEventType.AllKingsGot:
                allKingsGotAction(content);
                break;
        }
    }
}
