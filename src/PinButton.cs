/*
 * Toggles a panel's pinned state on click and shows the pinned or open sprite to match it.
 */
using UnityEngine;
using UnityEngine.UI;

public class PinButton : MonoBehaviour {

    public Sprite openSprite;
    public Sprite pinnedSprite;

    public ToggleablePanel panel;

    private Image image;

	// Use this for initialization
	void Start () {
        image = GetComponent<Image>();

        if (panel.IsPinned)
            image.sprite = pinnedSprite;
        else
            image.sprite = openSprite;
    }
	
	// Update is called once per frame
	void Update () {
		
	}

    public void OnClick()
    {
        // The sprite is chosen after the flip, so it shows the new state.
        panel.IsPinned = !panel.IsPinned;

        if (panel.IsPinned)
            image.sprite = pinnedSprite;
        else
            image.sprite = openSprite;
    }
}
