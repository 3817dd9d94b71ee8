/*
 * Lets the user pick a display language from a list that is rebuilt each time the overlay fades
 * in. Every supported language gets a button, and clicking one stores it in the preferences,
 * switches the language manager and pops this screen. Init runs once, from Start or the first
 * FadeIn, to find the main menu.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.EventSystems;

public class LanguageOverlay : MonoBehaviour, IScreen
{
    public GameObject langButtonPrefab;
    public VerticalLayoutGroup langList;
    public ScrollRect scrollRect;

    MainMenu mainMenu;

    bool init = false;

    void Start()
    {
		Init();
    }

	void Init() {
		if(init) {
			return;
		}
		
		init = true;

		mainMenu = UnityUtils.FindComponentInParents<MainMenu>(gameObject);
		LayoutRebuilder.MarkLayoutForRebuild(transform as RectTransform);
        scrollRect.verticalNormalizedPosition = 1;
	}

    // Update is called once per frame
    void Update()
    {

    }

    void LoadButtons()
    {
        var buttonsToBeDeleted = new List<GameObject>();
        // Children are gathered into a list before being destroyed. Destroy only takes effect at
        // the end of the frame, so the old buttons are still present while the new ones are added.
        foreach (Transform child in langList.transform)
        {
            buttonsToBeDeleted.Add(child.gameObject);
        }

        foreach (var toDelete in buttonsToBeDeleted)
        {
            Destroy(toDelete);
        }

        foreach (var lang in SmartLocalization.LanguageManager.Instance.GetSupportedLanguages())
        {
            AddLanguageButton(lang);
        }
    }

    void AddLanguageButton(SmartLocalization.SmartCultureInfo lang)
    {
        GameObject card = Instantiate(langButtonPrefab);
        // False keeps the prefab's local layout values instead of adapting them to the list's
        // world transform.
        card.transform.SetParent(langList.transform, false);

        LanguageButton btn = card.GetComponent<LanguageButton>();
        btn.Language = lang;

        // The listener reads btn.Language when clicked, so it sends the language set just above.
        card.GetComponent<Button>().onClick.AddListener(() => LanguageButtonClicked(btn.Language));
    }

    public void LanguageButtonClicked(SmartLocalization.SmartCultureInfo lang)
    {
        // The choice is saved before the switch, so the exercise browser's Start restores it on
        // the next launch.
        Preferences.Instance.LangPreferences.SmartCultureInfo = lang;
        Preferences.Instance.Save();
        SmartLocalization.LanguageManager.Instance.ChangeLanguage(lang);
        mainMenu.PopScreen();
    }

    public void FadeIn(bool up)
    {
		Init();

        gameObject.SetActive(true);
        LoadButtons();
        // Each opening starts the list at the top again.
        scrollRect.verticalNormalizedPosition = 1;

        if (!up)
        {
            ExecuteEvents.Execute<IFadeableElement>(gameObject, null, (x, y) => x.FadeIn(FadeDirection.Bottom, true));
        }
    }

    public void FadeOut(bool up)
    {
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(Disable(false));
        }
        if (up)
        {
            ExecuteEvents.Execute<IFadeableElement>(gameObject, null, (x, y) => x.FadeOut(FadeDirection.Top, true));
        }
    }

    private System.Collections.IEnumerator Disable(bool destroy)
    {
        yield return (new WaitForSeconds(0.5f));
        gameObject.SetActive(false);
        if (destroy)
        {
            Destroy(gameObject);
        }
    }
}
