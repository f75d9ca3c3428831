/*
 * Keeps one static baby choice shared by all choosers, picked at random on first read unless set,
 * and shows each chooser's object only when its Name matches it.
 */
using UnityEngine;

namespace Babies.Activity
{
	public class ActivityBabyChooser : MonoBehaviour
	{
		[SerializeField]
		public BabyPuppet.BabyName Name;

		protected static BabyPuppet.BabyName? s_ActiveBaby;

		public static BabyPuppet.BabyName ActiveBaby
		{
			get
			{
				if(s_ActiveBaby == null)
				{
					// Integer Random.Range excludes its upper bound, so with three enum values the
					// cast gets 0, 1 or 2.
					s_ActiveBaby = (BabyPuppet.BabyName)(Random.Range(0, System.Enum.GetValues(typeof(BabyPuppet.BabyName)).Length));
				}

				return s_ActiveBaby.Value;
			}

			set
			{
				s_ActiveBaby = value;
			}
		}

		public void SetActive()
		{
			this.gameObject.SetActive(this.Name == ActiveBaby);
		}
	}
}
