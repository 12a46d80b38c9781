// StandInServer: a plain stand-in for the game's servers (resolver, proxy/master/lobby and room),
// written from the client's callers and shared/notes/protocol.md (§1.3-1.4, §2, §3). It is NOT the
// original server. It sends only the replies the jobs need, keeps everything in memory (no
// persistence), and its only matchmaking is join-or-create / create / join by room name.
// It listens through the Mrs replacement (stubs/Mrs) on TCP and UDP:
//   basePort = resolver, basePort+1 = proxy, basePort+2 = room.
// Single-threaded: every callback runs inside Poll() (Mrs.mrs_update()).
using System;
using System.Collections.Generic;
using System.Linq;
using App.Session;
using Messages;
using Protocol.Messages;
using Buf = Protocol2.Buffer;

namespace Server
{
    public class StandInServer
    {
        private enum Kind { Resolver, Proxy, Room }
        private delegate bool WireFn(ref Buf buffer);

        private const ushort Options = 0x01;

        private sealed class Login
        {
            public ulong SessionId;
            public uint Timestamp;
            public string Name = "";
            public string LobbyName = "";
            public byte LobbyKind;
            public Room AskedRoom;          // the room of the last successful 2013/2015/2017
            public Member Member;           // current room membership, or null
        }

        private sealed class Member
        {
            public int Id;
            public string Name;
            public Login Login;
            public IntPtr Conn;
            public Room Room;
            public bool Left;
        }

        private sealed class Stored
        {
            public int Value;
            public byte[] Detail;
        }

        private sealed class Room
        {
            public ulong Id;
            public string Name;
            public byte MaxPlayers;
            public bool Visible, Open;
            public string LobbyName = "";
            public byte LobbyKind;
            public readonly List<StringAndBlock> Params = new List<StringAndBlock>();
            public readonly List<string> LobbyParams = new List<string>();
            public readonly List<Member> Members = new List<Member>();
            public int HostId;
            public int NextPlayerId = 1;
            public readonly List<Stored> Buffered = new List<Stored>();
        }

        private sealed class Conn
        {
            public Kind Kind;
            public Login Login;     // proxy connections
            public Member Member;   // room connections
        }

        private readonly string host;
        private readonly ushort basePort;
        private readonly bool refuseCustomAuth;
        private readonly Dictionary<IntPtr, Kind> listeners = new Dictionary<IntPtr, Kind>();
        private readonly Dictionary<IntPtr, Conn> conns = new Dictionary<IntPtr, Conn>();
        private readonly Dictionary<ulong, Login> logins = new Dictionary<ulong, Login>();
        private readonly Dictionary<string, Room> rooms = new Dictionary<string, Room>();
        private ulong nextSessionId = 1;
        private ulong nextRoomId = 1;
        private bool running;

        // Strong references: the transport keeps the delegates, but they must never be collected.
        private readonly Mrs.MrsNewConnectionCallback onNewConnection;
        private readonly Mrs.MrsDisconnectCallback onDisconnect;
        private readonly Mrs.MrsErrorCallback onError;
        private readonly Mrs.MrsReadRecordCallback onRead;

        /// <summary>One line per notable event (login, room join/leave, host change). Null = silent.</summary>
        public Action<string> Log = Console.WriteLine;

        public StandInServer(string host, ushort basePort, bool refuseCustomAuth)
        {
            this.host = string.IsNullOrEmpty(host) ? "localhost" : host;
            this.basePort = basePort;
            this.refuseCustomAuth = refuseCustomAuth;
            onNewConnection = OnNewConnection;
            onDisconnect = OnDisconnect;
            onError = OnError;
            onRead = OnRead;
        }

        /// <summary>Listens on TCP and UDP at basePort (resolver), +1 (proxy), +2 (room). False if any listen fails.</summary>
        public bool Start()
        {
            if (running) return true;
            if (basePort > ushort.MaxValue - 2) return false;
            running = true;
            for (int k = 0; k < 3; k++) {
                foreach (var type in new[] { Mrs.MrsConnectionType.TCP, Mrs.MrsConnectionType.UDP }) {
                    IntPtr server = Mrs.mrs_server_create(type, host, (ushort)(basePort + k), 64);
                    if (server == IntPtr.Zero) {
                        Say($"cannot listen on {type} {host}:{basePort + k} ({Mrs.mrs_get_last_error()})");
                        Stop();
                        return false;
                    }
                    listeners[server] = (Kind)k;
                    Mrs.mrs_set_new_connection_callback(server, onNewConnection);
                }
            }
            return true;
        }

        /// <summary>Runs the transport once: every callback (and so every reply) happens in here.</summary>
        public void Poll()
        {
            Mrs.mrs_update();
        }

        /// <summary>Closes the listeners and every accepted connection; forgets all state.</summary>
        public void Stop()
        {
            running = false;
            foreach (IntPtr l in listeners.Keys) Mrs.mrs_close(l);
            foreach (IntPtr c in conns.Keys) Mrs.mrs_close(c);
            listeners.Clear();
            conns.Clear();
            logins.Clear();
            rooms.Clear();
        }

        // ------------------------------------------------------------------ transport callbacks

        private void OnNewConnection(IntPtr server, IntPtr serverData, IntPtr client)
        {
            if (!running || !listeners.TryGetValue(server, out Kind kind)) {
                Mrs.mrs_close(client);
                return;
            }
            conns[client] = new Conn { Kind = kind };
            Mrs.mrs_set_disconnect_callback(client, onDisconnect);
            Mrs.mrs_set_error_callback(client, onError);
            Mrs.mrs_set_read_record_callback(client, onRead);
        }

        private void OnDisconnect(IntPtr client, IntPtr data)
        {
            Dropped(client);
        }

        private void OnError(IntPtr client, IntPtr data, Mrs.MrsConnectionError status)
        {
            Dropped(client);
            Mrs.mrs_close(client);
        }

        private void Dropped(IntPtr client)
        {
            if (!conns.TryGetValue(client, out Conn c)) return;
            conns.Remove(client);
            if (c.Kind == Kind.Room && c.Member != null) {
                Leave(c.Member);
            } else if (c.Kind == Kind.Proxy && c.Login != null) {
                DropLogin(c.Login);
            }
        }

        private void OnRead(IntPtr client, IntPtr data, uint seqnum, ushort options, ushort payloadType, IntPtr payload, uint payloadLen)
        {
            if (!conns.TryGetValue(client, out Conn c)) return;
            byte[] bytes = Mrs.ToBytes(payload, payloadLen);
            try {
                switch (c.Kind) {
                    case Kind.Resolver: OnResolverRecord(client, payloadType); break;
                    case Kind.Proxy: OnProxyRecord(client, c, payloadType, bytes); break;
                    case Kind.Room: OnRoomRecord(client, c, payloadType, bytes); break;
                }
            } catch (Exception e) {
                // A malformed record (e.g. LabeledBlock.Read throws on >15 entries) must not end the poll.
                Say($"record {payloadType} from {c.Kind} connection dropped: {e.Message}");
            }
        }

        // ------------------------------------------------------------------ resolver

        private void OnResolverRecord(IntPtr conn, ushort type)
        {
            if (type == 4) {
                var reply = new SequencedMessage { Result = 0, Anchor = Anchor(1) };
                Send(conn, reply.GetOpcode(), reply.Write);
            } else if (type == 6) {
                var reply = new KeyedMessage { Result = 0, Anchor = Anchor(1) };
                Send(conn, reply.GetOpcode(), reply.Write);
            }
        }

        // ------------------------------------------------------------------ proxy (master, lobby)

        private void OnProxyRecord(IntPtr conn, Conn c, ushort type, byte[] bytes)
        {
            switch (type) {
                case 2004: {
                    var req = new LabeledBlock();
                    if (!Parse(bytes, req.Read)) return;
                    var reply = new TimedHeaderMessage();
                    if (refuseCustomAuth && req.CustomAuth == 1) {
                        reply.Result = -103;
                        reply.Header = new WireString("custom authentication refused by the stand-in server");
                        Say("custom authentication refused");
                    } else {
                        if (c.Login != null) DropLogin(c.Login);
                        var login = new Login { SessionId = nextSessionId++ };
                        logins[login.SessionId] = login;
                        c.Login = login;
                        reply.Id = login.SessionId;
                        reply.Result = 0;
                    }
                    Send(conn, reply.OpcodeId, reply.Write);
                    break;
                }
                case 2006: {
                    var req = new QuadMessage();
                    if (!Parse(bytes, req.Read)) return;
                    var reply = new ChecksumMessage { ItemCount = 0 };
                    if (c.Login == null) {
                        reply.Number = -1;
                        reply.Header = new WireString("no session: send 2004 first");
                    } else {
                        c.Login.Name = req.Third.Value ?? "";
                        c.Login.Timestamp = (uint)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                        reply.Number = 0;
                        reply.Timestamp = c.Login.Timestamp;
                        Say($"login: '{c.Login.Name}' (session {c.Login.SessionId}, app '{req.First.Value}' {req.Second.Value})");
                    }
                    Send(conn, reply.GetOpcode(), reply.Write);
                    break;
                }
                case 2008: {
                    var req = new PayloadMessage();
                    if (!Parse(bytes, req.Read)) return;
                    if (c.Login != null) {
                        c.Login.LobbyName = req.Payload.Text.Value ?? "";
                        c.Login.LobbyKind = req.Payload.Flag;
                    }
                    SimpleRecordBlock[] list = RoomList(req.Payload.Text.Value ?? "", req.Payload.Flag);
                    int number = 0;
                    ushort count = (ushort)list.Length;
                    var reply = new ItemListMessage(ref number, ref list, ref count);
                    Send(conn, reply.GetOpcode(), reply.Write);
                    break;
                }
                case 2013:
                case 2015:
                case 2017:
                    OnRoomRequest(conn, c, type, bytes);
                    break;
                case 2021: {
                    // The room connection may already be gone (then the player has left already).
                    if (c.Login?.Member != null) Leave(c.Login.Member);
                    SimpleRecordBlock[] list = RoomList(c.Login?.LobbyName ?? "", c.Login?.LobbyKind ?? 0);
                    int result = 0;
                    ushort count = (ushort)list.Length;
                    var reply = new BatchRecord(ref result, ref list, ref count);
                    Send(conn, reply.MessageId(), reply.Write);
                    break;
                }
                default:
                    // 2010 (leave lobby), 2031 and anything else: no reply the client expects.
                    break;
            }
        }

        /// <summary>2013 create → 2014, 2015 join-or-create → 2016, 2017 join → 2018.</summary>
        private void OnRoomRequest(IntPtr conn, Conn c, ushort type, byte[] bytes)
        {
            string name = null;
            ComplexRecord spec = null;
            StringWithFlag lobby = null;
            if (type == 2013) {
                var req = new TripleFlagMessage();
                if (!Parse(bytes, req.Read)) return;
                spec = req.Header;
                lobby = req.Body;
            } else if (type == 2015) {
                var req = new FlaggedBodyMessage();
                if (!Parse(bytes, req.Read)) return;
                spec = req.Header;
                lobby = req.Body;
            } else {
                var req = new FlagHeaderMessage();
                if (!Parse(bytes, req.Read)) return;
                name = req.Header.Value;
            }
            name = (spec != null ? spec.Title.Value : name) ?? "";

            int result = 0;
            rooms.TryGetValue(name, out Room room);
            if (c.Login == null) result = -1;
            else if (type == 2013 && room != null) result = -403;
            else if (type == 2017 && room == null) result = -402;
            else if (room == null) room = CreateRoom(name, spec, lobby);
            else if (!room.Open) result = -406;
            else if (room.MaxPlayers != 0 && room.Members.Count(x => x.Login != c.Login) >= room.MaxPlayers) result = -201;

            if (result == 0) c.Login.AskedRoom = room;
            var reply = new NumberedIdMessage { Number = result, Anchor = Anchor(2), Id = result == 0 ? room.Id : 0 };
            // 2014, 2016 and 2018 share one layout (I32 number, HeaderWithId, U64 id).
            Send(conn, (ushort)(type + 1), reply.Write);
        }

        private Room CreateRoom(string name, ComplexRecord spec, StringWithFlag lobby)
        {
            var room = new Room {
                Id = nextRoomId++, Name = name, MaxPlayers = spec.Kind, Visible = spec.Level != 0, Open = spec.Flags != 0,
                LobbyName = lobby.Text.Value ?? "", LobbyKind = lobby.Flag,
            };
            for (int i = 0; i < spec.EntryCount; i++) room.Params.Add(new StringAndBlock(ref spec.Entries[i]));
            for (int i = 0; i < spec.LabelCount; i++) room.LobbyParams.Add(spec.Labels[i].Value);
            rooms[name] = room;
            Say($"room '{name}' created (id {room.Id}, max {room.MaxPlayers}, {(room.Visible ? "visible" : "hidden")}, {(room.Open ? "open" : "closed")})");
            return room;
        }

        private void DropLogin(Login login)
        {
            logins.Remove(login.SessionId);
            if (login.Member != null) Leave(login.Member);
            login.AskedRoom = null;
            Say($"logout: '{login.Name}' (session {login.SessionId})");
        }

        // ------------------------------------------------------------------ room

        private void OnRoomRecord(IntPtr conn, Conn c, ushort type, byte[] bytes)
        {
            switch (type) {
                case 4004: OnRoomLogin(conn, c, bytes); break;
                case 4010: {
                    var req = new AmountRecord();
                    if (!Parse(bytes, req.Read)) return;
                    Member m = c.Member;
                    if (m == null || m.Left || req.Amount != m.Room.Id || !m.Room.Members.Any(x => x.Id == req.Currency)) return;
                    m.Room.HostId = req.Currency;
                    Say($"room '{m.Room.Name}': host is now player {req.Currency} (set by player {m.Id})");
                    int id = req.Currency;
                    var note = new CountRecord(ref id);
                    byte[] payload = Serialize(note.Write);
                    foreach (Member x in m.Room.Members) Write(x.Conn, note.MessageId(), payload);
                    break;
                }
                case 4012: {
                    var packet = new SyncPacket();
                    if (!Parse(bytes, packet.Read)) return;
                    Member m = c.Member;
                    if (m == null || m.Left || packet.Timestamp != m.Room.Id) return;
                    var envelope = new EnvelopePacket(ref packet.Detail);
                    byte[] payload = Serialize(envelope.Write);
                    foreach (Member to in Recipients(m.Room, packet)) Write(to.Conn, envelope.GetTypeId(), payload);
                    break;
                }
                case 4014: {
                    var batch = new SyncPacketBatch();
                    if (!Parse(bytes, batch.Read)) return;
                    Member m = c.Member;
                    if (m == null || m.Left) return;
                    var perRecipient = new List<KeyValuePair<Member, List<byte[]>>>();
                    for (int i = 0; i < batch.PacketCount; i++) {
                        SyncPacket packet = batch.Packets[i];
                        if (packet.Timestamp != m.Room.Id) continue;
                        byte[] detail = packet.Detail.Bytes;
                        foreach (Member to in Recipients(m.Room, packet)) {
                            int at = perRecipient.FindIndex(p => p.Key == to);
                            if (at < 0) perRecipient.Add(new KeyValuePair<Member, List<byte[]>>(to, new List<byte[]> { detail }));
                            else perRecipient[at].Value.Add(detail);
                        }
                        if (packet.Flags == 0) m.Room.Buffered.Add(new Stored { Value = packet.Value, Detail = detail });
                    }
                    foreach (var p in perRecipient) SendEnvelopes(p.Key.Conn, p.Value);
                    break;
                }
                default:
                    break;
            }
        }

        /// <summary>4004 → 4005 to the newcomer, 4007 to the others, then the room's buffered RPCs as 4015.</summary>
        private void OnRoomLogin(IntPtr conn, Conn c, byte[] bytes)
        {
            var req = new ValueRecord();
            if (!Parse(bytes, req.Read)) return;
            if (!logins.TryGetValue(req.Serial, out Login login) || login.Timestamp != req.Value || login.AskedRoom == null) {
                Say($"room login refused (session {req.Serial})");
                var refusal = new LedgerEntry { Result = -1 };
                Send(conn, refusal.MessageId(), refusal.Write);
                return;
            }
            if (c.Member != null) Leave(c.Member);
            if (login.Member != null) Leave(login.Member);

            // The asked room may have been deleted (emptied) since; then a room of that name is
            // used, or the same one is registered again.
            Room room = login.AskedRoom;
            if (rooms.TryGetValue(room.Name, out Room current)) room = current;
            else rooms[room.Name] = room;

            var m = new Member { Id = room.NextPlayerId++, Name = login.Name, Login = login, Conn = conn, Room = room };
            room.Members.Add(m);
            if (room.Members.Count == 1) room.HostId = m.Id;
            c.Member = m;
            login.Member = m;
            login.LobbyName = room.LobbyName;   // 2022 lists the rooms of the lobby the player was in
            login.LobbyKind = room.LobbyKind;
            Say($"'{m.Name}' joined room '{room.Name}' as player {m.Id} ({room.Members.Count} in room, host {room.HostId})");

            RecordBlock block = Block(room);
            int result = 0;
            ulong roomId = room.Id;
            int playerId = m.Id;
            var joined = new LedgerEntry(ref result, ref roomId, ref block, ref playerId);
            Send(conn, joined.MessageId(), joined.Write);

            IntWithString newcomer = Slot(m);
            var notice = new PairRecord(ref block, ref newcomer);
            byte[] payload = Serialize(notice.Write);
            foreach (Member other in room.Members) {
                if (other != m) Write(other.Conn, notice.MessageId(), payload);
            }

            SendEnvelopes(conn, room.Buffered.Select(s => s.Detail).ToList());
        }

        /// <summary>
        /// Removes a member once: 4009 to the remaining members (with the new host), purges its
        /// buffered RPCs, deletes the room when it is empty.
        /// </summary>
        private void Leave(Member m)
        {
            if (m == null || m.Left) return;
            m.Left = true;
            Room room = m.Room;
            room.Members.Remove(m);
            if (m.Login != null && m.Login.Member == m) m.Login.Member = null;
            room.Buffered.RemoveAll(s => s.Value == m.Id);
            Say($"'{m.Name}' (player {m.Id}) left room '{room.Name}' ({room.Members.Count} left)");

            if (room.Members.Count == 0) {
                if (rooms.TryGetValue(room.Name, out Room current) && current == room) rooms.Remove(room.Name);
                room.Buffered.Clear();
                Say($"room '{room.Name}' removed");
                return;
            }
            if (room.HostId == m.Id || !room.Members.Any(x => x.Id == room.HostId)) {
                room.HostId = room.Members.Min(x => x.Id);
                Say($"room '{room.Name}': host is now player {room.HostId}");
            }
            RecordBlock block = Block(room);
            IntWithString who = Slot(m);
            var notice = new LinkedPair(ref block, ref who);
            byte[] payload = Serialize(notice.Write);
            foreach (Member other in room.Members) Write(other.Conn, notice.MessageId(), payload);
        }

        /// <summary>§3.5: Flags 0 → all but player Value (all when Value is 0); Flags 2 → host, or the listed ids.</summary>
        private static List<Member> Recipients(Room room, SyncPacket packet)
        {
            if (packet.Flags == 0) {
                return room.Members.Where(x => packet.Value == 0 || x.Id != packet.Value).ToList();
            }
            if (packet.Flags == 2) {
                if (packet.ItemCount == 0) return room.Members.Where(x => x.Id == room.HostId).ToList();
                var ids = new HashSet<int>(packet.Items.Take(packet.ItemCount));
                return room.Members.Where(x => ids.Contains(x.Id)).ToList();
            }
            return new List<Member>();
        }

        /// <summary>Sends the envelopes as 4015 batches of at most 255.</summary>
        private void SendEnvelopes(IntPtr conn, List<byte[]> details)
        {
            for (int start = 0; start < details.Count; start += 255) {
                EnvelopePacket[] envelopes = details.Skip(start).Take(255).Select(d => {
                    var bytes = new WireBytes(d);
                    return new EnvelopePacket(ref bytes);
                }).ToArray();
                ushort count = (ushort)envelopes.Length;
                var batch = new EnvelopeBatch(ref envelopes, ref count);
                Send(conn, batch.GetTypeId(), batch.Write);
            }
        }

        // ------------------------------------------------------------------ room blocks

        private static IntWithString Slot(Member m)
        {
            var slot = new IntWithString();
            slot.Id = m.Id;
            slot.Label = new WireString(m.Name ?? "");
            return slot;
        }

        /// <summary>Header name, Slots members, Groups params, Tags lobby params.</summary>
        private static RecordBlock Block(Room room)
        {
            var header = new WireString(room.Name);
            byte maxPlayers = room.MaxPlayers, visible = (byte)(room.Visible ? 1 : 0), open = (byte)(room.Open ? 1 : 0);
            int hostId = room.HostId;
            IntWithString[] slots = room.Members.Take(255).Select(Slot).ToArray();
            ushort slotCount = (ushort)slots.Length;
            StringAndBlock[] groups = room.Params.Take(15).ToArray();
            ushort groupCount = (ushort)groups.Length;
            WireString[] tags = room.LobbyParams.Take(15).Select(t => new WireString(t)).ToArray();
            ushort tagCount = (ushort)tags.Length;
            return new RecordBlock(ref header, ref maxPlayers, ref visible, ref open, ref hostId,
                ref slots, ref slotCount, ref groups, ref groupCount, ref tags, ref tagCount);
        }

        private SimpleRecordBlock[] RoomList(string lobbyName, byte lobbyKind)
        {
            return rooms.Values.Where(r => r.Visible && r.LobbyName == lobbyName && r.LobbyKind == lobbyKind).Take(255)
                .Select(r => {
                    RecordBlock b = Block(r);
                    return new SimpleRecordBlock(ref b.Header, ref b.MaxPlayers, ref b.IsVisible, ref b.IsOpen, ref b.HostId,
                        ref b.Slots, ref b.SlotCount, ref b.Groups, ref b.GroupCount);
                }).ToArray();
        }

        private HeaderWithId Anchor(int offset)
        {
            // A wildcard bind address is no address to connect to; loopback is advertised instead.
            string advertised = host == "0.0.0.0" || host == "*" || host == "::" ? "127.0.0.1" : host;
            var anchor = new HeaderWithId();
            anchor.Host = new WireString(advertised);
            anchor.Port = (ushort)(basePort + offset);
            return anchor;
        }

        // ------------------------------------------------------------------ wire helpers

        private static bool Parse(byte[] bytes, WireFn read)
        {
            var buffer = new Buf(bytes.Length > 0 ? bytes.Length : 16);
            try {
                return buffer.Write(bytes, (uint)bytes.Length) && read(ref buffer);
            } finally {
                buffer.Dispose();
            }
        }

        private static byte[] Serialize(WireFn write)
        {
            var buffer = new Buf(1024);
            try {
                return write(ref buffer) ? buffer.GetData() : null;
            } finally {
                buffer.Dispose();
            }
        }

        private void Send(IntPtr conn, ushort type, WireFn write)
        {
            Write(conn, type, Serialize(write));
        }

        private void Write(IntPtr conn, ushort type, byte[] payload)
        {
            if (payload == null) {
                Say($"record {type} could not be serialized; not sent");
                return;
            }
            if (!Mrs.mrs_write_record(conn, Options, type, payload, (uint)payload.Length)) {
                Say($"record {type} ({payload.Length} bytes) not sent: {Mrs.mrs_get_last_error()}");
            }
        }

        private void Say(string line)
        {
            Log?.Invoke(line);
        }
    }
}
