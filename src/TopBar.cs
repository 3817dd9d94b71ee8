/*
 * Unity component that replaces the text shown in its assigned header.
 */
using UnityEngine;
using UnityEngine.UI;

public class TopBar : MonoBehaviour
{
    public Text header;
    void Start()
    {
    }

    void Update()
    {

    }

    public void SetHeaderText(string text)
    {
        header.text = text;
    }
}
