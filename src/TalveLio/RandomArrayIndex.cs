/*
 * Hands out the indices 0 to count-1 in shuffled order, reshuffling after each full pass and
 * keeping a new pass from opening with the index that ended the last.
 */
using UnityEngine;
using System.Collections.Generic;

namespace TalveLio
{
	public class RandomArrayIndex
	{
		/// <summary>
		/// With count 0 the list is empty and reading Current throws.
		/// </summary>
		public RandomArrayIndex(int count)
		{
			CurrentIndex = 0;
			Indices = new List<int>(count);

			for(int i = 0; i < count; i++)
			{
				Indices.Add(i);
			}

			Shuffle();
		}

		public int Current { get { return Indices[CurrentIndex]; } }
		public int Next { get { Increment(); return Current; } }
		/// <summary>
		/// Returns the index before moving, whereas Next moves first and returns the new one.
		/// </summary>
		public int Advance { get { int current = Current; Increment(); return current; } }

		protected int Count { get { return Indices.Count; } }
		protected int CurrentIndex { get; set; }
		protected List<int> Indices { get; set; }

		protected void Increment()
		{
			int current = Current;

			CurrentIndex += 1;
			if(CurrentIndex >= Count)
			{
				CurrentIndex = 0;
				Shuffle();

				// With Count 3, if a pass ended on 2 and the reshuffle puts 2 first, swapping the
				// first and last entries moves 2 to the end.
				if(Current == current && Count > 1)
				{
					// Prevent two of the same value in a row
					int tmp = Indices[0];
					Indices[0] = Indices[Count - 1];
					Indices[Count - 1] = tmp;
				}
			}
		}

		protected void Shuffle()
		{
			for(int i = 0; i < Count; i++)
			{
				// Modified Fisher-Yates Shuffle algorithm

				int r = Random.Range(0, Count);
				if(r != i)
				{
					int tmp = Indices[i];
					Indices[i] = Indices[r];
					Indices[r] = tmp;
				}
			}
		}

		public static implicit operator int(RandomArrayIndex rai) { return rai.Current; }
	}
}
