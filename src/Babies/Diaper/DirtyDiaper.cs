/*
 * A dirty diaper that can be dragged, tossed and binned. It observes single touches while enabled.
 * While held, its velocity is set to a fraction of the gap to the finger; once released, it falls
 * under gravity. Each frame it moves by its velocity, and it is disabled and reported disposed
 * once it leaves the play area. Its mesh squashes and tilts with height and horizontal speed.
 * Velocity, Tossed, IsGoingInTrash, Trashcan and the trash checks are inherited from Trashable.
 */
using UnityEngine;
using System.Collections;
using SagoTouch;
using BabyPuppet;
using Touch = SagoTouch.Touch;

namespace Babies.Diaper
{
	public class DirtyDiaper : Trashable, ISingleTouchObserver
    {
        [SerializeField]
        public Material RegularMaterial;
        [SerializeField]
        public Material MaskedMaterial;

        [SerializeField]
        public DiaperSceneController SceneController;
		[SerializeField]
		public Transform LeftBound;
		[SerializeField]
		public Transform RightBound;
		[SerializeField]
		public Transform MeshContainer;
        [SerializeField]
        public Transform DiaperRenderer;

        Touch Touch { get; set; }
        float Squash { get; set; }
        bool ChangedMaterial { get; set; }

        protected void OnEnable()
		{
			if (TouchDispatcher.Instance != null)
				TouchDispatcher.Instance.Add(this, 100, true);
		}
		
		protected void OnDisable()
		{
			if (TouchDispatcher.Instance != null)
				TouchDispatcher.Instance.Remove(this);
		}

        protected override void Start()
        {
            base.Start();
            ChangedMaterial = false;
            // Moves the diaper one unit along negative z from where it was spawned.
            Transform.position -= Vector3.forward;
            StartCoroutine(ScaleUpAsync());
            Velocity = Vector2.zero;
            Trashcan = SceneController.Trashcan;
            Squash = 0f;

            DiaperRenderer.GetComponent<MeshRenderer>().material = RegularMaterial;
        }

        protected override void Update()
        {
            base.Update();

            if (Touch != null)
            {
                // Polling the touch state also ends a drag for a touch given by SupplyTouch rather
                // than accepted in OnTouchBegan.
                if (Touch.IsCancelledOrEnded)
                {
                    EndTouch();
                }
                else
                {
                    Vector2 newTouchPos = Camera.main.ScreenToWorldPoint(Touch.Position);
                    // Velocity is the gap to the finger times MoveResponse, so the diaper closes
                    // the same fraction of the gap each frame.
                    Velocity = (newTouchPos - (Vector2)Transform.position) * MoveResponse;
                    CheckAboveTrash();
                }
            }

            if (Touch == null)
            {
                Velocity += Vector2.up * Gravity;
            }

            Vector3 nextPos = Transform.position + (Vector3)Velocity;
            // Past y -3 or beyond x ±6, the diaper is disposed of without the bin sound. Disabling
            // it stops its Updates.
            if (nextPos.y < -3f || Mathf.Abs(nextPos.x) > 6f)
            {
                Trashcan.RemoveFromIncoming(this);
                SceneController.DisposedOfDiaper();
                this.gameObject.SetActive(false);
            }
            else
                Transform.position = nextPos;
            
            UpdateSquash();

            if (IsGoingInTrash && !ChangedMaterial)
            {
                // Once it rises above the bin's throw height, it is moved to z -0.05 and switched
                // to the masked material. ChangedMaterial makes this happen only once.
                if (Transform.position.y > Trashcan.ThrowHeight.position.y)
                {
                    Transform.position = new Vector3(Transform.position.x, Transform.position.y, -0.05f);
                    DiaperRenderer.GetComponent<MeshRenderer>().material = MaskedMaterial;
                    ChangedMaterial = true;
                }
            }
        }
        
        public bool OnTouchBegan(Touch touch)
        {
            if(IsGoingInTrash)
                return false;

            if (Touch == null)
            {
                Vector2 touchPosition = Camera.main.ScreenToWorldPoint(touch.Position);
                // A new touch grabs the diaper only within 0.8 world units of it, and only while
                // no other touch holds it. Returning true claims the touch.
                if (Vector2.Distance(touchPosition, Transform.position) < 0.8f)
                {
                    SceneController.PuppetMaster.OnDirtyDiaperRemove(Transform);
                    Touch = touch;
                    Transform.position = new Vector3(Transform.position.x, Transform.position.y, -1.05f);
                    Tossed = false;
                    IsGoingInTrash = false;
					// Grabbing again cancels any pending trip into the bin.
					Trashcan.RemoveFromIncoming(this);
                    CheckAboveTrash();
                    return true;
                }
                else
                    return false;
            }
            else
                return false;
        }
        
        public void OnTouchMoved(Touch touch)
        {
            // do nothing, solely using the update loop
        }
        
        public void OnTouchEnded(Touch touch)
        {
            EndTouch(touch);
        }
        
        public void OnTouchCancelled(Touch touch)
        {
            EndTouch(touch);
        }

        protected void EndTouch(Touch touch)
        {
            // Only the touch holding the diaper ends the drag.
            if (Touch == touch)
                EndTouch();
        }

		// called when the diaper is pulled off the puppet
		public void SupplyTouch(Touch touch)
		{
			Touch = touch;
		}
        
        /// <summary>
        /// Also called by the scene's ThrowDiaper. Tossed is set before CheckTrashVelocity runs.
        /// </summary>
        public void EndTouch()
        {
            Touch = null;
            Tossed = true;
            CheckTrashVelocity();
        }

        public override void LandedInsideTrashcan()
        {
            DiaperSoundController.Instance.DisposeOfDirtyDiaper();
            SceneController.DisposedOfDiaper();
            this.gameObject.SetActive(false);
        }

        bool InBounds(Vector2 pos)
        {
            // Positions exactly on a floor marker count as out of bounds.
            if (pos.x > SceneController.FloorLeft.position.x && pos.x < SceneController.FloorRight.position.x)
                return true;
            return false;
        }
        
        void UpdateSquash()
        {
            float pileHeight = MeshContainer.position.y;
            float diff = pileHeight - Squash;
            // Squash closes 25% of the gap to the container's world height each frame.
            Squash += diff * 0.25f;
            // Example: with the container at y 1 and Squash at 0, Squash becomes 0.25 and diff
            // 1.75, so the scale is (0.571, 1.75). Rising stretches the diaper and falling
            // squashes it, down to 0.9.
            diff = 1f + (pileHeight - Squash);
            diff = Mathf.Clamp(diff, 0.9f, 2.6f);
            MeshContainer.localScale = new Vector3(1f / diff, diff, 1f);
            // A horizontal velocity of 0.05 tilts the mesh by -10 degrees.
            MeshContainer.eulerAngles = new Vector3(0f, 0f, Velocity.x * -200f);
        }

        IEnumerator ScaleUpAsync()
        {
            float scaleTime = 0.5f;
            float timer = Mathf.Epsilon;
            
            while (timer <= scaleTime)
            {
                timer += Time.deltaTime;
                // The back ease-out overshoots slightly before settling, so the diaper pops in
                // over about 0.5 s.
                float scale = SagoEasing.Back.EaseOut(0f, 1f, timer / scaleTime);
                Transform.localScale = new Vector3(scale, scale, 1f);
                yield return null;
            }
        }
    }
}
