/*
 * Shows one numbered step of a sequence and, when focused, swaps the number for a symbol picked by
 * step type and enlarges itself. Call Init before setting InFocus so the symbol is known.
 */
using UnityEngine;
using UnityEngine.UI;

public class SequenceItem : MonoBehaviour
{
    public Text number;
    public Image TranslationSymbol;
    public Image RotationSymbol;
    public Image ChangeSymbol;
    public Image AdjustSymbol;

    /// <summary>
    /// Stays None after the id-only Init or for a step type not in the switch, so focusing then
    /// only hides the number.
    /// </summary>
    private Option<Image> symbol = Option<Image>.None;

    private Image image;
    public Image Image
    {
        get
        {
            // Fetched lazily so callers reading Image before Start still get the component.
            if(image == null)
            {
                image = GetComponent<Image>();
            }
            return image;
        }
    }

    private void Start()
    {
        image = GetComponent<Image>();
    }

    public void Init(int id)
    {
        number.text = id.ToString();
    }

    public void Init(int id, Data.ReactionStepContainer.StepType type)
    {
        Init(id);
        switch (type)
        {
            case Data.ReactionStepContainer.StepType.Translation:
                symbol = Option<Image>.Some(TranslationSymbol);
                break;
            case Data.ReactionStepContainer.StepType.Rotation:
                symbol = Option<Image>.Some(RotationSymbol);
                break;
            case Data.ReactionStepContainer.StepType.BondConfigChange:
                symbol = Option<Image>.Some(ChangeSymbol);
                break;
            case Data.ReactionStepContainer.StepType.Adjust:
                symbol = Option<Image>.Some(AdjustSymbol);
                break;
        }
    }

    private bool inFocus;
    public bool InFocus
    {
        set
        {
            // inFocus starts false, so setting false first does nothing and the number stays
            // shown.
            if(inFocus == value)
                return;

            inFocus = value;

            number.gameObject.SetActive(!value);
            symbol.ExecSome(sym => sym.gameObject.SetActive(value));
            if (value)
            {
                // Focused item is drawn at 1.5 times size in x and y; z stays 1.
                transform.localScale = new Vector3(1.5f, 1.5f, 1f);
            }
            else
            {
                transform.localScale = new Vector3(1f, 1f, 1f);
            }
        }
    }
}
