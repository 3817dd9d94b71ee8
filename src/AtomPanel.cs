using UnityEngine;
using UnityEngine.UI;

public class AtomPanel : MonoBehaviour {

	public RectTransform		content;

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	public void AddCard(DraggableCard card) {
		// worldPositionStays is false, so the card takes the content's layout space, and its scale
		// is then reset to 1.
		card.transform.SetParent (content.transform, false);
		card.transform.localScale = Vector3.one;
		card.parentBox = GetComponent<UnityEngine.EventSystems.EventTrigger>();
        card.Init();
	}
}
