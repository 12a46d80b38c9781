/*
 * Defines an envelope batch and three more wire messages that follow the same pattern: each writes
 * its fields into a Buffer in a fixed order, reads them back in that order, and reports a constant
 * id from GetTypeId. EnvelopeBatch is a 2-byte count followed by up to 255 EnvelopePackets, all
 * preallocated so Read decodes in place. CompositeMessage sends a string and two byte blocks,
 * CounterPacket a single int, and WrappedPacket one WireBytes. The copying constructors create new
 * inner objects for each field.
 */
using Protocol2;
using Messages;
/*========================================================================================
「 NetworkClasses/CsSerMqo.cs 」
==========================================================================================
    クライアントとサーバ間の処理要求をコントロールします
========================================================================================*/
namespace Protocol.Messages
{
using App.Session;
/*****************************************************************************************
    CsMqoフレーム
*****************************************************************************************/
// リストへのオブジェクト初期配置情報送信
internal class EnvelopeBatch
{
        public          EnvelopePacket[]        Envelopes;
        public          ushort                  EnvelopeCount;

    public  EnvelopeBatch()
    {
        // All 255 slots exist from construction, so Read never meets a null envelope and never
        // allocates. Write and Read only touch the first EnvelopeCount.
        Envelopes           =   new EnvelopePacket[255];
            for (ushort i = 0; i < 255; i++)
            {
                Envelopes[i]    =   new EnvelopePacket();
            }

        EnvelopeCount       =   0;
    }
    public  EnvelopeBatch(ref EnvelopePacket[] envelopes, ref ushort envelopeCount)
    {
        // Counts above 255 are rejected before any field is set. envelopes must hold at least
        // envelopeCount entries, since the copy loop indexes by the count, not by the array
        // length.
        if (envelopeCount > 255)
        {
            throw new System.ArgumentOutOfRangeException("Errorが多すぎます。(max:MAX_OBJECT_INFO)");
            // 総オブジェクト初期配置情報数は最大255を超えてはならない
        }
        EnvelopeCount       =   envelopeCount;

        Envelopes           =   new EnvelopePacket[255];
            for (ushort i = 0; i < 255; i++)
            {
                // Slots past the count get empty envelopes. For example, a count of 2 copies
                // envelopes[0] and [1] and creates 253 fresh ones.
                Envelopes[i]    =   (i < EnvelopeCount) ? new EnvelopePacket(ref envelopes[i]) : new EnvelopePacket();
            }
    }
    public  EnvelopeBatch(ref EnvelopeBatch other)
    {
        if (other.EnvelopeCount > 255)
        {
            throw new System.ArgumentOutOfRangeException("Errorが多すぎます。(max:MAX_OBJECT_INFO)");
            // コンストラクタ先(自身)の総オブジェクト初期配置情報数は最大255を超えてはならない
        }
        EnvelopeCount       =   other.EnvelopeCount;

        Envelopes           =   new EnvelopePacket[255];
            for (ushort i = 0; i < 255; i++)
            {
                Envelopes[i]    =   (i < EnvelopeCount) ? new EnvelopePacket(ref other.Envelopes[i]) : new EnvelopePacket();
            }
    }

    public  ushort  GetTypeId()
    {
        return 4015;
    }

    public  bool    Write(ref Buffer buffer)
    {
        if (EnvelopeCount > 255)
        {
            return false;
            // 総オブジェクト初期配置情報数は最大255を超えてはならない
        }

        // The wire form is a 2-byte count, then each envelope's bytes back to back with no
        // per-envelope length, so each Inner.Read has to consume exactly its own bytes for the
        // next one to line up.
        if (!buffer.WriteUInt16(EnvelopeCount))     return  false;      //  2 bytes

        for (ushort i = 0; i < EnvelopeCount; i++)
        {
            if (!Envelopes[i].Write(ref buffer))    return  false;      //  ? bytes × オブジェクト初期配置情報数
        }

        return true;
    }

    public  bool    Read(ref Buffer buffer)
    {
        // The count is stored before it is checked, so a rejected message keeps the out-of-range
        // value. A failure at envelope i leaves the envelopes before i already overwritten.
        EnvelopeCount       =   buffer.ReadUInt16();                    //  2 bytes

        if (EnvelopeCount > 255)
        {
            return  false;
            // 総オブジェクト初期配置情報数は最大255を超えてはならない
        }

        for (ushort i = 0; i < EnvelopeCount; i++)
        {
            if (!Envelopes[i].Read(ref buffer))     return  false;      //  ? bytes × オブジェクト初期配置情報数
        }

        return true;
    }
}

// オブジェクト配置情報送信
internal class CompositeMessage
{
        // 配置オブジェクト情報
        public  WireString              PrefabName;
	    // 配置位置
        public  WireByteBlock           Position;
        // 配置方向
        public  WireByteBlock           Rotation;

    public  CompositeMessage()
    {
        PrefabName = new WireString();
        Position = new WireByteBlock();
        Rotation = new WireByteBlock();
    }
    public  CompositeMessage(ref WireString prefabName, ref WireByteBlock position, ref WireByteBlock rotation)
    {
        // Each field is a new wrapper object built from its argument rather than the caller's
        // instance itself.
        PrefabName = new WireString(ref prefabName);
        Position = new WireByteBlock(ref position);
        Rotation = new WireByteBlock(ref rotation);
    }
    public  CompositeMessage(ref CompositeMessage other)
    {
        PrefabName = new WireString(ref other.PrefabName);
        Position = new WireByteBlock(ref other.Position);
        Rotation = new WireByteBlock(ref other.Rotation);
    }

    public  ushort  GetTypeId()
    {
        return 4017;
    }

    /// <summary>
    /// The wire order is PrefabName, Position, Rotation. Read must keep the same sequence, or the
    /// fields decode from the wrong bytes.
    /// </summary>
    public  bool    Write(ref Buffer buffer)
    {
        // 配置オブジェクト情報
        if (!PrefabName.Write(ref buffer))  return  false;          // ? bytes
        // 配置位置
        if (!Position.Write(ref buffer))    return  false;          // ? bytes
        // 配置方向
        if (!Rotation.Write(ref buffer))    return  false;          // ? bytes

        return  true;
    }

    /// <summary>
    /// Read stops at the first failing field, and the fields read before it already hold the new
    /// data.
    /// </summary>
    public  bool    Read(ref Buffer buffer)
    {
        // 配置オブジェクト情報
        if (!PrefabName.Read(ref buffer))   return  false;          // ? bytes
        // 配置位置
        if (!Position.Read(ref buffer))     return  false;          // ? bytes
        // 配置方向
        if (!Rotation.Read(ref buffer))     return  false;          // ? bytes

        return  true;
    }
}

// オブジェクト初期化完了報告
internal class CounterPacket
{
        public  int                     Counter;

    public  CounterPacket()
    {
        Counter         =   0;
    }
    public  CounterPacket(int counter)
    {
        Counter         =   counter;
    }
    public  CounterPacket(ref CounterPacket other)
    {
        Counter         =   other.Counter;
    }

    public  ushort  GetTypeId()
    {
        return 4018;
    }

    public  bool    Write(ref Buffer buffer)
    {
        // The body is a single Int32, 4 bytes, with no header.
        if (!buffer.WriteInt32(Counter))    return  false;          //  4 bytes

        return  true;       
    }

    public  bool    Read(ref Buffer buffer)
    {
        // ReadInt32 gives no status, so this Read returns true unconditionally and takes the value
        // as it comes.
        Counter         =   buffer.ReadInt32();                     //  4 bytes

        return true;
    }
}

// オブジェクト永続化状態のクライアントへの情報送信(クライアントプロバイダからの受信用)
// クライアントは受け取った情報を、必要に応じしてリレーサーバに送る。
internal class WrappedPacket
{
        /// <summary>
        /// The payload is the whole message. Write and Read hand off to it and add no header, as
        /// EnvelopePacket does.
        /// </summary>
        public  WireBytes               Payload;

    public  WrappedPacket()
    {
        Payload                         =   new WireBytes();
    }
    public  WrappedPacket(ref WireBytes payload)
    {
        Payload                         =   new WireBytes(ref payload);
    }
    public  WrappedPacket(ref WrappedPacket other)
    {
        Payload                         =   new WireBytes(ref other.Payload);
    }

    public  ushort  GetTypeId()
    {
        return 4019;
    }

    public  bool    Write(ref Buffer buffer)
    {
        // 可変領域開始
        if (!Payload.Write(ref buffer))     return  false;          // ? bytes
        
        return  true;
    }

    public  bool    Read(ref Buffer buffer)
    {
        // 可変領域開始
        if (!Payload.Read(ref buffer))      return  false;          // ? bytes
        
        return true;
    }
}}
