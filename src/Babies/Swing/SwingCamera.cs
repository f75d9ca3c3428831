/*
 * Moves an orthographic camera each frame through two enumerators that LateUpdate steps by hand.
 * The zoom eases out to size 4 while the swing is dragged or moving, and eases back to 3.2 when it
 * stops. The pan eases the camera toward a point above the puppet and keeps the view inside the
 * background, slowing near the edges through GetEnvelope. Start must create both enumerators
 * before the first LateUpdate.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Babies.Swing
{
  public class SwingCamera : MonoBehaviour
  {
    private const float MinOrthographicSize = 3.2f;
    private const float MaxOrthographicSize = 4f;

    [System.NonSerialized]
    protected UnityEngine.Camera m_Camera;

    [System.NonSerialized]
    protected SwingSceneController m_Scene;

    [System.NonSerialized]
    protected Transform m_Transform;

    public UnityEngine.Camera Camera
    {
      get
      {
        this.m_Camera = this.m_Camera ?? this.GetComponent<UnityEngine.Camera>();
        return this.m_Camera;
      }
    }

    /// <summary>
    /// Stepped manually rather than through StartCoroutine, so it advances exactly once per
    /// LateUpdate.
    /// </summary>
    public IEnumerator Pan { get; protected set; }

    public SwingSceneController Scene
    {
      get
      {
        this.m_Scene = this.m_Scene ?? this.GetComponentInParent<SwingSceneController>();
        return this.m_Scene;
      }
    }

    public Swing Swing
    {
      get
      {
        return this.Scene.Swing;
      }
    }

    public Transform Transform
    {
      get
      {
        this.m_Transform = this.m_Transform ?? this.GetComponent<Transform>();
        return this.m_Transform;
      }
    }

    public IEnumerator Zoom { get; protected set; }

    public float ZoomFactor
    {
      get
      {
        // Maps orthographic size 3.2–4 to 0–1.
        return Mathf.Clamp((this.Camera.orthographicSize - MinOrthographicSize) / (MaxOrthographicSize - MinOrthographicSize), 0.0f, 1f);
      }
    }

    private void Start()
    {
      this.Pan = this.GetPanAsync();
      this.Zoom = this.GetZoomAsync();
    }

    private void LateUpdate()
    {
      // Zoom steps first, so the pan's viewport bounds and offset use this frame's orthographic
      // size.
      this.Zoom.MoveNext();
      this.Pan.MoveNext();
    }

    /// <summary>
    /// Returns, per axis, the fraction of the remaining gap to cover this frame. It is 0.04 for
    /// normalized positions between 0.3 and 0.7, and it eases down to 0.01 at 0 and at 1, which
    /// slows the camera at the edges of its range.
    /// </summary>
    private Vector2 GetEnvelope(Vector2 position)
    {
      float minSpeed = 0.01f;
      float maxSpeed = 0.04f;
      float margin = 0.3f;
      float upperY = 1f - margin;
      float upperX = 1f - margin;
      float lowerY = margin;
      float lowerX = margin;
      Vector2 envelope = Vector2.one * maxSpeed;
      if (position.x < lowerX)
        envelope.x = SagoEasing.Sine.EaseIn(minSpeed, maxSpeed, position.x / margin);
      else if (position.x > upperX)
        envelope.x = SagoEasing.Sine.EaseOut(maxSpeed, minSpeed, (position.x - upperX) / margin);
      if (position.y < lowerY)
        envelope.y = SagoEasing.Sine.EaseIn(minSpeed, maxSpeed, position.y / margin);
      else if (position.y > upperY)
        envelope.y = SagoEasing.Sine.EaseOut(maxSpeed, minSpeed, (position.y - upperY) / margin);
      return envelope;
    }

    private IEnumerator GetPanAsync()
    {
      while (true)
      {
        Bounds cameraBounds = default(Bounds);
        cameraBounds.SetMinMax(this.Camera.ViewportToWorldPoint(Vector2.zero), this.Camera.ViewportToWorldPoint(Vector2.one));
        Bounds worldBounds = this.Scene.Background.Bounds;
        // Shrinks the background by 1 unit on each side before fitting the view.
        worldBounds.size -= Vector3.one * 2f;
        // Aims two-thirds of the half-height above the puppet, so the aim point follows the zoom.
        Vector3 offset = Vector3.up * (this.Camera.orthographicSize * 0.666f);
        Vector3 offsetPosition = this.Scene.Puppet.Transform.position + offset;
        Bounds targetBounds = default(Bounds);
        targetBounds.center = new Vector3(worldBounds.center.x, worldBounds.center.y, cameraBounds.center.z);
        // The range of camera centres that keeps the whole view inside the shrunk background. A
        // background 20 wide and a view 10 wide let the centre move across 10 units.
        targetBounds.size = worldBounds.size - cameraBounds.size;
        Vector3 cameraPosition = this.Transform.position;
        Vector2 normalizedCameraPosition = Vector2.zero;
        normalizedCameraPosition.x = Mathf.Clamp((cameraPosition.x - targetBounds.min.x) / targetBounds.size.x, 0.0f, 1f);
        normalizedCameraPosition.y = Mathf.Clamp((cameraPosition.y - targetBounds.min.y) / targetBounds.size.y, 0.0f, 1f);
        Vector2 normalizedTargetPosition = Vector2.zero;
        normalizedTargetPosition.x = Mathf.Clamp((offsetPosition.x - targetBounds.min.x) / targetBounds.size.x, 0.0f, 1f);
        normalizedTargetPosition.y = Mathf.Clamp((offsetPosition.y - targetBounds.min.y) / targetBounds.size.y, 0.0f, 1f);
        Vector3 targetPosition = this.Transform.position;
        // Maps the clamped normalized aim back into that range, so the target never lies outside
        // it.
        targetPosition.x = Mathf.Lerp(targetBounds.min.x, targetBounds.max.x, normalizedTargetPosition.x);
        targetPosition.y = Mathf.Lerp(targetBounds.min.y, targetBounds.max.y, normalizedTargetPosition.y);
        Vector3 delta = targetPosition - cameraPosition;
        Vector2 envelope = this.GetEnvelope(normalizedCameraPosition);
        // Each frame moves 1–4% of the remaining gap, per frame rather than per second, so the
        // camera approaches the target gradually.
        Vector3 velocity = delta;
        velocity.x *= envelope.x;
        velocity.y *= envelope.y;
        Vector3 nextPosition = cameraPosition + velocity;
        nextPosition.x = Mathf.Clamp(nextPosition.x, targetBounds.min.x, targetBounds.max.x);
        nextPosition.y = Mathf.Clamp(nextPosition.y, targetBounds.min.y, targetBounds.max.y);
        this.Transform.position = nextPosition;
        yield return null;
      }
    }

    private IEnumerator GetZoomAsync()
    {
      // Direction 1 means easing toward the minimum size. Elapsed starts equal to duration, so the
      // first step clamps t to 1 and sets the size straight to 3.2.
      int direction = 1;
      float initialValue = MinOrthographicSize;
      float targetValue = MinOrthographicSize;
      float duration = 1f;
      float elapsed = 1f;
      while (true)
      {
        if (this.Swing.IsDraggingOrMoving)
        {
          // Resets only when the direction flips, so each ease starts from the current size and is
          // not restarted every frame.
          if (direction != -1)
          {
            direction = -1;
            initialValue = this.Camera.orthographicSize;
            targetValue = MaxOrthographicSize;
            duration = 1f;
            elapsed = 0.0f;
          }
        }
        else if (direction != 1)
        {
          direction = 1;
          initialValue = this.Camera.orthographicSize;
          targetValue = MinOrthographicSize;
          // Zooming back in takes 5 s, against 1 s for zooming out.
          duration = 5f;
          elapsed = 0.0f;
        }
        elapsed += Time.deltaTime;
        this.Camera.orthographicSize = SagoEasing.Cubic.EaseInOut(initialValue, targetValue, Mathf.Clamp(elapsed / duration, 0.0f, 1f));
        yield return null;
      }
    }
  }
}
