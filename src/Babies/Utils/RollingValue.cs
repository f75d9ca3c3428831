/*
 * Add appends and then trims from the front down to Size: with Size 3, adding 1, 2, 3, 4 leaves
 * [2, 3, 4]. A Size of 0 or less keeps nothing.
 */
using System.Collections.Generic;

namespace Babies.Utils
{
	/// <summary>
	/// The last Size values added, oldest first.
	/// </summary>
	public class RollingValue<T>
	{
		public RollingValue(int size)
		{
			Size = size;
			Values = new List<T>();
		}

		public int Size { get; private set; }

		public List<T> Values { get; private set; }

		public void Add(T value)
		{
			Values.Add(value);
			while (Values.Count > 0 && Values.Count > Size)
			{
				Values.RemoveAt(0);
			}
		}

		public void Clear()
		{
			Values.Clear();
		}
	}
}
