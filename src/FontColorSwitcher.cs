/*
 * Recolors all Text children while the pointer is pressed on this object. Pressing switches to the
 * pressed color, leaving while held reverts to normal, re-entering while held restores the pressed
 * color, and releasing always returns to normal.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class FontColorSwitcher : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
{
    public Color normalColor = new Color(60.0f / 255, 65.0f / 255, 54.0f / 255, 1.0f);	//#3C4136
    public Color pressedColor = new Color(236.0f / 255, 192.0f / 255, 110.0f / 255, 1.0f);	//#ECC06E

    private Text[] textElements;
    /// <summary>
    /// True only between pointer down and pointer up; enter and exit change colors only while it is
    /// set.
    /// </summary>
    private bool isPressed = false;

    // Use this for initialization
    void Start()
    {
        // Texts are collected once here, so Text children added later are not recolored.
        textElements = this.GetComponentsInChildren<Text>();
    }

    void SwitchToNormal()
    {
        foreach (var text in textElements)
        {
            text.color = normalColor;
        }
    }

    void SwitchToPressed()
    {
        foreach (var text in textElements)
        {
            text.color = pressedColor;
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (isPressed)
        {
            SwitchToPressed();
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (isPressed)
        {
            SwitchToNormal();
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        isPressed = true;
        SwitchToPressed();
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        isPressed = false;
        SwitchToNormal();
    }

}
