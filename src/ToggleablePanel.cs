using System.Collections;
using UnityEngine;

/// <summary>
/// A panel of the solver that is opened and closed as a whole. A pinned panel stays open when asked to close.
/// With a PanelAnimator on the same object, the panel slides in from and out to its side.
/// </summary>
public class ToggleablePanel : MonoBehaviour
{
    public FadeDirection side = FadeDirection.Left;

    private bool pinned;
    private bool closing;

    public bool IsPinned
    {
        get { return pinned; }
        set { pinned = value; }
    }

    public bool IsPanelActive
    {
        get { return gameObject.activeSelf && !closing; }
    }

    public void SetPanelActive(bool active)
    {
        PanelAnimator animator = GetComponent<PanelAnimator>();
        if (active)
        {
            closing = false;
            gameObject.SetActive(true);
            if (animator != null)
            {
                animator.FadeIn(side, true);
            }
        }
        else if (!pinned && IsPanelActive)
        {
            if (animator != null)
            {
                closing = true;
                animator.FadeOut(side, false);
                StartCoroutine(DisableAfter(animator.duration));
            }
            else
            {
                gameObject.SetActive(false);
            }
        }
    }

    private IEnumerator DisableAfter(float seconds)
    {
        yield return new WaitForSeconds(seconds);
        if (closing)
        {
            gameObject.SetActive(false);
        }
    }

    void OnDisable()
    {
        closing = false;
    }
}
