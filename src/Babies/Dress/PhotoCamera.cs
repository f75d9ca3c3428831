using UnityEngine;

namespace Babies.Dress {

    /// <summary>
    /// Takes photos with the camera on its object: each photo is a new texture of the asked height,
    /// as wide as the camera's view, that the camera renders into once.
    /// </summary>
    public class PhotoCamera : MonoBehaviour {

        Camera m_Camera;

        public Camera Camera {
            get {
                if (!m_Camera) {
                    m_Camera = GetComponent<Camera>();
                }
                return m_Camera;
            }
        }

        public void TakePhoto(int size, System.Action<Texture> onComplete) {
            var photo = new RenderTexture(Mathf.CeilToInt(size * Camera.aspect), size, 24);
            Camera.targetTexture = photo;
            Camera.Render();
            Camera.targetTexture = null;
            onComplete(photo);
        }
    }
}
