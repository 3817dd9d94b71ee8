/*
 * The settings screen sets the localized header, shows itself, and deactivates half a second after
 * a fade-out. A fade-in from below and a fade-out upward are broadcast to IFadeableElement
 * handlers. Init is guarded, so FadeIn can find mainMenu even when it runs before Start.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SettingsOverlay : MonoBehaviour, IScreen
{
    public VerticalLayoutGroup settingsList;
    public ScrollRect scrollRect;
    private MainMenu mainMenu;
    bool init;

    // Use this for initialization
    void Start()
    {
        Init();
        scrollRect.verticalNormalizedPosition = 1;
    }

    // Update is called once per frame
    void Update()
    {

    }

    private void Init()
    {
        if (init)
        {
            return;
        }

        init = true;
        mainMenu = UnityUtils.FindComponentInParents<MainMenu>(gameObject);

    }

    public void FadeIn(bool up)
    {
        Init();
        
        mainMenu.SetHeaderText(SmartLocalization.LanguageManager.Instance.GetTextValue("Settings"));
        gameObject.SetActive(true);
        if (!up)
        {
            // ExecuteEvents.Execute reaches only the handlers on this GameObject itself, not those
            // on its children.
            ExecuteEvents.Execute<IFadeableElement>(gameObject, null, (x, y) => x.FadeIn(FadeDirection.Bottom, true));
        }
    }

    public void FadeOut(bool up)
    {
        if (gameObject.activeInHierarchy)
        {
            // Coroutines cannot start on an inactive object, so the delayed disable runs only
            // while the object is active; the 0.5 s wait lets the fade play first.
            StartCoroutine(Disable(false));
        }
        if (up)
        {
            ExecuteEvents.Execute<IFadeableElement>(gameObject, null, (x, y) => x.FadeOut(FadeDirection.Top, true));
        }
    }

    IEnumerator<WaitForSeconds> Disable(bool destroy)
    {

        yield return new WaitForSeconds(0.5f);
        gameObject.SetActive(false);
        if (destroy)
        {
            UnityEngine.Object.Destroy(gameObject);
        }
    }
}
