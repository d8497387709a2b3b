/*
 * Sends a game event reliably to the other players in the room, tagged with its byte code.
 */
using ExitGames.Client.Photon;

public static class PhotonEventsSender
{
    public static void RaiseEvent(NetworkEventType eventType, object content)
    {
        PhotonNetwork.RaiseEvent((byte)eventType, content, true, new RaiseEventOptions { Receivers = ReceiverGroup.Others });
    }
}
