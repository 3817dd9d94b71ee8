using UnityEngine;
using UnityEngine.UI;

public class CommandCard : MonoBehaviour
{
    /// <summary>
    /// Info reads and writes this label's text directly.
    /// </summary>
    public Text nameText;

    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public string Info
    {
        get { return nameText.text; }
        set { nameText.text = value; }
    }
}
