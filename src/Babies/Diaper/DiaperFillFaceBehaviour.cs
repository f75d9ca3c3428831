/*
 * Extends face avoidance for filling the diaper. After activation, a timer climbs to 2 at one unit
 * per second. The timer scales a downward torso pull and a sideways shake of the avoided point,
 * while the head looks directly away from that point.
 */
using UnityEngine;
using BabyPuppet;

namespace Babies.Diaper
{
	public class DiaperFillFaceBehaviour : AvoidFaceBehaviour
	{
		bool IsFillingDiaper { get; set; }
		float DiaperTimer { get; set; }
		float MaxTime { get { return 2f; } }
		float MaxShake { get { return 2f; } }
		
		// AvoidFaceBehaviour
		
		public override void OnActivate ()
		{
			base.OnActivate ();
			DiaperTimer = 0f;
		}
		
		public override void ApplyUpdate ()
		{
			// The timer rises toward MaxShake, not MaxTime, and holds at 2 after two seconds.
			DiaperTimer = Mathf.MoveTowards(DiaperTimer, MaxShake, Time.deltaTime);
			SquishBody();
			ShakeHead();
			base.ApplyUpdate();
		}
		
		void SquishBody()
		{
			float strength = Puppet.PullController.Strength * (DiaperTimer / MaxShake);
			Puppet.PullTorsoController.PullTowardPoint(
				Torso.EndPoint - Vector2.up * 0.65f,
				strength
			);
		}
		
		void ShakeHead()
		{
			// This reflects the target through the face: with the face at (0,0) and the target at
			// (1,0.2), the puppet looks at (-1,-0.2).
			Vector2 opposite = 2f * Face.Position - TargetPoint;
			Puppet.LookController.LookAt(opposite);
		}
		
		protected override Vector2 TargetPointOffset
		{
			get
			{
				// At a full timer, the wobble swings ±2 horizontally around a fixed (0.2,0.2)
				// offset, three times per second.
				return Vector2.one * 0.2f + DiaperTimer * Mathf.Sin(ShakeFrequency * 2f * Mathf.PI * Time.time) * Vector2.right;
			}
		}
		
		float ShakeFrequency { get { return 3f; } }
	}
}
