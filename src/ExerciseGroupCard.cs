/*
 * Shows one exercise group in the browser. Setting its id subscribes to that group's info changes
 * and fills in the name at once, while the browser sets the finished sprite and a completed/total
 * counter from its recursive counts.
 */
using UnityEngine;
using UnityEngine.UI;

public class ExerciseGroupCard : MonoBehaviour
{
	public Text nameField;
    public GameObject spriteG; //group completet?
    public Text countandCompletedText;


	private ExerciseBrowser exerciseBrowser;
	private string exerciseGroupId;

	// Use this for initialization
	void Start()
	{

	}

	// Update is called once per frame
	void Update()
	{

	}

	public void OnClicked()
	{
		Data.DH.I.LoadExerciseGroup(exerciseGroupId);
	}

	public ExerciseBrowser ExerciseBrowser
	{
		get
		{
			return exerciseBrowser;
		}
		set
		{
			exerciseBrowser = value;
		}
	}

	public string ExerciseGroupId
	{
		set
		{
			exerciseGroupId = value;
			// Deregistered in OnDestroy with the same id.
			Data.DH.I.RegisterGroupInfoChangedCallback(exerciseGroupId, GroupChanged);
			GroupChanged();
		}
	}

	void GroupChanged()
	{
		nameField.text = Data.DH.I.ExerciseGroupById(exerciseGroupId).Name;
	}

	void OnDestroy()
	{
		if (Data.DH.I != null)
		{
			Data.DH.I.DeregisterGroupInfoChangedCallback(exerciseGroupId, GroupChanged);
		}
	}

    public void SetGroupFinished(bool finished)
    {
        spriteG.SetActive(finished);
    }

    public void ShowCompledExercises(int completed, int total) //Counter for completed / all in the folder
    {
        // Given 4 and 5, this shows "4/5".
        countandCompletedText.text = completed + "/" + total;
    }
}
