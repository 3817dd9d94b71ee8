using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

public class Card : MonoBehaviour, IPointerClickHandler {

	public Text nameText;

	public string Info {
		get {
			return nameText.text;
		}
		set {
			nameText.text = value;
		}
	}

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {

    }

	/// <summary>
	/// Any click loads the MoleculeSolver scene in single mode, which unloads the current scene.
	/// </summary>
	public void OnPointerClick(PointerEventData eventData)
	{
		SceneManager.LoadScene("MoleculeSolver");
	}
}
