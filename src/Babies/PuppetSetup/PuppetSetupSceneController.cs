/*
 * A setup scene in which dragging moves the target the puppet follows, and a tap steps through its
 * moods.
 */
using UnityEngine;
using SagoTouch;
using Babies.Activity;
using Touch = SagoTouch.Touch;

namespace Babies.PuppetSetup
{
	public class PuppetSetupSceneController : ActivitySceneController
	{
		#region Bindings

		[Header("Other")]
		[SerializeField] public Camera Camera;
		[SerializeField] public Transform Target;

		#endregion
	
		protected override void Awake ()
		{
			base.Awake();
			
			Puppet.Target = Target;
		}

		public override bool OnTouchBegan (Touch touch)
		{
			// Returning true claims each touch, so its moves and end reach this controller.
			return true;
		}
		
		public override void OnTouchMoved (Touch touch)
		{
			Target.position = Camera.ScreenToWorldPoint(touch.Position);
		}
		
		public override void OnTouchEnded (Touch touch)
		{
			if (touch.IsTap)
			{
				CycleMood();
			}
		}
		
		public override void OnFaceBehaviourComplete (BabyPuppet.FaceBehaviour behaviour)
		{
		}

		private void CycleMood ()
		{
			int length = System.Enum.GetValues(typeof(BabyPuppet.MoodKey)).Length;
			int moodIndex = (int)Puppet.Mood;
			// Wraps by the enum count, so with three moods, index 2 goes to 0; this needs the mood
			// values to run from 0 without gaps.
			moodIndex = (moodIndex + 1) % length;

			Puppet.Mood = (BabyPuppet.MoodKey)moodIndex;
		}
	}
}
