/*
 * Fills a container with description or fun-fact objects and switches which set is visible. A
 * description string is parsed as JSON whose "description" array holds typed items (header, text,
 * url, image), each built from the matching prefab. If the string does not fit that shape, it is
 * shown whole as one Text. Fun facts are added as plain Text objects. Setting either property
 * hides the other set, and ShowDescription and ShowFunFacts switch between the two lists by
 * activating and deactivating their objects.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using LitJson;


public class DescriptionPanel : MonoBehaviour
{

    public GameObject                       descriptionContainer;
    public Text                             descriptionHeaderPrefab;
    public Text                             descriptionTextPrefab;
    public Image                            descriptionImagePefab;
    public LinkButton                       descriptionLinkPrefab;

    private Option<string>                  description = Option<string>.None;
    //generated objects based on whether it is a funfact or description
    private List<GameObject>                descriptionObjects = new List<GameObject>();

    private Option<string>                  funfacts = Option<string>.None;
    //generated objects based on whether it is a funfact or description
    private List<GameObject>                funfactObjects = new List<GameObject>();

    // Use this for initialization
    void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    void OnDestroy()
    {
        
    }

    public Option<string> Description
    {
        get { return description; }
        set
        {
            // The stored value, the hiding of fun facts and the rebuild all happen inside this
            // callback, with d as the held string.
            value.ExecSome((string d) =>
            {
                description = value;

                foreach (GameObject g in funfactObjects)
                {
                    g.SetActive(false);
                }

                try
                {
                    // This local shadows the field of the same name and holds the parsed JSON
                    // tree, not the string.
                    JsonData description = JsonMapper.ToObject(d);

                    // Emptied before building, so the list ends up holding only the objects built
                    // from this string.
                    descriptionObjects.Clear();
                    buildJSONDescription(description, descriptionObjects);
                }
                catch (Exception e)
                {
                    // These are the errors expected from malformed JSON or items of the wrong
                    // shape, such as a value that is not a string; any other exception is rethrown
                    // unchanged.
                    if (e is JsonException || e is InvalidOperationException || e is InvalidCastException)
                    {
                        // Items built before the failure are removed, so only the text shows.
                        foreach (GameObject g in descriptionObjects)
                            Destroy(g);

                        //display text
                        Text descriptionText = Text.Instantiate(descriptionTextPrefab);
                        // The raw string is shown as it is, so a plain-text description still
                        // displays.
                        descriptionText.text = d;
                        descriptionText.transform.SetParent(descriptionContainer.transform);
                        descriptionText.transform.localScale = new Vector3(1, 1, 1);

                        descriptionObjects.Clear();
                        descriptionObjects.Add(descriptionText.gameObject);
                    }
                    else
                    {
                        throw;
                    }
                }
            });
        }
    }

    /// <summary>
    /// Hiding fun facts before showing the description leaves only one of the two lists active.
    /// </summary>
    public void ShowDescription()
    {
        foreach (GameObject g in funfactObjects)
        {
            g.SetActive(false);
        }

        foreach (GameObject g in descriptionObjects)
        {
            g.SetActive(true);
        }
    }

    public Option<string> FunFacts
    {
        get { return funfacts; }
        set
        {
            // Each assignment adds one more Text to funfactObjects, so fun facts that are set
            // several times stack up in the container.
            value.ExecSome((string d) =>
            {
                funfacts = value;

                foreach (GameObject g in descriptionObjects)
                {
                    g.SetActive(false);
                }

                Text funfactText = Text.Instantiate(descriptionTextPrefab);
                funfactText.text = d;
                funfactText.transform.parent = descriptionContainer.transform;

                funfactObjects.Add(funfactText.gameObject);

                // As with the description items, the object is scaled to one after parenting and
                // its local z is set to zero, keeping x and y.
                funfactText.transform.localScale = new Vector3(1, 1, 1);
                Vector3 oldPos = funfactText.transform.localPosition;
                funfactText.transform.localPosition = new Vector3(oldPos.x, oldPos.y, 0);
            });
        }
    }

    public void ShowFunFacts()
    {
        foreach (GameObject g in descriptionObjects)
        {
            g.SetActive(false);
        }

        foreach (GameObject g in funfactObjects)
        {
            g.SetActive(true);
        }
    }

    /// <summary>
    /// Expects an object whose "description" key holds an array of items with string "type" and
    /// "value" fields, plus "url" for links. Items are added to elements in array order and are
    /// parented in that order. Without that key nothing is built.
    /// </summary>
    private void buildJSONDescription(JsonData data, List<GameObject> elements)
    {
        if (data.Keys.Contains("description"))
        {
            JsonData descriptionItems = data["description"];
            RectTransform containerRec = GetComponent<RectTransform>();
            for (int i = 0; i < descriptionItems.Count; i++)
            {

                // Items whose value is empty after trimming line breaks and whitespace are
                // skipped; for example, "\n  \n" trims to "" and adds nothing.
                if(!String.IsNullOrEmpty(((String)descriptionItems[i]["value"]).TrimStart('\r', '\n').TrimEnd('\r', '\n').Trim()))
                {
                    switch ((String)descriptionItems[i]["type"])
                    {
                        case "header":
                        //build header
                        Text newHeader = Text.Instantiate(descriptionHeaderPrefab);
                        // Only leading and trailing CR and LF are removed, so "  Title\n" displays
                        // as "  Title".
                        newHeader.text = ((String)descriptionItems[i]["value"]).TrimStart('\r', '\n').TrimEnd('\r', '\n');
                        newHeader.transform.parent = descriptionContainer.transform;
                        elements.Add(newHeader.gameObject);
                        newHeader.transform.localScale = new Vector3(1, 1, 1);
                        Vector3 newHeaderPos = newHeader.transform.localPosition;
                        newHeader.transform.localPosition = new Vector3(newHeaderPos.x, newHeaderPos.y, 0);

                        break;

                    case "text":
                        //build text
                        Text newText = Text.Instantiate(descriptionTextPrefab);
                        newText.text = ((String)descriptionItems[i]["value"]).TrimStart('\r', '\n').TrimEnd('\r', '\n');
                        newText.transform.parent = descriptionContainer.transform;
                        elements.Add(newText.gameObject);
                        newText.transform.localScale = new Vector3(1, 1, 1);
                        Vector3 newTextPos = newText.transform.localPosition;

                        newText.transform.localPosition = new Vector3(newTextPos.x, newTextPos.y, 0);
                        break;

                    case "url":
                        //build link
                        LinkButton newLink = LinkButton.Instantiate(descriptionLinkPrefab);
                        // Link text is used untrimmed, and the target comes from the item's own
                        // "url" field.
                        newLink.LinkText = (String)descriptionItems[i]["value"];
                        newLink.Link = (String)descriptionItems[i]["url"];
                        newLink.transform.parent = descriptionContainer.transform;
                        elements.Add(newLink.gameObject);
                        newLink.transform.localScale = new Vector3(1, 1, 1);
                        Vector3 newLinkPos = newLink.transform.localPosition;
                        newLink.transform.localPosition = new Vector3(newLinkPos.x, newLinkPos.y, 0);

                        break;

                    case "image":
                        //build image
                        Image image = Image.Instantiate(descriptionImagePefab);
                        // The value is Base64 image data; LoadImage replaces the 1x1 placeholder
                        // size with the size of the decoded image.
                        byte[] imageBytes = System.Convert.FromBase64String((String)descriptionItems[i]["value"]);
                        Texture2D texture = new Texture2D(1, 1);
                        texture.LoadImage(imageBytes);

                        // Images wider than the screen are scaled to screen width with the same
                        // aspect ratio: a 2160x1000 texture on a 1080-wide screen becomes
                        // 1080x500, using integer division.
                        if (texture.width > Screen.width)
                            GPUTextureScale.scale(texture, Screen.width, Screen.width * texture.height / texture.width);

                        // Pixels per unit is the screen width divided by the container width,
                        // times 75, so a 1080-wide screen and a 540-wide container give 150; the
                        // pivot is the bottom-left corner.
                        image.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0, 0), Screen.width / containerRec.rect.width * 75);

                        foreach(LayoutElement layoutElement in image.GetComponents<LayoutElement>())
                        {
                            // Each LayoutElement on the image asks for the panel's full width.
                            layoutElement.preferredWidth = containerRec.rect.width;
                        }

                        image.transform.parent = descriptionContainer.transform;
                        elements.Add(image.gameObject);
                        image.transform.localScale = new Vector3(1, 1, 1);
                        Vector3 newImagePos = image.transform.localPosition;
                        image.transform.localPosition = new Vector3(newImagePos.x, newImagePos.y, 0);

                        break;

                    // Unknown types add no object.
                    default:
                        break;
                    }
                }
            }
        }
    }

}
