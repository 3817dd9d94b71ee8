/*
 * Shows link text in a Text component and opens the stored URL when clicked. Update sizes the
 * layout once the text has been set.
 */
using UnityEngine;
using UnityEngine.UI;

public class LinkButton : MonoBehaviour {

    private string linkText;
    private string link;
    public Text text;

    private int preferredHeightSet;

    public string LinkText {
        get { return linkText; }
        set {
            linkText = value;
            this.text.text = linkText;
        }
    }
    public string Link {
        get { return link; }
        set { link = value; }
    }

	public void OpenLink () {
        Application.OpenURL(link);
    }
	
	// Update is called once per frame
	void Update () {
		// The counter skips the first frame and applies the height on the second. It then stays at
		// 2, so the height is set only once.
		if (preferredHeightSet == 1)
        {
            var layoutElements = GetComponents<LayoutElement>();
            foreach(var layoutElement in layoutElements)
            {
                // Each LayoutElement gets the text's preferred height plus 10.
                layoutElement.preferredHeight = text.preferredHeight + 10;
            }
            preferredHeightSet++;
        }
        else if (preferredHeightSet < 1)
        {
            preferredHeightSet++;
        }
    }
}
