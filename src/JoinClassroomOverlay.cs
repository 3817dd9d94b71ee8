/*
 * Screen for joining a classroom by QR code. A scanned code is sent through the server connection
 * while the main menu shows loading, and the reply or error becomes a localized message in the
 * error label. Every callback path clears the loading state, and FadeOut clears it as well, so
 * leaving during a request does not leave the indicator on. Fading in hides the label and resets
 * the interaction panel height.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class JoinClassroomOverlay : MonoBehaviour, IScreen
{
    public Text errorLabel;
    public GameObject backgroundColor;
    public GameObject background;
    public RectTransform interactionBackground;

    MainMenu mainMenu;

    private static Logger logger = new Logger("JoinClassroomOverlay", Logger.LogLevel.DEBUG);

    // Use this for initialization
    void Start()
    {
        errorLabel.gameObject.SetActive(false);

        mainMenu = UnityUtils.FindComponentInParents<MainMenu>(gameObject);
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void ToggleBackground(bool toggleOn)
    {
        backgroundColor.SetActive(toggleOn);
        background.SetActive(toggleOn);
    }

    /// <summary>
    /// The label is hidden before the request so that a message from an earlier attempt does not
    /// linger while waiting.
    /// </summary>
    public void FoundQRCode(string qrCode)
    {
        mainMenu.SetLoading(true);
        errorLabel.gameObject.SetActive(false);

        ServerConnection.FinishedCallback fc = ((e, reply) =>
        {
            // The error's message is matched against status code strings. Unmatched codes fall
            // back to the generic error text followed by the raw message; for example, a message
            // "500" shows the generic text, a newline and 500.
            if (e != null)
            {
                errorLabel.gameObject.SetActive(true);
                switch (e.Message)
                {
                    case "404":
                        errorLabel.text = SmartLocalization.LanguageManager.Instance.GetTextValue("WrongQRcode");
                        break;
                    case "409":
                        errorLabel.text = SmartLocalization.LanguageManager.Instance.GetTextValue("AlreadyInClassroom");
                        break;
                    case "503":
                        errorLabel.text = SmartLocalization.LanguageManager.Instance.GetTextValue("connectionError");
                        break;
                    default:
                        errorLabel.text = SmartLocalization.LanguageManager.Instance.GetTextValue("UnknwonError") + "\n" + e.Message;
                        break;
                }

                mainMenu.SetLoading(false);
            }
            else
            {
                if (reply != null)
                {
                    // A successful call only counts as joined when the reply data reads "204". Any
                    // other data is shown after the generic error text, and a null reply shows the
                    // generic text alone.
                    var txt = reply.Data.ToString();

                    if (txt.Equals("204"))
                    {
                        errorLabel.gameObject.SetActive(true);
                        errorLabel.text = SmartLocalization.LanguageManager.Instance.GetTextValue("JoinClassSuccess");
                    }
                    else
                    {
                        errorLabel.gameObject.SetActive(true);
                        errorLabel.text = SmartLocalization.LanguageManager.Instance.GetTextValue("UnknwonError") + "\n" + txt;
                    }
                }
                else
                {
                    errorLabel.gameObject.SetActive(true);
                    errorLabel.text = SmartLocalization.LanguageManager.Instance.GetTextValue("UnknwonError");
                }

                mainMenu.SetLoading(false);
            }
        });

        Singleton<ServerConnection>.Instance.ClassroomRequest(qrCode, fc);
    }

    public void FadeIn(bool up)
    {
        errorLabel.gameObject.SetActive(false);
        // Resets the panel to 130 units tall on every visit and marks it for layout rebuild,
        // undoing any size change from a previous visit.
        interactionBackground.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 130.0f);
        LayoutRebuilder.MarkLayoutForRebuild(interactionBackground);
        gameObject.SetActive(true);

        if (!up)
        {
            ExecuteEvents.Execute<IFadeableElement>(gameObject, null, (x, y) => x.FadeIn(FadeDirection.Bottom, true));
        }
    }

    public void FadeOut(bool up)
    {
        mainMenu.SetLoading(false);

        if (gameObject.activeInHierarchy)
        {
            // Passing false hides the overlay without destroying it, so it can be faded in again.
            StartCoroutine(Disable(false));
        }
        if (up)
        {
            ExecuteEvents.Execute<IFadeableElement>(gameObject, null, (x, y) => x.FadeOut(FadeDirection.Top, true));
        }
    }

    private System.Collections.IEnumerator Disable(bool destroy)
    {
        yield return (new WaitForSeconds(0.5f));
        gameObject.SetActive(false);

        if (destroy)
        {
            mainMenu.SetLoading(false);
            Destroy(gameObject);
        }
    }
}
