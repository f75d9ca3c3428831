/*
 * Slides the hugbot body between two anchor transforms over one second with sine easing and a tilt
 * of up to 8.4 degrees. It also swaps the hand mesh and shows or hides the clean diaper the hugbot
 * carries. A caller can yield on BringInCleanDiaper, which ends when the inward slide ends;
 * SlideOut starts the outward slide and returns at once.
 */
using System.Collections;
using UnityEngine;


namespace Babies.Diaper
{
    public class HugbotController : MonoBehaviour
    {
        [SerializeField]
        public MeshFilter HugbotMeshFilter;
        [SerializeField]
        public Mesh HugbotClosedHand;
        [SerializeField]
        public Mesh HugbotOpenHand;
        [SerializeField]
        public Transform From;
        [SerializeField]
        public Transform To;
        [SerializeField]
        public GameObject CleanDiaper;

        private Transform m_Transform;

        public Transform Transform
        {
            get { m_Transform = m_Transform ?? GetComponent<Transform>(); return m_Transform; }
        }

        public IEnumerator BringInCleanDiaper()
        {
            CleanDiaper.SetActive(true);
            HugbotMeshFilter.sharedMesh = HugbotClosedHand;
            yield return StartCoroutine(SlideAsync(true));
        }

        public void SlideOut()
        {
            CleanDiaper.SetActive(false);
            HugbotMeshFilter.sharedMesh = HugbotOpenHand;
            StartCoroutine(SlideAsync(false));
        }

        /// <summary>
        /// Both directions first snap to From. When sliding out, the first loop pass sets the
        /// position to To in the same frame, so the outward slide starts at To with no visible
        /// jump.
        /// </summary>
        private IEnumerator SlideAsync(bool slideIn)
        {
            if (slideIn) {
                DiaperSoundController.Instance.HugbotIn();
            }
            else {
                DiaperSoundController.Instance.HugbotOut();
            }
            float slideTime = 1f;
            float timer = Mathf.Epsilon;
            Vector3 outPos = From.position;
            Vector3 inPos = To.position;
            // The z tilt follows the same eased value: upright at From and 8.4 degrees at To.
            float angle = 8.4f;
            Transform.position = outPos;
            while (timer <= slideTime) {
                float lerpVal;
                if (slideIn) {
                    lerpVal = SagoEasing.Sine.EaseInOut(0, 1, timer / slideTime);
                }
                else {
                    lerpVal = SagoEasing.Sine.EaseInOut(1, 0, timer / slideTime);
                }
                var angleLerp = Mathf.Lerp(0, angle, lerpVal);
                Transform.position = Vector3.Lerp(outPos, inPos, lerpVal);
                Transform.eulerAngles = new Vector3(0, 0, angleLerp);
                // The timer advances after the pose is set, and the loop ends on the first frame
                // where more than one second has passed.
                timer += Time.deltaTime;
                yield return null;
            }
        }
    }
}
