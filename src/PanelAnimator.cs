using System.Collections;
using UnityEngine;

/// <summary>
/// Slides its panel in from a side of the screen or out to it. The position the panel has when the scene
/// starts is where it slides in to.
/// </summary>
public class PanelAnimator : MonoBehaviour, IFadeableElement
{
    public float duration = 0.3f;

    private RectTransform rect;
    private Vector2 home;
    private Coroutine sliding;

    private void Init()
    {
        if (rect != null)
        {
            return;
        }
        rect = transform as RectTransform;
        home = rect.anchoredPosition;
    }

    private static Vector2 Offset(FadeDirection direction)
    {
        switch (direction)
        {
            case FadeDirection.Left:
                return new Vector2(-Screen.width, 0);
            case FadeDirection.Right:
                return new Vector2(Screen.width, 0);
            case FadeDirection.Top:
                return new Vector2(0, Screen.height);
            default:
                return new Vector2(0, -Screen.height);
        }
    }

    /// <summary>
    /// Places the panel outside the screen at that side at once.
    /// </summary>
    public void SetOut(FadeDirection direction)
    {
        Init();
        rect.anchoredPosition = home + Offset(direction);
    }

    /// <summary>
    /// Slides in from that side; with reset it starts outside the screen, else where it is.
    /// </summary>
    public void FadeIn(FadeDirection direction, bool reset)
    {
        Init();
        gameObject.SetActive(true);
        if (reset)
        {
            SetOut(direction);
        }
        Slide(home);
    }

    /// <summary>
    /// Slides out to that side; with reset it starts from its place on the screen, else where it is.
    /// </summary>
    public void FadeOut(FadeDirection direction, bool reset)
    {
        Init();
        if (!gameObject.activeInHierarchy)
        {
            return;
        }
        if (reset)
        {
            rect.anchoredPosition = home;
        }
        Slide(home + Offset(direction));
    }

    private void Slide(Vector2 target)
    {
        if (!gameObject.activeInHierarchy)
        {
            rect.anchoredPosition = target;
            return;
        }
        if (sliding != null)
        {
            StopCoroutine(sliding);
        }
        sliding = StartCoroutine(SlideTo(target));
    }

    private IEnumerator SlideTo(Vector2 target)
    {
        Vector2 start = rect.anchoredPosition;
        for (float t = 0; t < 1; t += Time.deltaTime / duration)
        {
            rect.anchoredPosition = Vector2.Lerp(start, target, Easing.easeInOutQuadratic(t));
            yield return null;
        }
        rect.anchoredPosition = target;
    }
}
