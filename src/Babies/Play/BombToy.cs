/*
 * Runs a repeating bomb countdown once the toy is dropped outside a spawner. The bottom animator
 * steps through light frames and blinks, then the top's spring joint lengthens to fire the top and
 * the scene is notified, and finally the top eases back. Start and each drag stop the cycle. The
 * top sits under the bomb's parent rather than inside the bomb, so every container or spawner
 * change reparents it. LateUpdate stretches the middle across the gap.
 */
using UnityEngine;
using System.Collections;

namespace Babies.Play {
    public class BombToy : Toy {
        public BombBottom Bottom {
            get { m_Bottom = m_Bottom ?? GetComponentInChildren<BombBottom>(); return m_Bottom; }
            set { m_Bottom = value; }
        }

        public BombMiddle Middle {
            get { m_Middle = m_Middle ?? GetComponentInChildren<BombMiddle>(); return m_Middle; }
        }

        public BombState State { get { return m_State; } protected set { m_State = value; } }

        public BombTop Top {
            get { m_Top = m_Top ?? GetComponentInChildren<BombTop>(); return m_Top; }
            set { m_Top = value; }
        }

        [System.NonSerialized] protected BombBottom m_Bottom;
        [System.NonSerialized] protected BombMiddle m_Middle;
        [System.NonSerialized] protected BombState m_State;
        [System.NonSerialized] protected BombTop m_Top;

        /// <summary>
        /// After Start the top lives outside this object's hierarchy, so it has to be destroyed
        /// here explicitly.
        /// </summary>
        private void OnDestroy() {
            if (Top) {
                Destroy(Top.gameObject);
                Top = null;
            }
        }

        private void LateUpdate() {
            Vector3 localScale = Vector3.one;
            // The middle's y scale equals the world distance from bomb to top; a top 0.3 units
            // away gives a localScale of (1, 0.3, 1).
            localScale.y = Vector3.Distance(Transform.position, Top.Transform.position);
            Middle.Transform.localScale = localScale;
        }

        private void Start() {
            TurnOff();
            // Detaching the top to the bomb's parent means this transform no longer carries it
            // along, leaving it to its own body and joints.
            Top.Transform.parent = Transform.parent;
        }

        public override void OnDragBegan2D(Babies.Utils.RigidbodyDrag2D drag) {
            base.OnDragBegan2D(drag);
            TurnOff();
        }

        public override void OnDragEnded2D(Babies.Utils.RigidbodyDrag2D drag) {
            base.OnDragEnded2D(drag);
            // The countdown restarts only when no spawner holds the bomb.
            if (!Spawner) {
                TurnOn();
            }
        }

        public override void OnAddedToContainer(ToyContainer container) {
            base.OnAddedToContainer(container);
            Top.Transform.parent = Transform.parent;
        }

        public override void OnRemovedFromContainer(ToyContainer container) {
            base.OnRemovedFromContainer(container);
            Top.Transform.parent = Transform.parent;
        }

        public override void OnAddedToRopeSpawner(RopeToySpawner spawner) {
            base.OnAddedToRopeSpawner(spawner);
            // The top's body is snapped onto the bomb before reparenting, so the pair enters the
            // spawner together.
            Top.Body.position = Body.position;
            Top.Transform.parent = Transform.parent;
        }

        public override void OnRemovedFromRopeSpawner(RopeToySpawner spawner) {
            base.OnRemovedFromRopeSpawner(spawner);
            Top.Transform.parent = Transform.parent;
        }

        /// <summary>
        /// Spring distances: 0.3 with the top popped out, 0 with it resting on the bomb.
        /// </summary>
        private const float DistanceOn = 0.3f;
        private const float DistanceOff = 0f;

        private void TurnOn() {
            State = BombState.On;
            Bottom.Animator.Jump(0);
            Top.SpringJoint.distance = DistanceOff;
            // Stopping first means a repeated call restarts the countdown instead of running two
            // loops.
            StopCoroutine("LoopAsync");
            StartCoroutine("LoopAsync");
        }

        private void TurnOff() {
            State = BombState.Off;
            Bottom.Animator.Jump(0);
            Top.SpringJoint.distance = DistanceOff;
            StopCoroutine("LoopAsync");
        }

        private IEnumerator LoopAsync() {
            Bottom.Animator.Jump(0);
            Top.SpringJoint.distance = DistanceOff;
            {
                int lightCount = 4;
                float lightDelay = 0.5f;
                int lightIndex = 0;
                // Frames 0 to 3 at half a second each, two seconds in all before blinking.
                while (lightIndex < lightCount) {
                    Bottom.Animator.Jump(lightIndex);
                    yield return new WaitForSeconds(lightDelay);
                    ++lightIndex;
                }
            }
            {
                int blinkCount = 3;
                float blinkDelay = 0.1f;

                int blinkIndex = 0;
                // Three blinks alternating frames 0 and 3 at 0.1 s each, 0.6 s in total.
                while (blinkIndex < blinkCount) {
                    Bottom.Animator.Jump(0);
                    yield return new WaitForSeconds(blinkDelay);
                    Bottom.Animator.Jump(3);
                    yield return new WaitForSeconds(blinkDelay);
                    ++blinkIndex;
                }
            }
            Bottom.Animator.Jump(0);
            Top.SpringJoint.distance = DistanceOn;
            Scene.OnBombFired(this);
            yield return new WaitForSeconds(2f);

            {
                float duration = 0.5f;
                float elapsed = 0f;
                float t = 0f;
                while (elapsed < duration) {
                    // This steps by the fixed timestep and waits for each physics step, so the 0.5
                    // s ease back to 0 takes about 25 steps at a 0.02 s timestep.
                    elapsed += Time.fixedDeltaTime;
                    t = Mathf.Clamp(elapsed / duration, 0f, 1f);
                    Top.SpringJoint.distance = SagoEasing.Cubic.EaseIn(DistanceOn, DistanceOff, t);
                    yield return new WaitForFixedUpdate();
                }
            }
            Bottom.Animator.Jump(0);
            Top.SpringJoint.distance = DistanceOff;
            yield return new WaitForSeconds(2f);
            // Starts a fresh cycle after a two-second rest; stopping by name in TurnOff ends it.
            StartCoroutine("LoopAsync");
        }
    }
}
