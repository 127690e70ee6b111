// Stand-in for Photon's cloud: a loopback relay keeping lobbies and rooms for the LoadBalancing client stand-in.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ExitGames.Client.Photon;

namespace PhotonServer
{
    /// <summary>Loopback only; one thread per connection. Tests: new Relay(0), Start(), PHOTON_SERVER=127.0.0.1:{Port}.</summary>
    public class Relay
    {
        private sealed class Peer
        {
            public TcpClient Tcp;
            public RoomState Room;
            public int Actor;
        }

        private sealed class RoomState
        {
            public string Name, Lobby;
            public bool Visible, Open;
            public byte MaxPlayers;
            public IDictionary Properties;
            public string[] LobbyKeys;
            public List<Peer> Players = new List<Peer>();
            public int LastActor;

            /// <summary>Matchmaking sees only the properties listed for the lobby.</summary>
            public object LobbyProperty(object key)
            {
                return key is string && LobbyKeys.Contains((string)key) ? Properties[key] : null;
            }
        }

        private readonly object _gate = new object();
        private readonly List<RoomState> _rooms = new List<RoomState>();
        private readonly List<Peer> _peers = new List<Peer>();
        private readonly int _port;
        private TcpListener _listener;

        /// <summary>Port 0 takes a free port; Port tells which after Start.</summary>
        public Relay(int port)
        {
            _port = port;
        }

        public int Port => _listener != null ? ((IPEndPoint)_listener.LocalEndpoint).Port : _port;

        public void Start()
        {
            TcpListener listener = _listener = new TcpListener(IPAddress.Loopback, _port);
            listener.Start();
            new Thread(() => Accept(listener)) { IsBackground = true }.Start();
        }

        /// <summary>Stops listening and drops every connection.</summary>
        public void Stop()
        {
            _listener?.Stop();
            lock (_gate)
            {
                _peers.ForEach(p => p.Tcp.Dispose());
            }
        }

        private void Accept(TcpListener listener)
        {
            try
            {
                while (true)
                {
                    var peer = new Peer { Tcp = listener.AcceptTcpClient() };
                    peer.Tcp.NoDelay = true;
                    peer.Tcp.GetStream().WriteTimeout = 5000;
                    lock (_gate)
                    {
                        _peers.Add(peer);
                    }
                    new Thread(() => Serve(peer)) { IsBackground = true }.Start();
                }
            }
            catch (Exception)
            {
            }
        }

        private void Serve(Peer peer)
        {
            try
            {
                WireMessage m;
                while ((m = Wire.Read(peer.Tcp.GetStream(), () => new Dictionary<object, object>())) != null)
                {
                    lock (_gate)
                    {
                        Handle(peer, m);
                    }
                }
            }
            catch (Exception e)
            {
                if (!(e is IOException || e is ObjectDisposedException))
                {
                    Console.Error.WriteLine("relay: " + e.Message);
                }
            }
            lock (_gate)
            {
                Leave(peer);
                _peers.Remove(peer);
            }
            peer.Tcp.Dispose();
        }

        /// <summary>
        /// One connection handles matchmaking and room play alike, and a join moves the peer
        /// straight into the room; Photon's cloud answers matchmaking on a master server, and the
        /// client then connects to a separate game server.
        /// </summary>
        private void Handle(Peer peer, WireMessage request)
        {
            Dictionary<byte, object> p = request.Parameters;
            var reply = new WireMessage { Kind = WireMessage.Response, Code = request.Code };
            string lobby = Get(p, Key.LobbyType) + ":" + Get(p, Key.LobbyName);
            string name = Get(p, Key.RoomName) as string;
            string filter = Get(p, Key.Filter) as string;
            RoomState room = _rooms.FirstOrDefault(r => r.Name == name);
            switch (request.Code)
            {
                case 229:
                    reply.Parameters = p;
                    break;
                case 217:
                    var list = new Dictionary<object, object>();
                    foreach (RoomState r in _rooms.Where(r => r.Lobby == lobby && r.Visible && Matches(r, null, filter)))
                    {
                        // Each listed room gets an empty property table, so a client sees no
                        // player count, capacity, open flag or lobby properties, all of which
                        // Photon's room list carries.
                        list[r.Name] = new Dictionary<object, object>();
                    }
                    reply.Parameters[Key.GameList] = list;
                    break;
                case 225:
                    byte max = (byte)Get(p, Key.MaxPlayers);
                    room = _rooms.FirstOrDefault(r => r != peer.Room && r.Lobby == lobby && r.Visible && r.Open && HasSpace(r)
                        && (max == 0 || r.MaxPlayers == max) && Matches(r, Get(p, Key.Properties) as IDictionary, filter));
                    Join(peer, room, reply, 32760, "No match found");
                    return;
                case 226:
                case 227:
                    if (room == null && (request.Code == 227 || Equals(Get(p, Key.Create), true)))
                    {
                        room = new RoomState
                        {
                            Name = string.IsNullOrEmpty(name) ? Guid.NewGuid().ToString() : name,
                            Lobby = lobby,
                            Visible = Equals(Get(p, Key.Visible), true),
                            Open = Equals(Get(p, Key.Open), true),
                            MaxPlayers = (byte)Get(p, Key.MaxPlayers),
                            Properties = Get(p, Key.Properties) as IDictionary ?? new Dictionary<object, object>(),
                            LobbyKeys = Get(p, Key.LobbyProperties) as string[] ?? new string[0]
                        };
                        _rooms.Add(room);
                        Join(peer, room, reply, 0, null);
                    }
                    else if (request.Code == 227)
                    {
                        Join(peer, null, reply, 32766, "Game '" + name + "' exists");
                    }
                    else
                    {
                        Join(peer, room != null && room.Open && HasSpace(room) && peer.Room != room ? room : null, reply,
                            room == null ? (short)32758 : room.Open ? (short)32765 : (short)32764, "Cannot join game '" + name + "'");
                    }
                    return;
                case 253:
                    if (peer.Room != null)
                    {
                        Broadcast(peer.Room, (byte)Get(p, Key.Code), Key.Data, Get(p, Key.Data), peer.Actor, (byte)Get(p, Key.Receivers) == 1 ? null : peer);
                    }
                    return;
                default:
                    // Any other operation, such as setting properties or leaving a room, gets
                    // ReturnCode -2 and changes nothing. A peer leaves a room here only by joining
                    // another or by dropping its connection, while Photon supports both of those
                    // operations.
                    reply.ReturnCode = -2;
                    break;
            }
            Send(peer, reply);
        }

        /// <summary>With no room, answers the error; else moves the peer in, answers, and sends 255 to all in the room.</summary>
        private void Join(Peer peer, RoomState room, WireMessage reply, short error, string message)
        {
            if (room == null)
            {
                reply.ReturnCode = error;
                reply.DebugMessage = message;
                Send(peer, reply);
                return;
            }
            Leave(peer);
            room.Players.Add(peer);
            peer.Room = room;
            peer.Actor = ++room.LastActor;
            reply.Parameters[Key.RoomName] = room.Name;
            reply.Parameters[Key.ActorNr] = peer.Actor;
            reply.Parameters[Key.Actors] = Actors(room);
            Send(peer, reply);
            Broadcast(room, 255, Key.Actors, Actors(room), peer.Actor, null);
        }

        /// <summary>Takes the peer out of its room: 254 to the rest, or frees the room when empty.</summary>
        private void Leave(Peer peer)
        {
            RoomState room = peer.Room;
            if (room == null)
            {
                return;
            }
            peer.Room = null;
            room.Players.Remove(peer);
            if (room.Players.Count == 0)
            {
                _rooms.Remove(room);
            }
            else
            {
                Broadcast(room, 254, Key.Actors, Actors(room), peer.Actor, null);
            }
        }

        /// <summary>Sends to everyone in the room but one (null: everyone).</summary>
        private static void Broadcast(RoomState room, byte code, byte key, object value, int actor, Peer except)
        {
            var ev = new WireMessage { Kind = WireMessage.Event, Code = code };
            ev.Parameters[key] = value;
            ev.Parameters[Key.ActorNr] = actor;
            room.Players.Where(r => r != except).ToList().ForEach(r => Send(r, ev));
        }

        /// <summary>A failed send drops the connection (its thread then cleans up).</summary>
        private static void Send(Peer peer, WireMessage message)
        {
            try
            {
                Wire.Write(peer.Tcp.GetStream(), message);
            }
            catch (Exception)
            {
                peer.Tcp.Dispose();
            }
        }

        private static object Get(Dictionary<byte, object> p, byte key)
        {
            return p.TryGetValue(key, out object value) ? value : null;
        }

        private static bool HasSpace(RoomState room)
        {
            return room.MaxPlayers == 0 || room.Players.Count < room.MaxPlayers;
        }

        private static int[] Actors(RoomState room)
        {
            return room.Players.Select(x => x.Actor).ToArray();
        }

        /// <summary>Expected lobby properties must be equal; the SQL filter is one "KEY = VALUE" clause.</summary>
        private static bool Matches(RoomState room, IDictionary expected, string filter)
        {
            if (expected != null && expected.Keys.Cast<object>().Any(k => Compare(room.LobbyProperty(k), expected[k]) != 0))
            {
                return false;
            }
            // Photon's SQL lobby takes a full WHERE clause with AND, OR and comparison operators;
            // here 'C0 = 1 AND C1 = 2' splits into three parts, and C0 is compared with '1 AND C1'
            // only.
            string[] clause = (filter ?? "").Split('=');
            return clause.Length < 2 || Compare(room.LobbyProperty(clause[0].Trim()), clause[1].Trim()) == 0;
        }

        /// <summary>Numbers as numbers, others as text; null when one only is null.</summary>
        private static int? Compare(object a, object b)
        {
            if (a == null || b == null)
            {
                return a == b ? 0 : (int?)null;
            }
            string x = Convert.ToString(a, CultureInfo.InvariantCulture), y = Convert.ToString(b, CultureInfo.InvariantCulture);
            double u, v;
            return !(a is bool) && double.TryParse(x, NumberStyles.Float, CultureInfo.InvariantCulture, out u)
                & double.TryParse(y, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? u.CompareTo(v) : string.CompareOrdinal(x, y);
        }
    }
}
