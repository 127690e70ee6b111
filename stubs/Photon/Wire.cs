// Stand-in for Photon's wire protocol: length-prefixed, type-tagged frames shared by the client and stubs/PhotonServer.
using System;
using System.Buffers.Binary;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace ExitGames.Client.Photon
{
    /// <summary>One frame: an operation request, its response or an event.</summary>
    internal sealed class WireMessage
    {
        public const byte Request = 0, Response = 1, Event = 2;
        public byte Kind, Code;
        public short ReturnCode;
        public string DebugMessage;
        public Dictionary<byte, object> Parameters = new Dictionary<byte, object>();
    }

    /// <summary>Parameter keys (Photon's numbers where Photon has one).</summary>
    internal static class Key
    {
        public const byte RoomName = 255, ActorNr = 254, Actors = 252, Properties = 248, Receivers = 246, Data = 245,
            Code = 244, GameList = 222, LobbyName = 213, LobbyType = 212,
            Filter = 200, MaxPlayers = 201, Visible = 202, Open = 203, LobbyProperties = 204, Create = 205;
    }

    internal static class Wire
    {
        /// <summary>Throws ArgumentException, before writing anything, on a value it cannot code.</summary>
        public static void Write(Stream stream, WireMessage message)
        {
            var buffer = new MemoryStream();
            var w = new BinaryWriter(buffer);
            w.Write(0);
            w.Write(message.Kind);
            w.Write(message.Code);
            w.Write(message.ReturnCode);
            WriteValue(w, message.DebugMessage);
            w.Write(message.Parameters.Count);
            foreach (KeyValuePair<byte, object> p in message.Parameters)
            {
                w.Write(p.Key);
                WriteValue(w, p.Value);
            }
            w.Flush();
            byte[] bytes = buffer.GetBuffer();
            BinaryPrimitives.WriteInt32LittleEndian(bytes, (int)buffer.Length - 4);
            stream.Write(bytes, 0, (int)buffer.Length);
        }

        /// <summary>Reads one frame, or null at the end of the stream.</summary>
        public static WireMessage Read(Stream stream, Func<IDictionary> newDictionary)
        {
            var head = new byte[4];
            if (stream.ReadAtLeast(head, 4, false) < 4)
            {
                return null;
            }
            var body = new byte[BinaryPrimitives.ReadInt32LittleEndian(head)];
            stream.ReadExactly(body);
            var r = new BinaryReader(new MemoryStream(body));
            var message = new WireMessage { Kind = r.ReadByte(), Code = r.ReadByte(), ReturnCode = r.ReadInt16() };
            message.DebugMessage = (string)ReadValue(r, newDictionary);
            for (int n = r.ReadInt32(); n > 0; n--)
            {
                byte key = r.ReadByte();
                message.Parameters[key] = ReadValue(r, newDictionary);
            }
            return message;
        }

        private static void WriteValue(BinaryWriter w, object value)
        {
            switch (value)
            {
                case null: w.Write((byte)0); break;
                case bool v: w.Write((byte)1); w.Write(v); break;
                case byte v: w.Write((byte)2); w.Write(v); break;
                case short v: w.Write((byte)3); w.Write(v); break;
                case int v: w.Write((byte)4); w.Write(v); break;
                case float v: w.Write((byte)5); w.Write(v); break;
                case double v: w.Write((byte)6); w.Write(v); break;
                case string v: w.Write((byte)7); w.Write(v); break;
                case byte[] v: w.Write((byte)8); w.Write(v.Length); w.Write(v); break;
                case short[] v: w.Write((byte)9); w.Write(v.Length); foreach (short x in v) w.Write(x); break;
                case int[] v: w.Write((byte)10); w.Write(v.Length); foreach (int x in v) w.Write(x); break;
                case float[] v: w.Write((byte)11); w.Write(v.Length); foreach (float x in v) w.Write(x); break;
                case string[] v: w.Write((byte)12); w.Write(v.Length); foreach (string x in v) WriteValue(w, x); break;
                case IDictionary v:
                    w.Write((byte)13);
                    w.Write(v.Count);
                    foreach (DictionaryEntry e in v)
                    {
                        WriteValue(w, e.Key);
                        WriteValue(w, e.Value);
                    }
                    break;
                // Photon's own serializer also codes long, object[] and custom types registered
                // with it; here any other type, such as long or object[], reaches this throw.
                default: throw new ArgumentException("cannot send a value of type " + value.GetType());
            }
        }

        private static object ReadValue(BinaryReader r, Func<IDictionary> newDictionary)
        {
            byte tag = r.ReadByte();
            switch (tag)
            {
                case 0: return null;
                case 1: return r.ReadBoolean();
                case 2: return r.ReadByte();
                case 3: return r.ReadInt16();
                case 4: return r.ReadInt32();
                case 5: return r.ReadSingle();
                case 6: return r.ReadDouble();
                case 7: return r.ReadString();
                case 8: return r.ReadBytes(r.ReadInt32());
                case 9: return ReadArray(r, x => x.ReadInt16());
                case 10: return ReadArray(r, x => x.ReadInt32());
                case 11: return ReadArray(r, x => x.ReadSingle());
                case 12: return ReadArray(r, x => (string)ReadValue(x, newDictionary));
                case 13:
                    // Each dictionary comes back as the type newDictionary makes, whatever type
                    // was written, so a Hashtable and a Dictionary<object, object> read back the
                    // same; Photon's protocol keeps the two apart.
                    IDictionary d = newDictionary();
                    for (int n = r.ReadInt32(); n > 0; n--)
                    {
                        object key = ReadValue(r, newDictionary);
                        d[key] = ReadValue(r, newDictionary);
                    }
                    return d;
                default: throw new InvalidDataException("unknown value tag " + tag);
            }
        }

        private static T[] ReadArray<T>(BinaryReader r, Func<BinaryReader, T> read)
        {
            var a = new T[r.ReadInt32()];
            for (int i = 0; i < a.Length; i++)
            {
                a[i] = read(r);
            }
            return a;
        }
    }
}
