/*
 * Drives one level of the exercise menu as a screen. Fading in sets the main menu header to the
 * group name, or to the localized "Exercises" text when the name is empty, and fading out hides
 * the level after a half-second delay. Moving down pushes the level's name onto the saved active
 * menu path and moving up pops the last entry, so the path follows the open folders.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using SmartLocalization;

public class ExerciseBrowserLevel : MonoBehaviour, IScreen
{
	MainMenu mainMenu;
	/// <summary>
	/// Guards the language subscription so that Start and FadeIn, which both call Init, add the
	/// handler only once.
	/// </summary>
	bool init = false;

	string exerciseGroupName;

	void Start()
	{
		Init();
	}

	private void Init() {
		if(init) {
			return;
		}
		
		init = true;
		LanguageManager.Instance.OnChangeLanguage += LanguageHasChanged;
	}

	// Update is called once per frame
	void Update()
	{
	}

	public void FadeIn(bool up)
	{
		Init();
        
		mainMenu = UnityUtils.FindComponentInParents<MainMenu>(gameObject);
		if (string.IsNullOrEmpty(ExerciseGroupName))
		{
			mainMenu.SetHeaderText(LanguageManager.Instance.GetTextValue("Exercises"));
		}
		else
		{
			mainMenu.SetHeaderText(ExerciseGroupName);
		}

		gameObject.SetActive(true);

		if (!up)
		{
			Preferences.Instance.ActiveMenuPath.Add(ExerciseGroupName);
			Preferences.Instance.Save();
			ExecuteEvents.Execute<IFadeableElement>(gameObject, null, (x, y) => x.FadeIn(FadeDirection.Bottom, true));
		}
	}

	public void LanguageHasChanged(LanguageManager thisLanguageManager)
	{
		// As in FadeIn, only a level without a group name shows the generic "Exercises" header.
		if (string.IsNullOrEmpty(ExerciseGroupName))
			mainMenu.SetHeaderText(LanguageManager.Instance.GetTextValue("Exercises"));
		else
			mainMenu.SetHeaderText(ExerciseGroupName);
	}

	public void FadeOut(bool up)
	{
		// An inactive level neither hides again nor pops the path, so a repeated FadeOut does not
		// remove an extra entry.
		if(!gameObject.activeInHierarchy) {
			return;
		}

		StartCoroutine(Disable(up));
		if (up)
		{
			Preferences.Instance.ActiveMenuPath.RemoveAt(Preferences.Instance.ActiveMenuPath.Count - 1);
			Preferences.Instance.Save();
			ExecuteEvents.Execute<IFadeableElement>(gameObject, null, (x, y) => x.FadeOut(FadeDirection.Top, true));
		}
	}

	private IEnumerator Disable(bool destroy)
	{
		// The delay lets the fade animation run before the object is hidden; when leaving upward,
		// the level is also destroyed.
		yield return (new WaitForSeconds(0.5f));
		gameObject.SetActive(false);
		if (destroy)
		{
			Destroy(gameObject);
		}
	}


    public string ExerciseGroupName
    {
        get
        {
            return exerciseGroupName;
        }

        set
        {
            exerciseGroupName = value;
        }
    }

	public void OnDisable() {
		// Unsubscribes on disable; init is cleared so that the next FadeIn subscribes again.
		LanguageManager.Instance.OnChangeLanguage -= LanguageHasChanged;
		init = false;
	}
}
