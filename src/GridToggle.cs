/*
 * Drives one clickable grid cell that flips a note on or off and reports each flip to its track.
 * The static GridEditor.currentAction is shared with the handles. A press sets it to adding or
 * removing, and while the left button stays held, entering other cells paints them into that same
 * state. Base scale and time ratio arrive from the owning handle.
 */
using UnityEngine;

public class GridToggle : MonoBehaviour
{
    public bool isToggled = false;
    bool isOver = false;

    SpriteRenderer spriteRenderer;

    public Color activeColor;
    public Color inactiveColor;
    public Color overActiveColor;
    public Color overInactiveColor;

    public float inactivePlayHeadScale = 0.0f;
    public float activePlayHeadScale = 1.0f;

    [Header("Runtime")]
    public GridTrack track;
    public GridHandle handle;
    /// <summary>
    /// track must be assigned before any Toggle, since every flip calls back into it.
    /// </summary>
    public fract beatValue;

    private void Awake()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
    }

    void Start()
    {
        UpdateVisual();
    }

    // called on first click only
    private void OnMouseDown()
    {
        Toggle();
        GridEditor.currentAction = isToggled ? GridEditor.CurrentAction.AddingNotes : GridEditor.CurrentAction.RemovingNotes;
    }

    public void SetTimeRatio(float _timeRatio)
    {
        spriteRenderer.material.SetFloat("_TimeRatio", _timeRatio);
    }

    public void SetBaseScale(float _pow2Level)
    {
        // Uses the same scale formula as the owning handle, so a cell matches its handle's size.
        spriteRenderer.material.SetFloat("_BaseScale", (0.6f + _pow2Level * 0.2f) * GridEditor.s_generalScale);
    }

    public void UpdateVisual()
    {
        if (isOver == true)
        {
            spriteRenderer.color = isToggled ? overActiveColor : overInactiveColor;
        }
        else
        {
            spriteRenderer.color = isToggled ? activeColor : inactiveColor;
        }
        spriteRenderer.material.SetFloat("_PlayHeadImpact", isToggled ? activePlayHeadScale : inactivePlayHeadScale);
    }

    private void OnMouseEnter()
    {
        isOver = true;
        UpdateVisual();

        // With the button held, the first cell entered during BeginningInteraction sets the mode.
        // After that, adding only turns off cells on and removing only turns on cells off. Any
        // other action, such as Handles, leaves the cell alone.
        if (Input.GetMouseButton(0))
        {
            if (GridEditor.currentAction == GridEditor.CurrentAction.BeginningInteraction)
            {
                Toggle();
                GridEditor.currentAction = isToggled ? GridEditor.CurrentAction.AddingNotes : GridEditor.CurrentAction.RemovingNotes;
            }
            else if (GridEditor.currentAction == GridEditor.CurrentAction.AddingNotes &&
                !isToggled ||
                GridEditor.currentAction == GridEditor.CurrentAction.RemovingNotes &&
                isToggled)
                Toggle();
               
        }
    }

    public void Toggle()
    {
        // Flips the state, refreshes colour and play-head impact, then reports the change to the
        // track.
        isToggled = !isToggled;
        UpdateVisual();
        track.OnToggleChanged(this);
    }

    private void OnMouseExit()
    {
        isOver = false;
        UpdateVisual();
    }
}
