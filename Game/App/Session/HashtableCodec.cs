/*
 * Uses the same layout as the dictionary codec without the type header: an int32 count, all keys,
 * then all values, each through ValueSerializer. Reading fills a new Hashtable by pairing the i-th
 * key with the i-th value. Serialize returns an empty array on any failed write.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace App.Session
{
	internal class HashtableCodec
	{
		public static byte[] Serialize(Hashtable table)
		{
			var buffer = new Protocol2.Buffer(1024);
			if (!buffer.WriteInt32(table.Count))
			{
				return new byte[] { };
			}

			if (table.Count > 0)
			{
				foreach (object key in table.Keys)
				{
					object[] keyItems = new object[] { key };
					foreach (WireByteBlock keyBlock in ValueSerializer.ToWireValues(ref keyItems))
					{
						if (!keyBlock.Write(ref buffer))
						{
							return new byte[] { };
						}
					}
				}

				foreach (object value in table.Values)
				{
					object[] valueItems = new object[] { value };
					foreach (WireByteBlock valueBlock in ValueSerializer.ToWireValues(ref valueItems))
					{
						if (!valueBlock.Write(ref buffer))
						{
							return new byte[] { };
						}
					}
				}
			}

			return buffer.GetData();
		}

		public static Hashtable Deserialize(byte[] data)
		{
			// Created up front so every early return hands back a Hashtable, which is empty if
			// reading stopped before the pairing loop.
			var table = new Hashtable();
			var buffer = new Protocol2.Buffer(1024);
			if (!buffer.Write(data))
			{
				throw new InvalidOperationException(Private.PrivateClass.A());
			}

			int count = buffer.ReadInt32();
			// A zero or negative count leaves the table empty.
			if (count > 0)
			{
				var keys = new List<Object>();
				for (uint keyIndex = 0; keyIndex < count; ++keyIndex)
				{
					var keyBlock = new WireByteBlock();
					if (!keyBlock.Read(ref buffer))
					{
						return table;
					}

					WireByteBlock[] keyBlocks = new WireByteBlock[] { keyBlock };
					keys.Add(ValueSerializer.FromWireValues(ref keyBlocks)[0]);
				}

				var values = new List<Object>();
				for (uint valueIndex = 0; valueIndex < count; ++valueIndex)
				{
					var valueBlock = new WireByteBlock();
					if (!valueBlock.Read(ref buffer))
					{
						return table;
					}

					WireByteBlock[] valueBlocks = new WireByteBlock[] { valueBlock };
					values.Add(ValueSerializer.FromWireValues(ref valueBlocks)[0]);
				}

				// Hashtable.Add throws on a duplicate or null key, so such input fails here.
				for (int index = 0; index < count; ++index)
				{
					table.Add(keys[index], values[index]);
				}
			}

			return table;
		}
	}
}
