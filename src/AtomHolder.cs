/*
 * A MonoBehaviour whose start, update and pointer-exit handlers are empty.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;


public class AtomHolder : MonoBehaviour {
   
	void Start () {
		
	}
	

	void Update () {
		
	}


    public void PointerExit(BaseEventData data)
    {
    }
}
