/*
 * Converts boxed .NET and Unity values to and from tagged wire blocks, each holding a DataType tag
 * byte and a byte payload. ToWireValues walks an object array. It handles null and generic
 * Dictionary values first, then picks a writer from the writers table by exact runtime type, and
 * that writer sets the tag and fills the payload. Object arrays and vectors recurse back into
 * ToWireValues. FromWireValues switches on each tag to rebuild the value, recursing for nested
 * object arrays and vector components. Array payloads start with a four-byte element count, which
 * IsCountInPayload bounds on decode before anything of that size is allocated.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Collections;
using System.Runtime.InteropServices;
using PelnoTia;
using UnityEngine;
using mrs;
using Buffer = Protocol2.Buffer;

#pragma warning disable 414
namespace App.Session
{
	internal class ValueSerializer
	{
		/// <summary>
		/// Does nothing: all encoding and decoding goes through static members, so no instance is
		/// needed to use them.
		/// </summary>
		public ValueSerializer()
		{
		}

		/// <summary>
		/// Encodes true as a single byte 1 and false as 0; on decode any nonzero first byte counts
		/// as true.
		/// </summary>
		static void WriteBool(object obj, ref WireByteBlock block)
		{
			block.Tag = (byte)DataType.Bool;
			block.Payload = new WireBytes( 
				new byte[]{
					(byte)((bool)obj? 1:0)
				});
		}

		/// <summary>
		/// The cast keeps the bit pattern, so -1 goes on the wire as 255 and is cast back to sbyte
		/// on decode.
		/// </summary>
		static void WriteSByte(object obj, ref WireByteBlock block)
		{
			block.Tag = (byte)DataType.SByte;
			block.Payload = new WireBytes( 
				new byte[]{
					(byte)((sbyte)obj)
				});
		}

		/// <summary>
		/// BitConverter gives two bytes for a char in the machine's byte order. The decoder also
		/// accepts a one-byte payload and widens that byte to a char.
		/// </summary>
		static void WriteChar(object obj, ref WireByteBlock block)
		{
			block.Tag = (byte)DataType.Char;
			block.Payload = new WireBytes(BitConverter.GetBytes((Char)obj));
		}

		/// <summary>
		/// The fixed-width writers take their bytes from BitConverter, whose byte order follows the
		/// running machine. The decode side reads them at offset 0 through FastConverter.
		/// </summary>
		static void WriteInt16(object obj, ref WireByteBlock block)
		{
			block.Tag = (byte)DataType.Int16;
			block.Payload = new WireBytes(BitConverter.GetBytes((Int16)obj));
		}

		static void WriteInt32(object obj, ref WireByteBlock block)
		{
			block.Tag = (byte)DataType.Int32;
			block.Payload = new WireBytes(BitConverter.GetBytes((Int32)obj));
		}

		static void WriteInt64(object obj, ref WireByteBlock block)
		{
			block.Tag = (byte)DataType.Int64;
			block.Payload = new WireBytes(BitConverter.GetBytes((Int64)obj));
		}

		static void WriteByte(object obj, ref WireByteBlock block)
		{
			block.Tag = (byte)DataType.Byte;
			block.Payload = new WireBytes( 
				new byte[]{
					(byte)obj
				});
		}

		static void WriteUInt16(object obj, ref WireByteBlock block)
		{
			block.Tag = (byte)DataType.UInt16;
			block.Payload = new WireBytes(BitConverter.GetBytes((UInt16)obj));
		}

		static void WriteUInt32(object obj, ref WireByteBlock block)
		{
			block.Tag = (byte)DataType.UInt32;
			block.Payload = new WireBytes(BitConverter.GetBytes((UInt32)obj));
		}

		static void WriteUInt64(object obj, ref WireByteBlock block)
		{
			block.Tag = (byte)DataType.UInt64;
			// (ulong) is the same type as UInt64, so this unboxes the type registered for this
			// writer.
			block.Payload = new WireBytes(BitConverter.GetBytes((ulong)obj));
		}

		static void WriteSingle(object obj, ref WireByteBlock block)
		{
			block.Tag = (byte)DataType.Single;
			block.Payload = new WireBytes(BitConverter.GetBytes((float)obj));
		}

		static void WriteDouble(object obj, ref WireByteBlock block)
		{
			block.Tag = (byte)DataType.Double;
			block.Payload = new WireBytes(BitConverter.GetBytes((double)obj));
		}

		/// <summary>
		/// The payload is the raw UTF-8 bytes with no length prefix, so the block's own payload
		/// length bounds the string. An empty string gives an empty payload. A null never gets
		/// here, because ToWireValues sends null to the Null tag before any writer lookup.
		/// </summary>
		static void WriteString(object obj, ref WireByteBlock block)
		{
			block.Tag = (byte)DataType.String;
			block.Payload = new WireBytes( 
				Encoding.UTF8.GetBytes((string)obj));
		}

		/// <summary>
		/// HashtableCodec builds the body; the tag lets FromWireValues route the bytes back to
		/// HashtableCodec.Deserialize.
		/// </summary>
		static void WriteHashtable(object obj, ref WireByteBlock block)
		{
			block.Tag = (byte)DataType.Hashtable;
			block.Payload = new WireBytes(HashtableCodec.Serialize((System.Collections.Hashtable)obj));
		}

		/// <summary>
		/// Turns each element into its own tagged block through ToWireValues, then writes a
		/// four-byte count followed by every block in order, so the payload nests the full block
		/// format. For { 1, "a" } that is the count 2, then an Int32 block, then a String block.
		/// </summary>
		static void WriteObjectArray(object obj, ref WireByteBlock block)
		{
			block.Tag = (byte)DataType.ObjectArray;
			object[] value = (object[])obj;

			// A nested object[] element comes back into this method through ToWireValues, so the
			// recursion depth follows how deeply the input is nested.
			WireByteBlock[] blocks = ToWireValues(ref value);
			using (var buffer = new Buffer(1024)) {
				// If any write fails, the method returns early with the tag already set and no
				// payload assigned by this call.
				if (!buffer.WriteInt32(blocks.Length))
					return;

				// A using variable cannot be passed by ref, so Write gets a local alias of the
				// buffer instead.
				var writer = buffer;
				for (int i = 0; i < blocks.Length; ++i) {
					if (!blocks[i].Write(ref writer))
						return;
				}

				// The written bytes are copied out through unmanaged memory of exactly the written
				// length. That memory is freed after the attempt whether or not GetData succeeded,
				// and the payload is set only when it did.
				int length = (int)buffer.GetDataLen();
				IntPtr data = Marshal.AllocHGlobal(length);
				if (buffer.GetData(data, length))
					block.Payload = new WireBytes(data, length);

				Marshal.FreeHGlobal(data);
			}
		}

		/// <summary>
		/// The layout is a four-byte count, then one byte per element (0 or 1), so three elements
		/// take 4 + 3 = 7 bytes.
		/// </summary>
		static void WriteBoolArray(object obj, ref WireByteBlock block)
		{
			block.Tag = (byte)DataType.BoolArray;
			using (var buffer = new Buffer(1024)) {
				if (!buffer.WriteInt32( ((bool[])obj).Length ))
					return;

				foreach (bool item in ((bool[])obj)) {
					if (!buffer.WriteInt8((sbyte)(item?1:0)))
						return;
				}

				int length = (int)buffer.GetDataLen();
				IntPtr data = Marshal.AllocHGlobal(length);
				if (buffer.GetData(data, length))
					block.Payload = new WireBytes(data, length);

				Marshal.FreeHGlobal(data);
			}
		}

		/// <summary>
		/// Each sbyte goes in as a one-byte array holding its bit pattern, which gives the same
		/// count-then-bytes layout as WriteByteArray.
		/// </summary>
		static void WriteSByteArray(object obj, ref WireByteBlock block)
		{
			block.Tag = (byte)DataType.SByteArray;
			using (var buffer = new Buffer(1024)) {
				if (!buffer.WriteInt32( ((sbyte[])obj).Length ))
					return;

				foreach (sbyte item in ((sbyte[])obj)) {
					byte[] bytes = {(byte)item};
					if (!buffer.Write(bytes, (uint)bytes.Length))
						return;
				}

				int length = (int)buffer.GetDataLen();
				IntPtr data = Marshal.AllocHGlobal(length);
				if (buffer.GetData(data, length))
					block.Payload = new WireBytes(data, length);

				Marshal.FreeHGlobal(data);
			}
		}

		/// <summary>
		/// Int16 elements take two bytes each after the count, so five elements make 4 + 10 = 14
		/// bytes. The decoder checks the count with element size 2 to match.
		/// </summary>
		static void WriteInt16Array(object obj, ref WireByteBlock block)
		{
			block.Tag = (byte)DataType.Int16Array;
			using (var buffer = new Buffer(1024)) {
				if (!buffer.WriteInt32( ((short[])obj).Length ))
					return;

				foreach (short item in ((short[])obj)) {
					byte[] bytes = BitConverter.GetBytes(item);
					if (!buffer.Write(bytes, (uint)bytes.Length))
						return;
				}

				int length = (int)buffer.GetDataLen();
				IntPtr data = Marshal.AllocHGlobal(length);
				if (buffer.GetData(data, length))
					block.Payload = new WireBytes(data, length);

				Marshal.FreeHGlobal(data);
			}
		}

		/// <summary>
		/// Same count-then-elements layout, with four bytes per Int32.
		/// </summary>
		static void WriteInt32Array(object obj, ref WireByteBlock block)
		{
			block.Tag = (byte)DataType.Int32Array;
			using (var buffer = new Buffer(1024)) {
				if (!buffer.WriteInt32( ((int[])obj).Length ))
					return;

				foreach (int item in ((int[])obj)) {
					byte[] bytes = BitConverter.GetBytes(item);
					if (!buffer.Write(bytes, (uint)bytes.Length))
						return;
				}

				int length = (int)buffer.GetDataLen();
				IntPtr data = Marshal.AllocHGlobal(length);
				if (buffer.GetData(data, length))
					block.Payload = new WireBytes(data, length);

				Marshal.FreeHGlobal(data);
			}
		}

		static void WriteInt64Array(object obj, ref WireByteBlock block)
		{
			block.Tag = (byte)DataType.Int64Array;
			using (var buffer = new Buffer(1024)) {
				if (!buffer.WriteInt32( ((Int64[])obj).Length ))
					return;

				foreach (Int64 item in ((Int64[])obj)) {
					byte[] bytes = BitConverter.GetBytes(item);
					if (!buffer.Write(bytes, (uint)bytes.Length))
						return;
				}

				int length = (int)buffer.GetDataLen();
				IntPtr data = Marshal.AllocHGlobal(length);
				if (buffer.GetData(data, length))
					block.Payload = new WireBytes(data, length);

				Marshal.FreeHGlobal(data);
			}
		}

		/// <summary>
		/// Each byte goes in through its own WriteUInt8 call, one buffer write per element, giving
		/// the count-then-bytes layout.
		/// </summary>
		static void WriteByteArray(object obj, ref WireByteBlock block)
		{
			block.Tag = (byte)DataType.ByteArray;
			using (var buffer = new Buffer(1024)) {
				if (!buffer.WriteInt32( ((Byte[])obj).Length ))
					return;

				foreach (Byte item in ((Byte[])obj)) {
					if (!buffer.WriteUInt8(item))
						return;
				}

				int length = (int)buffer.GetDataLen();
				IntPtr data = Marshal.AllocHGlobal(length);
				if (buffer.GetData(data, length))
					block.Payload = new WireBytes(data, length);

				Marshal.FreeHGlobal(data);
			}
		}


		static void WriteUInt16Array(object obj, ref WireByteBlock block)
		{
			block.Tag = (byte)DataType.UInt16Array;
			using (var buffer = new Buffer(1024)) {
				if (!buffer.WriteInt32( ((UInt16[])obj).Length ))
					return;

				foreach (UInt16 item in ((UInt16[])obj)) {
					byte[] bytes = BitConverter.GetBytes(item);
					if (!buffer.Write(bytes, (uint)bytes.Length))
						return;
				}

				int length = (int)buffer.GetDataLen();
				IntPtr data = Marshal.AllocHGlobal(length);
				if (buffer.GetData(data, length))
					block.Payload = new WireBytes(data, length);

				Marshal.FreeHGlobal(data);
			}
		}



		static void WriteUInt32Array(object obj, ref WireByteBlock block)
		{
			block.Tag = (byte)DataType.UInt32Array;
			using (var buffer = new Buffer(1024)) {
				if (!buffer.WriteInt32( ((UInt32[])obj).Length ))
					return;

				foreach (UInt32 item in ((UInt32[])obj)) {
					byte[] bytes = BitConverter.GetBytes(item);
					if (!buffer.Write(bytes, (uint)bytes.Length))
						return;
				}

				int length = (int)buffer.GetDataLen();
				IntPtr data = Marshal.AllocHGlobal(length);
				if (buffer.GetData(data, length))
					block.Payload = new WireBytes(data, length);

				Marshal.FreeHGlobal(data);
			}
		}




		/// <summary>
		/// The cast is to ulong, the same type as the UInt64[] key in the writers table.
		/// </summary>
		static void WriteUInt64Array(object obj, ref WireByteBlock block)
		{
			block.Tag = (byte)DataType.UInt64Array;
			using (var buffer = new Buffer(1024)) {
				if (!buffer.WriteInt32( ((ulong[])obj).Length ))
					return;

				foreach (ulong item in ((ulong[])obj)) {
					byte[] bytes = BitConverter.GetBytes(item);
					if (!buffer.Write(bytes, (uint)bytes.Length))
						return;
				}

				int length = (int)buffer.GetDataLen();
				IntPtr data = Marshal.AllocHGlobal(length);
				if (buffer.GetData(data, length))
					block.Payload = new WireBytes(data, length);

				Marshal.FreeHGlobal(data);
			}
		}



		/// <summary>
		/// Floats go in as raw four-byte BitConverter images. The decoder reads them back four
		/// bytes at a time with BitConverter.ToSingle, so both sides use the machine's byte order.
		/// </summary>
		static void WriteSingleArray(object obj, ref WireByteBlock block)
		{
			block.Tag = (byte)DataType.SingleArray;
			using (var buffer = new Buffer(1024)) {
				if (!buffer.WriteInt32( ((float[])obj).Length ))
					return;

				foreach (float item in ((float[])obj)) {
					byte[] bytes = BitConverter.GetBytes(item);
					if (!buffer.Write(bytes, (uint)bytes.Length))
						return;
				}

				int length = (int)buffer.GetDataLen();
				IntPtr data = Marshal.AllocHGlobal(length);
				if (buffer.GetData(data, length))
					block.Payload = new WireBytes(data, length);

				Marshal.FreeHGlobal(data);
			}
		}



		static void WriteDoubleArray(object obj, ref WireByteBlock block)
		{
			block.Tag = (byte)DataType.DoubleArray;
			using (var buffer = new Buffer(1024)) {
				if (!buffer.WriteInt32( ((double[])obj).Length ))
					return;

				foreach (double item in ((double[])obj)) {
					byte[] bytes = BitConverter.GetBytes(item);
					if (!buffer.Write(bytes, (uint)bytes.Length))
						return;
				}

				int length = (int)buffer.GetDataLen();
				IntPtr data = Marshal.AllocHGlobal(length);
				if (buffer.GetData(data, length))
					block.Payload = new WireBytes(data, length);

				Marshal.FreeHGlobal(data);
			}
		}



		/// <summary>
		/// Each string gets its own four-byte UTF-8 length ahead of its bytes. For example, { "ab",
		/// "é" } becomes 4 + (4 + 2) + (4 + 2) = 16 bytes, since "é" takes two UTF-8 bytes. A null
		/// element is not mapped here, and Encoding.UTF8.GetBytes throws on a null string.
		/// </summary>
		static void WriteStringArray(object obj, ref WireByteBlock block)
		{
			block.Tag = (byte)DataType.StringArray;
			using (var buffer = new Buffer(1024)) {
				if (!buffer.WriteInt32( ((string[])obj).Length ))
					return;

				foreach (string item in ((string[])obj)) {
					byte[] bytes = Encoding.UTF8.GetBytes(item);
					if (!buffer.WriteInt32(bytes.Length))
						return;
					if (!buffer.Write(bytes, (uint)bytes.Length))
						return;
				}

				int length = (int)buffer.GetDataLen();
				IntPtr data = Marshal.AllocHGlobal(length);
				if (buffer.GetData(data, length))
					block.Payload = new WireBytes(data, length);

				Marshal.FreeHGlobal(data);
			}
		}
	


		/// <summary>
		/// Each component is boxed as a float and sent through ToWireValues. The payload is
		/// therefore two complete Single blocks, each with its own tag, not two bare floats, and
		/// the decoder expects exactly that many blocks.
		/// </summary>
		static void WriteVector2(object obj, ref WireByteBlock block)
		{
			block.Tag = (byte)DataType.Vector2;

			Vector2 value = (Vector2)obj;
			using (var buffer = new Buffer(1024))
			{
				object[] components = { value.x, value.y };
				WireByteBlock[] blocks = ToWireValues(ref components);

				var writer = buffer;
				if (!blocks[ 0 ].Write(ref writer))
					return;
				if (!blocks[ 1 ].Write(ref writer))
					return;

				// Unlike the array writers, this takes the payload straight from buffer.GetData()
				// with no unmanaged copy.
				block.Payload = new WireBytes(buffer.GetData());
			}
		}
		
		/// <summary>
		/// Three Single blocks in x, y, z order; FromWireValues reads them back in the same order.
		/// </summary>
		static void WriteVector3(object obj, ref WireByteBlock block)
		{
			block.Tag = (byte)DataType.Vector3;

			Vector3 value = (Vector3)obj;
			using (var buffer = new Buffer(1024))
			{
				object[] components = { value.x, value.y, value.z };
				WireByteBlock[] blocks = ToWireValues(ref components);

				var writer = buffer;
				if (!blocks[ 0 ].Write(ref writer))
					return;
				if (!blocks[ 1 ].Write(ref writer))
					return;
				if( !blocks[2].Write(ref writer))
					return;

				block.Payload = new WireBytes(buffer.GetData());
			}
		}
		
		/// <summary>
		/// Four Single blocks in x, y, z, w order, decoded in that same order.
		/// </summary>
		static void WriteVector4(object obj, ref WireByteBlock block)
		{
			block.Tag = (byte)DataType.Vector4;

			Vector4 value = (Vector4)obj;
			using (var buffer = new Buffer(1024))
			{
				object[] components = { value.x, value.y, value.z, value.w };
				WireByteBlock[] blocks = ToWireValues(ref components);

				var writer = buffer;
				if (!blocks[ 0 ].Write(ref writer))
					return;
				if (!blocks[ 1 ].Write(ref writer))
					return;
				if (!blocks[2].Write(ref writer))
					return;
				if (!blocks[3].Write(ref writer))
					return;

				block.Payload = new WireBytes(buffer.GetData());
			}
		}
		
		/// <summary>
		/// Written in x, y, z, w order, which matches the argument order of the Quaternion
		/// constructor used on decode.
		/// </summary>
		static void WriteQuaternion(object obj, ref WireByteBlock block)
		{
			block.Tag = (byte)DataType.Quaternion;

			Quaternion value = (Quaternion)obj;
			using (var buffer = new Buffer(1024))
			{
				object[] components = { value.x, value.y, value.z,value.w };
				WireByteBlock[] blocks = ToWireValues(ref components);

				var writer = buffer;
				if (!blocks[0].Write(ref writer))
					return;
				if (!blocks[1].Write(ref writer))
					return;
				if (!blocks[2].Write(ref writer))
					return;
				if (!blocks[3].Write(ref writer))
					return;

				block.Payload = new WireBytes(buffer.GetData());
			}
		}

		/// <summary>
		/// Only the player's ID goes on the wire. Decoding resolves the player again through
		/// NormerelPlayer.Find with that ID, so the result is whatever that lookup returns when
		/// decoding runs.
		/// </summary>
		static void WritePlayer(object obj, ref WireByteBlock block)
		{
			block.Tag = (byte)DataType.Player;

			var value = (PelnoTia.NormerelPlayer)obj;
			// The payload size follows the declared type of ID through BitConverter, while the
			// decoder reads the first four bytes as an Int32.
			block.Payload = new WireBytes(BitConverter.GetBytes(value.ID));
		}
		/// <summary>
		/// Signature shared by every writer: the boxed value, plus the block to fill, passed by ref
		/// so the writer sets Tag and Payload on the caller's block.
		/// </summary>
		delegate void WriteAction(object value, ref WireByteBlock block);

		/// <summary>
		/// Lookup is by exact runtime type, so a subclass or any type not listed has no entry, and
		/// the indexer in ToWireValues throws KeyNotFoundException for it. A new wire type needs an
		/// entry here and a matching case in FromWireValues.
		/// </summary>
		static readonly Dictionary<Type, WriteAction>
			writers = new Dictionary<Type, WriteAction>
			{
				{ typeof(bool), WriteBool },
				{ typeof(sbyte), WriteSByte },
				{ typeof(Char), WriteChar },
				{ typeof(Int16), WriteInt16 },
				{ typeof(Int32), WriteInt32 },
				{ typeof(Int64), WriteInt64 },
				{ typeof(byte), WriteByte },
				{ typeof(UInt16), WriteUInt16 },
				{ typeof(UInt32), WriteUInt32 },
				{ typeof(UInt64), WriteUInt64 },
				{ typeof(float), WriteSingle },
				{ typeof(double), WriteDouble },
				{ typeof(string), WriteString },
				{ typeof(Hashtable), WriteHashtable },
				{ typeof(object[]), WriteObjectArray },
				{ typeof(bool[]), WriteBoolArray },
				{ typeof(sbyte[]), WriteSByteArray },
				{ typeof(Int16[]), WriteInt16Array },
				{ typeof(int[]), WriteInt32Array },
				{ typeof(Int64[]), WriteInt64Array },
				{ typeof(byte[]), WriteByteArray },
				{ typeof(UInt16[]), WriteUInt16Array },
				{ typeof(UInt32[]), WriteUInt32Array },
				{ typeof(UInt64[]), WriteUInt64Array },
				{ typeof(Single[]), WriteSingleArray },
				{ typeof(double[]), WriteDoubleArray },
				{ typeof(string[]), WriteStringArray },
				{ typeof(Vector2), WriteVector2 },
				{ typeof(Vector3), WriteVector3 },
				{ typeof(Vector4), WriteVector4 },
				{ typeof(Quaternion), WriteQuaternion },
				{ typeof(PelnoTia.NormerelPlayer), WritePlayer },
			};
		/// <summary>
		/// Produces one block per input element in the same order, so the results line up by index
		/// with the input. The array is only read, but the ref means callers must pass an
		/// assignable variable.
		/// </summary>
		public static WireByteBlock[] ToWireValues(ref object[] value)
		{
			WireByteBlock[] blocks = new WireByteBlock[value.Length];

			int index = 0;
			foreach (object item in value)
			{
				WireByteBlock block = new WireByteBlock();

				// Null must be checked first because item.GetType() below would throw on it. It
				// becomes a Null tag with an empty payload.
				if (item == null)
				{
					block.Tag = (byte)DataType.Null;
					block.Payload = new WireBytes();
				} else
				if (item.GetType().IsGenericType &&
				    item.GetType().GetGenericTypeDefinition().Equals(typeof(Dictionary<,>).GetGenericTypeDefinition()) )
				{
					// Any closed Dictionary<K,V> passes the generic-definition test whatever its
					// key and value types, so dictionaries need no entry in writers. The concrete
					// type and the contents both go to DictionaryCodec.
					block.Tag = (byte)DataType.Dictionary;
					block.Payload = new WireBytes(DictionaryCodec.SerializeDictionary(item.GetType(), (IDictionary)item));
				}
				else
				{
					// For an unlisted type the indexer throws KeyNotFoundException, which ends the
					// whole conversion with no partial result.
					writers[item.GetType()].Invoke(item, ref block);
				}
				blocks[index++] = block;
			}

			return blocks;
		}

		/// <summary>
		/// Returns true when count is non-negative and that many elements of elementSize bytes
		/// would fit in the whole payload. The limit uses integer division over the full payload,
		/// including its four-byte count prefix: a 12-byte payload with element size 4 allows
		/// counts up to 3. Negative or huge counts are turned away before arrays of that size are
		/// created.
		/// </summary>
		private static bool IsCountInPayload(int count, int elementSize, byte[] payload)
		{
			return count >= 0 && payload != null && count <= payload.Length / elementSize;
		}

		/// <summary>
		/// Rebuilds one object per block, in order. If any array or vector case fails, the whole
		/// call returns an empty array and drops the results already decoded.
		/// </summary>
		public static object[] FromWireValues(ref WireByteBlock[] value)
		{
			object[] results = new object[value.Length];

			int index = 0;
			foreach (WireByteBlock block in value)
			{
				// This placeholder stays only when the tag matches no case and is not Null.
				object result = new object();
				switch (block.Tag)
				{
					case (byte)DataType.Bool:
						// Scalar cases read straight from offset 0 without checking the payload
						// length first, so an empty payload makes Bytes[0] throw
						// IndexOutOfRangeException.
						result = block.Payload.Bytes[0] != 0;
						break;
					case (byte)DataType.SByte:
						result = (sbyte)block.Payload.Bytes[0];
						break;
					case (byte)DataType.Char:
						// Accepts both the two-byte BitConverter form that WriteChar produces and
						// a one-byte form, which is widened from the byte value.
						result = block.Payload.Bytes.Length == 1 ? (char)block.Payload.Bytes[0] : BitConverter.ToChar(block.Payload.Bytes, 0);
						break;
					case (byte)DataType.Int16:
						result = FastConverter.ToInt16(block.Payload.Bytes, 0);
						break;
					case (byte)DataType.Int32:
						result = FastConverter.ToInt32(block.Payload.Bytes, 0);
						break;
					case (byte)DataType.Int64:
						result = FastConverter.ToInt64(block.Payload.Bytes, 0);
						break;
					case (byte)DataType.Byte:
						result = block.Payload.Bytes[0];
						break;
					case (byte)DataType.UInt16:
						result = FastConverter.ToUInt16(block.Payload.Bytes, 0);
						break;
					case (byte)DataType.UInt32:
						result = FastConverter.ToUInt32(block.Payload.Bytes, 0);
						break;
					case (byte)DataType.UInt64:
						result = FastConverter.ToUInt64(block.Payload.Bytes, 0);
						break;
					case (byte)DataType.Single:
						result = FastConverter.ToSingle(block.Payload.Bytes, 0);
						break;
					case (byte)DataType.Double:
						result = FastConverter.ToDouble(block.Payload.Bytes, 0);
						break;
					case (byte)DataType.String:
						// The whole payload is the string, matching the unprefixed layout of
						// WriteString.
						result = Encoding.UTF8.GetString(block.Payload.Bytes);
						break;
					case (byte)DataType.Dictionary:
						result = DictionaryCodec.DeserializeDictionary(block.Payload.Bytes);
						break;
					case (byte)DataType.Hashtable:
						result = HashtableCodec.Deserialize(block.Payload.Bytes);
						break;
					case (byte)DataType.ObjectArray:
						using (var buffer = new Buffer (1024)) {
							// Each array case loads the payload into a scratch buffer, then reads
							// the count and the elements back out of it.
							if (!buffer.Write(block.Payload.Bytes))
								return new object[0];

							var count = buffer.ReadInt32();
							// Element size 1 is used because every nested block takes at least one
							// byte. A negative or oversized count ends the whole call with an
							// empty array.
							if (!IsCountInPayload(count, 1, block.Payload.Bytes))
								return new object[0];

							var blocks = new WireByteBlock[count];
							int i;

							var reader = buffer;
							for( i=0; i<count; ++i)
							{
								blocks[i] = new WireByteBlock();
								if( !blocks[i].Read(ref reader))
									return new object[0];
							}
							// The recursion decodes the nested blocks, and its result, itself an
							// object[], becomes this element.
							result = FromWireValues(ref blocks);
						}
						break;
					case (byte)DataType.BoolArray:
						using (var buffer = new Buffer (1024)) {
							if (!buffer.Write(block.Payload.Bytes))
								return new object[0];

							int length = buffer.ReadInt32();
							if (!IsCountInPayload(length, 1, block.Payload.Bytes))
								return new object[0];

							// length is cast to uint only after the check has proved it
							// non-negative.
							result = buffer.ReadBoolArray ((uint) length);
						}
						break;
					case (byte)DataType.SByteArray:
						using (var buffer = new Buffer (1024)) {
							if (!buffer.Write(block.Payload.Bytes))
								return new object[0];

							int length = buffer.ReadInt32();
							if (!IsCountInPayload(length, 1, block.Payload.Bytes))
								return new object[0];

							result = buffer.ReadInt8Array ((uint) length);
						}
						break;
					case (byte)DataType.Int16Array:
						using (var buffer = new Buffer (1024)) {
							if (!buffer.Write(block.Payload.Bytes))
								return new object[0];

							int length = buffer.ReadInt32();
							// The element size matches the writer's two bytes per Int16, so a
							// 14-byte payload allows counts up to 7.
							if (!IsCountInPayload(length, 2, block.Payload.Bytes))
								return new object[0];

							result = buffer.ReadInt16Array ((uint) length);
						}
						break;
					case (byte)DataType.Int32Array:
						using (var buffer = new Buffer (1024)) {
							if (!buffer.Write(block.Payload.Bytes))
								return new object[0];

							int length = buffer.ReadInt32();
							if (!IsCountInPayload(length, 4, block.Payload.Bytes))
								return new object[0];

							result = buffer.ReadInt32Array ((uint) length);
						}
						break;
					case (byte)DataType.Int64Array:
						using (var buffer = new Buffer (1024)) {
							if (!buffer.Write(block.Payload.Bytes))
								return new object[0];

							int length = buffer.ReadInt32();
							if (!IsCountInPayload(length, 8, block.Payload.Bytes))
								return new object[0];

							result = buffer.ReadInt64Array((uint)length);
						}
						break;
					case (byte)DataType.ByteArray:
						using (var buffer = new Buffer (1024)) {
							if (!buffer.Write(block.Payload.Bytes))
								return new object[0];

							int length = buffer.ReadInt32();
							if (!IsCountInPayload(length, 1, block.Payload.Bytes))
								return new object[0];

							result = buffer.ReadUInt8Array ((uint) length);
						}
						break;


					case (byte)DataType.UInt16Array:
						using (var buffer = new Buffer (1024)) {
							if (!buffer.Write(block.Payload.Bytes))
								return new object[0];

							int length = buffer.ReadInt32();
							if (!IsCountInPayload(length, 2, block.Payload.Bytes))
								return new object[0];

							result = buffer.ReadUInt16Array ((uint) length);
						}
						break;




					case (byte)DataType.UInt32Array:
						using (var buffer = new Buffer (1024)) {
							if (!buffer.Write(block.Payload.Bytes))
								return new object[0];

							int length = buffer.ReadInt32();
							if (!IsCountInPayload(length, 4, block.Payload.Bytes))
								return new object[0];

							result = buffer.ReadUInt32Array ((uint) length);
						}
						break;




					case (byte)DataType.UInt64Array:
						using (var buffer = new Buffer (1024)) {
							if (!buffer.Write(block.Payload.Bytes))
								return new object[0];

							int length = buffer.ReadInt32();
							if (!IsCountInPayload(length, 8, block.Payload.Bytes))
								return new object[0];

							result = buffer.ReadUInt64Array ((uint) length);
						}
						break;



					case (byte)DataType.SingleArray:
						using (var buffer = new Buffer (1024)) {
							if (!buffer.Write(block.Payload.Bytes))
								return new object[0];

							int length = buffer.ReadInt32();
							if (!IsCountInPayload(length, 4, block.Payload.Bytes))
								return new object[0];

							// Unlike the integer arrays, floats are read four bytes at a time into
							// a fresh array and converted with BitConverter, mirroring how
							// WriteSingleArray produced them.
							Single[] values = new Single[length];
							int i;
							for( i=0; i<length; ++i)
							{
								byte[] bytes = new byte[4];
								buffer.Read(ref bytes, 4);
								values[i] = BitConverter.ToSingle(bytes,0);
							}

							result = values;
						}
						break;



					case (byte)DataType.DoubleArray:
						using (var buffer = new Buffer (1024)) {
							if (!buffer.Write(block.Payload.Bytes))
								return new object[0];

							int length = buffer.ReadInt32();
							if (!IsCountInPayload(length, 8, block.Payload.Bytes))
								return new object[0];

							double[] values = new double[length];
							int i;
							for( i=0; i<length; ++i)
							{
								byte[] bytes = new byte[8];
								buffer.Read(ref bytes, 8);
								values[i] = BitConverter.ToDouble(bytes,0);
							}

							result = values;
						}
						break;



					case (byte)DataType.StringArray:
						using (var buffer = new Buffer (1024)) {
							if (!buffer.Write(block.Payload.Bytes))
								return new object[0];

							int length = buffer.ReadInt32();
							// Element size 4 is used because every string carries at least its
							// four-byte length prefix, so n strings need at least 4n bytes.
							if (!IsCountInPayload(length, 4, block.Payload.Bytes))
								return new object[0];

							string[] values = new string[length];
							int i,j;
							for( i=0; i<length; ++i)
							{
								j = buffer.ReadInt32();
								// Each string's length is checked only against the whole payload
								// before its byte array is created.
								if (!IsCountInPayload(j, 1, block.Payload.Bytes))
									return new object[0];
								byte[] bytes = new byte[j];
								buffer.Read(ref bytes, (uint)j);
								values[i] = Encoding.UTF8.GetString(bytes);
							}

							result = values;
						}
						break;



					case (byte)DataType.Vector2:
						using (var buffer = new Buffer (1024)) {
							if (!buffer.Write(block.Payload.Bytes))
								return new object[0];

							// Reads exactly the two nested blocks that WriteVector2 wrote; vectors
							// carry no count prefix.
							WireByteBlock[] blocks = new WireByteBlock[ 2 ];
							int i;

							var reader = buffer;
							for( i=0; i<2; ++i)
							{
								blocks[i] = new WireByteBlock();
								if( !blocks[i].Read(ref reader))
									return new object[0];
							}
							object[] components = FromWireValues(ref blocks);
							// The casts unbox the decoded components, so each nested block must
							// have decoded to a float under the Single tag; any other type throws
							// InvalidCastException.
							result = new Vector2((float)components[0], (float)components[1]);
						}
						break;
						
					case (byte)DataType.Vector3:
						using (var buffer = new Buffer (1024)) {
							if (!buffer.Write(block.Payload.Bytes))
								return new object[0];

							WireByteBlock[] blocks = new WireByteBlock[ 3 ];
							int i;

							var reader = buffer;
							for( i=0; i<3; ++i)
							{
								blocks[i] = new WireByteBlock();
								if( !blocks[i].Read(ref reader))
									return new object[0];
							}
							object[] components = FromWireValues(ref blocks);
							result = new Vector3((float)components[0], (float)components[1], (float)components[2]);
						}
						break;
						
					case (byte)DataType.Vector4:
						using (var buffer = new Buffer (1024)) {
							if (!buffer.Write(block.Payload.Bytes))
								return new object[0];

							WireByteBlock[] blocks = new WireByteBlock[ 4 ];
							int i;

							var reader = buffer;
							for( i=0; i<4; ++i)
							{
								blocks[i] = new WireByteBlock();
								if( !blocks[i].Read(ref reader))
									return new object[0];
							}
							object[] components = FromWireValues(ref blocks);
							result = new Vector4((float)components[0], (float)components[1], (float)components[2], (float)components[3]);
						}
						break;
						
					case (byte)DataType.Quaternion:
						using (var buffer = new Buffer (1024)) {
							if (!buffer.Write(block.Payload.Bytes))
								return new object[0];

							WireByteBlock[] blocks = new WireByteBlock[ 4 ];
							int i;

							var reader = buffer;
							for( i=0; i<4; ++i)
							{
								blocks[i] = new WireByteBlock();
								if( !blocks[i].Read(ref reader))
									return new object[0];
							}
							object[] components = FromWireValues(ref blocks);
							// Arguments go in x, y, z, w order, matching WriteQuaternion.
							result = new Quaternion((float)components[0], (float)components[1], (float)components[2], (float)components[3]);
						}
						break;
						
					case (byte)DataType.Player:
						{
							// Reads the first four bytes as an Int32 ID and resolves it through
							// NormerelPlayer.Find.
							int id = BitConverter.ToInt32(block.Payload.Bytes, 0);
							result = PelnoTia.NormerelPlayer.Find(id);
						}
						break;
					default:
						// Null is handled here rather than as its own case; any other unmatched
						// tag keeps the placeholder object.
						if( block.Tag == (byte)DataType.Null )
							result = null;
						break;
				}
				results[index++] = result;
			}

			return results;
		}
	}
}
#pragma warning restore 414
