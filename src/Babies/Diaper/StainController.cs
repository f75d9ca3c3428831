/*
 * Shows a randomly chosen stain mesh, fades it in to half opacity, and then lets wiping fade it
 * out while reporting progress to the scene. CreateStain starts a stain; ReadyToClean must follow
 * before wipes count, because the Tissue wipe checks IsReady. FadeOutStain lowers alpha, tells the
 * puppet each time the coarse stain level changes, and at zero marks the stain cleaned and
 * notifies the scene controller. Once alpha is at or below 0.1, Update keeps fading it without
 * further wiping.
 */
using UnityEngine;
using System.Collections;

namespace Babies.Diaper
{
    public class StainController : MonoBehaviour
    {
        [SerializeField]
        public DiaperSceneController SceneController;
        [SerializeField]
        public Mesh[] StainMeshes;

        private MeshFilter m_StainFilter;
        private MeshRenderer m_StainRenderer;

        public bool IsReady { get; private set; }
        public bool CleanedUp { get; private set; }

        private MeshFilter StainFilter
        {
            get { m_StainFilter = m_StainFilter ?? GetComponentInChildren<MeshFilter>(); return m_StainFilter; }
        }
        private MeshRenderer StainRenderer
        {
            get { m_StainRenderer = m_StainRenderer ?? GetComponentInChildren<MeshRenderer>(); return m_StainRenderer; }
        }

        private Color StainColor { get; set; }
        private float StainAlpha { get; set; }
        private int StainSteps
        {
            get { return 4; }
        }
        private int StainLevel { get; set; }

        private bool AlphaBelowThreshold
        {
            // Alpha starts near 0.5, so wiping must remove about 80% before the automatic fade
            // takes over.
            get { return IsReady && !CleanedUp && StainAlpha <= 0.1f; }
        }

        private void Start()
        {
            IsReady = false;
            CleanedUp = false;
        }

        private void Update()
        {
            if (AlphaBelowThreshold) {
                // At 0.0025 per frame, a stain at 0.1 finishes in about 40 frames.
                FadeOutStain(0.0025f);
            }
        }

        public void CreateStain()
        {
            CleanedUp = false;
            StainFilter.sharedMesh = StainMeshes[Random.Range(0, StainMeshes.Length)];
            // The base colour is kept so that fades change only alpha.
            StainColor = StainRenderer.material.color;
            StainLevel = StainSteps;
            StartCoroutine(FadeInStainAsync());
        }

        public void FadeOutStain(float amount)
        {
            DiaperSoundController.Instance.WipeProgress();
            StainAlpha -= amount;
            StainRenderer.material.color = new Color(StainColor.r, StainColor.g, StainColor.b, StainAlpha);
            // Lerp clamps alpha to 0..1, so level = (int)(1 + 3 × alpha). StainLevel starts at 4,
            // so the first wipe (alpha just under 0.5 gives 2) calls CleanStep, and dropping below
            // about 0.333 (level 1) calls it again.
            var newLevel = (int)Mathf.Lerp(1, StainSteps, StainAlpha);
            if (StainLevel != newLevel) {
                StainLevel = newLevel;
                SceneController.PuppetMaster.CleanStep();
            }
            // The CleanedUp guard makes the scene callback fire once per stain, and clearing
            // IsReady stops the automatic fade in Update.
            if ((StainAlpha <= 0f) && !CleanedUp) {
                CleanedUp = true;
                IsReady = false;
                SceneController.CleanedUpStain();
            }
        }

        public void ReadyToClean()
        {
            IsReady = true;
        }

        private IEnumerator FadeInStainAsync()
        {
            // After a 1.2 s delay, alpha ramps to 0.5 over 0.5 s. The timer advances before use,
            // so the last frame can leave alpha slightly above 0.5.
            yield return new WaitForSeconds(1.2f);
            float stainTime = 0.5f;
            float timer = Mathf.Epsilon;
            while (timer <= stainTime) {
                timer += Time.deltaTime;
                StainAlpha = (timer / stainTime) * 0.5f;
                StainRenderer.material.color = new Color(StainColor.r, StainColor.g, StainColor.b, StainAlpha);
                yield return null;
            }
        }
    }
}
