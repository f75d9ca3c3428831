/*
 * Turns diaper-scene events into face and body behaviours on a child Puppet, and runs coroutines
 * that track time and distance between events. Pokes are limited by a 1.2-second lockout and are
 * blocked while the diaper fills. After the fill, a neglect loop counts down 5 seconds and shows
 * the neglect face each time the count runs out; many handlers refill that timer, and OnClean
 * stops the loop. Coroutines are started and stopped by name string.
 */
using UnityEngine;
using System.Collections;
using BabyPuppet;

namespace Babies.Diaper
{
    public class PuppetMaster : MonoBehaviour
    {
        private Puppet m_Puppet;
        private ParticleSystem m_SparkleController;

        public Puppet Puppet
        {
            get {
                // Uses Unity's object truth test, so a destroyed puppet is looked up again, as is
                // one never found.
                if (!m_Puppet) {
                    m_Puppet = GetComponentInChildren<Puppet>();
                }
                return m_Puppet;
            }
        }
        public ParticleSystem SparkleController
        {
            // Uses the first ParticleSystem among the children, cached after the first lookup.
            get { m_SparkleController = m_SparkleController ?? GetComponentInChildren<ParticleSystem>(); return m_SparkleController; }
        }

        public Tissue HeldTissue { get; set; }
        public bool CanBeDistracted { get; set; }
        private bool CanPoke { get; set; }

        private float MoodChangeTime
        {
            get { return 5f; }
        }

        private float MoodDecreaseTimer { get; set; }

        private void Start()
        {
            CanPoke = true;
        }

        private void Update()
        {
            // A deactivated target is cleared; the reaction coroutines then see a null target and
            // end.
            if (Puppet.Target != null && !Puppet.Target.gameObject.activeInHierarchy) {
                Puppet.Target = null;
            }
        }

        public void PokePuppet()
        {
            // Ignored during the post-poke lockout and during the diaper fill.
            if (!CanPoke) {
                return;
            }
            Puppet.ApplyMoodChange(MoodChange.StepUp);
            Puppet.SetFaceBehaviour("OnPoke");
            // The coroutine clears CanPoke on its first step, before this call returns, and sets
            // it again after 1.2 s.
            StartCoroutine("PokeTimerAsync");
            // A poke pushes the next neglect face back by the full 5 s.
            MoodDecreaseTimer = MoodChangeTime;
        }

        public void OnSceneEnter()
        {
            Puppet.SetFaceBehaviour("OnSceneEnter");
        }

        public void OnDiaperFill()
        {
            // A running lockout is stopped so it cannot turn poking back on during the fill.
            StopCoroutine("PokeTimerAsync");
            CanPoke = false;
            Puppet.SetFaceBehaviour("OnDiaperFill");
        }

        public void OnPostDiaperFill()
        {
            Puppet.SetFaceBehaviour("OnPostDiaperFill");
            CanPoke = true;
            MoodDecreaseTimer = MoodChangeTime;
            // The neglect countdown starts only here, after the fill.
            StartCoroutine("DecreaseMoodOverTimeAsync");
        }

        public void OnDirtyDiaperRemove(Transform diaper)
        {
            Puppet.Target = diaper;
            Puppet.SetFaceBehaviour("AvoidDiaper");
            Puppet.SetBodyBehaviour<AvoidBodyBehaviour>();
            // The coroutine captures the current target, so switching the target ends the panic
            // reaction and returns the body to idle.
            StartCoroutine("ReactToDirtyDiaperAsync");
        }
        
        public void OnGetTissue(Tissue tissue)
        {
            // Tissue events are ignored unless distraction has been enabled.
            if (!CanBeDistracted) {
                return;
            }
            MoodDecreaseTimer = MoodChangeTime;
            Puppet.Target = tissue.Transform;
            HeldTissue = tissue;
            Puppet.SetFaceBehaviour("OnGetTissue");
            StartCoroutine("ReactToTissueAsync");
        }

        public void CleanStep()
        {
            MoodDecreaseTimer = MoodChangeTime;
            Puppet.SetFaceBehaviour("OnWipe");
        }

        public void OnClean()
        {
            StopCoroutine("DecreaseMoodOverTimeAsync");
            Puppet.SetFaceBehaviour("OnClean");
            SparkleController.Play();
        }

        public void OnDisposeDiaper()
        {
            MoodDecreaseTimer = MoodChangeTime;
            Puppet.SetFaceBehaviour("OnDisposeDiaper");
        }

        public void OnDisposeTissue(Tissue tissue)
        {
            if (!CanBeDistracted) {
                return;
            }
            // Reacts only if the puppet is still watching this particular tissue.
            if (Puppet.Target == tissue.Transform) {
                MoodDecreaseTimer = MoodChangeTime;
                Puppet.SetFaceBehaviour("OnTissueDispose");
            }
        }

        public void OnNewDiaper()
        {
            Puppet.Target = null;
            Puppet.SetFaceBehaviour("OnNewDiaper");
        }

        public string CurrentFace()
        {
            return Puppet.FaceBehaviour.name;
        }

        public void SetTarget(Transform target)
        {
            Puppet.Target = target;
        }

        /// <summary>
        /// Runs until OnClean stops it by name. With no other events, the neglect face shows 5 s
        /// after the fill and every 5 s after that.
        /// </summary>
        private IEnumerator DecreaseMoodOverTimeAsync()
        {
            while (true) {
                MoodDecreaseTimer -= Time.deltaTime;
                if (MoodDecreaseTimer <= 0f) {
                    Puppet.SetFaceBehaviour("OnNeglect");
                    MoodDecreaseTimer = MoodChangeTime;
                }
                yield return null;
            }
        }

        private IEnumerator ReactToTissueAsync()
        {
            bool tissueClose = false;
            while (true) {
                // Ends once the tissue has been thrown, or when the target is no longer this
                // tissue.
                if ((HeldTissue != null) && HeldTissue.Tossed) {
                    yield break;
                }
                if ((Puppet.Target == null) || (Puppet.Target != HeldTissue.Transform)) {
                    yield break;
                }
                bool tissueDirty = HeldTissue.IsDirty();
                float tissueDistance = Vector2.Distance(Puppet.Target.position, Puppet.Face.Transform.position);
                // The avoid face triggers only for a dirty tissue at 1 unit or closer, and the
                // look face returns only beyond 1.5 units, so small movement near the edge does
                // not flip faces back and forth.
                if (!tissueClose && tissueDistance <= 1f) {
                    if (tissueDirty) {
                        MoodDecreaseTimer = MoodChangeTime;
                        Puppet.SetFaceBehaviour("AvoidDiaper");
                        tissueClose = true;
                    }
                }
                else if (tissueClose && tissueDistance > 1.5f) {
                    MoodDecreaseTimer = MoodChangeTime;
                    Puppet.SetFaceBehaviour("LookAtDirtyDiaper");
                    tissueClose = false;
                }
                yield return null;
            }
        }

        private IEnumerator ReactToDirtyDiaperAsync()
        {
            var diaperTransform = Puppet.Target;
            while (true) {
                // Refilled every frame, so the neglect face cannot show while the dirty diaper is
                // being avoided.
                MoodDecreaseTimer = MoodChangeTime;
                if ((Puppet.Target == null) || (Puppet.Target != diaperTransform)) {
                    Puppet.SetBodyBehaviour<IdleBodyBehaviour>();
                    yield break;
                }
                float distance = Vector2.Distance(diaperTransform.position, Puppet.Face.Transform.position);
                // Panic grows as the diaper nears the face: distance 0.5 gives 1.0, and 1.5 or
                // more gives 0.
                Puppet.PanicLevel = Mathf.Max(0f, 1.5f - distance);
                yield return null;
            }
        }

        /// <summary>
        /// CanPoke stays false until at least 1.2 s of frame time has passed.
        /// </summary>
        private IEnumerator PokeTimerAsync()
        {
            CanPoke = false;
            float pokeTimeOut = 1.2f;
            float timer = Mathf.Epsilon;
            while (timer < pokeTimeOut) {
                timer += Time.deltaTime;
                yield return null;
            }
            CanPoke = true;
        }
    }
}
