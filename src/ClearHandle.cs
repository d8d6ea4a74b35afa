/*
 * Works as an on-screen clear button. Mouse enter, exit, press and release set two flags, and each
 * change recolors the sprite with one of four colors chosen by whether the mouse is over it and
 * whether it is pressed.
 */
using UnityEngine;

public class ClearHandle : MonoBehaviour
{
    [Header("Refs")]
    public GridEditor editor;

    [Header("Settings")]
    public Color activeColor;
    public Color inactiveColor;
    public Color overActiveColor;
    public Color overInactiveColor;

    private bool isOver;
    private bool isActive;

    SpriteRenderer spriteRenderer;

    void Awake()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
        UpdateVisual();
    }

    void OnMouseEnter()
    {
        isOver = true;
        UpdateVisual();
    }

    void OnMouseExit()
    {
        isOver = false;
        UpdateVisual();
    }

    void OnMouseDown()
    {
        isActive = true;
        UpdateVisual();
    }

    void OnMouseUp()
    {
        isActive = false;
        UpdateVisual();
    }

    /// <summary>
    /// Unity calls this only when the release lands on the same collider that was pressed, so
    /// dragging off the sprite cancels the clear.
    /// </summary>
    void OnMouseUpAsButton()
    {
        editor.ClearAll();
    }

    void UpdateVisual()
    {
        if (isOver)
        {
            spriteRenderer.color = isActive ? overActiveColor : overInactiveColor;
        }
        else
        {
            spriteRenderer.color = isActive ? activeColor : inactiveColor;
        }
    }
}
