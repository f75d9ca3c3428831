/*
 * Places and fades a shadow under the swing every frame, in the editor as well as in play. As the
 * swing rises toward y = 2, the shadow moves from ground level up toward y = 1.5 and shrinks and
 * fades. Ground level is the lower of the camera's bottom edge and the swing. If no swing is
 * assigned, the shadow object deactivates itself.
 */
using UnityEngine;

namespace Babies.Swing {
    [ExecuteInEditMode]
    public class SwingShadow : MonoBehaviour {
    #region Unserialized members
        [System.NonSerialized] protected Camera m_Camera;
        [SerializeField] protected Swing m_Swing;
        [System.NonSerialized] protected Transform m_Transform;
    #endregion
        
    #region Properties
        public Camera Camera {
            get {
                m_Camera = m_Camera ?? SagoTouch.CameraUtils.FindRootCamera(Transform);
                return m_Camera;
            }
        }
        public Material Material {
            get;
            protected set;
        }
        public Swing Swing {
            get { return m_Swing; }
            protected set { m_Swing = value; }
        }
        public Transform Transform {
            get {
                m_Transform = m_Transform ?? GetComponent<Transform>();
                return m_Transform;
            }
        }
    #endregion
        
    #region Monobehaviours
        private void Start() {
            // In edit mode the shared one, as a copy made there would be left in the scene.
            Material = Application.isPlaying ? GetComponentInChildren<Renderer>().material : GetComponentInChildren<Renderer>().sharedMaterial;
        }
        private void LateUpdate() {
            var swing = this.Swing;
            if (!swing) {
                gameObject.SetActive(false);
                return;
            }
            
            var verticalOffset = 0.5f;
            
            // World y of the bottom-centre of the view.
            var cameraY = Camera.ViewportToWorldPoint(new Vector3(0.5f, 0.0f, 0.0f)).y;
            var swingY = swing.Transform.position.y;
            var worldY = Mathf.Min(cameraY, swingY);
            
            var fadeBeganY = 2.0f;
            var fadeEndedY = Mathf.Min(cameraY, swing.Transform.position.y);
            // Fraction of the way from ground to y = 2. With camera bottom -3 and swing at -1 this
            // is 2 / 5 = 0.4. When the swing is below the camera bottom, ground equals the swing's
            // y and the value is 0.
            var fadeAlpha = Mathf.Clamp((swingY - fadeEndedY) / (fadeBeganY - fadeEndedY), 0.0f, 1.0f);
            var initialAlpha = 0.02f;
            
            var scaleMaximum = 0.5f;
            var scaleMinimum = 0.1f;
            var scaleY = 1.5f;
            
            var color = Material.GetColor("_Color");
            // Alpha is at most 0.02 at ground level and falls to 0 as fadeAlpha reaches 1.
            color.a = SagoEasing.Cubic.EaseOut(0.0f, initialAlpha, 1.0f - fadeAlpha);
            Material.SetColor("_Color", color);
            // Scale shrinks from 0.5 toward 0.1 as the swing rises. At fadeAlpha 0.4 it is 0.34.
            Transform.localScale = Vector3.one * Mathf.Lerp(scaleMinimum, scaleMaximum, 1.0f - fadeAlpha);
            // Tracks the swing's x. The height blends from ground to 1.5, then drops by 0.5: in
            // the 0.4 example, y = -3 + 0.4 × 4.5 - 0.5 = -1.7.
            Transform.position = new Vector3(swing.Transform.position.x, Mathf.Lerp(worldY, scaleY, fadeAlpha) - verticalOffset, Transform.position.z);
        }
    #endregion
    }
}
