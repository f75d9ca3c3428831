/*
 * Puts a new texture on this renderer's material and destroys the previous one, so each shown
 * photo is released when the next one replaces it.
 */
using UnityEngine;

namespace Babies.Dress
{
    public class PhotoPreviewImage : MonoBehaviour
    {
        Renderer m_Renderer;

        public Renderer Renderer {
            get {
                if (!m_Renderer) {
                    m_Renderer = GetComponent<Renderer>();
                }

                return m_Renderer;
            }
        }

        public void SetTexture(Texture texture)
        {
            // Destroys the old texture before replacing it, so passing the texture that is already
            // shown would destroy it.
            Destroy(Renderer.material.mainTexture);

            Renderer.material.mainTexture = texture;
        }
    }
}
