/*
 * A food bowl that appears at its slot's spawn position, creates its blobs hidden above it, and
 * eases onto the table after a delay. It then reports to the scene controller, plays sounds and
 * activates the blobs so they fall in. Each blob's events are wired to scene controller handlers.
 * UsedUpFoodBlob counts blobs down and reports an empty bowl when none remain. SlideOut eases the
 * bowl back to its spawn position, then asks the scene controller to replace it.
 */
using SagoEasing;
using SagoTouch;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Babies.Food {

    public class BowlController : MonoBehaviour {
        [SerializeField] public FoodSceneController.FoodTypes FoodType;
        [SerializeField] public GameObject FoodBlobPrefab;
        [SerializeField] public int FoodBlobCount;
        [SerializeField] public Transform BaseBowlPosition;
        [SerializeField] public Transform BlobContainer;
        [SerializeField] public List<Mesh> BlobMeshes;
        [SerializeField] public Material BlobMaterial;
        [SerializeField] public Material FaceSplatMaterial;
        [SerializeField] public Transform DripContainer;

        private Transform m_Transform;
        private PolygonCollider2D m_PolygonCollider2D;

        public Transform Transform { get { if (!m_Transform) { m_Transform = GetComponent<Transform>(); } return m_Transform; } }

        public FoodSceneController SceneController { get; set; }
        public List<FoodBlob> FoodBlobs { get; private set; }
        public BowlSlot Slot { get; set; }
        public BabyPuppet.MoodKey FoodMood { get; set; }
        public float Radius { get { return 0.4f; } }

        /// <summary>
        /// Counts blobs created minus blobs used up. It is separate from FoodBlobs, which shrinks
        /// through RemoveBlob and GetRandomBlob.
        /// </summary>
        private int CurrentBlobCount { get; set; }





        /// <summary>
        /// Slot and SceneController must be set before CreateFoodBlobs, which reads both. The slide
        /// always waits one extra second beyond the given delay.
        /// </summary>
        public void Initialize(FoodSceneController sceneController, BowlSlot slot, float delay = 0) {
            SceneController = sceneController;
            Slot = slot;
            Transform.position = Slot.SpawnPosition.position;
            CreateFoodBlobs();
            StartCoroutine(SlideInAsync(delay + 1f));
        }

        private void CreateFoodBlobs() {
            FoodBlobs = new List<FoodBlob>();
            for (int i = 0; i < FoodBlobCount; i++) {
                GameObject newFood = Instantiate<GameObject>(FoodBlobPrefab);
                newFood.layer = gameObject.layer;
                newFood.SetActive(false);
                newFood.transform.parent = BlobContainer;
                // Blobs stack 3 units above the bowl base, each 0.25 higher than the last, with a
                // random sideways jitter of up to 0.22. For example, blob 4 starts 4 units up.
                newFood.transform.position = BaseBowlPosition.position + Vector3.up * 3f + Vector3.up * i * 0.25f + Vector3.right * Random.Range(-0.22f, 0.22f);
                FoodBlob newBlob = newFood.GetComponent<FoodBlob>();
                newBlob.BowlController = this;
                newBlob.BlobMesh = BlobMeshes[Random.Range(0, BlobMeshes.Count)];
                newBlob.BlobMaterial = BlobMaterial;
                newBlob.FaceOverlay = SceneController.FaceFoodOverlay;
                FoodBlobs.Add(newBlob);

                // Blob events go straight to scene controller handlers, except Deactivated, which
                // comes back here for counting.
                newBlob.Grabbed = SceneController.StartedPlayingWithFood;
                newBlob.PickedUp = SceneController.PickedUpFood;
                newBlob.TargetAcquired = SceneController.FoodGoingInMouth;
                newBlob.InMouth = SceneController.CreateFoodSpray;
                newBlob.DroppedOnFace = SceneController.SplatOnFace;
                newBlob.Deactivated = UsedUpFoodBlob;
                CurrentBlobCount++;
            }
        }

        public void RemoveBlob(FoodBlob blob) {
            FoodBlobs.Remove(blob);
        }

        public Mesh GetRandomMesh() {
            return BlobMeshes[Random.Range(0, BlobMeshes.Count)];
        }

        public Material GetMaterial() {
            return BlobMaterial;
        }

        public void UsedUpFoodBlob(FoodBlob blob) {
            SceneController.DiscardedBlob(blob);
            CurrentBlobCount--;

            // Uses <= so the empty report also fires if the count was never positive.
            if (CurrentBlobCount <= 0) {
                SceneController.EmptiedBowl();
            }
        }

        public void SlideOut(float delay) {
            StartCoroutine(SlideOutAsync(delay));
        }

        /// <summary>
        /// Hides only blobs that are currently grabbed and still listed in FoodBlobs.
        /// </summary>
        public void ResetActiveBlobs() {
            foreach (var blob in FoodBlobs) {
                if (blob.IsGrabbed) {
                    blob.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Removes the chosen blob from FoodBlobs, so it cannot be picked twice.
        /// </summary>
        private FoodBlob GetRandomBlob() {
            FoodBlob food = FoodBlobs[Random.Range(0, FoodBlobs.Count)];
            FoodBlobs.Remove(food);
            return food;
        }

        /// <summary>
        /// Only blobs within 0.5 world units of the touch are candidates. It returns null when none
        /// are that close. On equal distances the earlier blob is kept.
        /// </summary>
        private FoodBlob GetClosestBlob(SagoTouch.Touch touch) {
            Vector2 pos = Camera.main.ScreenToWorldPoint(touch.Position);
            FoodBlob blob = null;
            float closest = 0.5f;
            float current = closest;

            foreach (FoodBlob food in FoodBlobs) {
                float curr = Vector2.Distance(food.Transform.position, pos);

                if (curr < current) {
                    blob = food;
                    current = curr;
                }
            }

            return blob;
        }

        IEnumerator SlideInAsync(float delay) {
            yield return new WaitForSeconds(delay);
            float slideTime = 1.5f;
            float timer = 0.0001f;
            while (timer <= slideTime) {
                // The bowl eases from the spawn position to the table position over 1.5 s with a
                // back ease, so it can overshoot before settling.
                Transform.position = Back.EaseInOut(Slot.SpawnPosition.position, Slot.TablePosition.position, timer / slideTime);
                timer += Time.deltaTime;
                yield return null;
            }

            SceneController.BowlSlidIn(this);

            FoodSoundController.Instance.BowlSlideIn();

            // The food-hit sound is scheduled 0.5 s after the slide-in sound. The blobs are
            // activated at once and fall from their stacked positions.
            StartCoroutine(FoodHitBowlAsync(0.5f));

            foreach (FoodBlob blob in FoodBlobs) {
                blob.gameObject.SetActive(true);
            }
        }

        IEnumerator SlideOutAsync(float delay) {
            yield return new WaitForSeconds(delay);
            float slideTime = 1.5f;
            float timer = 0.0001f;

            FoodSoundController.Instance.BowlSlideOut();

            while (timer <= slideTime) {
                Transform.position = Back.EaseInOut(Slot.TablePosition.position, Slot.SpawnPosition.position, timer / slideTime);
                timer += Time.deltaTime;
                yield return null;
            }
            // The replacement delay comes from the slide-out delay. For example, 1.2 gives (1.2 -
            // 1) * 5.5 = 1.1 s, and 1 gives 0.
            SceneController.ReplaceBowl(this, (delay - 1f) * 5.5f);
        }

        IEnumerator FoodHitBowlAsync(float delay) {
            yield return new WaitForSeconds(delay);
            FoodSoundController.Instance.FoodHitBowl();
        }
    }

} // namespace Babies.Food
