/*
 * Scene controller for the dressing activity. It receives item observer callbacks, plays sounds
 * through the DressSoundController singleton, moves items between depth groups, decides on release
 * whether an item snaps to a socket or is dropped, and forwards events to the
 * DressBehaviourController on the same GameObject. On transition-in it runs an intro that reveals
 * each stash's item in turn. Components are looked up lazily and cached; the socket list is built
 * once on first use, so sockets added afterwards are not tested.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

using TalveLio;
using SagoNavigation;
using Babies.Activity;
using BabyPuppet;

namespace Babies.Dress {

    public class DressSceneController : ActivitySceneController, IDressItemObserver {
        
        [Header("Item Depth Groups")]
        [SerializeField]
        public DepthGroup DroppedItems;
        [SerializeField]
        public DepthGroup GrabbedItems;

        private DressBehaviourController m_BehaviourController;
        private PhotoController m_PhotoController;
        private List<DressItemSocket> m_Sockets;

        private DressBehaviourController BehaviourController {
            get {
                if (!m_BehaviourController)
                    m_BehaviourController = GetComponent<DressBehaviourController>();
                return m_BehaviourController;
            }
        }
        private PhotoController PhotoController {
            get {
                if (!m_PhotoController)
                    m_PhotoController = GetComponentInChildren<PhotoController>();
                return m_PhotoController;
            }
        }
        private List<DressItemSocket> Sockets {
            get {
                m_Sockets = m_Sockets ?? new List<DressItemSocket>(GetComponentsInChildren<DressItemSocket>());
                return m_Sockets;
            }
        }

        protected override void OnEnable() {
            base.OnEnable();
            Bodysuit.OnSceneEnable();
        }

        public override void OnSceneDidTransitionIn(SceneController sceneController, SceneTransition transition) {
            base.OnSceneDidTransitionIn(sceneController,transition);
            // The callback also fires for other scenes, so the intro starts only for this one.
            if (sceneController == this ) {
                StartCoroutine(RunIntro(0.4f));
            }
        }

        /// <summary>
        /// Waits one frame, then reveals each stash including inactive ones, one per delay. The
        /// puppet is steered to the new item only while its target still equals the last item this
        /// routine set, so if a grab changes the target the intro stops steering. At the end, if
        /// the target is unchanged, mood steps up and the target is cleared.
        /// </summary>
        private IEnumerator RunIntro(float delay) {
            yield return null;
            Transform target = null;
            foreach (var stash in GetComponentsInChildren<DressItemStash>(true)) {
                stash.RevealItem();
				DressSoundController.Instance.ItemReveal();
                if (Puppet.Target == target) {
                    BehaviourController.OnNoticeRevealItem(stash.LatestItem);
                    target = stash.LatestItem.Transform;
                }
                yield return new WaitForSeconds(delay);
            }
			if (Puppet.Target == target) {
				Puppet.ApplyMoodChange(MoodChange.StepUp);
				Puppet.Target = null;
			}
        }

        public override void OnBodyBehaviourComplete(BodyBehaviour behaviour) {
        }
        public override void OnFaceBehaviourComplete(FaceBehaviour behaviour) {
        }

        public override void OnPokePuppet(Puppet puppet) {
            BehaviourController.OnPoke();
        }

        #region IDressItemObserver implementation

        public void OnGrabItem(DressItem item) {
            
			DressSoundController.Instance.GrabItem();

            GrabbedItems.AddElement(item);
            GrabbedItems.CompactElements();
            // Grabbing an item that is already attached counts as removing it.
            if (item.IsAttached) {
                BehaviourController.OnRemoveItem(item);
            }
            else {
                BehaviourController.OnGrabItem(item);
            }
        }

        public void OnDragItem(DressItem item) {
            BehaviourController.OnDragItem(item);
        }

        public void OnReleaseItem(DressItem item) {
            // A release that finds no eligible socket drops the item into the dropped depth group.
            var socket = TestItemAgainstSockets(item, Sockets);
            if (socket) {
                ApplyItemToSocket(item, socket);
				DressSoundController.Instance.ApplyItem();
            }
            else {
				DressSoundController.Instance.DiscardItem();
                DropItem(item);
            }

        }

        public void OnDiscardItem(DressItem item) {
            BehaviourController.OnDiscardItem(item);
            ReplaceItem(item);
        }

        /// <summary>
        /// An occupied socket first sends its current item back to that item's stash, then the new
        /// item attaches, the stash refills and the photo button appears.
        /// </summary>
        private void ApplyItemToSocket(DressItem item, DressItemSocket socket) {
            var otherItem = socket.Item;
            if (otherItem) {
                otherItem.RemoveFromSocket();
                otherItem.Stash.StashItem(otherItem);
            }
            item.AttachToSocket(socket);
			BehaviourController.OnApplyItem(item);
			ReplaceItem(item);
            PhotoController.RevealPhotoButton();
        }
		private void DropItem(DressItem item){
			DroppedItems.AddElement(item);
		}
		/// <summary>
		/// A stash reveals a new item only when the item leaving is its latest one.
		/// </summary>
		private void ReplaceItem(DressItem item) {
			if (item.Stash.LatestItem == item) {
				item.Stash.RevealItem();
			}
		}

        /// <summary>
        /// Filters sockets by key bitmask, release speed and snap distance, then keeps the nearest.
        /// Example: Key 4 with SocketKeys 6 gives 4 &amp; 6 = 4 and passes, while SocketKeys 3
        /// gives 0 and skips. Squared values avoid a square root, and on an equal distance the
        /// later socket wins.
        /// </summary>
        private DressItemSocket TestItemAgainstSockets(DressItem item, List<DressItemSocket> sockets) {
            DressItemSocket nearestSocket = null;
            float minDistance = float.PositiveInfinity;
            var itemSqrSpeed = item.Velocity.sqrMagnitude;
            foreach (var socket in sockets) {
                if (((int)socket.Key & item.SocketKeys) == 0)
                    continue;
                if (itemSqrSpeed > socket.SqrSnapSpeed)
                    continue;
                var sqrDistance = (item.Position - socket.Position).sqrMagnitude;
                if (sqrDistance > socket.SqrSnapDistance)
                    continue;
                if (sqrDistance > minDistance)
                    continue;
                minDistance = sqrDistance;
                nearestSocket = socket;
            }
            return nearestSocket;
        }

        #endregion
    }

}
