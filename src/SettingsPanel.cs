/*
 * Builds the settings panel. It adds a card for each other exercise in the current exercise's
 * group, and it removes the fun-fact card when the exercise has no fun facts.
 */
using UnityEngine;
using UnityEngine.UI;
using Data;

public class SettingsPanel : MonoBehaviour {

    public VerticalLayoutGroup layoutGroup;

    public GameObject funFactCrad;

    public SmallExerciseCard exerciseCardPrefab;

    UIRoot uiRoot;

	// Use this for initialization
	void Start () {
        uiRoot = UnityUtils.FindComponentInParents<UIRoot>( this.gameObject );

        foreach (var id in DH.I.ExerciseGroupByExerciseId(uiRoot.gameLogic.Exercise.Id).ExerciseIds)
        {
            var ex = DH.I.ExerciseById(id);
            // The current exercise is skipped so that it does not list itself.
            if (ex.Id == uiRoot.gameLogic.Exercise.Id)
                continue;

            var card = GameObject.Instantiate<SmallExerciseCard>(exerciseCardPrefab);
            card.Exercise = ex;
            // Passing false keeps the card's local layout values, so the layout group places it.
            card.transform.SetParent(layoutGroup.transform, false);
        }


        if(uiRoot.gameLogic.Exercise.Funfacts.Count == 0) {
            GameObject.Destroy(funFactCrad);
        }

        // Requests a layout rebuild after the children have changed.
        LayoutRebuilder.MarkLayoutForRebuild(this.transform as RectTransform);
    }
	
	// Update is called once per frame
	void Update () {
		
	}
}
