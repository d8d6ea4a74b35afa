/*
 * A sprite handle that edits tempo by dragging. A press claims GridEditor.currentAction and reads
 * the starting tempo from the input field. Each drag step then writes a new value back to the
 * field and asks the editor to apply it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class TempoHandle : MonoBehaviour {
  public GridEditor editor;
  public InputField inputField;
  public Vector2 sensivity = new Vector2(.1f, .1f);

  public Color activeColor;
  public Color inactiveColor;
  public Color overActiveColor;
  public Color overInactiveColor;

  float tempoValueOnInputStart = 120;
  bool isOver = false;
  bool isActive = false;
  SpriteRenderer spriteRenderer;

  Vector3 inputPosition = Vector3.zero;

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
    GridEditor.currentAction = GridEditor.CurrentAction.Tempo;
    inputPosition = Input.mousePosition;
    // When parsing fails, the out value is set to 0, so the drag starts from 0.
    Single.TryParse(inputField.text, out tempoValueOnInputStart);
    isActive = true;
    UpdateVisual();
  }

  void OnMouseUp() {
    isActive = false;
    UpdateVisual();
  }

  void OnMouseDrag() {
    if (GridEditor.currentAction != GridEditor.CurrentAction.Tempo)
      return;

    // Horizontal motion adds linearly and vertical motion scales exponentially. With sensitivity
    // 0.1 and a start of 120, moving 100 px right gives 130, and moving 10 px up then doubles it
    // to 260.
    float newTempo = tempoValueOnInputStart + (Input.mousePosition.x - inputPosition.x) * sensivity.x;
    newTempo *= Mathf.Pow(2, (Input.mousePosition.y - inputPosition.y) * sensivity.y);

    inputField.text = newTempo.ToString("N0");
    editor.ChangeTempo();
  }

  void UpdateVisual() {
    if (isOver) {
      spriteRenderer.color = isActive ? overActiveColor : overInactiveColor;
      inputField.image.color = spriteRenderer.color;
    }
    else {
      spriteRenderer.color = isActive ? activeColor : inactiveColor;
      inputField.image.color = spriteRenderer.color;
    }
  }
}
