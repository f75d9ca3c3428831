using UnityEngine;


namespace Babies.World
{
    /// <summary>
    /// Parallax layer that drifts clouds horizontally with the wind, wrapping around the world width.
    /// </summary>
    public class CloudManager : ParallaxLayer
    {
        /// <summary>
        /// The direction to send the clouds.
        /// </summary>
        public float WindSpeed
        {
            get
            {
                return this.m_WindSpeed;
            }
        }

        #region MonoBehaviour Interface


        /// <summary>
        /// Use this when first initializing due to Component "Reset" function.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            this.m_WindSpeed = 0.125f;
            this.m_CacheWrapsAtStart = true;
        }


        /// <summary>
        /// Handles the right before frame rendered.
        /// </summary>
        protected override void LateUpdate()
        {
            var tempPosition = this.StartPosition;
            // Advances by the wind speed in meters per second and wraps into 0 to 113.6 m.
            // Mathf.Repeat keeps the result positive for a negative wind too. At the default 0.125
            // m/s one lap takes about 909 s.
            tempPosition.x = Mathf.Repeat(this.WindSpeed * Time.deltaTime + tempPosition.x, Game.WidthInMeters);
            this.StartPosition = tempPosition;

            base.LateUpdate();
        }


        /// <summary>
        /// Wind speed value that clouds will travel in meters per second.
        /// </summary>
        [SerializeField]
        protected float m_WindSpeed;

        #endregion
    }
}
