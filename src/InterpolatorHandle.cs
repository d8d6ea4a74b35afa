/*
 * A draggable handle that turns its position inside a square control area into a 2D coordinate
 * used to blend grooves. A press claims the shared GridEditor.currentAction. Later drags move the
 * handle smoothly toward the pointer, clamp it to the area and send the resulting coordinates to
 * the editor. Storing a groove snaps the handle to one of four axis poses.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class InterpolatorHandle : MonoBehaviour {
  [Header("Refs")]
  public GridEditor editor;
  public Transform rotator;

  [Header("Settings")]
  public Color activeColor;
  public Color inactiveColor;
  public Color overActiveColor;
  public Color overInactiveColor;
  public float controlCircleSize = 2f;
  public float smoothTime;
  public float smoothThreshold = .01f;

  [Header("Runtime")]
  public Vector3 interpolationCoords = Vector2.zero;

  bool isOver = false;
  bool isActive = false;
  SpriteRenderer spriteRenderer;
  Vector3 inputPosition = Vector3.zero;
  Vector3 anchor, initialPos;
  Vector3 velocity = Vector3.zero;

  /// <summary>
  /// Set once the pointer has moved after the press, and cleared on release.
  /// </summary>
  bool dragging = false;

  // Use this for initialization
  void Awake() {
    spriteRenderer = GetComponent<SpriteRenderer>();
    UpdateVisual();

    initialPos = transform.position;
  }

  void OnMouseEnter() {
    isOver = true;
    UpdateVisual();
  }

  void OnMouseExit() {
    isOver = false;
    UpdateVisual();
  }

  void OnMouseDown() {
    GridEditor.currentAction = GridEditor.CurrentAction.Interpolating;
    inputPosition = Input.mousePosition;
    isActive = true;
    UpdateVisual();
  }

  void OnMouseUp() {
    isActive = false;
    UpdateVisual();
    dragging = false;
  }

  void OnMouseDrag() {
    if (GridEditor.currentAction == GridEditor.CurrentAction.Interpolating) {
      if (Input.mousePosition != inputPosition && !dragging) {
        // Records where on the handle the pointer grabbed it, so the handle keeps that offset
        // instead of jumping its centre to the pointer.
        anchor = Camera.main.ScreenToWorldPoint(inputPosition) - transform.position;
        dragging = true;
      }

      if (dragging) {
        Vector3 newPosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        newPosition = new Vector3(newPosition.x - anchor.x, newPosition.y - anchor.y, transform.position.z);
        // Clamping happens in the rotator's local space after dividing by controlCircleSize. The
        // allowed region is therefore a square of half-width controlCircleSize that turns with the
        // rotator.
        newPosition = rotator.InverseTransformPoint(newPosition) / controlCircleSize;
        newPosition = new Vector3(Mathf.Clamp(newPosition.x, -1, 1),
                                  Mathf.Clamp(newPosition.y, -1, 1), newPosition.z);
        newPosition = rotator.TransformPoint(newPosition * controlCircleSize);
        transform.position = Vector3.SmoothDamp(transform.position, newPosition, ref velocity, smoothTime);
        // sqrMagnitude is compared directly, so smoothThreshold is a squared distance; once the
        // handle is that close, it snaps to the target.
        if ((transform.position - newPosition).sqrMagnitude < smoothThreshold)
          transform.position = newPosition;
        // Dividing by √2 maps the store poses, which sit √2 along an axis, to unit coordinates.
        // For example, storeId 1 gives localPosition (1.414, 0) and coords (1, 0).
        interpolationCoords = transform.localPosition / Mathf.Sqrt(2);
        editor.InterpolateGrooves(new Vector2(interpolationCoords.x, interpolationCoords.y));
      }
    }
  }

  void UpdateVisual() {
    if (isOver) {
      spriteRenderer.color = isActive ? overActiveColor : overInactiveColor;
    }
    else {
      spriteRenderer.color = isActive ? activeColor : inactiveColor;
    }
  }

  public void OnStoreGroove(int _storeId) {
    Vector2 poseToReach = Vector2.zero;

    // Ids outside 0 to 3 leave the pose at zero, the centre. This only moves the handle;
    // interpolationCoords changes on the next drag.
    switch (_storeId) {
      case 0:
        poseToReach = Vector2.left;
        break;
      case 1:
        poseToReach = Vector2.right;
        break;
      case 2:
        poseToReach = Vector2.down;
        break;
      case 3:
        poseToReach = Vector2.up;
        break;
    }
    poseToReach *= Mathf.Sqrt(2);
    transform.localPosition = poseToReach;
  }
}
