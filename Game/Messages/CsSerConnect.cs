/*
 * Defines three wire messages that write their fields into a Buffer and read them back in the same
 * order, each tagged by a constant id from GetTypeId. SyncPacket holds a fixed header, a counted
 * list of up to 255 ints and a nested WireBytes. EnvelopePacket wraps one WireBytes.
 * SyncPacketBatch holds a count followed by that many SyncPackets. Arrays are preallocated at 255
 * slots so Read fills existing objects in place, and the counted messages return false rather than
 * throw when a count exceeds 255.
 */
using Protocol2;
/*========================================================================================
「 NetworkClasses/CsSerConnect.cs 」
==========================================================================================
    クライアントとサーバ間の接続をコントロールします
========================================================================================*/
namespace Messages
{
using App.Session;
/*****************************************************************************************
    CsConフレーム
*****************************************************************************************/
// ログイン情報送信
internal class SyncPacket
{
        public  ulong                   Timestamp;
        public  byte                    Flags;
        public  int                     Value;
        /// <summary>
        /// Every constructor allocates 255 entries, but only the first ItemCount are meaningful,
        /// and only those are written or read.
        /// </summary>
        public  int[]                   Items;      // 可変要素
        public  ushort                  ItemCount;

        public  WireBytes               Detail;

    public  SyncPacket()
    {
        Timestamp   =   0;
        Flags       =   0;
        Value       =   0;
        Items       =   new int[255];
        ItemCount   =   0;
        Detail      =   new WireBytes();
    }
    public  SyncPacket(ref ulong timestamp, ref byte flags, ref int value, ref int[] items, ref ushort itemCount, ref WireBytes detail)
    {
        // Only the count is bounded here, so items must still hold at least itemCount entries; a
        // count of 0 copies nothing.
        if (itemCount > 255)
        {
            throw new System.ArgumentOutOfRangeException("Managerが多すぎます。(max:MAX_MANAGERS)");
            // 要素数は255を超えてはならない
        }
        Timestamp   =   timestamp;
        Flags       =   flags;
        Value       =   value;
        ItemCount   =   itemCount;

        // The elements are copied one by one into a fresh array, so later edits to the caller's
        // array do not reach this packet.
        Items       =   new int[255];
            for (ushort i = 0; i < ItemCount; i++)
            {
                Items[i]    =   items[i];
            }

        Detail      =   new WireBytes(ref detail);
    }
    public  SyncPacket(ref SyncPacket other)
    {
        if (other.ItemCount > 255)
        {
            throw new System.ArgumentOutOfRangeException("Managerが多すぎます。(max:MAX_MANAGERS)");
            // コンストラクタ先(自身)の要素数は255を超えてはならない
        }
        Timestamp   =   other.Timestamp;
        Flags       =   other.Flags;
        Value       =   other.Value;
        ItemCount   =   other.ItemCount;

        Items       =   new int[255];
            for (ushort i = 0; i < ItemCount; i++)
            {
                Items[i]    =   other.Items[i];
            }

        Detail      =   new WireBytes(ref other.Detail);
    }

    public  ushort  GetTypeId()
    {
        return 4012;
    }

    public  bool    Write(ref Buffer buffer)
    {
        // The count is checked before anything is written, so an oversized count leaves the buffer
        // as it was.
        if (ItemCount > 255)
        {
            return false;
            // 要素数は255を超えてはならない
        }

        // Each step returns false at the first buffer failure. With ItemCount 3 the fixed part is
        // 8+1+4+2 = 15 bytes and the items add 3×4 = 12, so 27 bytes come before Detail.
        if (!buffer.WriteUInt64(Timestamp))     return false;               //  8 bytes
        if (!buffer.WriteUInt8(Flags))          return false;               //  1 bytes
        if (!buffer.WriteInt32(Value))          return false;               //  4 bytes

        // 要素数
        if (!buffer.WriteUInt16(ItemCount))     return false;               //  2 bytes

        // 可変領域開始

        for (ushort i = 0; i < ItemCount; i++)
        {
            if (!buffer.WriteInt32(Items[i]))   return false;               //  4 bytes
        }

        // 可変領域終了
            if (!Detail.Write(ref buffer))      return false;               //  ? bytes

        return true;
    }

    public  bool    Read(ref Buffer buffer)
    {
        // The reads follow Write's order exactly. These calls give no status, so only the count
        // bound and Detail.Read can make Read return false.
        Timestamp   =   buffer.ReadUInt64();        //  8 bytes
        Flags       =   buffer.ReadUInt8();         //  1 bytes
        Value       =   buffer.ReadInt32();         //    4 bytes

		// 要素数
        ItemCount   =   buffer.ReadUInt16();        //    2 bytes

        // The check runs after ItemCount is assigned, so a rejected packet keeps the out-of-range
        // count. It protects the 255 Items slots: a count of 256 returns false before any item is
        // read.
        if (ItemCount > 255)
        {
            return  false;
            // 要素数は255を超えてはならない
        }

        // 可変領域開始

        for (ushort i = 0; i < ItemCount; i++)
        {
            // Items are filled in place. Entries past the new count keep their older values, but
            // Write ignores them.
            Items[i]    =   buffer.ReadInt32();     //    4 bytes
        }

        // 可変領域終了
        if (!Detail.Read(ref buffer))               return  false;          //    ? bytes

        return true;
    }
}

// ログイン結果
internal class EnvelopePacket
{
        /// <summary>
        /// Inner is the whole body of the message: Write and Read hand off to it and add no header
        /// of their own.
        /// </summary>
        public  WireBytes               Inner;

    public  EnvelopePacket()
    {
        Inner   =   new  WireBytes();
    }
    public  EnvelopePacket(ref WireBytes inner)
    {
        Inner   =   new WireBytes(ref inner);
    }
    public  EnvelopePacket(ref EnvelopePacket other)
    {
        Inner   =   new WireBytes(ref other.Inner);
    }

    public  ushort  GetTypeId()
    {
        return 4013;
    }

    public  bool    Write(ref Buffer buffer)
    {
        // 可変領域開始
        if (!Inner.Write(ref buffer))       return  false;
        //  ? bytes
        return true;
    }

    public  bool    Read(ref Buffer buffer)
    {
        // 可変領域開始
        if (!Inner.Read(ref buffer))        return  false;
        //  ? bytes

        return true;
    }
}

// Mnager初期化済み通知
internal class SyncPacketBatch
{
        public          SyncPacket[]            Packets;
        public          ushort                  PacketCount;

    public  SyncPacketBatch()
    {
        // This preallocates 255 SyncPackets, each with its own 255-int Items array (65,025 ints in
        // all), so Read can decode into existing slots.
        Packets             =   new SyncPacket[255];
            for (ushort i = 0; i < 255; i++)
            {
                Packets[i]  =   new SyncPacket();
            }

        PacketCount         =   0;
    }
    public  SyncPacketBatch(SyncPacket[] packets, ushort packetCount)
    {
        if (packetCount > 255)
        {
            throw new System.ArgumentOutOfRangeException("Errorが多すぎます。(max:MAX_INITIALIZED)");
            // 初期化情報数は255を超えてはならない
        }
        PacketCount     =   packetCount;

        Packets         =   new SyncPacket[255];
            for (ushort i = 0; i < 255; i++)
            {
                // Slots below PacketCount are built by SyncPacket's copying constructor, which
                // checks its own item bound, and the rest are empty, so no slot is null. packets
                // must hold at least packetCount entries.
                Packets[i]  =   (i < PacketCount) ? new SyncPacket(ref packets[i]) : new SyncPacket();
            }
    }
    public  SyncPacketBatch(ref SyncPacketBatch other)
    {
        if (other.PacketCount > 255)
        {
            throw new System.ArgumentOutOfRangeException("Errorが多すぎます。(max:MSN_LOGIN_INITIALIZED)");
            // コンストラクタ先(自身)の初期化情報数は255を超えてはならない
        }
        PacketCount     =   other.PacketCount;

        Packets         =   new SyncPacket[255];
            for (ushort i = 0; i < 255; i++)
            {
                Packets[i]  =   (i < PacketCount) ? new SyncPacket(ref other.Packets[i]) : new SyncPacket();
            }
    }

    public  ushort  GetTypeId()
    {
        return 4014;
    }

    public  bool    Write(ref Buffer buffer)
    {
        if (PacketCount > 255)
        {
            return false;
            // 総初期化情報数は255を超えてはならない
        }

        // The wire form is a 2-byte count, then each packet back to back with no per-packet
        // length, so each packet must be parsed fully to reach the next one.
        if (!buffer.WriteUInt16(PacketCount))       return  false;      //     2 bytes

        for (ushort i = 0; i < PacketCount; i++)
        {
            if (!Packets[i].Write(ref buffer))      return  false;      //     ? bytes × 初期化済み管理数
        }
        return  true;
    }

    public  bool    Read(ref Buffer buffer)
    {
        // As in SyncPacket.Read, the count is stored before the bound check. A failure at packet i
        // leaves the packets before i already overwritten.
        PacketCount     =   buffer.ReadUInt16();                        //     2 bytes

        if (PacketCount > 255)
        {
            return  false;
            // 総初期化情報数は255を超えてはならない
        }

        for (ushort i = 0; i < PacketCount; i++)
        {
            if (!Packets[i].Read(ref buffer))       return  false;      //     ? bytes × 初期化済み管理数
        }

        return true;
    }
}}
