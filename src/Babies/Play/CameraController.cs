/*
 * Zooms the orthographic camera to fit the toy stack once toys settle. ZoomAsync waits until some
 * toy has moved and none is still moving, then clears the moved flag. It maps the stack's height
 * above the view bottom to a size between 1.6 and 2.4, eases there over three seconds, and
 * restarts itself. The OrthographicSize setter keeps the bottom-centre of the view fixed in the
 * world while resizing.
 */
using UnityEngine;
using System.Collections;

namespace Babies.Play {
    public class CameraController : MonoBehaviour {
        [System.NonSerialized] protected Camera m_Camera;
        public Camera Camera {
            get { m_Camera = m_Camera ?? GetComponent<Camera>(); return m_Camera; }
        }

        public float OrthographicSize {
            get { return Camera.orthographicSize; }
            set {
                // Viewport (0.5, 0) is the bottom centre; shifting the camera by how far that
                // point moved keeps it pinned at the same world position.
                Vector3 origin = new Vector3(0.5f, 0f, 0);
                Vector3 originBefore = Camera.ViewportToWorldPoint(origin);
                Camera.orthographicSize = value;
                Vector3 originAfter = Camera.ViewportToWorldPoint(origin);
                Transform.position = Transform.position + originBefore - originAfter;
            }
        }

        [System.NonSerialized] protected PlaytimeSceneController m_Scene;
        public PlaytimeSceneController Scene {
            get { m_Scene = m_Scene ?? GetComponentInParent<PlaytimeSceneController>(); return m_Scene; }
        }

        [System.NonSerialized] protected Transform m_Transform;
        public Transform Transform {
            get { m_Transform = m_Transform ?? GetComponent<Transform>(); return m_Transform; }
        }

        private void Start() {
            StartCoroutine("ZoomAsync");
        }

        private IEnumerator ZoomAsync() {
            while (!Scene.ToyContainer.AnyToyHasMoved) {
                yield return null;
            }
            while (Scene.ToyContainer.AnyToyIsMoving) {
                yield return null;
            }
            // At rest: the next zoom waits for a new move.
            Scene.ToyContainer.AnyToyHasMoved = false;

            float min = 1.6f;
            float max = 2.4f;
            float stackSize = Scene.ToyContainer.Bounds.max.y - Camera.ViewportToWorldPoint(Vector3.zero).y;
            float minStackSize = min * 2f * 0.1f;
            float maxStackSize = max * 2f * 0.9f;
            // Example: a stack height of 0.32 maps to 0 (size 1.6) and 4.32 maps to 1 (size 2.4).
            // A height of 2.32 gives 0.5 and a size of 2.0.
            float zoom = Mathf.Clamp((stackSize - minStackSize) / (maxStackSize - minStackSize), 0f, 1f);

            float inital = OrthographicSize;
            float target = Mathf.Lerp(min, max, zoom);
            float duration = 3f;
            float elapsed = 0f;
            float t = 0f;
            while (elapsed < duration) {
                elapsed += Time.deltaTime;
                t = Mathf.Clamp(elapsed/duration, 0f, 1f);
                OrthographicSize = SagoEasing.Cubic.EaseInOut(inital, target, t);
                yield return null;
            }
            StopCoroutine("ZoomAsync");
            StartCoroutine("ZoomAsync");
        }
    }
}
