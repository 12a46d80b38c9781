/*
 * Wraps each string in a WireString and unwraps them again. GetNames reads only the first count
 * elements and throws IndexOutOfRangeException if count exceeds the array length.
 */
using System;
using System.Collections.Generic;

namespace App.Session
{
	internal class NamedElementConverter
	{
		public static WireString[] CreateElements(ref string[] names)
		{
			List<WireString> elements = new List<WireString>();
			foreach (string name in names)
			{
				elements.Add(new WireString(name));
			}

			return elements.ToArray();
		}

		public static string[] GetNames(ref WireString[] elements, ushort count)
		{
			List<String> names = new List<String>();
			for (ushort index = 0; index < count; ++index)
			{
				names.Add(elements[index].Value);
			}

			return names.ToArray();
		}
	}
}
