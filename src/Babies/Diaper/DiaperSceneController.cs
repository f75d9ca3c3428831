/*
 * Runs the diaper-change loop. DiaperCycleAsync allows distraction for 2 s, then fills the diaper,
 * creates the stain and waits for the puppet's face to change before marking the diaper full.
 * Pulling the diaper off spawns a DirtyDiaper that takes over the touch. Throwing or disposing of
 * it clears it. Once the stain is cleaned, a coroutine waits for disposal, has the hugbot bring a
 * clean diaper, resets the overlay and restarts the cycle. Child components are found on first use
 * and cached.
 */
using UnityEngine;
using System.Collections;
using Babies.Activity;

namespace Babies.Diaper
{
	public class DiaperSceneController : ActivitySceneController
	{
		public HugbotController HugbotController
		{
			get
			{
				m_HugbotController =m_HugbotController ?? GetComponentInChildren<HugbotController>();
				return m_HugbotController;
			}
		}

		public PuppetMaster PuppetMaster
		{
			get
			{
				m_PuppetMaster =m_PuppetMaster ?? this.GetComponentInChildren<PuppetMaster>();
				return m_PuppetMaster;
			}
		}
		
		public DiaperOverlay DiaperOverlay
		{
			get
			{
				m_DiaperOverlay =m_DiaperOverlay ?? this.GetComponentInChildren<DiaperOverlay>();
				return m_DiaperOverlay;
			}
		}

		public Trashcan Trashcan
		{
			get
			{
				m_Trashcan =m_Trashcan ?? GetComponentInChildren<Trashcan>();
				return m_Trashcan;
			}
		}
        
        public bool IsDiaperFull { get; private set; }
        
        protected override void Awake()
        {
			base.Awake();
            IsDiaperFull = false;
        }
        
        void Start()
        {
			StartCoroutine(DiaperCycleAsync());
        }
        
        public void CreateDirtyDiaper(Vector3 fromPos, SagoTouch.Touch touch)
        {
            // The clone is activated so it runs even when the template object is inactive.
            GameObject dirtyDiaperObj = Object.Instantiate(DirtyDiaperObject, fromPos, Quaternion.identity);
            dirtyDiaperObj.SetActive(true);
            DirtyDiaper = dirtyDiaperObj.GetComponent<DirtyDiaper>();
            DirtyDiaper.Transform.parent = this.transform;
			// The touch is handed over before the clone's Start, so it follows the finger from its
			// first Update.
			DirtyDiaper.SupplyTouch(touch);
            PuppetMaster.OnDirtyDiaperRemove(DirtyDiaper.Transform);
            // Clearing the flag stops the overlay from grabbing again until the next fill.
            IsDiaperFull = false;
            StainController.ReadyToClean();
            DiaperSoundController.Instance.GrabDirtyDiaper();
        }
        
        public void ThrowDiaper()
        {
            // This does nothing when no dirty diaper exists, for example after it has been
            // disposed of.
            if (DirtyDiaper != null)
            {
                DiaperSoundController.Instance.ThrowAway();
                DirtyDiaper.EndTouch();
            }
        }

        public void DisposedOfDiaper()
        {
			DirtyDiaper = null;
			PuppetMaster.OnDisposeDiaper();
        }

        public void CleanedUpStain()
        {
            DiaperSoundController.Instance.StainSparklyClean();
            PuppetMaster.OnClean();
            // Cleaning starts the replacement sequence. That sequence still waits for the dirty
            // diaper to be disposed of.
            StartCoroutine(HugbotBringInNewDiaperAsync());
        }

        [SerializeField]
        public GameObject DirtyDiaperObject;
        [SerializeField]
        public Transform FloorHeight;
        [SerializeField]
        public Transform FloorLeft;
        [SerializeField]
        public Transform FloorRight;
        StainController StainController
        {
			get
			{
				m_StainController =m_StainController ?? GetComponentInChildren<StainController>();
				return m_StainController;
			}
        }
        
        DiaperOverlay m_DiaperOverlay;
        Trashcan m_Trashcan;
        TissueBox TissueBox
        {
            get
			{
				m_TissueBox =m_TissueBox ?? GetComponentInChildren<TissueBox>();
				return m_TissueBox;
			}
        }
        
        SagoTouch.Touch Touch { get; set; }
        DirtyDiaper DirtyDiaper { get; set; }
        
        HugbotController m_HugbotController;
		PuppetMaster m_PuppetMaster;
        StainController m_StainController;
        TissueBox m_TissueBox;
        
		// ActivitySceneController
		
		public override void OnPokePuppet (BabyPuppet.Puppet puppet)
		{
			PuppetMaster.PokePuppet();
		}

		IEnumerator DiaperCycleAsync()
        {
            PuppetMaster.CanBeDistracted = true;
            PuppetMaster.OnSceneEnter();

			yield return new WaitForSeconds(2f);

			PuppetMaster.CanBeDistracted = false;
			FillDiaper();

            // This snapshot is compared each frame; if the face never changes, the cycle waits
            // here indefinitely.
            string currentPuppetFace = PuppetMaster.CurrentFace();
            while(PuppetMaster.CurrentFace() == currentPuppetFace)
                yield return null;

            PuppetMaster.OnPostDiaperFill();

            // The diaper becomes grabbable only after the puppet's reaction, so touches during the
            // fill are ignored.
            IsDiaperFull = true;
            PuppetMaster.CanBeDistracted = true;

            // wait for player to clean up diaper!
        }

        IEnumerator HugbotBringInNewDiaperAsync()
        {
            // wait for the diaper to be gone - or hugbot takes control!
            while(DirtyDiaper != null)
                yield return null;

            yield return new WaitForSeconds(1.5f);
            
            // Yielding the nested coroutine waits until the hugbot has finished bringing the
            // diaper.
            yield return StartCoroutine(HugbotController.BringInCleanDiaper());
			yield return new WaitForSeconds(0.5f);
            DiaperOverlay.ResetDiaper();

            DiaperSoundController.Instance.NewDiaper();
            PuppetMaster.OnNewDiaper();

            HugbotController.SlideOut();

            // Between the new diaper and the next fill there are this 2 s and 2 s more inside
            // DiaperCycleAsync.
            yield return new WaitForSeconds(2f);

            // start the whole sequence over again
            StartCoroutine(DiaperCycleAsync());
        }

        void FillDiaper()
        {
            this.DiaperOverlay.FillDiaper();
            // The stain appears at fill time; StainController.ReadyToClean is only called once the
            // diaper is pulled off.
            this.StainController.CreateStain();
            this.PuppetMaster.OnDiaperFill();
        }
	}
}
