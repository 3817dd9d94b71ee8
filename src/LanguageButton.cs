using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows one supported language under its own native name and keeps the culture for the click
/// handler.
/// </summary>
public class LanguageButton : MonoBehaviour
{

    public Text nameText;
	
	SmartLocalization.SmartCultureInfo language;

	// Use this for initialization
	void Start ()
    {
    }

    // Update is called once per frame
    void Update ()
    {
    }

	void SetInfo()
    {
        // Language must be non-null here, because nativeName is read directly.
        nameText.text = language.nativeName;
    }

	public SmartLocalization.SmartCultureInfo Language {
		set {
			language = value;
			SetInfo();
		}

		get {
			return language;
		}
	}
}
