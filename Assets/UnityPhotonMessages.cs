/// <summary>
/// Photon event codes of the fight. PlayerJoined is Photon's own join event.
/// </summary>
public enum UnityPhotonMessages
{
    ReceiveVideo = 1,
    ReceiveFace = 2,
    ReceiveAudio = 3,
    LevelLoaded = 4,
    ReceivePunch = 5,
    SendPlayFabCalBack = 6,
    ReceiveHit = 7,
    RoundOver = 8,
    NewRound = 9,
    PlayerJoined = 255
}
