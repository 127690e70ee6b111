/*
 * Runs Photon matchmaking for a two-player match and routes in-game messages. ConnectToPhoton
 * records the mode, level and room name, then connects, and operation responses chain the next
 * steps. Joining the lobby starts either a level-filtered search in an SQL lobby or a
 * join-or-create of a hidden named room, and a failed random join creates a room at that level.
 * The caller must keep calling NetworkUpdateLoop, which services the connection and, while
 * counting, disconnects after a fixed number of calls and reconnects one level lower. Once two
 * players are in the room the boxing scene loads, each side announces it, and incoming events go
 * to the streamer, the event manager and the PlayFab holders.
 */
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public class PhotonClient : LoadBalancingClient
{
    public Action OnGameStart { get; set; }
    /// <summary>
    /// Counts LevelLoaded and NewRound events; at two it fires the matching game event and resets,
    /// so both sides must report before a match or round starts.
    /// </summary>
    private int _players;
    private int _level;
    private int _counter;
    /// <summary>
    /// Number of counting NetworkUpdateLoop calls allowed before a timeout; the real time depends
    /// on how often the caller runs the loop.
    /// </summary>
    private readonly int TimeOut = 750;
    /// <summary>
    /// Makes the sceneLoaded subscription happen only on the first ConnectToPhoton call.
    /// </summary>
    private bool _isFirstConnect = true;
    private bool _isRandom;
    private bool _manualDisconnect;
    /// <summary>
    /// Marks a timeout disconnect, which triggers a lower-level retry in OnStatusChanged;
    /// _manualDisconnect instead makes it stop the streamer.
    /// </summary>
    private bool _timeOutDisconnect;
    /// <summary>
    /// True only while waiting in a room this client created at a level above zero.
    /// </summary>
    private bool _isCounting;
    private string _roomName;

    public int PlayersInRoom
    {
        get
        {
            return CurrentRoom.PlayerCount;
        }
    }

    public void ConnectToPhoton(bool isRandom, int level, string roomName = "")
    {
        Debug.Log("Connecting to Photon");
        // Reset so that an earlier manual disconnect or an active timeout does not carry into the
        // new attempt.
        _isCounting = false;
        _manualDisconnect = false;
        _isRandom = isRandom;
        _roomName = roomName;
        _level = level;
        AppId = "YOUR_PHOTON_APP_ID";
        AppVersion = "1.0";

        if (_isFirstConnect)
        {
            SceneManager.sceneLoaded += OnSceneLoaded;
            _isFirstConnect = false;
        }

        // A false return means the connection could not be started; it is only logged.
        if (!ConnectToRegionMaster("us"))
        {
            Debug.LogError("Can't connect to Photon");
        }
    }

    public void NetworkUpdateLoop()
    {
        Service();
        if (_isCounting)
        {
            CheckMatchMakingTimeOut();
        }
    }

    private void CheckMatchMakingTimeOut()
    {
        // The counter passes 750 on the 751st counting call, which disconnects with the timeout
        // flag set.
        _counter++;
        if (_counter > TimeOut)
        {
            _timeOutDisconnect = true;
            _counter = 0;
            _isCounting = false;
            DisconnectPhoton();
        }
    }

    private void DisconnectPhoton()
    {
        if (IsConnected)
        {
            Disconnect();
        }
    }

    public void ManuallyDisconnectPhoton()
    {
        // Setting the flag before disconnecting lets OnStatusChanged tell this case from a timeout
        // and stop the streamer.
        _manualDisconnect = true;
        DisconnectPhoton();
    }

    private void JoinRandomRoom()
    {
        OpJoinRandomRoom(new ExitGames.Client.Photon.Hashtable(), 2, MatchmakingMode.RandomMatching);
    }

    private void JoinOrCreateNamedRoom()
    {
        Debug.Log("JoinOrCreateNamedRoom");
        RoomOptions roomOptions;
        // IsVisible false keeps the room out of lobby listings, so it is joined only by its exact
        // name, with at most two players.
        roomOptions = new RoomOptions { IsVisible = false, MaxPlayers = 2, PlayerTtl = int.MaxValue };

        OpJoinOrCreateRoom(_roomName, roomOptions, CurrentLobby);
    }

    public void JoinOrCreateSkillBasedRoom(int level)
    {
        Debug.Log("JoinOrCreateSkillBasedRoom");
        // Example: level 4 gives the filter "C0 = 4". The game list response reaches the default
        // branch of OnOperationResponse, which then tries a filtered random join.
        string sqlLobbyFilter = "C0 = " + level;

        OpGetGameList(new TypedLobby("SkillBasedLobby", LobbyType.SqlLobby), sqlLobbyFilter);
    }

    private void CreateSkillBasedRoom(int level)
    {
        Debug.Log("CreateSkillBasedRoom level" + level);
        RoomOptions roomOptions;
        // C0 holds the level and is exposed to the lobby so the SQL filter can match it; a null
        // room name leaves naming to the server.
        roomOptions = new RoomOptions { MaxPlayers = 2, CustomRoomProperties = new ExitGames.Client.Photon.Hashtable() { { "C0", level } }, CustomRoomPropertiesForLobby = new[] { "C0" } };

        TypedLobby customLobby = new TypedLobby("SkillBasedLobby", LobbyType.SqlLobby);

        OpCreateRoom(null, roomOptions, customLobby);
    }

    private void JoinSkillBasedRoom(int level)
    {
        Debug.Log("JoinSkillBasedRoom");
        TypedLobby customLobby = new TypedLobby("SkillBasedLobby", LobbyType.SqlLobby);
        string sqlLobbyFilter = "C0 = " + level;
        // Matches only rooms whose C0 equals the level; a failure comes back to
        // OnOperationResponse, which creates such a room.
        OpJoinRandomRoom(new ExitGames.Client.Photon.Hashtable(), 2, MatchmakingMode.RandomMatching, customLobby, sqlLobbyFilter);
    }

    public override void OnStatusChanged(StatusCode statusCode)
    {
        Debug.Log("-> " + statusCode);
        // The base handling runs first; a disconnect is then sorted by its flag, with the timeout
        // case checked before the manual case.
        base.OnStatusChanged(statusCode);
        if (statusCode == StatusCode.Disconnect && _timeOutDisconnect)
        {
            Debug.Log("_timeOutDisconnect: true");
            _timeOutDisconnect = false;
            // Example: timeouts starting at level 3 reconnect at levels 2, 1 and then 0. At level
            // 0 there is no retry, and CreateGame starts no timeout counting at that level.
            if (_level > 0)
            {
                _level--;
                ConnectToPhoton(true, _level);
            }
        }
        else if (statusCode == StatusCode.Disconnect && _manualDisconnect)
        {
            Debug.Log("_manualDisconnect: true");
            PhotonVideoStreamer.Instance.StopPhotonService();
            _manualDisconnect = false;
        }
    }

    public override void OnOperationResponse(OperationResponse operationResponse)
    {
        Debug.Log(operationResponse.OperationCode + " " + operationResponse.DebugMessage);
        base.OnOperationResponse(operationResponse);

        switch (operationResponse.OperationCode)
        {
            case OperationCode.JoinRandomGame:
                {
                    // Any failure to join at random, such as no open room at the player's level,
                    // makes a new open two-player room at that level in the skill lobby instead.
                    if (operationResponse.ReturnCode != 0)
                    {
                        CreateSkillBasedRoom(_level);
                    }
                    else
                    {
                        Debug.Log("Joined game");
                    }

                    break;
                }
            case OperationCode.JoinLobby:
                {
                    // Entering a lobby starts the search at the player's level, or for a friend
                    // fight the named room.
                    if (_isRandom)
                    {
                        JoinOrCreateSkillBasedRoom(_level);
                    }
                    else
                    {
                        JoinOrCreateNamedRoom();
                    }
                    break;
                }
            case OperationCode.CreateGame:
                {
                    // Only a confirmed join counts here. The timeout clock starts only for levels
                    // above zero, while the connecting screen is told at every level.
                    if (State == ClientState.Joined)
                    {
                        Debug.Log("Created and joined game");
                        if (_level > 0)
                        {
                            _isCounting = true;
                        }
                        RandomOpponentConnectingScreen.Connected();
                    }
                    break;
                }
            default:
                {
                    // Once the game list comes back, a random join is tried at the player's level;
                    // when it fails, the JoinRandomGame case above creates a room.
                    if (operationResponse.OperationCode == OperationCode.GetGameList)
                    {
                        JoinSkillBasedRoom(_level);
                    }
                }
                break;
        }
    }

    public override void OnEvent(EventData eventData)
    {
        base.OnEvent(eventData);

        switch (eventData.Code)
        {
            case (int)UnityPhotonMessages.PlayerJoined:
                {
                    Debug.Log("Room Joinedplayers: " + CurrentRoom.PlayerCount);
                    Debug.Log(GameServerAddress);

                    // In a friend fight, the first player alone in the room is shown the waiting
                    // screen.
                    if (CurrentRoom.PlayerCount == 1 && !_isRandom)
                    {
                        WaitingForFriendScreen.SinglePlayerJoined();
                    }

                    // A full room stops the timeout and loads the match scene on each client,
                    // which then triggers OnSceneLoaded.
                    if (CurrentRoom.PlayerCount == 2)
                    {
                        _isCounting = false;
                        _counter = 0;
                        SceneManager.LoadScene("BoxingScene");
                    }
                    break;
                }
            case (int)UnityPhotonMessages.ReceiveVideo:
                {
                    PhotonVideoStreamer.Instance.ReceiveVideoFrame((ExitGames.Client.Photon.Hashtable)eventData.Parameters[245]);
                    break;
                }
            case (int)UnityPhotonMessages.ReceiveFace:
                {
                    PhotonVideoStreamer.Instance.ReceiveFaceCoords((ExitGames.Client.Photon.Hashtable)eventData.Parameters[245]);
                    break;
                }
            case (int)UnityPhotonMessages.ReceiveAudio:
                {
                    PhotonVideoStreamer.Instance.ReceiveAudioPacket((ExitGames.Client.Photon.Hashtable)eventData.Parameters[245]);
                    break;
                }
            case (int)UnityPhotonMessages.ReceivePunch:
                {
                    var data = (ExitGames.Client.Photon.Hashtable)eventData.Parameters[245];
                    PhotonVideoStreamer.Instance.ReceivePunch(data);
                    break;
                }
            case (int)UnityPhotonMessages.ReceiveHit:
                {
                    GameEventManager.Instance.RaiseEvent(GameEventType.ReceiveDamage, this, null);
                    break;
                }
            case (int)UnityPhotonMessages.LevelLoaded:
                {
                    // LevelLoaded is raised to all receivers including the sender, so each client
                    // counts two: its own and the opponent's.
                    _players++;
                    if (_players == 2)
                    {
                        GameEventManager.Instance.RaiseEvent(GameEventType.PlayersMatched, this, null);
                        PlayfabFriendChallenge.OnPlayersMatched();
                        PhotonVideoStreamer.Instance.StartMonitoringOpponentActive();
                        _players = 0;
                    }
                    break;
                }
            case (int)UnityPhotonMessages.RoundOver:
                {
                    GameEventManager.Instance.RaiseEvent(GameEventType.EndRound, this, null);
                    break;
                }
            case (int)UnityPhotonMessages.SendPlayFabCalBack:
                {
                    var data = (ExitGames.Client.Photon.Hashtable)eventData.Parameters[245];
                    // Stores the opponent's ids, sent by the other client's OnSceneLoaded.
                    PlayfabManager.Instance.OpponentPlafabId = (string)data["pfid"];
                    PlayfabManager.Instance.OpponentFacebookId = (string)data["fbid"];
                    break;
                }
            case (int)UnityPhotonMessages.NewRound:
                {
                    // Shares the _players counter with LevelLoaded; both players must send
                    // NewRound before the round starts and the streamer hears that both ads
                    // closed.
                    _players++;
                    if (_players == 2)
                    {
                        GameEventManager.Instance.RaiseEvent(GameEventType.StartRound, this, null);
                        PhotonVideoStreamer.Instance.BothFullScreenAdsClosed();
                        _players = 0;
                    }
                    break;
                }
        }
    }

    public void SendEvent(byte eventCode, ExitGames.Client.Photon.Hashtable eventData, bool sendReliable)
    {
        // Events are sent only while connected and otherwise dropped. The default options deliver
        // to the other players and not to the sender.
        if (this.IsConnected)
        {
            OpRaiseEvent(eventCode, eventData, sendReliable, RaiseEventOptions.Default);
        }
    }

    public void SendEventToAll(byte eventCode, ExitGames.Client.Photon.Hashtable eventData, bool sendReliable)
    {
        if (this.IsConnected)
        {
            // ReceiverGroup.All also delivers the event back to this client.
            OpRaiseEvent(eventCode, eventData, sendReliable, new RaiseEventOptions { Receivers = ReceiverGroup.All });
        }
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // In the boxing scene this client tells everyone it has loaded, and sends its own PlayFab
        // and Facebook ids to the other player only.
        if (scene.name.Equals("BoxingScene"))
        {
            var evData = new ExitGames.Client.Photon.Hashtable();
            evData["pfid"] = PlayfabManager.Instance.PlayfabId;
            evData["fbid"] = PlayfabManager.Instance.FacebookId;
            OpRaiseEvent((byte)UnityPhotonMessages.LevelLoaded, new ExitGames.Client.Photon.Hashtable(), true, new RaiseEventOptions { Receivers = ReceiverGroup.All });
            OpRaiseEvent((byte)UnityPhotonMessages.SendPlayFabCalBack, evData, true, RaiseEventOptions.Default);
        }

        // Detaches after the first scene load it handles, whatever scene that is.
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }
}
