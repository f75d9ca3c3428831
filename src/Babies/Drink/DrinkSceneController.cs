/*
 * Runs the drink activity scene. It spawns bottle prefabs, and now and then a non-bottle prefab
 * instead. It hands out milk colours, each with a mood appeal, and lends milk and stencil material
 * pairs from a pool that Start fills. Scene events are passed on to the child PuppetMaster. Colour
 * and appeal share one random index: NextMilkColour creates and advances it, and
 * CurrentMilkColorAppeal only reads it, so a colour must be drawn before its appeal is asked for.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TalveLio;
using BabyPuppet;
using Babies.Activity;

namespace Babies.Drink {
    public class DrinkSceneController : ActivitySceneController {
        #region Properties
        public Camera Camera {
            get {
                m_Camera = m_Camera ?? GetComponentInChildren<Camera>();
                return m_Camera;
            }
        }

        public DepthGroup DepthGroupDragging {
            get { return m_DepthGroupDragging; }
        }

        public DepthGroup DepthGroupDropped {
            get { return m_DepthGroupDropped; }
        }

        public float DrinkingAngle {
            get { return m_DrinkingAngle; }
        }

        public float FloorY {
            get { return m_FloorY; }
        }

        public PuppetMaster PuppetMaster {
            get {
                m_PuppetMaster = m_PuppetMaster ?? GetComponentInChildren<PuppetMaster>();
                return m_PuppetMaster;
            }
        }
        #endregion

        #region IProvideBottles
        public virtual int MinRealBottlesBeforeNon {
            get { return m_MinRealBottlesBeforeNon; }
        }

        /// <summary>
        /// The first read creates the random index over m_MilkColours and returns the entry at
        /// Current; every later read returns the entry at Next, so each read moves on to a colour.
        /// </summary>
        public virtual Color NextMilkColour {
            get {
                if(m_RandomMilkColourIndex == null) {
                    m_RandomMilkColourIndex = new TalveLio.RandomArrayIndex(m_MilkColours.Length);
                    return m_MilkColours[m_RandomMilkColourIndex.Current];
                }
                else {
                    return m_MilkColours[m_RandomMilkColourIndex.Next];
                }
            }
        }

        public virtual float NonBottleProbability {
            get { return m_NonBottleProbability; }
        }

        /// <summary>
        /// Builds one MoodKey per milk colour on first use, then returns the key for the colour
        /// last given by NextMilkColour; it reads m_RandomMilkColourIndex, which only
        /// NextMilkColour creates.
        /// </summary>
        public virtual MoodKey CurrentMilkColorAppeal {
            get {
                if(m_MilkColourAppeals == null) {
                    m_MilkColourAppeals = new List<MoodKey>(m_MilkColours.Length);

                    MoodKey[] vAllMoodKeys = (MoodKey[])Enum.GetValues(typeof(MoodKey));

                    for(int i = 0; i < m_MilkColours.Length; i++) {
                        // Colours beyond the number of MoodKey values get a random key; the int
                        // overload of Random.Range excludes its upper bound, so this casts 2, 3 or
                        // 4.
                        if(i >= vAllMoodKeys.Length) {
                            m_MilkColourAppeals.Add((MoodKey)UnityEngine.Random.Range(2, 5));
                        }
                        else {
                            m_MilkColourAppeals.Add(vAllMoodKeys[i % vAllMoodKeys.Length]);
                        }
                    }

                    //Randomise some indexes
                    for(int i = 0; i < m_MilkColourAppeals.Count; i++) {
                        // Swaps each slot with a random slot, possibly an earlier one, so keys no
                        // longer follow enum order; the list is built once, so a colour keeps its
                        // appeal for the scene.
                        int vNewIndex = UnityEngine.Random.Range(0, m_MilkColourAppeals.Count);
                        if(vNewIndex != i) {
                            MoodKey vTemp = m_MilkColourAppeals[i];
                            m_MilkColourAppeals[i] = m_MilkColourAppeals[vNewIndex];
                            m_MilkColourAppeals[vNewIndex] = vTemp;
                        }
                    }
                }

                return m_MilkColourAppeals[m_RandomMilkColourIndex.Current];
            }
        }
        #endregion

        #region IHaveMilk
        /// <summary>
        /// Lends the last set in the pool and removes it, so sets lent at the same time differ.
        /// This needs Start to have filled the pool. On an empty pool it logs an error and returns
        /// the first configured set instead.
        /// </summary>
        public virtual MilkMaterialSet ReserveMilkMaterialSet() {
            if(AvailableMilkMaterialSets.Count > 0) {
                int vIndex = AvailableMilkMaterialSets.Count - 1;

                MilkMaterialSet vMaterialSet = AvailableMilkMaterialSets[vIndex];
                AvailableMilkMaterialSets.RemoveAt(vIndex);

                return vMaterialSet;
            }
            else {
                Debug.LogError("No available material!");
                return m_MilkMaterialSets[0];
            }
        }

        /// <summary>
        /// Puts a lent set back; a null set or one already in the pool is logged and not added, so
        /// the pool never holds a duplicate.
        /// </summary>
        public virtual void ReturnMilkMaterialSet(MilkMaterialSet mms) {
            if(mms == null) {
                Debug.LogError("Returned a null material set!");
            }
            else if(AvailableMilkMaterialSets.Contains(mms)) {
                Debug.LogWarning("Returning material set that is already available!");
            }
            else {
                AvailableMilkMaterialSets.Add(mms);
            }
        }
        #endregion

        #region Event handling
        public virtual void OnDragBottle(Bottle bottle) {
            if(PuppetMaster) {
                PuppetMaster.OnDragBottle(bottle);
            }
        }

        public virtual GameObject SpawnBottle() {
            GameObject vPrefab;

            //Check that it's ok to show a unreal bottle
            if(RealBottlesSinceNonBottle > MinRealBottlesBeforeNon
            && m_NonBottlePrefabs.Length > 0
            && NonBottleProbability > 0 && UnityEngine.Random.value <= NonBottleProbability) {
                // A non-bottle is only rolled once the run of real bottles is strictly longer than
                // the minimum: with a minimum of 2, the spawn after the third real bottle is the
                // first that can roll. Random.value can reach 1, so probability 1 always picks a
                // non-bottle once allowed.
                vPrefab = NextNonBottlePrefab;
                RealBottlesSinceNonBottle = 0;
            }
            else {
                vPrefab = NextBottlePrefab;
                RealBottlesSinceNonBottle++;
            }

            return Instantiate(vPrefab);
        }

        public override void OnBodyBehaviourComplete(BodyBehaviour behaviour) {
            base.OnBodyBehaviourComplete(behaviour);
        }

        public override void OnFaceBehaviourComplete(FaceBehaviour behaviour) {
            base.OnFaceBehaviourComplete(behaviour);

            // Puppet comes from the base controller; only expressions whose names contain these
            // words end the single-take animation.
            string vExpressionName = Puppet.FaceExpression.name;
            if(vExpressionName.Contains("Unimpressed") || vExpressionName.Contains("Wince")) {
                PuppetMaster.FinishedSingleTakeAnim();
            }
        }

        public override void OnPokePuppet(Puppet puppet) {
            base.OnPokePuppet(puppet);

            PuppetMaster.OnPoke();
        }
        #endregion
        #region Methods
        /// <summary>
        /// Unity calls this in the editor when the component is added or reset, filling the floor
        /// height, drinking angle and seven default milk colours.
        /// </summary>
        public virtual void Reset() {
            m_FloorY = -1.25f;
            m_DrinkingAngle = 240;
            m_MilkColours = new Color[]{
                new Color32(255, 250, 239, 255),
                new Color32(214, 134, 78, 255),
                new Color32(255, 149, 213, 255),
                new Color32(231, 123, 164, 255),
                new Color32(162, 182, 77, 255),
                new Color32(171, 105, 222, 255),
                new Color32(255, 214, 151, 255)
            };
        }

        protected virtual void Start() {
            // Copies the configured sets, so lending and returning never change m_MilkMaterialSets
            // itself, which stays the fallback for an empty pool.
            AvailableMilkMaterialSets = new List<MilkMaterialSet>(m_MilkMaterialSets);

            // Uses the sound controller's static Instance, which is only set while that component
            // is enabled.
            DrinkSoundController.Instance.DennisIn();
        }
        #endregion

        #region Subclasses
        protected List<MilkMaterialSet> AvailableMilkMaterialSets { get; set; }

        [Serializable]
        public class MilkMaterialSet {
            public Material Milk;
            public Material Stencil;
        }
        #endregion

        #region Private data

        [SerializeField]
        protected float m_FloorY;
        [SerializeField]
        protected float m_DrinkingAngle = 240;
        [SerializeField]
        protected GameObject[] m_BottlePrefabs;
        [SerializeField]
        protected GameObject[] m_NonBottlePrefabs;
        [SerializeField]
        [Range(0, 1f)]
        protected float m_NonBottleProbability;
        [SerializeField]
        protected int m_MinRealBottlesBeforeNon;
        [SerializeField]
        protected Color[] m_MilkColours;
        [SerializeField]
        protected MilkMaterialSet[] m_MilkMaterialSets;
        [SerializeField]
        protected DepthGroup m_DepthGroupDropped;
        [SerializeField]
        protected DepthGroup m_DepthGroupDragging;

        [NonSerialized]
        protected Camera m_Camera;
        [NonSerialized]
        protected PuppetMaster m_PuppetMaster;
        [NonSerialized]
        protected TalveLio.RandomArrayIndex m_RandomBottleIndex;
        [NonSerialized]
        protected TalveLio.RandomArrayIndex m_RandomMilkColourIndex;
        [NonSerialized]
        protected TalveLio.RandomArrayIndex m_RandomNonBottleIndex;
        [NonSerialized]
        protected List<MoodKey> m_MilkColourAppeals;

        /// <summary>
        /// The first read creates the index over m_BottlePrefabs and uses Current; later reads use
        /// Next. m_BottlePrefabs needs at least one entry.
        /// </summary>
        protected virtual GameObject NextBottlePrefab {
            get {
                if(m_RandomBottleIndex == null) {
                    m_RandomBottleIndex = new TalveLio.RandomArrayIndex(m_BottlePrefabs.Length);
                    return m_BottlePrefabs[m_RandomBottleIndex.Current];
                }
                else {
                    return m_BottlePrefabs[m_RandomBottleIndex.Next];
                }
            }
        }

        /// <summary>
        /// Same pattern over m_NonBottlePrefabs; SpawnBottle only reads it when that array is
        /// non-empty.
        /// </summary>
        protected virtual GameObject NextNonBottlePrefab {
            get {
                if(m_RandomNonBottleIndex == null) {
                    m_RandomNonBottleIndex = new TalveLio.RandomArrayIndex(m_NonBottlePrefabs.Length);
                    return m_NonBottlePrefabs[m_RandomNonBottleIndex.Current];
                }
                else {
                    return m_NonBottlePrefabs[m_RandomNonBottleIndex.Next];
                }
            }
        }

        /// <summary>
        /// Real bottles spawned since the last non-bottle, counted by SpawnBottle.
        /// </summary>
        protected int RealBottlesSinceNonBottle { get; set; }
        #endregion
    }
}
