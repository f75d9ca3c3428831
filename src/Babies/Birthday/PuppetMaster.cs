/*
 * Turns gift events into puppet face and body behaviours and look targets. Start makes a child
 * helper object that methods move to fixed points for the puppet to look at. Each frame UpdateIdle
 * watches for an idle face that still has a target; after five seconds it gives up with
 * "OnCantReachGift".
 */
using UnityEngine;
using System.Collections;
using System;
using BabyPuppet;

namespace Babies.Birthday {
	public class PuppetMaster : MonoBehaviour {
		
		private Puppet m_Puppet;
		
		public Puppet Puppet {
			get {
				m_Puppet = m_Puppet ?? GetComponentInChildren<Puppet>();
				return m_Puppet;
			}
		}
		
		private Transform LookTarget {
			get; 
			set;
		}
		private float IdleTimer {
			get;
			set;
		}
		
		private void Start() {
			// An empty object under this one, moved around as a fixed point for the puppet to look
			// at.
			LookTarget = new GameObject().GetComponent<Transform>();
			LookTarget.parent = GetComponent<Transform>();
			LookTarget.localPosition = Vector3.zero;
			Puppet.Target = null;
			Puppet.SetFaceBehaviour("Idle");
			Puppet.SetBodyBehaviour<IdleBodyBehaviour>();
			IdleTimer = 5;
		}
        
		private void Update() {
			UpdateIdle();
		}
		
		public void Idle() {
			Puppet.Target = null;
			Puppet.SetBodyBehaviour<IdleBodyBehaviour>();
			string babyName = Puppet.FaceExpression.BabyName.ToString();
			string expression = Puppet.FaceExpression.ToString();
			// The expression's name starts with the baby's name, and the next three letters give
			// the mood. This throws if the name is not at least three letters longer than the baby
			// name.
			string lastThreeletters = expression.Substring(babyName.Length, 3);
			// A crying or sad face is left in place instead of being reset to Idle.
			if (lastThreeletters == "Cry" || lastThreeletters == "Sad") {
				return;
			} else {
				Puppet.SetFaceBehaviour("Idle");
			}
		}
		
		public void OnPoke() {
			
		}
		
		public void OnNewGift(Transform gift) {
			string babyName = Puppet.FaceExpression.BabyName.ToString();
			string expression = Puppet.FaceExpression.ToString();
			string lastThreeletters = expression.Substring(babyName.Length, 3);
			if (lastThreeletters == "Cry" || lastThreeletters == "Sad") {
				Puppet.Target = null;
				Puppet.SetBodyBehaviour<IdleBodyBehaviour>();
				return;
			}
			Puppet.Target = gift;
			Puppet.SetFaceBehaviour("OnNewGift");
			Puppet.SetBodyBehaviour<IdleBodyBehaviour>();
		}
		
		public void OnGrabGift(Gift gift) {
			Puppet.Target = gift.Transform;
			Puppet.SetFaceBehaviour(gift.FaceReaction);
			Puppet.SetBodyBehaviour(gift.BodyReaction);
			Puppet.PanicLevel = UnityEngine.Random.Range(0.0f, 1.0f);
		}
		
		public void OnDroppedGift(Gift gift) {
			Puppet.SetFaceBehaviour("Idle");
		}
		
		public void OnDiscardGift(Transform gift) {
			LookTarget.position = gift.position;
			Puppet.Target = LookTarget;
			Puppet.SetBodyBehaviour<IdleBodyBehaviour>();
			Puppet.SetFaceBehaviour("OnDiscardGift");
		}
		
		/// <summary>
		/// Points the puppet's gaze 2 units below itself and sets full panic.
		/// </summary>
		public void OnUnwrapGift(bool lookUp) {
			LookTarget.position = Puppet.Transform.position;
			LookTarget.position -= Vector3.up * 2.0f;
			Puppet.Target = LookTarget;
			Puppet.SetBodyBehaviour<IdleBodyBehaviour>();
			Puppet.PanicLevel = 1.0f;
			if (lookUp) {
				Puppet.SetFaceBehaviour("OnUnwrapGiftLookUp");
			} else {
				Puppet.SetFaceBehaviour("OnUnwrapGift");	
			}
		}
		
		public void OnGiftOpened(Gift gift) {
			Puppet.SetFaceBehaviour("OnOpenGift");
			Puppet.SetBodyBehaviour<ReachBodyBehaviour>();
			Puppet.Target = gift.LookTarget;
		}
		
		public void Eat(Gift gift) {
			Puppet.SetFaceBehaviour("OnEat");
			Puppet.Target = null;
		}
		
		public void OnPutOnHat() {
		}
    
		public void OnBalloonPop(Transform balloon) {
			LookTarget.position = balloon.position;
			Puppet.Target = LookTarget;
			// The integer Range returns 0 to 9, so values 0 to 5 make the scared reaction 6 times
			// in 10.
			if (UnityEngine.Random.Range(0,10) <= 5) {
				Puppet.SetFaceBehaviour("OnBalloonPopScared");
				Puppet.SetBodyBehaviour("Avoid");
			} else {
				Puppet.SetFaceBehaviour("OnBalloonPopHappy");
				Puppet.SetBodyBehaviour("Idle");
			}
			Puppet.PanicLevel = UnityEngine.Random.Range(0.0f, 0.3f);
		}
		
		private void UpdateIdle() {
			// The countdown runs only while the face is Idle with a target. Any other state resets
			// it to five seconds.
			if (Puppet.FaceBehaviour.name == "Idle" && Puppet.Target != null) {
				IdleTimer -= Time.deltaTime;
				if (IdleTimer <= 0) {
					Puppet.Target = null;
					Puppet.SetFaceBehaviour("OnCantReachGift");
					Puppet.SetBodyBehaviour<IdleBodyBehaviour>();
					IdleTimer = 5;
				}
			} else {
				IdleTimer = 5;
			}
		}
		
		private IEnumerator ResetLookTargetAsync() {
			yield return new WaitForSeconds(2.25f);
			
			Puppet.Target = null;
		}
	}
}
