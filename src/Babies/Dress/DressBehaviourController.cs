/*
 * Drives the puppet's reactions while it is being dressed. The public event handlers set mood,
 * look target, body behaviour and face behaviour on a child Puppet, and Update eases panic toward
 * a target value and checks for boredom. Puppet.Target is the shared state: handlers compare
 * against it to decide which item the puppet is focused on, and clearing it to null lets the
 * puppet become bored. Body and face behaviours are re-sent only when their name differs from the
 * current one, unless retrigger is set.
 */
using UnityEngine;
using System.Collections.Generic;
using BabyPuppet;

namespace Babies.Dress {
    public class DressBehaviourController : MonoBehaviour {

		[Range(0f,3f)]
		[SerializeField]
		public float MinExpressionDuration;
		[Range(0f,10f)]
		[SerializeField]
		public float TimeUntilBored;

		[Range(0f,1f)]
		[SerializeField]
		public float PanicResponse;
		[Range(0f,1f)]
		[SerializeField]
		public float PanicFalloff;

        /// <summary>
        /// Does nothing at all while the current expression has been enabled for less than
        /// MinExpressionDuration, so the target is also left unchanged.
        /// </summary>
        public void OnGrabItem(DressItem item) {
            if (CanChangeFaceBehaviour) {
                SetMood(item.Appeal);
                SetTarget(item);
                SetBodyBehaviourByItem(item);
                SetFaceBehaviour(DressEvent.OnGrabItem);
            }
        }
		public void OnDragItem(DressItem item) {
			// With no target, for example after a grab was skipped by the duration gate, dragging
			// retries the grab reaction so focus starts once the gate opens.
			if (IsCurrentTarget(null)) {
				OnGrabItem(item);
			}
			if (IsCurrentTarget(item)) {
				// Panic falls as the item moves away from the torso: t = distance * PanicFalloff
				// clamped to 0..1 and eased from 1 toward 0. With falloff 0.5, distance 1 gives t
				// 0.5, and any distance of 2 or more clamps t to 1.
				var distance = (item.Position - Puppet.Torso.RestingEndPoint).magnitude;
				var normalized = Mathf.Clamp01(distance * PanicFalloff);
				PanicTarget = SagoEasing.Sine.EaseInOut(1f,0f,normalized);
			}
		}
        public void OnDiscardItem(DressItem item) {
            // Discarding an item the puppet is not focused on changes nothing.
            if (!IsCurrentTarget(item)) return;
			
			PanicTarget = 0f;
			
			SetTarget(null);
			if (CanChangeFaceBehaviour) {
	            // The mood value is floored at 2 before being flipped.
	            Puppet.SetMood(Mathf.Max(2,(int)item.Appeal));
				Puppet.FlipMood();
				SetFaceBehaviour(DressEvent.OnDiscardItem);
			}
            // Runs even when the face gate blocks, so the body always returns to idle after a
            // discard.
            SetBodyBehaviour("Idle");
        }
        /// <summary>
        /// Not gated by expression duration; the attach face is retriggered even if it is already
        /// current.
        /// </summary>
        public void OnApplyItem(DressItem item) {
            if (IsCurrentTarget(item)) {
				PanicTarget = 0f;
                SetTarget(null);
            }
            SetMood(item.Appeal);
            SetBodyBehaviour("Idle");
            SetFaceBehaviour(DressEvent.OnAttachItem,true);
        }
        public void OnRemoveItem(DressItem item) {
            SetMood(item.Appeal);
            SetTarget(item);
            SetBodyBehaviourByItem(item);
            SetFaceBehaviour(DressEvent.OnRemoveItem);
        }
        public void OnPoke() {
            SetTarget(null);
            SetFaceBehaviour(DressEvent.OnPoke,true);
        }
		public void OnNoticeRevealItem(DressItem item) {
			SetTarget(item);
			if (CanChangeFaceExpression) {
				Puppet.ApplyMoodChange(MoodChange.StepUp);
			}
		}

		/// <summary>
		/// Value that Puppet.PanicLevel is pulled toward each frame; apply and discard reset it to
		/// 0.
		/// </summary>
		private float PanicTarget {get; set;}
		private Puppet Puppet {
			get {
				m_Puppet = m_Puppet ?? GetComponentInChildren<Puppet>();
				return m_Puppet;
			}
		}
		private Puppet m_Puppet;
		private void Update() {
			UpdatePanic();
			UpdateBored();
		}
		private void UpdatePanic() {
			// Moves the level a PanicResponse fraction of the remaining gap each frame. Example:
			// level 0, target 1, response 0.2 gives 0.2, then 0.36, then 0.488.
			Puppet.PanicLevel += PanicResponse * (PanicTarget- Puppet.PanicLevel);
		}
        private void UpdateBored() {
            if (IsBored) {
                // A bored puppet with no target picks a random free item; one with a target drops
                // it, goes neutral and idles.
                if (IsCurrentTarget(null)) { 
                    NoticeRandomItem();
                }
                else {
                    SetMood(MoodKey.Neutral);
                    SetTarget(null);
                    SetBodyBehaviour("Idle");
                }
                SetFaceBehaviour(DressEvent.OnBored,true);
            }
        }
        private void NoticeRandomItem() {
            var item = GetRandomItem();
            if (item) {
                SetMood(item.Appeal);
                SetTarget(item);
                SetBodyBehaviourByItem(item);
            }
        }
        /// <summary>
        /// Candidates are child items that are neither grabbed nor attached. Random.Range with ints
        /// excludes the maximum, so with an empty list it returns 0 and the guard below returns
        /// null.
        /// </summary>
        private DressItem GetRandomItem() {
            var itemList = new List<DressItem>();
            foreach (var item in GetComponentsInChildren<DressItem>()) {
                if (item.IsGrabbed) continue;
                if (item.IsAttached) continue;
                itemList.Add(item);
            }
            var index = Random.Range(0,itemList.Count);
			return itemList.Count > 0 ? itemList[index] : null;
        }
        /// <summary>
        /// High appeal reaches, low appeal avoids, anything else idles.
        /// </summary>
        private void SetBodyBehaviourByItem(DressItem item) {
            switch(item.Appeal) {
                case MoodKey.VeryHigh:
                case MoodKey.High: SetBodyBehaviour("Reach"); break;
                case MoodKey.VeryLow:
                case MoodKey.Low: SetBodyBehaviour("Avoid"); break;
                default: SetBodyBehaviour("Idle"); break;
            }
        }
        
        private void SetBodyBehaviour(string name) { SetBodyBehaviour(name,false); }
        private void SetBodyBehaviour(string name, bool retrigger) {
            if (retrigger || !IsCurrentBodyBehaviour(name))
                Puppet.SetBodyBehaviour(name);
        }
        private void SetFaceBehaviour(DressEvent dressEvent) { SetFaceBehaviour(dressEvent,false); }
        private void SetFaceBehaviour(DressEvent dressEvent, bool retrigger) {
            if (retrigger || !IsCurrentFaceBehaviour(dressEvent))
                Puppet.SetFaceBehaviour(BehaviourName(dressEvent));
        }
        private void SetMood(MoodKey mood) {SetMood((int)mood); }
        private void SetMood(int mood) {
			Puppet.SetMood(mood);
		}
        /// <summary>
        /// A null item clears the target.
        /// </summary>
        private void SetTarget(DressItem item) {Puppet.Target = item ? item.Transform : null; }

		public enum DressEvent {
			OnGrabItem,OnDiscardItem,OnAttachItem,OnRemoveItem,OnPoke,OnBored
		}
        private bool CanChangeFaceBehaviour { get { return CanChangeFaceExpression; } }
        private bool CanChangeFaceExpression {
            get {
                return Puppet.FaceExpression.TimeSinceEnabled >= MinExpressionDuration;
            }
        }
        /// <summary>
        /// Boredom applies only with no target or when the bored face is already playing, and both
        /// the face behaviour and the expression must have been enabled at least TimeUntilBored
        /// seconds.
        /// </summary>
        private bool IsBored {
            get {
                // check to see if bored behaviour is applicable
                if (!IsCurrentTarget(null) && !IsCurrentFaceBehaviour(DressEvent.OnBored) )
                    return false;
                // check to see if elapsed time is greater than limit
                if (Puppet.FaceBehaviour.TimeSinceEnabled < TimeUntilBored)
                    return false;
                // check to see if elapsed time is greater than limit
                if (Puppet.FaceExpression.TimeSinceEnabled < TimeUntilBored)
                    return false;
                // otherwise baby is bored!
                return true;
            }
        }
        private bool IsCurrentBodyBehaviour(string name) {
            return Puppet.BodyBehaviour.name == name;
        }
        private bool IsCurrentFaceBehaviour(DressEvent dressEvent) {
            return Puppet.FaceBehaviour.name == BehaviourName(dressEvent);
        }
        private bool IsCurrentTarget(DressItem item) {
            // Passing null tests whether the puppet has no target.
            return Puppet.Target == (item ? item.Transform : null);
        }
        private string  BehaviourName(DressEvent dressEvent) {
            // Face behaviours are looked up by the enum member name, for example "OnGrabItem".
            return dressEvent.ToString();
        }

    }
}
