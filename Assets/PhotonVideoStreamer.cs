/*
 * Keeps one Photon client alive across scenes and pumps its network loop each frame. It turns
 * video frames, face boxes, punches, hits, voice pieces and round signals into Photon events, and
 * turns incoming ones into calls on the video source, the message distributor or GameEventManager.
 * Three flags control this: whether video is sent, whether the opponent's frame gap is watched for
 * a forfeit, and whether this round's RoundOver has gone out. An ad between rounds clears the
 * first two until BothFullScreenAdsClosed.
 */
using Assets.VideoChat;
using FaceTrackerExample;
using UnityEngine;

/// <summary>
/// Kept across scenes: owns the Photon client and turns the fight's messages into Photon events
/// and back.
/// </summary>
public class PhotonVideoStreamer : MonoBehaviour
{
    public static PhotonVideoStreamer Instance;

    /// <summary>
    /// Seconds without a frame from the opponent, outside an ad, before the opponent forfeits.
    /// </summary>
    public float opponentTimeout = 10f;

    public FFLVideoChatUnet VideoSource { get; set; }

    /// <summary>
    /// Replaced by a new client on each Connect.
    /// </summary>
    private PhotonClient _client = new PhotonClient();
    /// <summary>
    /// While false, SendVideoFrame drops every frame.
    /// </summary>
    private bool _isSending = true;
    private bool _isMonitoring;
    /// <summary>
    /// Lets EndRound send RoundOver once per round; Connect and BothFullScreenAdsClosed clear it.
    /// </summary>
    private bool _isRoundOverSent;

    public void Awake()
    {
        // A later copy, such as one from a reloaded scene, destroys itself and returns before
        // subscribing, so the first copy keeps its client.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);
        GameEventManager.Instance.Subscribe(GameEventType.Disconnect, OnDisconnect);
    }

    private void OnDestroy()
    {
        GameEventManager.Instance.Unsubscribe(GameEventType.Disconnect, OnDisconnect);
    }

    public void Update()
    {
        _client.NetworkUpdateLoop();

        // The flag is cleared first so the forfeit fires once. With the default of 10 seconds, a
        // gap of 10.2 forfeits and a gap of 9.9 does not.
        if (_isMonitoring && FFLVideoChatDLL.inst && FFLVideoChatDLL.inst.timeBeetwinReciveFrame > opponentTimeout)
        {
            _isMonitoring = false;
            EventManager.inst.ForfeitGame();
        }
    }

    public void StartRandomMatchMaking()
    {
        PlayfabManager.GetPlayerWins((wins, losses) =>
        {
            // This is integer division: if TrophiesPerCase were 10, 23 wins would give level 2.
            Connect(true, wins / TrophyCase.TrophiesPerCase, "");
        });
    }

    public void StartFriendMatchMaking(string roomName)
    {
        Connect(false, 0, roomName);
    }

    /// <summary>
    /// Each match gets a client of its own, so its scene-loaded handler and player counter start
    /// afresh.
    /// </summary>
    private void Connect(bool isRandom, int level, string roomName)
    {
        if (_client.IsConnected)
        {
            _client.Disconnect();
        }
        _isSending = true;
        _isRoundOverSent = false;
        _client = new PhotonClient();
        _client.ConnectToPhoton(isRandom, level, roomName);
    }

    private void OnDisconnect(object sender, GameEventArgs args)
    {
        _client.ManuallyDisconnectPhoton();
    }

    public void StopPhotonService()
    {
        _isMonitoring = false;
        _isSending = false;
    }

    public void StartMonitoringOpponentActive()
    {
        // Zeroing the gap first keeps earlier time, such as time spent in an ad, from counting
        // toward the timeout.
        FFLVideoChatDLL.inst.timeBeetwinReciveFrame = 0f;
        _isMonitoring = true;
    }

    public void SendVideoFrame(FFLVideoPacket packet)
    {
        if (!_isSending || packet == null)
        {
            return;
        }
        var m = packet.minMaxXY;
        var data = new ExitGames.Client.Photon.Hashtable();
        data["data"] = packet.data;
        // The box goes as eight ints in MinMaxXY field order. ReceiveVideoFrame reads them back by
        // the same indexes, so both must change together.
        data["box"] = new int[] { m.maxXx, m.maxXy, m.maxYx, m.maxYy, m.minXx, m.minXy, m.minYx, m.minYy };
        data["face"] = packet.IsFaceInFrame;
        _client.SendEvent((byte)UnityPhotonMessages.ReceiveVideo, data, false);
    }

    public void ReceiveVideoFrame(ExitGames.Client.Photon.Hashtable data)
    {
        if (VideoSource == null)
        {
            return;
        }
        var box = (int[])data["box"];
        VideoSource.ReceiveVideo((byte[])data["data"]);
        VideoSource.ReceiveFace(new MinMaxXY
        {
            maxXx = box[0], maxXy = box[1], maxYx = box[2], maxYy = box[3],
            minXx = box[4], minXy = box[5], minYx = box[6], minYy = box[7]
        }, (bool)data["face"]);
    }

    public void ReceiveFaceCoords(ExitGames.Client.Photon.Hashtable data)
    {
        if (VideoSource != null)
        {
            VideoSource.ReceiveFace((short[])data["x"], (short[])data["y"], (bool)data["face"]);
        }
    }

    public void SendPunch(float x, float y)
    {
        var data = new ExitGames.Client.Photon.Hashtable();
        data["x"] = x;
        data["y"] = y;
        _client.SendEvent((byte)UnityPhotonMessages.ReceivePunch, data, true);
    }

    public void ReceivePunch(ExitGames.Client.Photon.Hashtable data)
    {
        // x and y must come back as floats, as SendPunch packs them.
        GameEventManager.Instance.RaiseEvent(GameEventType.ReceivePunch, this, new GameEventArgs { X = (float)data["x"], Y = (float)data["y"] });
    }

    public void SendDamage()
    {
        // A hit carries no data; the event code alone tells the opponent.
        _client.SendEvent((byte)UnityPhotonMessages.ReceiveHit, new ExitGames.Client.Photon.Hashtable(), true);
    }

    /// <summary>
    /// The block and piece numbers, as FFLAudioChatDLL.Send assigns them, let the receiver join a
    /// block's pieces and play it when the last one arrives.
    /// </summary>
    public void SendAudioPacket(byte[] sample, bool isLast, int littleBlockNumber, int bigBlockNumber)
    {
        var data = new ExitGames.Client.Photon.Hashtable();
        data["sample"] = sample;
        data["last"] = isLast;
        data["little"] = littleBlockNumber;
        data["big"] = bigBlockNumber;
        _client.SendEvent((byte)UnityPhotonMessages.ReceiveAudio, data, true);
    }

    public void ReceiveAudioPacket(ExitGames.Client.Photon.Hashtable data)
    {
        // The distributor is looked up on each packet; if none is in the scene, the piece is
        // dropped.
        var distributor = FindObjectOfType<MessagesDistributor>();
        if (distributor)
        {
            distributor.PlayAudio((byte[])data["sample"], (bool)data["last"], (int)data["little"], (int)data["big"]);
        }
    }

    /// <summary>
    /// Both health bars call this, and a bar calls it again on each punch that lands before the
    /// round's end comes back from the relay; only the first call of an active round is sent.
    /// </summary>
    public void EndRound()
    {
        if (RoundController.Instance.IsRoundActive && !_isRoundOverSent)
        {
            _isRoundOverSent = true;
            _client.SendEventToAll((byte)UnityPhotonMessages.RoundOver, new ExitGames.Client.Photon.Hashtable(), true);
        }
    }

    public void FullscreenAdOpened()
    {
        // Sending and the timeout watch stop for the ad, so the ad's length can't trigger a
        // forfeit.
        _isSending = false;
        _isMonitoring = false;
    }

    public void FullscreenAdClosed()
    {
        _client.SendEventToAll((byte)UnityPhotonMessages.NewRound, new ExitGames.Client.Photon.Hashtable(), true);
    }

    public void BothFullScreenAdsClosed()
    {
        // Sending and watching resume, and RoundOver can go out again for the next round.
        _isSending = true;
        _isRoundOverSent = false;
        StartMonitoringOpponentActive();
    }
}
