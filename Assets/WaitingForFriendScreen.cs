using UnityEngine;

/// <summary>
/// The screen shown while a friend fight connects to its room.
/// </summary>
public class WaitingForFriendScreen : MonoBehaviour
{
    private static WaitingForFriendScreen _instance;
    private static string _fightData;

    /// <summary>
    /// The room of the friend fight; setting it connects there.
    /// </summary>
    public static string FightData
    {
        get
        {
            return _fightData;
        }
        set
        {
            _fightData = value;
            if (value != null)
            {
                PhotonVideoStreamer.Instance.StartFriendMatchMaking(value);
            }
        }
    }

    private void Awake()
    {
        _instance = this;
    }

    /// <summary>
    /// The player is alone in the room and waits for the friend.
    /// </summary>
    public static void SinglePlayerJoined()
    {
        _instance.transform.Find("WaitingText").gameObject.SetActive(true);
    }
}
