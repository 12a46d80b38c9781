/*
 * Converts an IDictionary to bytes and back. The stream holds the UTF-8 byte length and text of
 * the dictionary's type name, the entry count, then every key followed by every value, each turned
 * into wire blocks by ValueSerializer. Reading rebuilds the same type by name and pairs keys with
 * values by position. For two entries the order is K0 K1 V0 V1, so both methods must walk keys and
 * values in the same order.
 */
using System;
using System.Collections;
using System.Text;
using System.Collections.Generic;

namespace App.Session
{
	internal class DictionaryCodec
	{
		public static byte[] SerializeDictionary(Type type, IDictionary dictionary)
		{
			var buffer = new Protocol2.Buffer(1024);
			// Any failed write makes the method return an empty array rather than partial data.
			if (!buffer.WriteUInt32((uint)Encoding.UTF8.GetBytes(type.ToString()).Length))
			{
				return new byte[] { };
			}

			if (!buffer.Write(Encoding.UTF8.GetBytes(type.ToString())))
			{
				return new byte[] { };
			}

			if (!buffer.WriteInt32(dictionary.Count))
			{
				return new byte[] { };
			}

			if (dictionary.Count > 0)
			{
				// Reading pairs the i-th key with the i-th value, so keys go out in the same
				// enumeration order as the values below.
				foreach (object key in dictionary.Keys)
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

				foreach (object value in dictionary.Values)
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

		public static IDictionary DeserializeDictionary(byte[] data)
		{
			var buffer = new Protocol2.Buffer(1024);
			if (!buffer.Write(data))
			{
				throw new InvalidOperationException(Private.PrivateClass.A());
			}

			uint typeNameLength = buffer.ReadUInt32();
			// The stored name length must not exceed the input size before it is used to size the
			// name array.
			if (data == null || typeNameLength > (uint)data.Length)
			{
				throw new InvalidOperationException(Private.PrivateClass.A());
			}

			var typeNameBytes = new byte[typeNameLength];
			buffer.Read(ref typeNameBytes, typeNameLength);
			string typeName = Encoding.UTF8.GetString(typeNameBytes);
			// The resolved type must implement IDictionary and, for Activator.CreateInstance, have
			// a public parameterless constructor.
			Type dictionaryType = Type.GetType(typeName);
			if (dictionaryType == null || !typeof(IDictionary).IsAssignableFrom(dictionaryType))
			{
				throw new InvalidOperationException(Private.PrivateClass.A());
			}

			IDictionary dictionary = (IDictionary)Activator.CreateInstance(dictionaryType);
			int count = buffer.ReadInt32();
			if (count > 0)
			{
				var keys = new List<Object>();
				for (uint keyIndex = 0; keyIndex < count; ++keyIndex)
				{
					var keyBlock = new WireByteBlock();
					// Entries are only added after both lists are complete, so on a truncated
					// stream the caller gets an empty dictionary of the stored type.
					if (!keyBlock.Read(ref buffer))
					{
						return dictionary;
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
						return dictionary;
					}

					WireByteBlock[] valueBlocks = new WireByteBlock[] { valueBlock };
					values.Add(ValueSerializer.FromWireValues(ref valueBlocks)[0]);
				}

				for (int index = 0; index < count; ++index)
				{
					dictionary.Add(keys[index], values[index]);
				}
			}

			return dictionary;
		}
	}
}
