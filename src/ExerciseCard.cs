using UnityEngine;
using UnityEngine.UI;

public class ExerciseCard : MonoBehaviour
{
	public Text nameText;
	public Text statusText;
	public Image stateIcon;
	public Text desriptionText;
    public GameObject spriteC; //Control Sprite;

	string exerciseId;

	// Use this for initialization
	void Start()
	{

	}

	// Update is called once per frame
	void Update()
	{

	}

	/// <summary>
	/// Tapping loads a local exercise. For one awaiting download, the call only queries the
	/// downloading state.
	/// </summary>
	public void OnClick()
	{
		if (Data.DH.I.ExerciseLocallyAvailable(exerciseId))
		{
			Data.DH.I.LoadExercise(exerciseId);
		}
		else if (Data.DH.I.ExerciseIsAwaitingDownload(exerciseId))
		{
			Data.DH.I.ExerciseIsDownloading(exerciseId);
		}
	}

	public string ExerciseId
	{
		set
		{
			exerciseId = value;
            // Hier wird den ExerciseCards der Lokale name und beschreibung gegeben
            if (Data.DH.I.ExerciseLocallyAvailable(exerciseId))
            {
                Data.Exercise ex = Data.DH.I.ExerciseById(exerciseId);
                nameText.text = ex.Name;
                desriptionText.text = ex.Description;
            }
            else
            {
                nameText.text = Data.DH.I.ExerciseNameById(exerciseId);
                desriptionText.text = "";
            }
			// Runs once right after registering so the status is correct before the first change
			// event.
			Data.DH.I.RegisterExerciseChangedCallback(exerciseId, ExerciseChanged);
			ExerciseChanged();
		}
	}

	public string Info {
		set {
			nameText.text = value;
		}

		get {
			return nameText.text;
		}
	}


    //change Text and image of status for every state solved, downloading
	void ExerciseChanged()
	{
		// This check does not return. A later branch can overwrite the "not available" text, and
		// if none matches, the final else reads the exercise.
		if (!Data.DH.I.ExerciseLocallyAvailable(exerciseId))
		{
			DisableStateIcon();
			statusText.text = SmartLocalization.LanguageManager.Instance.GetTextValue("ExerciseNotAvailable");
		}

		if (Data.DH.I.ExerciseIsAwaitingDownload(exerciseId))
		{
			EnableStateIcon();
			statusText.text = SmartLocalization.LanguageManager.Instance.GetTextValue("ExerciseAwaitingDownload");
		}
		else if (Data.DH.I.ExerciseIsDownloading(exerciseId))
		{
			EnableStateIcon();
			statusText.text = SmartLocalization.LanguageManager.Instance.GetTextValue("ExerciseDownloading");
		}
		else if (Data.DH.I.ExerciseIsLoading(exerciseId))
		{
			EnableStateIcon();
			statusText.text = SmartLocalization.LanguageManager.Instance.GetTextValue("ExerciseLoading");
		}
		else if (Data.DH.I.ExerciseIsUpdating(exerciseId))
		{
			EnableStateIcon();
			statusText.text = SmartLocalization.LanguageManager.Instance.GetTextValue("ExerciseUpdating");
		}
		else if (!Data.DH.I.ExerciseIsValid(exerciseId))
		{
			DisableStateIcon();
			statusText.text = Data.DH.I.ExerciseErrorMessage(exerciseId);
		}
		else if (Data.DH.I.ExerciseIsDeleted(exerciseId))
		{
			DisableStateIcon();
			statusText.text = SmartLocalization.LanguageManager.Instance.GetTextValue("ExerciseDeleted");
		}
		else
		{
			// ready
			DisableStateIcon();

			// set text to empty now, states set it and add the neu icon
			statusText.text = "";
            // Aktualisieren der neuen langen Exercisecard. Wenn ein Schüler eine neue datei bekommt.
            Data.Exercise ex = Data.DH.I.ExerciseById(exerciseId);
            nameText.text = ex.Name;
            desriptionText.text = ex.Description;

            // Set Status for "new"
            if ( ex.State == Data.ExerciseState.ES_NEW)
			{
				// The "new" icon is shown without rotation, unlike the spinning busy-state icon.
				stateIcon.gameObject.SetActive(true);
				statusText.text = SmartLocalization.LanguageManager.Instance.GetTextValue("ExerciseNew");
			}
		}
	}

	void EnableStateIcon()
	{
		// Repeated calls do nothing; the "new" icon, shown without rotation, is set spinning.
		if (!stateIcon.IsActive() || !stateIcon.GetComponent<ImageRotation>().enabled)
		{
			stateIcon.gameObject.SetActive(true);
			stateIcon.GetComponent<ImageRotation>().enabled = true;
		}
	}

	void DisableStateIcon()
	{
		if (stateIcon.IsActive())
		{
			stateIcon.GetComponent<ImageRotation>().enabled = false;
			stateIcon.gameObject.SetActive(false);
		}
	}


	void OnDestroy()
	{
		if (Data.DH.I != null)
		{
			Data.DH.I.DeregisterExerciseChangedCallback(exerciseId, ExerciseChanged);
		}
	}
    //is/or not the exercise completed
    public void Iconison(bool ison)
    {
        if (ison)
        {
            spriteC.SetActive(true);
        }
        else
        {
            spriteC.SetActive(false);
        }
    }
}
