/*
 * Holds the puppet's left and right arm overlays and exposes their hands, whether both hold toys,
 * and which hand is nearest a point.
 */
using UnityEngine;
using System;

namespace Babies.Play
{
	public class PuppetContainer : MonoBehaviour
	{
		[SerializeField] protected ArmOverlay m_LeftArm;
		[NonSerialized] protected BabyPuppet.Puppet m_Puppet;
		[SerializeField] protected ArmOverlay m_RightArm;
		
		public ArmOverlay[] Arms
		{
			// Builds a new two-element array on each call, with left first.
			get { return new ArmOverlay[] { LeftArm, RightArm }; }
		}
		
		public HandOverlay[] Hands
		{
			get { return new HandOverlay[] { LeftHand, RightHand }; }
		}
		
		public bool HandsFull
		{
			// True only when both hands hold a toy.
			get { return (LeftHand.Toy && RightHand.Toy); }
		}
		
		public ArmOverlay LeftArm
		{
			get { return m_LeftArm; }
			set { m_LeftArm = value; }
		}
		
		public HandOverlay LeftHand
		{
			// Taken from the arm, so assigning `LeftArm` also changes the left hand.
			get { return LeftArm.Hand; }
		}
		
		public BabyPuppet.Puppet Puppet
		{
			get
			{
				m_Puppet = m_Puppet ?? GetComponentInChildren<BabyPuppet.Puppet>();
				return m_Puppet;
			}
		}
		
		public ArmOverlay RightArm
		{
			get { return m_RightArm; }
			set { m_RightArm = value; }
		}
		
		public HandOverlay RightHand
		{
			get { return RightArm.Hand; }
		}
		
		public HandOverlay NearestEmptyHand(Vector2 otherPosition)
		{
			// Distances use x and y only, a tie goes to the left hand, and the result is null when
			// both hands hold toys.
			var smallestDistance = float.PositiveInfinity;
			HandOverlay closestHand = null;
			
			foreach (var hand in Hands)
			{
				var position = (Vector2) hand.Transform.position;
				var distance = (otherPosition - position).magnitude;
				if (distance < smallestDistance && hand.Toy == null)
				{
					smallestDistance = distance;
					closestHand = hand;
				}
			}
			
			return closestHand;
		}
		
		public HandOverlay NearestHand(Vector2 otherPosition)
		{
			// Same search without the empty-hand condition, so an occupied hand can be returned.
			var smallestDistance = float.PositiveInfinity;
			HandOverlay closestHand = null;
			
			foreach (var hand in Hands)
			{
				var position = (Vector2) hand.Transform.position;
				var distance = (otherPosition - position).magnitude;
				if (distance < smallestDistance)
				{
					smallestDistance = distance;
					closestHand = hand;
				}
			}
			
			return closestHand;
		}
	}
}
