/*
 * Drives a baby puppet's mood, look target, body pose and face behaviour in the drink activity, in
 * response to bottle events and idle time. The public On... handlers receive bottle pickup, drag,
 * drop, give and drink events. They act on the child Puppet through SetTarget, SetMood,
 * SetBodyBehaviourByItem and SetFaceBehaviour, and most face changes are gated by
 * CanChangeFaceBehaviour. Each Update forces an idle body when nothing is targeted, eases the
 * puppet's panic toward the level set while dragging, and runs a boredom check that picks or drops
 * a bottle target. RandomArrayIndex is a separate helper that walks shuffled indices without
 * repeating one across a reshuffle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BabyPuppet;
using Babies.Activity;
using SagoEasing;
using UnityEngine;

namespace Babies.Drink
{
    public class PuppetMaster : MonoBehaviour
    {
        [SerializeField]
        protected Transform m_DrinkFocus;

        /// <summary>
        /// Seconds a face expression must have run before a targeted bottle may change the face
        /// again; see IsTooSoonForExpressionChange.
        /// </summary>
        [SerializeField][Range(0, 3)]
        protected float m_MinExpressionDuration;

        /// <summary>
        /// Seconds both the face behaviour and the expression must have run before IsBored can
        /// become true.
        /// </summary>
        [Range(0, 10)]
        [SerializeField]
        protected float m_TimeUntilBored;

        /// <summary>
        /// Fraction of the remaining gap to PanicTarget closed on each Update; 0 never moves the
        /// panic level, and 1 jumps to the target at once.
        /// </summary>
        [SerializeField][Range(0, 1)]
        protected float m_PanicResponse;

        /// <summary>
        /// Scales the bottle-to-torso distance into the 0..1 easing input in OnDragBottle, so
        /// larger values make panic fade at shorter distances.
        /// </summary>
        [SerializeField][Range(0, 1)]
        protected float m_PanicFalloff;

        [SerializeField]
        protected List<DrinkAppealData> m_DrinkAmounts;

        [SerializeField]
        protected List<CustomPuppetData> m_CustomPuppetSettings;

        [NonSerialized]
        protected Dictionary<BabyName, CustomPuppetData> m_CustomPuppetDataMap;

        [NonSerialized]
        protected Dictionary<MoodKey, DrinkAppealData> m_DrinkAmountsMap;

        [NonSerialized]
        protected Collider2D m_GiveBottleCollider;

        [NonSerialized]
        protected Puppet m_Puppet;

        [NonSerialized]
        protected Transform m_Transform;

        /// <summary>
        /// Throws nothing for a missing key, because CustomPuppetSettings holds an entry for every
        /// BabyName; a baby without inspector data gets the default zero offset.
        /// </summary>
        public virtual Vector2 CustomMouthOffset {
            get {
                return CustomPuppetSettings[ActivityBabyChooser.ActiveBaby].MouthOffset;
            }
        }

        /// <summary>
        /// Built once on first read: every BabyName gets a default entry, then inspector entries
        /// overwrite theirs, with the later of two duplicates winning. Edits to the serialized list
        /// after that first read are not seen.
        /// </summary>
        public virtual Dictionary<BabyName, CustomPuppetData> CustomPuppetSettings {
            get {
                if(m_CustomPuppetDataMap == null){
                    m_CustomPuppetDataMap = new Dictionary<BabyName, CustomPuppetData>();
                    foreach(var v in System.Enum.GetValues(typeof(BabyName)).Cast<BabyName>()){
                        m_CustomPuppetDataMap.Add(v, new CustomPuppetData(v));
                    }
                    foreach(var v in m_CustomPuppetSettings){
                        m_CustomPuppetDataMap[v.Baby] = v;
                    }
                }
                return m_CustomPuppetDataMap;
            }
        }

        /// <summary>
        /// Built lazily like CustomPuppetSettings: one default DrinkAppealData per MoodKey, then
        /// overwritten by inspector entries keyed on Mood.
        /// </summary>
        public virtual Dictionary<MoodKey, DrinkAppealData> DrinkAmounts {
            get {
                if(m_DrinkAmountsMap == null){
                    m_DrinkAmountsMap = new Dictionary<MoodKey, DrinkAppealData>();
                    foreach(var v in System.Enum.GetValues(typeof(MoodKey)).Cast<MoodKey>()){
                        m_DrinkAmountsMap.Add(v, new DrinkAppealData(v));
                    }
                    foreach(var v in m_DrinkAmounts){
                        m_DrinkAmountsMap[v.Mood] = v;
                    }
                }
                return m_DrinkAmountsMap;
            }
        }

        public virtual Transform DrinkFocus {
            get { return m_DrinkFocus; }
        }

        public virtual Collider2D GiveBottleCollider {
            get {
                // Fetched once on first use and cached in the field.
                m_GiveBottleCollider = m_GiveBottleCollider ?? GetComponent<Collider2D>();
                return m_GiveBottleCollider;
            }
        }

        public virtual bool IsDrinking { get; protected set; }

        public virtual float MinExpressionDuration {
            get { return m_MinExpressionDuration; }
        }

        public virtual float PanicFalloff {
            get { return m_PanicFalloff; }
        }

        public virtual float PanicResponse {
            get { return m_PanicResponse; }
        }

        public virtual Puppet Puppet {
            get {
                m_Puppet = m_Puppet ?? GetComponentInChildren<Puppet>();
                return m_Puppet;
            }
        }

        /// <summary>
        /// Null whenever the current activity scene is not a DrinkSceneController, because of the
        /// as cast.
        /// </summary>
        public virtual DrinkSceneController Scene {
            get { return ActivitySceneController.Current as DrinkSceneController; }
        }

        public virtual float TimeUntilBored {
            get { return m_TimeUntilBored; }
        }

        public virtual Transform Transform {
            get {
                m_Transform = m_Transform ?? GetComponent<Transform>();
                return m_Transform;
            }
        }

        public void OnNewBottle(Bottle bottle)
        {
        }

        /// <summary>
        /// When a face change is allowed, the bottle's appeal sets the mood, the puppet targets the
        /// bottle, and the body reaches, avoids or idles by appeal.
        /// </summary>
        public void OnPickupBottle(Bottle bottle)
        {
            if (CanChangeFaceBehaviour) {
                SetMood(bottle.Appeal);
                SetTarget(bottle);
                SetBodyBehaviourByItem(bottle);
            }
        }

        public void OnDragBottle(Bottle bottle)
        {
            // A drag with no current target is treated as a pickup, so the baby reacts even
            // without a separate pickup event.
            if (IsTargetBottle(null)) {
                OnPickupBottle(bottle);
            }
            if (IsTargetBottle(bottle)) {
                // Example: distance 0.5 with PanicFalloff 0.4 gives falloff 0.2, which eases
                // between 1 and 0 to set PanicTarget; distances of 2.5 or more clamp to 1.
                var difference = (Vector2)bottle.Transform.position - Puppet.Torso.RestingEndPoint;
                var falloff = Mathf.Clamp01(difference.magnitude * PanicFalloff);

                PanicTarget = Sine.EaseInOut(1, 0, falloff);
            }
        }

        public void OnDropBottle(Bottle bottle)
        {
            // Drops of bottles the puppet is not looking at are ignored.
            if (!IsTargetBottle(bottle)) {
                return;
            }
            PanicTarget = 0;

            SetTarget(null);
            if (CanChangeFaceBehaviour) {
                // The mood set here is never below 2, whatever the bottle's appeal; for example,
                // an appeal casting to 0 still sets mood 2.
                Puppet.SetMood(Mathf.Max(2, (int)bottle.Appeal));
                Puppet.FlipMood();
                SetFaceBehaviour(DrinkEvent.OnDropBottle);
            }
            Puppet.SetBodyBehaviour<IdleBodyBehaviour>();
        }

        public void OnGiveBottle(Bottle bottle)
        {
            // Clears the target only when it is this bottle, but mood, body, face and IsDrinking
            // are set unconditionally, bypassing CanChangeFaceBehaviour.
            if (IsTargetBottle(bottle)) {
                PanicTarget = 0;
                SetTarget(null);
            }

            SetMood(bottle.Appeal);
            Puppet.SetBodyBehaviour<IdleBodyBehaviour>();
            SetFaceBehaviour(DrinkEvent.OnGiveBottle);
            IsDrinking = true;
        }

        public void OnDrink(Bottle bottle)
        {
            SetFaceBehaviour(DrinkEvent.OnDrink);
            Puppet.SetBodyBehaviour<IdleBodyBehaviour>();
            // Looks at the fixed drink focus point instead of the bottle while drinking; the
            // OnDrink face also blocks CanChangeFaceBehaviour until drinking ends.
            Puppet.Target = DrinkFocus;
            IsDrinking = true;
        }

        public void OnDrinkEndByBaby(Bottle bottle)
        {

            // An emptied bottle plays its own face event; otherwise the baby stopped on its own.
            if (bottle.IsEmpty) {
                Puppet.Target = null;

                Puppet.SetBodyBehaviour<IdleBodyBehaviour>();
                SetFaceBehaviour(DrinkEvent.OnDrinkEndByEmpty);
            } else {
                SetTarget(null);

                Puppet.SetBodyBehaviour<IdleBodyBehaviour>();
                SetFaceBehaviour(DrinkEvent.OnDrinkEndByBaby);
            }

            IsDrinking = false;
        }

        public void OnDrinkEndByPlayer(Bottle bottle)
        {
            PanicTarget = 0;

            // Disliked or neutral bottles are let go; liked ones are reached for again as they are
            // pulled away.
            if (bottle.Appeal <= MoodKey.Neutral) {
                SetTarget(null);
                Puppet.SetBodyBehaviour<IdleBodyBehaviour>();
            } else {
                SetTarget(bottle);
                Puppet.SetBodyBehaviour<ReachBodyBehaviour>();
            }

            SetFaceBehaviour(DrinkEvent.OnDrinkEndByPlayer);

            IsDrinking = false;
        }

        public void OnPoke()
        {
            if (CanChangeFaceBehaviour) {
                Puppet.SetBodyBehaviour<IdleBodyBehaviour>();
                // Retrigger is true, so each poke replays the OnPoke face even if it is already
                // current.
                SetFaceBehaviour(DrinkEvent.OnPoke, true);
            }
        }

        public void FinishedSingleTakeAnim()
        {
            Puppet.SetFaceBehaviour("Idle");
        }

        /// <summary>
        /// Unity calls Reset when the component is added or reset in the editor; only the
        /// expression throttle gets a default here.
        /// </summary>
        public virtual void Reset()
        {
            m_MinExpressionDuration = 0.5f;
        }

        protected virtual void Update()
        {
            // Order matters: the body pose is settled first, then panic eases, then boredom may
            // retarget for the next frame.
            if (IsTargetBottle(null) && !(Puppet.BodyBehaviour is IdleBodyBehaviour)) {
                Puppet.SetBodyBehaviour<IdleBodyBehaviour>();
            }
            UpdatePanic();
            UpdateBored();
        }

        protected bool IsBored {
            get {
                // Boredom is only possible with no target, or while the face is already OnBored or
                // Idle, so an active reaction to a target is not interrupted.
                if (!IsTargetBottle(null) && !IsCurrentFaceBehaviour(DrinkEvent.OnBored) && !IsCurrentFaceBehaviour("Idle")) {
                    return false;
                }
                if (Puppet.FaceBehaviour.TimeSinceEnabled < TimeUntilBored) {
                    return false;
                }
                if (Puppet.FaceExpression.TimeSinceEnabled < TimeUntilBored) {
                    return false;
                }
                return true;
            }
        }

        protected bool NewBottleHasBeenTargeted { get; set; }

        protected float PanicTarget { get; set; }

        private bool IsTargetBottle(Bottle bottle)
        {
            // With a bottle, compares its transform to the puppet's target; with null, asks
            // whether the puppet has no target.
            return bottle ? (bottle.Transform == Puppet.Target) : (Puppet.Target == null);
        }

        private void SetFaceBehaviour(DrinkEvent drinkEvent)
        {
            SetFaceBehaviour(drinkEvent, false);
        }

        private void SetFaceBehaviour(DrinkEvent drinkEvent, bool retrigger)
        {
            // Skips a change to the face already showing unless retrigger is set, so repeated
            // events do not restart the same behaviour.
            if (retrigger || !IsCurrentFaceBehaviour(drinkEvent)) {
                Puppet.SetFaceBehaviour(BehaviourName(drinkEvent));
            }
        }

        private bool CanChangeFaceBehaviour {
            // Blocks face changes during the expression throttle and for as long as the drinking
            // face is active.
            get { return !IsTooSoonForExpressionChange && !IsCurrentFaceBehaviour(DrinkEvent.OnDrink); }
        }

        private bool IsCurrentFaceBehaviour(string behaviourName)
        {
            return Puppet.FaceBehaviour.name == behaviourName;
        }

        private bool IsCurrentFaceBehaviour(DrinkEvent drinkEvent)
        {
            return Puppet.FaceBehaviour.name == BehaviourName(drinkEvent);
        }

        private bool IsTooSoonForExpressionChange {
            // This throttle applies only once a bottle has been targeted (SetTarget).
            get { return (Puppet.FaceExpression.TimeSinceEnabled < MinExpressionDuration && NewBottleHasBeenTargeted); }
        }

        private string BehaviourName(DrinkEvent drinkEvent)
        {
            // Face behaviour names are the enum names, e.g. DrinkEvent.OnBored maps to "OnBored",
            // so renaming an enum member breaks the match with the puppet's behaviour names.
            return drinkEvent.ToString();
        }


        private void SetBodyBehaviourByItem(Bottle bottle)
        {
            // High appeal reaches, low appeal avoids, and Neutral or any other value idles.
            switch (bottle.Appeal) {
            case MoodKey.High:
            case MoodKey.VeryHigh:
                Puppet.SetBodyBehaviour<ReachBodyBehaviour>();
                break;
            case MoodKey.VeryLow:
            case MoodKey.Low:
                Puppet.SetBodyBehaviour<AvoidBodyBehaviour>();
                break;
            default:
                Puppet.SetBodyBehaviour<IdleBodyBehaviour>();
                break;
            }
        }


        private void SetMood(MoodKey mood)
        {
            SetMood((int)mood);
        }

        private void SetMood(int mood)
        {
            Puppet.SetMood(mood);
        }

        private void SetTarget(Bottle bottle)
        {
            // Only a real bottle sets NewBottleHasBeenTargeted, which arms the expression
            // throttle; clearing the target leaves it as it is.
            if (bottle) {
                NewBottleHasBeenTargeted = true;
            }
            Puppet.Target = bottle ? bottle.Transform : null;
        }

        private Bottle GetRandomBottle()
        {
            // Only non-empty bottles under the scene are candidates; returns null when there are
            // none, and then UpdateBored leaves the target empty.
            var bottles = new List<Bottle>();
            foreach (var bottle in Scene.GetComponentsInChildren<Bottle>()) {
                if (bottle.IsEmpty) {
                    continue;
                }
                bottles.Add(bottle);
            }
            if (bottles.Count > 0) {
                return bottles[UnityEngine.Random.Range(0, bottles.Count)];
            }
            return null;
        }

        private void UpdatePanic()
        {
            // Exponential approach, applied once per frame: with PanicResponse 0.2, a level
            // starting at 0 toward target 1 goes 0.2, 0.36, 0.488 and so on.
            Puppet.PanicLevel += (PanicResponse) * (PanicTarget - Puppet.PanicLevel);
        }

        private void UpdateBored()
        {
            // A bored baby with no target picks a random bottle to want; one with a target gives
            // it up and goes neutral. Either way the OnBored face is replayed.
            if (IsBored) {
                if (IsTargetBottle(null)) {
                    var bottle = GetRandomBottle();
                    if (bottle) {
                        SetMood(bottle.Appeal);
                        SetTarget(bottle);
                        SetBodyBehaviourByItem(bottle);
                    }
                } else {
                    SetMood(MoodKey.Neutral);
                    SetTarget(null);
                    Puppet.SetBodyBehaviour<IdleBodyBehaviour>();
                }
                SetFaceBehaviour(DrinkEvent.OnBored, true);
            }
        }

        [Serializable]
        public class DrinkAppealData
        {
            public MoodKey Mood;

            [Range(0, 1)]
            public float Amount = 0.35f;

            public float Time = 5f;

            public DrinkAppealData(MoodKey mood, float amount = 0.35f, float time = 5)
            {
                Mood = mood;
                Amount = amount;
                Time = time;
            }
        }

        [Serializable]
        public class CustomPuppetData
        {
            public BabyName Baby;
            public Vector2 MouthOffset;

            public CustomPuppetData(BabyName baby)
            {
                Baby = baby;
            }
        }

        public enum DrinkEvent
        {
            OnPickupBottle = 0,
            OnDropBottle,
            OnGiveBottle,
            OnDrink,
            OnDrinkEndByBaby,
            OnDrinkEndByEmpty,
            OnDrinkEndByPlayer,
            OnPoke,
            OnBored,
        }
    }

    public class RandomArrayIndex
    {
        /// <summary>
        /// Fills the indices 0..count-1 and shuffles them; with count 0, reading Current throws
        /// because the list is empty.
        /// </summary>
        public RandomArrayIndex(int count)
        {
            CurrentIndex = 0;
            Indices = new List<int>(count);
            for (var i = 0; i < count; i++) {
                Indices.Add(i);
            }
            Shuffle();
        }

        public int Current { get { return Indices[CurrentIndex]; } }

        public int Next {
            get {
                var valueOfCurrentIndex = Current;
                CurrentIndex++;
                // On wrapping past the end, it reshuffles and swaps the first and last entries if
                // the new first equals the value just returned. Example: [2,0,1] ends on 1; if the
                // reshuffle gives [1,2,0], the swap gives [0,2,1] and Next returns 0.
                if (CurrentIndex >= Count) {
                    CurrentIndex = 0;
                    Shuffle();
                    if (Current == valueOfCurrentIndex && Count > 1) {
                        var swapValue = Indices[0];
                        Indices[0] = Indices[Count - 1];
                        Indices[Count - 1] = swapValue;
                    }
                }
                return Indices[CurrentIndex];
            }
        }

        protected int Count { get { return Indices.Count; } }

        protected int CurrentIndex { get; set; }

        protected List<int> Indices { get; set; }

        protected void Shuffle()
        {
            // Each position is swapped with a random position anywhere in the list, including
            // earlier ones.
            for (var i = 0; i < Count; i++) {
                var swapIndex = UnityEngine.Random.Range(0, Count);
                if (swapIndex == i) {
                    continue;
                }
                var swapValue = Indices[i];
                Indices[i] = Indices[swapIndex];
                Indices[swapIndex] = swapValue;
            }
        }
    }
}
