// Stand-in for the Photon LoadBalancing client: talks to stubs/PhotonServer over TCP.
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;

namespace ExitGames.Client.Photon.LoadBalancing
{
    public static class OperationCode
    {
        public const byte GetGameList = 217, JoinRandomGame = 225, JoinGame = 226, CreateGame = 227, JoinLobby = 229, RaiseEvent = 253;
    }

    /// <summary>
    /// Only these states occur in this stub. The Photon client also passes through name-server,
    /// authentication and separate game-server states, but here the relay is the only server.
    /// </summary>
    public enum ClientState
    {
        PeerCreated,
        ConnectingToMasterserver,
        ConnectedToMaster,
        JoinedLobby,
        Joining,
        Joined,
        Disconnecting,
        Disconnected
    }

    public enum LobbyType : byte
    {
        Default = 0,
        SqlLobby = 2
    }

    public enum MatchmakingMode : byte
    {
        FillRoom = 0,
        SerialMatching = 1,
        RandomMatching = 2
    }

    /// <summary>
    /// Photon also offers MasterClient as a receiver group; this stub lacks it, so events go either
    /// to the other players or to all of them.
    /// </summary>
    public enum ReceiverGroup : byte
    {
        Others = 0,
        All = 1
    }

    public class TypedLobby
    {
        public string Name;
        public LobbyType Type;

        public TypedLobby() : this("", LobbyType.Default)
        {
        }

        public TypedLobby(string name, LobbyType type)
        {
            Name = name ?? "";
            Type = type;
        }

        public static TypedLobby Default => new TypedLobby();
    }

    public class RoomOptions
    {
        public bool IsVisible { get; set; } = true;
        public bool IsOpen { get; set; } = true;
        /// <summary>0: no limit.</summary>
        public byte MaxPlayers { get; set; }
        /// <summary>Ignored: the relay frees a slot at once.</summary>
        public int PlayerTtl { get; set; }
        public Hashtable CustomRoomProperties { get; set; }
        public string[] CustomRoomPropertiesForLobby { get; set; }
    }

    public class RaiseEventOptions
    {
        public ReceiverGroup Receivers { get; set; }
        public static RaiseEventOptions Default => new RaiseEventOptions();
    }

    public class Room
    {
        public string Name { get; internal set; }
        public int PlayerCount { get; internal set; }
    }

    /// <summary>A reader thread queues what the relay sends; Service() hands it to the virtuals.</summary>
    public class LoadBalancingClient
    {
        private sealed class Link
        {
            public TcpClient Tcp;
            public volatile bool Closed;
        }

        private readonly Queue<object> _inbox = new Queue<object>();
        private Link _link;

        public string AppId { get; set; }
        public string AppVersion { get; set; }
        public ClientState State { get; protected set; }
        public Room CurrentRoom { get; private set; }
        public TypedLobby CurrentLobby { get; private set; } = TypedLobby.Default;
        /// <summary>
        /// This holds the relay address set at connect time. The Photon client instead sets it to
        /// the game server it is sent to when a room is joined.
        /// </summary>
        public string GameServerAddress { get; private set; }
        public bool IsConnected => _link != null && !_link.Closed;

        /// <summary>Connects to PHOTON_SERVER and joins the default lobby; false when the relay is not there.</summary>
        public bool ConnectToRegionMaster(string region)
        {
            // The region is ignored, and the TCP connection is made synchronously inside this
            // call, so a failure shows up as a false return at once. The Photon client reports
            // such failures later through a status callback.
            if (IsConnected)
            {
                return false;
            }
            string address = Environment.GetEnvironmentVariable("PHOTON_SERVER");
            address = string.IsNullOrEmpty(address) ? "127.0.0.1:5055" : address;
            var tcp = new TcpClient { NoDelay = true };
            try
            {
                int colon = address.LastIndexOf(':');
                tcp.Connect(address.Substring(0, colon), int.Parse(address.Substring(colon + 1)));
            }
            catch (Exception)
            {
                tcp.Dispose();
                State = ClientState.Disconnected;
                return false;
            }
            var link = new Link { Tcp = tcp };
            lock (_inbox)
            {
                _link = link;
                _inbox.Enqueue(StatusCode.Connect);
            }
            State = ClientState.ConnectingToMasterserver;
            GameServerAddress = address;
            new Thread(() => Receive(link)) { IsBackground = true }.Start();
            Send(OperationCode.JoinLobby, LobbyParameters(TypedLobby.Default));
            return true;
        }

        /// <summary>StatusCode.Disconnect follows on the next Service().</summary>
        public void Disconnect()
        {
            if (_link != null && Drop(_link))
            {
                State = ClientState.Disconnecting;
            }
        }

        /// <summary>Hands what arrived to the virtuals, on this thread.</summary>
        public void Service()
        {
            // Service only delivers what has arrived. Each Op call writes its request to the
            // socket at once, whereas Photon's Service also sends queued outgoing commands.
            object[] items;
            lock (_inbox)
            {
                items = _inbox.ToArray();
                _inbox.Clear();
            }
            foreach (object item in items)
            {
                switch (item)
                {
                    case StatusCode status: OnStatusChanged(status); break;
                    case EventData data: OnEvent(data); break;
                    default: OnOperationResponse((OperationResponse)item); break;
                }
            }
        }

        public bool OpJoinRandomRoom(Hashtable expectedCustomRoomProperties, byte expectedMaxPlayers, MatchmakingMode matchingType = MatchmakingMode.FillRoom, TypedLobby typedLobby = null, string sqlLobbyFilter = null)
        {
            Dictionary<byte, object> p = LobbyParameters(typedLobby ?? CurrentLobby);
            p[Key.Properties] = expectedCustomRoomProperties;
            p[Key.MaxPlayers] = expectedMaxPlayers;
            p[Key.Filter] = sqlLobbyFilter;
            return Join(OperationCode.JoinRandomGame, p);
        }

        /// <summary>A null name gets a generated one.</summary>
        public bool OpCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
        {
            return Join(OperationCode.CreateGame, RoomParameters(roomName, roomOptions, typedLobby));
        }

        public bool OpJoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
        {
            Dictionary<byte, object> p = RoomParameters(roomName, roomOptions, typedLobby);
            p[Key.Create] = true;
            return Join(OperationCode.JoinGame, p);
        }

        /// <summary>The response holds under 222 a Hashtable: room name to its lobby properties.</summary>
        public bool OpGetGameList(TypedLobby typedLobby, string sqlLobbyFilter)
        {
            Dictionary<byte, object> p = LobbyParameters(typedLobby ?? CurrentLobby);
            p[Key.Filter] = sqlLobbyFilter;
            return Send(OperationCode.GetGameList, p);
        }

        /// <summary>Always reliable (TCP).</summary>
        public bool OpRaiseEvent(byte eventCode, object customEventContent, bool sendReliable, RaiseEventOptions raiseEventOptions)
        {
            byte receivers = (byte)(raiseEventOptions ?? RaiseEventOptions.Default).Receivers;
            return Send(OperationCode.RaiseEvent, new Dictionary<byte, object> { [Key.Code] = eventCode, [Key.Data] = customEventContent, [Key.Receivers] = receivers });
        }

        public virtual void OnStatusChanged(StatusCode statusCode)
        {
            if (statusCode == StatusCode.Connect)
            {
                State = ClientState.ConnectedToMaster;
            }
            else if (!IsConnected)
            {
                State = ClientState.Disconnected;
                CurrentRoom = null;
            }
        }

        public virtual void OnOperationResponse(OperationResponse operationResponse)
        {
            Dictionary<byte, object> p = operationResponse.Parameters;
            byte code = operationResponse.OperationCode;
            if (code == OperationCode.JoinLobby && operationResponse.ReturnCode == 0)
            {
                CurrentLobby = new TypedLobby((string)p[Key.LobbyName], (LobbyType)(byte)p[Key.LobbyType]);
                State = ClientState.JoinedLobby;
            }
            else if (code == OperationCode.JoinRandomGame || code == OperationCode.JoinGame || code == OperationCode.CreateGame)
            {
                if (operationResponse.ReturnCode == 0)
                {
                    CurrentRoom = new Room
                    {
                        Name = (string)p[Key.RoomName],
                        PlayerCount = ((int[])p[Key.Actors]).Length
                    };
                }
                State = CurrentRoom != null ? ClientState.Joined : ClientState.JoinedLobby;
            }
        }

        /// <summary>Events 255 (joined) and 254 (left) carry the room's actors under 252.</summary>
        public virtual void OnEvent(EventData eventData)
        {
            if (eventData.Code >= 254 && CurrentRoom != null && eventData.Parameters.TryGetValue(Key.Actors, out object actors))
            {
                CurrentRoom.PlayerCount = ((int[])actors).Length;
            }
        }

        private bool Join(byte code, Dictionary<byte, object> parameters)
        {
            bool sent = Send(code, parameters);
            State = sent ? ClientState.Joining : State;
            return sent;
        }

        private static Dictionary<byte, object> LobbyParameters(TypedLobby lobby)
        {
            return new Dictionary<byte, object> { [Key.LobbyName] = lobby.Name ?? "", [Key.LobbyType] = (byte)lobby.Type };
        }

        private Dictionary<byte, object> RoomParameters(string roomName, RoomOptions options, TypedLobby lobby)
        {
            options = options ?? new RoomOptions();
            Dictionary<byte, object> p = LobbyParameters(lobby ?? CurrentLobby);
            p[Key.RoomName] = roomName;
            p[Key.Visible] = options.IsVisible;
            p[Key.Open] = options.IsOpen;
            p[Key.MaxPlayers] = options.MaxPlayers;
            p[Key.Properties] = options.CustomRoomProperties;
            p[Key.LobbyProperties] = options.CustomRoomPropertiesForLobby;
            return p;
        }

        private bool Send(byte code, Dictionary<byte, object> parameters)
        {
            Link link = _link;
            if (link == null || link.Closed)
            {
                return false;
            }
            var message = new WireMessage { Kind = WireMessage.Request, Code = code, Parameters = parameters };
            try
            {
                lock (link)
                {
                    Wire.Write(link.Tcp.GetStream(), message);
                }
                return true;
            }
            catch (Exception e) when (!(e is ArgumentException))
            {
                Drop(link);
                return false;
            }
        }

        private void Receive(Link link)
        {
            try
            {
                WireMessage m;
                while ((m = Wire.Read(link.Tcp.GetStream(), () => new Hashtable())) != null)
                {
                    object item = m.Kind == WireMessage.Event
                        ? new EventData { Code = m.Code, Parameters = m.Parameters }
                        : (object)new OperationResponse { OperationCode = m.Code, ReturnCode = m.ReturnCode, DebugMessage = m.DebugMessage, Parameters = m.Parameters };
                    lock (_inbox)
                    {
                        if (link.Closed)
                        {
                            return;
                        }
                        _inbox.Enqueue(item);
                    }
                }
            }
            catch (Exception)
            {
            }
            Drop(link);
        }

        /// <summary>Closes the link once, queueing StatusCode.Disconnect.</summary>
        private bool Drop(Link link)
        {
            lock (_inbox)
            {
                if (link.Closed)
                {
                    return false;
                }
                link.Closed = true;
                _inbox.Enqueue(StatusCode.Disconnect);
            }
            link.Tcp.Dispose();
            return true;
        }
    }
}
