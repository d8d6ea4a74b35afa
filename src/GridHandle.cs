/*
 * Drives one clickable key handle in a grid editor, toggling a key on or off for its handleId and
 * reporting drags to the editor after a short hold. A mouse press arms a drag timer. The timer
 * only counts down while the pointer is held and has moved past a pixel threshold. A release
 * before it runs out deactivates an already active handle. Visual state combines hover, active and
 * the editor's interpolate mode into one sprite colour, and time ratio and base scale are
 * forwarded to the child toggles gathered by CollectToggles.
 */
using UnityEngine;

public class GridHandle : MonoBehaviour
{
    public float dragTimerDuration = 0.1f; // Timer duration for key drag trigger
    public float firstDragTimerDuration = 0.3f; // Timer duration before drag trigger for first click
    public float dragPixelThreshold = 1.0f; // amount of pixels the mouse needs to move to avoid triggering a click rather than a drag
    public float smoothTime = 0.1f;
    public Vector3 currentVelocity = Vector3.zero;
    public bool isActive = false;
    bool isOver = false;

    SpriteRenderer spriteRenderer;

    public Color inactiveColor;
    public Color activeColor;
    public Color overActiveColor;
    public Color overInactiveColor;
    public Color interpolateColor;
    public Color overInterpolateColor;

    public float inactivePlayHeadScale = 0.0f;
    public float activePlayHeadScale = 1.0f;

    [System.NonSerialized]
    public GridEditor editor;

    public int handleId;

    GridToggle[] childToggles;

    float timeRatio;

    /// <summary>
    /// Only a real change of state reaches the editor: interpolate mode is switched off, the visual
    /// is refreshed, then the key for handleId is added or removed.
    /// </summary>
    public bool IsActive
    {
        get { return isActive; }
        set
        {
            if (value != isActive)
            {
                editor.SetInterpolateMode(false);
                isActive = value;
                UpdateVisual();
                if (value)
                    editor.AddKey(handleId, false);
                else
                    editor.RemoveKey(handleId, false);
            }
        }
    }

    private void Awake()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
    }

    void Start()
    {
        // Sets the field directly rather than through IsActive, so no key is added or removed at
        // startup.
        isActive = false;
        UpdateVisual();

        // Counts how many of 2, 4 and 8 divide handleId. For example, 4 gives 2, so the base scale
        // is (0.6 + 0.4) times the general scale, and 6 gives 1, so 0.8 times it.
        pow2Level = 0;
        for (int i = 1; i < 4; i++)
        {
            if (handleId % Mathf.Pow(2, i) == 0) pow2Level++;
        }
        spriteRenderer.material.SetFloat("_BaseScale", (0.6f + pow2Level * 0.2f) * GridEditor.s_generalScale);
        // childToggles is null until CollectToggles runs, so it must be called before Start or
        // this loop throws.
        foreach (GridToggle toggle in childToggles)
        {
            toggle.SetBaseScale(pow2Level);
        }
    }

    /// <summary>
    /// Also gives each child toggle its back-reference to this handle.
    /// </summary>
    public void CollectToggles()
    {
        childToggles = GetComponentsInChildren<GridToggle>();
        foreach (GridToggle toggle in childToggles)
        {
            toggle.handle = this;
        }
    }

    public void UpdateVisual()
    {
        Color color = Color.black;
        // Hover takes priority over the plain active and inactive colours, and the interpolate
        // colours apply only while active.
        if (isOver == true)
        {
            if (isActive == true)
            {
                if (editor.InterpolateMode)
                {
                    color = overInterpolateColor;
                }
                else
                {
                    color = overActiveColor;
                }
            }
            else 
                color = overInactiveColor;
        }
        else if (isActive == true)
        {
            if (editor.InterpolateMode)
            {
                color = interpolateColor;
            }
            else
            {
                color = activeColor;
            }
        }
        else
            color = inactiveColor;
        spriteRenderer.color = color;
        spriteRenderer.material.SetFloat("_PlayHeadImpact", isActive? activePlayHeadScale : inactivePlayHeadScale);
    }

    Vector3 lastClickPosition = Vector3.zero;

    float pow2Level = 0;
    bool firstDrag = false;

    float dragTimer = 0;

    public void SetTimeRatio(float _timeRatio)
    {
        timeRatio = _timeRatio;
        spriteRenderer.material.SetFloat("_TimeRatio", _timeRatio);
        foreach (GridToggle toggle in childToggles)
        {
            toggle.SetTimeRatio(_timeRatio);
        }
    }

    /// <summary>
    /// Fires only if dragTimer has not run out, which means no drag took place. firstDrag stops the
    /// click that just activated the handle from turning it off again on release.
    /// </summary>
    private void OnMouseUpAsButton()
    {
        if (dragTimer > 0 && !firstDrag && IsActive)
            IsActive = false;
    }

    private void OnMouseDown()
    {
        GridEditor.currentAction = GridEditor.CurrentAction.Handles;

        // The click that activates a handle gets the longer first timer. This gives the user more
        // time before movement turns into a key drag.
        if (!isActive)
        {
            IsActive = true;
            dragTimer = firstDragTimerDuration;
            firstDrag = true;
        }
        else
        {
            dragTimer = dragTimerDuration;
            firstDrag = false;
        }

        lastClickPosition = Input.mousePosition;
    }

    private void OnMouseDrag()
    {
        // Compares squared distances to avoid a square root. With a threshold of 1, any movement
        // under one pixel from the press point is ignored.
        if ((lastClickPosition - Input.mousePosition).sqrMagnitude < dragPixelThreshold * dragPixelThreshold)
            return;
        dragTimer -= Time.deltaTime;
        // After the timer expires, DragKey is called on every drag frame while the handle stays
        // active.
        if (dragTimer <= 0 && isActive)
        {
            editor.SetInterpolateMode(false);
            editor.DragKey(handleId, false);
        }
    }

    private void OnMouseEnter()
    {
        isOver = true;
        UpdateVisual();
    }

    private void OnMouseExit()
    {
        isOver = false;
        UpdateVisual();
    }
}
