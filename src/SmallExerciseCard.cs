using UnityEngine;
using Data;
using UnityEngine.UI;


public class SmallExerciseCard : MonoBehaviour {


    private Exercise exercise;

    public Text label;

    // Use this for initialization
    void Start () {

    }
	
	// Update is called once per frame
	void Update () {
		
	}

    public void OnClick()
    {
        DH.I.LoadExercise(exercise);
    }


    /// <summary>
    /// Setting this updates the label right away, so label must be assigned and value must not be
    /// null. OnClick loads this exercise.
    /// </summary>
    public Exercise Exercise {
        get { return exercise; }
        set
        {
            exercise = value;
            label.text = exercise.Name;
        }
    }
}
