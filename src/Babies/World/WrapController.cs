/*
 * Wraps registered Wrap items and the camera in a world that repeats horizontally. WrapImmediate
 * places one item's display copy in the period nearest the camera, and WrapAllImmediate does this
 * for every item. A coroutine started from Update walks the items a few per frame. When the camera
 * leaves the base range, it shifts the camera and UseZ items by a whole period, rewraps every
 * item, notifies OnHardWrap and wraps child particle systems. Disabling stops the coroutine, and
 * the next Update restarts it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Babies.World
{
    public class WrapController : MonoBehaviour
    {
        public delegate void OnHardWrapDelegate(int dx, int dy);

        [System.NonSerialized]
        protected CameraController m_CameraController;

        [System.NonSerialized]
        protected List<Wrap> m_Items;

        //
        // Accessor
        //
        public CameraController CameraController
        {
            get
            {
                m_CameraController = m_CameraController ?? GetComponentInParent<WorldSceneController>().CameraController;
                return m_CameraController;
            }
        }
        public OnHardWrapDelegate OnHardWrap { get; set; }

        protected virtual List<Wrap> Items
        {
            get
            {
                m_Items = m_Items ?? new List<Wrap>();
                return m_Items;
            }
        }

        //
        // Core
        //
        public void Add(Wrap item)
        {
            if (!Items.Contains(item))
            {
                Items.Add(item);
            }
        }
        public void Remove(Wrap item)
        {
            Items.Remove(item);
        }

        public void WrapImmediate(Wrap item)
        {
            var itemToCamera = new Vector2(CameraController.Transform.position.x - item.Position.x, 0);

            // UseZ items use the world width at their own z depth; other items use the base width.
            var size = new Vector2(item.UseZ ? Game.WidthInMetersAtZ(item.Position.z) : Game.WidthInMeters, 0);

            Vector2 dCyclePt;
            // Rounding picks the nearest copy. For example, camera x 45, item x 5 and width 20
            // give round(40 / 20) = 2, so the display x is 5 + 40 = 45.
            dCyclePt.x = Mathf.Round(itemToCamera.x / size.x);


            // Only x is wrapped here; the vertical offset is always zero.
            dCyclePt.y = 0;

            var displayPosition = item.Position;
            displayPosition.x += dCyclePt.x * size.x;
            displayPosition.y += dCyclePt.y * size.y;
            item.DisplayPosition = displayPosition;
        }
        public void WrapAllImmediate()
        {
            foreach (var item in Items)
            {
                WrapImmediate(item);
            }
        }

        //
        // MonoBehaviour
        //
        protected Coroutine UpdateCoroutine { get; set; }

        protected virtual void OnDisable()
        {
            if (UpdateCoroutine != null)
            {
                StopCoroutine(UpdateCoroutine);
                UpdateCoroutine = null;
            }
        }

        protected virtual void Update()
        {
            if (UpdateCoroutine == null)
            {
                UpdateCoroutine = StartCoroutine(UpdateAsync());
            }
        }

        protected virtual IEnumerator UpdateAsync()
        {
            while (true)
            {
                // With no items, the coroutine waits a frame instead of looping without yielding.
                if (Items.Count == 0)
                {
                    yield return null;
                }

                for (int itemIndex = 0; itemIndex < Items.Count; itemIndex++)
                {
                    // The camera range check runs once per item step, not once per pass.
                    bool isAllowedToWrapCameraAndPlayer = true;
                    bool didWrapCameraAndPlayer = false;

                    if (isAllowedToWrapCameraAndPlayer)
                    {
                        var cameraPosition = CameraController.Transform.position;

                        // see if we're way off in any direction
                        int dx = 0;
                        // A camera past the right end gets dx −1 and one before 0 gets dx 1,
                        // shifting it one period back toward the base range. The same applies
                        // vertically with HeightInMeters.
                        if (cameraPosition.x > Game.WidthInMeters)
                        {
                            dx = -1;
                        }
                        else if (cameraPosition.x < 0)
                        {
                            dx = 1;
                        }
                        int dy = 0;
                        if (cameraPosition.y > Game.HeightInMeters)
                        {
                            dy = -1;
                        }
                        else if (cameraPosition.y < 0)
                        {
                            dy = 1;
                        }

                        if (dx != 0 || dy != 0)
                        {
                            var cameraPositionWrapped = CameraController.CalculateWrappedPosition(dx, dy);

                            foreach (var item in Items)
                            {
                                if (item.UseZ)
                                {
                                    // UseZ items keep their offset from the camera: the new
                                    // position is old − camera + wrapped camera, computed before
                                    // CameraController.Wrap moves the camera. Other items keep
                                    // their Position and are only rewrapped for display.
                                    item.Position = item.Position - cameraPosition + cameraPositionWrapped;
                                }
                            }

                            CameraController.Wrap(dx, dy);

                            // wrap everyone in a single frame

                            foreach (var item in Items)
                            {
                                WrapImmediate(item);
                            }

                            if (OnHardWrap != null)
                            {
                                OnHardWrap(dx, dy);
                            }

                            foreach (var ps in GetComponentsInChildren<ParticleSystem>())
                            {
                                Game.WrapParticleSystem(ps, dx, dy);
                            }

                            didWrapCameraAndPlayer = true;
                        }
                    }

                    if (didWrapCameraAndPlayer)
                    {
                        didWrapCameraAndPlayer = false;
                        // After a hard wrap, the scan index is reset and the coroutine waits a
                        // frame before continuing.
                        itemIndex = 0;
                        yield return null;
                    }
                    else
                    {
                        WrapImmediate(Items[itemIndex]);

                        // With fewer than 10 items it yields after each item. Otherwise it yields
                        // at indices divisible by Count / 10; for example, 35 items yield at 0, 3,
                        // …, 33, which is 12 times per pass.
                        if (Items.Count < 10 || (itemIndex % (Items.Count / 10) == 0))
                        {
                            // throttle how many per async update get wrapped to ensure frame rate is maintained
                            yield return null;
                        }
                    }
                }
            }
        }
    }
}
