/*
 * Drives a tap-to-continue button through a small state machine of Hidden, Showing, Armed, Fired
 * and Hiding. A first tap while Showing swaps the Continue mesh for a Confirm mesh and arms the
 * button. A second tap inside the armed window fires Action. A touch elsewhere, a too-quick second
 * tap or the armed timeout drops the button back to Showing. Update polls the timeout and finishes
 * a pending hide once no bounce is running, and Current hands out one shared instance, creating it
 * from a resource if the scene has none.
 */
using System;
using System.Collections;
using UnityEngine;
using SagoNavigation;
using SagoAudio;
using SagoTouch;
using SagoLayout;
using SagoApp;
using TalveLio;

namespace Babies.Activity {

    public class ContinueButton : MonoBehaviour {

        /// <summary>
        /// Showing accepts the first tap and Armed waits for a confirming one. Fired has run Action
        /// with touches off, and Hiding waits for bounces to end before becoming Hidden.
        /// </summary>
        public enum States {
            Showing,
            Hiding,
            Hidden,
            Armed,
            Fired
        }

        /// <summary>
        /// Runs when the button fires; Awake sets it to NavigateToWorld if nothing assigned it
        /// first.
        /// </summary>
        public virtual System.Action Action { get; set; }

        public virtual Artboard Artboard {
            get {
                m_Artboard = m_Artboard ? m_Artboard :
                             transform.Find("Artboard").GetComponent<Artboard>();
                return m_Artboard;
            }
        }

        public virtual Transform Confirm {
            get {
                m_Confirm = m_Confirm ? m_Confirm :
                            Artboard.Transform.Find("Meshes/Confirm");
                return m_Confirm;
            }
        }

        public virtual Transform Continue {
            get {
                m_Continue = m_Continue ? m_Continue :
                             Artboard.Transform.Find("Meshes/Continue");
                return m_Continue;
            }
        }

        /// <summary>
        /// True while either mesh has a BounceScaleBehaviour that exists, is active in the
        /// hierarchy and is enabled; RunHiding waits on this before hiding.
        /// </summary>
        public virtual bool IsBouncing {
            get {
                SagoApp.BounceScaleBehaviour bounce;

                bounce = Confirm.GetComponent<BounceScaleBehaviour>();
                if (bounce && bounce.gameObject.activeInHierarchy && bounce.enabled) {
                    return true;
                }

                bounce = Continue.GetComponent<BounceScaleBehaviour>();
                if (bounce && bounce.gameObject.activeInHierarchy && bounce.enabled) {
                    return true;
                }

                return false;
            }
        }

        public virtual SizeInPoints SizeInPoints {
            get {
                m_SizeInPoints = m_SizeInPoints ? m_SizeInPoints :
                                 GetComponentInChildren<SizeInPoints>();
                return m_SizeInPoints;
            }
        }

        public virtual States State { get; private set; }

        public virtual TouchArea TouchArea {
            get {
                m_TouchArea = m_TouchArea ? m_TouchArea :
                              GetComponentInChildren<TouchArea>();
                return m_TouchArea;
            }
        }

        public virtual TouchAreaObserver TouchAreaObserver {
            get {
                m_TouchAreaObserver = m_TouchAreaObserver ? m_TouchAreaObserver :
                                      GetComponentInChildren<TouchAreaObserver>();
                return m_TouchAreaObserver;
            }
        }

        public virtual Transform Transform {
            get {
                m_Transform = m_Transform ?? GetComponent<Transform>();
                return m_Transform;
            }
        }

        /// <summary>
        /// Acts only from Hidden or Armed. From Hidden the bounce is forced to 100 percent
        /// amplitude for this one trigger; from Armed it keeps its configured value, which is
        /// restored right after Trigger. With a configured 30, showing from Hidden bounces at 100
        /// and showing from Armed bounces at 30.
        /// </summary>
        public virtual void Show() {

            if (State == States.Hidden || State == States.Armed) {

                TouchArea.enabled = true;
                DismissArea.enabled = false;

                Confirm.gameObject.SetActive(false);
                Continue.gameObject.SetActive(true);

                var bounce = Continue.GetComponent<BounceScaleBehaviour>();

                var amplitude = bounce.AmplitudeInPercent;
                bounce.AmplitudeInPercent = (State == States.Armed) ?
                                            amplitude : 100;

                bounce.Trigger();
                bounce.AmplitudeInPercent = amplitude;

                State = States.Showing;
            }
        }

        /// <summary>
        /// If the state leaves Hidden before the delay passes, the coroutine ends without showing.
        /// </summary>
        public virtual void ShowAfterDelay(float delay) {
            StartCoroutine(RunShowAfterDelay(delay));
        }

        /// <summary>
        /// Only starts a hide: the Continue mesh is shown again and the state becomes Hiding, and
        /// RunHiding calls HideImmediate once IsBouncing reads false.
        /// </summary>
        public virtual void Hide() {

            if (State == States.Showing || State == States.Armed || State == States.Fired) {

                TouchArea.enabled = true;
                DismissArea.enabled = false;

                Confirm.gameObject.SetActive(false);
                Continue.gameObject.SetActive(true);

                State = States.Hiding;
            }
        }

        /// <summary>
        /// Hides both meshes and turns off the button's touch area, whatever the current state.
        /// </summary>
        public virtual void HideImmediate() {

            Confirm.gameObject.SetActive(false);
            Continue.gameObject.SetActive(false);

            TouchArea.enabled = false;

            State = States.Hidden;
        }

        /// <summary>
        /// A disabled bounce no longer counts in IsBouncing, so a pending hide can finish without
        /// waiting for it.
        /// </summary>
        public virtual void StopBouncing() {

            var bounce = Continue.GetComponent<BounceScaleBehaviour>();
            bounce.enabled = false;
        }

        public virtual void NavigateToWorld() {

            SceneNavigator.Instance.NavigateToScene(
                "World", LoadingSpinner.Create()
            );
        }

        /// <summary>
        /// Unity calls Reset when the component is added or reset in the editor; these are the
        /// inspector defaults.
        /// </summary>
        public virtual void Reset() {
            StartHidden = false;
            SkipArmedPhase = false;
            ArmedDuration = 1.75f;
            SpazzGuardDuration = 0.2f;
        }

        /// <summary>
        /// Predicates named by the Disable attributes below. CheckStartHidden and CheckAutoShow
        /// return true when their flag is off, and CheckSkipArmedPhase returns true when its flag
        /// is on.
        /// </summary>
        public static bool CheckStartHidden(UnityEngine.Object button) {
            return !(button as ContinueButton).StartHidden;
        }

        public static bool CheckAutoShow(UnityEngine.Object button) {
            return !(button as ContinueButton).AutoShow;
        }

        protected static bool CheckSkipArmedPhase(UnityEngine.Object button) {
            return (button as ContinueButton).SkipArmedPhase;
        }

        /// <summary>
        /// Returns null outside play mode, and during quit only the cached value, so nothing is
        /// created at shutdown. Otherwise it tries the cache, then any ContinueButton in the scene,
        /// then instantiates the Continue Button resource kept across scene loads.
        /// </summary>
        public static ContinueButton Current {
            get {
                if (!Application.isPlaying) { return null; }

                if (IsQuitting) { return s_Current; }

                if (s_Current == null) {

                    s_Current = FindObjectOfType<ContinueButton>();

                    if (s_Current == null) {
                        var resource = Resources.Load<GameObject>("Activity/Continue Button");
                        var instance = GameObject.Instantiate(resource);
                        instance.name = "Continue Button";

                        GameObject.DontDestroyOnLoad(instance);

                        s_Current = instance.GetComponentInChildren<ContinueButton>();
                    }
                }

                return s_Current;
            }
        }

        [Header("Visibility")]
        public bool StartHidden = false;

        [TalveLio.Disable(typeof(ContinueButton), "CheckStartHidden")]
        public bool AutoShow = false;

        [TalveLio.Disable(typeof(ContinueButton), "CheckAutoShow")]
        public float AutoShowDelay;

        [Header("Armed Phase")]
        public bool SkipArmedPhase = false;

        [TalveLio.Disable(typeof(ContinueButton), "CheckSkipArmedPhase")]
        public float ArmedDuration;

        [TalveLio.Disable(typeof(ContinueButton), "CheckSkipArmedPhase")]
        public float SpazzGuardDuration;

        protected static ContinueButton s_Current;

        [System.NonSerialized] private Artboard m_Artboard = null;
        [System.NonSerialized] private Transform m_Confirm = null;
        [System.NonSerialized] private TouchArea m_DismissArea = null;
        [System.NonSerialized] private TouchAreaObserver m_DismissAreaObserver = null;
        [System.NonSerialized] private Transform m_Continue = null;
        [System.NonSerialized] private SizeInPoints m_SizeInPoints = null;
        [System.NonSerialized] private TouchArea m_TouchArea = null;
        [System.NonSerialized] private TouchAreaObserver m_TouchAreaObserver = null;
        [System.NonSerialized] private Transform m_Transform = null;

        /// <summary>
        /// Reading DismissArea here also creates it on the camera on first access. Action is only
        /// defaulted if nothing set it beforehand.
        /// </summary>
        protected virtual void Awake() {

            TouchAreaObserver.TouchUpDelegate = OnTouchUp;
            DismissArea.enabled = false;

            if (StartHidden) {
                HideImmediate();
            }

            if (Action == null) {
                Action = NavigateToWorld;
            }
        }

        protected virtual void Start() {

            if (StartHidden && AutoShow) {
                ShowAfterDelay(AutoShowDelay);
            }
        }

        /// <summary>
        /// The armed timeout can move Armed back to Showing, and the hiding check finishes a Hide.
        /// </summary>
        protected virtual void Update() {
            RunArmedTimeout();
            RunHiding();
        }

        protected virtual void OnDestroy() {
            if (s_Current == this) {
                s_Current = null;
            }
        }

        protected static bool IsQuitting { get; set; }

        protected virtual void OnApplicationQuit() {
            IsQuitting = true;
        }

        // -- SagoTouch.TouchAreaObserver Delegates ------------------------

        private void OnTouchUp(TouchArea touchArea, SagoTouch.Touch touch) {

            // Only taps count; in Hidden, Hiding or Fired they fall through the switch and do
            // nothing.
            if (touch.IsTap) {
                switch (State) {

                    case States.Showing:
                        if (SkipArmedPhase) {
                            FireFromShowing();
                        } else {
                            Arm();
                        }
                        break;

                    case States.Armed:
                        Fire();
                        break;
                }
            }
        }

        /// <summary>
        /// A touch down anywhere on the camera cancels an armed button; outside Armed, Disarm does
        /// nothing.
        /// </summary>
        private void OnTouchDismissArea(TouchArea touchArea, SagoTouch.Touch touch) {
            Disarm();
        }

        // -- Private Instance Properties ----------------------------------

        private float ArmedTimestamp { get; set; }

        /// <summary>
        /// Created on first access as a TouchArea on the artboard camera that takes touches
        /// anywhere and passes them on. Its priority is one below the button's own area, and an
        /// observer routes touch down to OnTouchDismissArea.
        /// </summary>
        private TouchArea DismissArea {
            get {
                if (!m_DismissArea) {

                    var priority = TouchArea.Priority - 1;
                    var cam = Artboard.Camera;

                    m_DismissArea = cam.gameObject.AddComponent<TouchArea>();
                    m_DismissArea.TouchAnywhere = true;
                    m_DismissArea.PassTouchesThrough = true;
                    m_DismissArea.Priority = priority;

                    var observer = cam.gameObject.AddComponent<TouchAreaObserver>();
                    observer.TouchDownDelegate = OnTouchDismissArea;
                }

                return m_DismissArea;
            }
        }

        /// <summary>
        /// Accumulates frame time while Hidden, and Show then moves the state to Showing, ending
        /// the loop. With a delay of 1 at 60 frames per second, Show runs on about the 61st frame.
        /// </summary>
        private IEnumerator RunShowAfterDelay(float delay) {
            var timeElapsed = 0f;

            while (State == States.Hidden) {
                timeElapsed += Time.deltaTime;

                if (timeElapsed > delay) {
                    Show();
                }

                yield return null;
            }
        }

        /// <summary>
        /// The timestamp lets Fire and RunArmedTimeout measure how long the button has been armed.
        /// </summary>
        private void Arm() {

            if (State == States.Showing) {

                DismissArea.enabled = true;

                Confirm.gameObject.SetActive(true);
                Continue.gameObject.SetActive(false);

                var bounce = Confirm.GetComponent<BounceScaleBehaviour>();
                bounce.Trigger();

                ArmedTimestamp = Time.time;

                State = States.Armed;
            }
        }

        private void Disarm() {

            if (State == States.Armed) {

                DismissArea.enabled = false;

                Confirm.gameObject.SetActive(false);
                Continue.gameObject.SetActive(true);

                var bounce = Continue.GetComponent<BounceScaleBehaviour>();
                bounce.Trigger();

                State = States.Showing;
            }
        }

        /// <summary>
        /// A second tap sooner than SpazzGuardDuration after arming disarms instead of firing. With
        /// arming at 5.0 and the default 0.2, a tap at 5.1 returns to Showing and a tap at 5.3
        /// fires. The state becomes Fired before Action runs, so Fire cannot run again until the
        /// button is shown and armed anew.
        /// </summary>
        private void Fire() {

            if (State == States.Armed) {

                var deltaTime = Time.time - ArmedTimestamp;
                if (deltaTime < SpazzGuardDuration) {
                    Disarm();
                    return;
                }

                TouchArea.enabled = false;
                DismissArea.enabled = false;

                var bounce = Confirm.GetComponent<BounceScaleBehaviour>();
                bounce.Trigger();

                State = States.Fired;

                if (Action == null) {
                    Debug.LogWarning("ContinueButton fired with no Action assigned", this);
                } else {
                    Action();
                }
            }
        }

        /// <summary>
        /// Called only from OnTouchUp in Showing with SkipArmedPhase set, so it does not check the
        /// state itself.
        /// </summary>
        private void FireFromShowing() {

            TouchArea.enabled = false;
            DismissArea.enabled = false;

            var bounce = Continue.GetComponent<BounceScaleBehaviour>();
            bounce.Trigger();

            var audio = GetComponentInChildren<AudioSet>();
            audio.Play("Tap");

            State = States.Fired;

            if (Action == null) {
                Debug.LogWarning("ContinueButton fired with no Action assigned", this);
            } else {
                Action();
            }
        }

        /// <summary>
        /// With the default ArmedDuration of 1.75, a button armed at 10.0 returns to Showing on the
        /// first frame after 11.75.
        /// </summary>
        private void RunArmedTimeout() {

            if (State == States.Armed) {

                var deltaTime = Time.time - ArmedTimestamp;
                if (deltaTime > ArmedDuration) {
                    Disarm();
                }
            }
        }

        private void RunHiding() {

            if (State == States.Hiding && !IsBouncing) {
                HideImmediate();
            }
        }
    }
}
