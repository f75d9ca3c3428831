using System;
using System.Collections.Generic;

namespace TalveLio
{
	public static class EnumUtils
	{
		// The values of a flags enum whose bits are all set in flags, in value order; zero values
		// are never included.
		public static T[] UnpackFlags<T>(int flags) where T : struct, Enum
		{
			var values = new List<T>();
			foreach(T value in Enum.GetValues(typeof(T)))
			{
				long bits = Convert.ToInt64(value);
				if(bits != 0 && (flags & bits) == bits)
				{
					values.Add(value);
				}
			}
			return values.ToArray();
		}
	}
}
