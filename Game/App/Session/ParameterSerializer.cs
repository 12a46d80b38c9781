using System;
using System.Collections;
using System.Collections.Generic;

namespace App.Session
{
	/// <summary>
	/// Turns parameter tables into the keyed wire entries of the requests and events, and back.
	/// Each key becomes the entry's Head text and each value its Body block (ValueSerializer).
	/// </summary>
	internal static class ParameterSerializer
	{
		public static StringAndBlock[] ToEntries(ref Hashtable table)
		{
			// A missing table sends no entries.
			if (table == null)
			{
				return new StringAndBlock[0];
			}
			return CreateEntries(table);
		}

		public static Hashtable ToHashtable(ref StringAndBlock[] entries, ushort count)
		{
			Hashtable table = new Hashtable();
			for (int i = 0; i < count && i < entries.Length; ++i)
			{
				table[entries[i].Head.Value] = ReadValue(entries[i]);
			}
			return table;
		}

		public static StringAndBlock[] ToEntries(ref Dictionary<byte, object> parameters)
		{
			return CreateEntries(parameters);
		}

		public static Dictionary<byte, object> ToDictionary(ref StringAndBlock[] entries)
		{
			Dictionary<byte, object> parameters = new Dictionary<byte, object>();
			foreach (StringAndBlock entry in entries)
			{
				byte key;
				// Entries whose head is not a byte key are skipped.
				if (entry.Head.Value != null && byte.TryParse(entry.Head.Value, out key))
				{
					parameters[key] = ReadValue(entry);
				}
			}
			return parameters;
		}

		private static StringAndBlock[] CreateEntries(IDictionary table)
		{
			StringAndBlock[] entries = new StringAndBlock[table.Count];
			int i = 0;
			foreach (DictionaryEntry pair in table)
			{
				object[] values = new object[] { pair.Value };
				WireString head = new WireString(pair.Key.ToString());
				WireByteBlock body = ValueSerializer.ToWireValues(ref values)[0];
				entries[i++] = new StringAndBlock(ref head, ref body);
			}
			return entries;
		}

		private static object ReadValue(StringAndBlock entry)
		{
			WireByteBlock[] blocks = new WireByteBlock[] { entry.Body };
			return ValueSerializer.FromWireValues(ref blocks)[0];
		}
	}
}
