/*
 * Confirms or cancels logging out: confirming hands over to the main menu's logout, and cancelling
 * pops this screen. FadeIn sets the header to the localized "Settings" text.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class LogoutOverlay : MonoBehaviour, IScreen
{
	public ScrollRect scrollRect;

    MainMenu mainMenu;

	bool init = false;

    void Start()
    {
		Init();

        // The scroll is reset to the top only on the first start, not on each fade in.
        scrollRect.verticalNormalizedPosition = 1;
    }

	/// <summary>
	/// Init is idempotent and is also called from FadeIn, so the main menu reference exists even if
	/// FadeIn runs before Start.
	/// </summary>
	void Init() {
		if(init) {
			return;
		}
		
		init = true;

		mainMenu = UnityUtils.FindComponentInParents<MainMenu>(gameObject);
	}

    public void ConfirmLogout()
    {
        mainMenu.Logout();
    }

    public void AbortLogout()
    {
		mainMenu.PopScreen();
    }

    public void FadeIn(bool up)
    {
		Init();
		mainMenu.SetHeaderText(SmartLocalization.LanguageManager.Instance.GetTextValue("Settings"));

        gameObject.SetActive(true);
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
