/// <summary>
/// Byte codes for the game events the two players send over Photon.
/// </summary>
public enum NetworkEventType : byte
{
    GameStarted = 0,
    CardScored = 1,
    OpponentFinishedGame = 2,
    AllKingsGot = 3
}
