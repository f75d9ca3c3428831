/*
 * A draggable tissue that follows a touch, wipes a stain it rests on while soaking up its colour,
 * and on release crumples and moves on under the trash handling of the Trashable base. While
 * touched, its velocity steers it toward the finger; once released, gravity adds to the velocity
 * every frame. Wiping works through trigger contact with a StainController and fades the stain by
 * time and by speed. Leaving the band from y -3 to 5, or landing in the can, returns the tissue to
 * its TissueBox, which also notifies the puppet.
 */
using SagoTouch;
using System.Collections;
using UnityEngine;

namespace Babies.Diaper
{
    public class Tissue : Trashable
    {
        [SerializeField]
        public Material RegularMaterial;
        [SerializeField]
        public Material RegularMaterialCrumple;
        [SerializeField]
        public Material MaskedMaterial;
        [SerializeField]
        public Material MaskedMaterialCrumple;
        [SerializeField]
        public Transform TissueMesh;
        [SerializeField]
        public Transform CrumpleMesh;
        [SerializeField]
        public MeshRenderer TissueStain;
        [SerializeField]
        public MeshRenderer CrumpleStain;

        private DiaperSceneController m_SceneController;

        public DiaperSceneController SceneController
        {
            get { m_SceneController = m_SceneController ?? GetComponentInParent<DiaperSceneController>(); return m_SceneController; }
        }

        public TissueBox Box { get; set; }
        public SagoTouch.Touch Touch { get; set; }
        private StainController StainController { get; set; }
        private Collider2D TriggerCollider { get; set; }
        private float StainCapacity
        {
            // About 0.1176. The tissue's stain alpha stops here, and IsDirty is true from 70% of
            // it, about 0.082.
            get { return 1 / 8.5f; }
        }
        private float WipeSpeedScale
        {
            get { return 0.075f; }
        }
        private float WipeTimeScale
        {
            get { return 0.05f; }
        }
        private float StainAmount { get; set; }
        private Color StainColor { get; set; }
        private bool ChangedMaterial { get; set; }

        protected override void Start()
        {
            base.Start();
            ChangedMaterial = false;
            // Saved before any tinting so Reset can restore the clean colour.
            StainColor = TissueStain.material.color;
            StainAmount = 0f;
            Trashcan = SceneController.Trashcan;
            // Sits at z -2 until BecameEligible moves it to -0.05.
            Transform.position = new Vector3(Transform.position.x, Transform.position.y, -2f);
            StartCoroutine("ScaleUpAsync");
        }

        protected override void Update()
        {
            base.Update();
            if (Touch != null) {
                // Release is found by checking the touch each frame.
                if (Touch.IsCancelledOrEnded) {
                    EndTouch();
                }
                else {
                    Vector2 mouseWorldPos = Camera.main.ScreenToWorldPoint(Touch.Position);
                    // Velocity is set, not added, so each frame the tissue moves MoveResponse
                    // times its remaining distance to the finger.
                    Velocity = (mouseWorldPos - (Vector2)Transform.position) * MoveResponse;
                    CheckAboveTrash();
                }
            }
            if (Touch == null) {
                // Velocity is in units per frame, with no deltaTime, so gravity builds up frame by
                // frame.
                Velocity += Vector2.up * Gravity;
            }
            Transform.position += (Vector3)Velocity;
            // When a tissue headed for the trash rises above the can's throw height, its crumple
            // switches to the masked materials and keeps the current stain colour; ChangedMaterial
            // makes this happen once until Reset.
            if (IsGoingInTrash && !ChangedMaterial) {
                if (Transform.position.y > Trashcan.ThrowHeight.position.y) {
                    CrumpleMesh.GetComponent<MeshRenderer>().material = MaskedMaterial;
                    CrumpleStain.material = MaskedMaterialCrumple;
                    CrumpleStain.material.color = TissueStain.material.color;
                    ChangedMaterial = true;
                }
            }
            // Outside the y band from -3 to 5, the tissue leaves the can's incoming list and goes
            // back to its box.
            if (Transform.position.y < -3f || Transform.position.y > 5f) {
                Trashcan.RemoveFromIncoming(this);
                DestroyTissue();
            }
        }

        /// <summary>
        /// Reruns Start, including base.Start and the scale-up.
        /// </summary>
        public void Reactivate()
        {
            Start();
        }

        public void SupplyTouch(SagoTouch.Touch touch)
        {
            Touch = touch;
        }

        public override void LandedInsideTrashcan()
        {
            DestroyTissue();
        }

        public bool IsDirty()
        {
            if (StainAmount >= (StainCapacity * 0.7f)) {
                return true;
            }
            return false;
        }

        public override void Reset()
        {
            base.Reset();
            // These are stopped by name because they were started by name.
            StopCoroutine("ScaleUpAsync");
            StopCoroutine("ConvertToCrumpleAsync");
            CrumpleMesh.GetComponent<MeshRenderer>().material = RegularMaterial;
            CrumpleStain.material = RegularMaterialCrumple;
            TissueStain.material.color = StainColor;
            CrumpleStain.material.color = StainColor;
            StainAmount = 0f;
            Velocity = Vector2.zero;
            // Goes back to a flat tissue with the crumple hidden.
            TissueMesh.localScale = Vector3.one;
            CrumpleMesh.localScale = Vector3.zero;
            ChangedMaterial = false;
        }

        private void EndTouch()
        {
            Touch = null;
            // Setting Tossed ends the puppet's tissue-reaction coroutine.
            Tossed = true;
            StopCoroutine("ScaleUpAsync");
            StartCoroutine("ConvertToCrumpleAsync");
            DiaperSoundController.Instance.DisposeOfTissue();
            if (Box != null) {
                CheckTrashVelocity();
            }
        }

        protected override void BecameEligible()
        {
            base.BecameEligible();
            Transform.position = new Vector3(Transform.position.x, Transform.position.y, -0.05f);
        }

        private IEnumerator ScaleUpAsync()
        {
            float scaleTime = 0.5f;
            float timer = Mathf.Epsilon;
            while (timer <= scaleTime) {
                timer += Time.deltaTime;
                // Only x scales, so the tissue unfolds sideways from 0 to 1.
                TissueMesh.localScale = new Vector3(SagoEasing.Back.EaseOut(0f, 1f, timer / scaleTime), 1f, 1f);
                yield return null;
            }
        }

        private IEnumerator ConvertToCrumpleAsync()
        {
            // Shrinks from whatever width the scale-up reached, so an early release crumples from
            // a partial width.
            var tissueScale = TissueMesh.localScale.x;
            CrumpleMesh.eulerAngles = new Vector3(0, 0, Random.Range(0f, 360f));
            float scaleTime = 0.75f;
            float timer = Mathf.Epsilon;
            while (timer <= scaleTime) {
                timer += Time.deltaTime;
                TissueMesh.localScale = Vector3.one * SagoEasing.Back.EaseOut(tissueScale, 0f, timer / scaleTime);
                CrumpleMesh.localScale = Vector3.one * SagoEasing.Back.EaseOut(0f, 1f, timer / scaleTime);
                yield return null;
            }
        }

        private void OnTriggerStay2D(Collider2D collider)
        {
            // The first trigger that has a StainController is latched; contacts with other
            // colliders are then ignored.
            if (TriggerCollider == null) {
                var sc = collider.gameObject.GetComponent<StainController>();
                if (sc != null) {
                    StainController = sc;
                    TriggerCollider = collider;
                }
            }
            else if ((collider == TriggerCollider) && StainController.IsReady && !StainController.CleanedUp) {
                // Two fades per physics step: one by time at 0.05 per second (deltaTime is the
                // fixed step here) and one by speed at 0.075 per unit of per-frame velocity, so a
                // tissue held still still wipes slowly.
                StainController.FadeOutStain(WipeTimeScale * Time.deltaTime);
                StainController.FadeOutStain(WipeSpeedScale * Velocity.magnitude);
                // The tissue soaks up 85% of the speed-based amount, capped at StainCapacity.
                // Example: a speed of 0.1 per frame gives 0.075 × 0.1 × 0.85 ≈ 0.0064, so about 19
                // steps fill it.
                float scaledAmount = (WipeSpeedScale * Velocity.magnitude) * 0.85f;
                StainAmount = Mathf.MoveTowards(StainAmount, StainCapacity, scaledAmount);
                TissueStain.material.color = new Color(StainColor.r, StainColor.g, StainColor.b, StainAmount);
                CrumpleStain.material.color = TissueStain.material.color;
                // The stain patch grows from 0.8 to full scale as it fills.
                TissueStain.gameObject.transform.localScale = Vector3.one * Mathf.Lerp(0.8f, 1f, Mathf.InverseLerp(0, StainCapacity, StainAmount));
                DiaperSoundController.Instance.UpdateTissueSpeed(Velocity.magnitude);
            }
        }

        private void DestroyTissue()
        {
            // The tissue goes back to the box, and the puppet is told, only when the tissue came
            // from a box.
            if (Box != null) {
                Box.RemoveTissue(this);
                SceneController.PuppetMaster.OnDisposeTissue(this);
            }
        }
    }
}
