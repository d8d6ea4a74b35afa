/*
 * A clickable sprite that tints itself by hover and press state. On a completed click it stores
 * the current groove under storeId and moves the interpolation handle to the matching pose.
 */
using UnityEngine;

public class GridGrooveStoreButton : MonoBehaviour {
  [Header("Refs")]
  public GridEditor editor;
  public InterpolatorHandle interpolator;

  [Header("Settings")]
  public int storeId;
  public Color activeColor;
  public Color inactiveColor;
  public Color overActiveColor;
  public Color overInactiveColor;

  bool isOver = false;
  bool isActive = false;
  SpriteRenderer spriteRenderer;

  // Use this for initialization
  void Awake() {
    spriteRenderer = GetComponent<SpriteRenderer>();
    UpdateVisual();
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
    isActive = true;
    UpdateVisual();
  }

  void OnMouseUp() {
    isActive = false;
    UpdateVisual();
  }

  /// <summary>
  /// Unity calls this only when press and release both happen over this collider, so dragging off
  /// the button cancels the store.
  /// </summary>
  void OnMouseUpAsButton() {
    editor.StoreGroove(storeId);
    interpolator.OnStoreGroove(storeId);
  }

  /// <summary>
  /// Hover picks the "over" colour pair and press picks the active colour within it, giving four
  /// colours for the four state combinations.
  /// </summary>
  void UpdateVisual() {
    if (isOver) {
      spriteRenderer.color = isActive ? overActiveColor : overInactiveColor;
    }
    else {
      spriteRenderer.color = isActive ? activeColor : inactiveColor;
    }
  }
}
