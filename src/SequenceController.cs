/*
 * Shows an exercise's steps as a row of clickable items, one for each step transformation plus one
 * for the final state, spaced evenly across ItemContainer. Clicking an item, or using the Prev and
 * Next buttons, queues sequence actions on GameLogic instead of changing state directly. A short
 * press on Prev or Next steps once. Holding for one second jumps toward the start or the end.
 * Pressing either button while a sequence is playing stops it. SetupSequence must run first, since
 * every index-based method works on the items it creates.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Data;
using UnityEngine.EventSystems;
using System;

public class SequenceController : MonoBehaviour
{


    public GameLogic gameLogic;

    public Button PrevButton;
    public Button NextButton;

    public PositionAnimator Indicator;

    public RectTransform ItemContainer;
    public SequenceItem ItemElement;

    /// <summary>
    /// Alpha used for greyed-out items, buttons and the indicator, where 1 means fully shown.
    /// </summary>
    public float GreyoutAlpha = 0.15f;

    /// <summary>
    /// Filled in SetupSequence, with one entry per item in the same order as the step indices.
    /// </summary>
    private List<SequenceItem> ItemElements = new List<SequenceItem>();
    private List<Color> prevColor = new List<Color>();

    /// <summary>
    /// The down flags mark a press waiting for release. The counters add up how long it has been
    /// held.
    /// </summary>
    private bool prevButtonDown = false;
    private float prevButtonDownCount = 0;
    private bool nextButtonDown = false;
    private float nextButtonDownCount = 0;

    private bool isInteractable;
    /// <summary>
    /// Setting this enables or disables both buttons and the click hit-testing of every item, and
    /// greys the indicator when false.
    /// </summary>
    public bool interactable
    {
        get { return isInteractable; }
        set
        {
            isInteractable = value;

            PrevButton.interactable = isInteractable;
            NextButton.interactable = isInteractable;

            for (int i = 0; i < ItemElements.Count; i++)
            {
                ItemElements[i].Image.raycastTarget = isInteractable;
            }

            GreyoutIndicator(!isInteractable);
        }
    }

    // Use this for initialization
    void Start()
    {

    }

    public void SetupSequence()
    {
        float width = ItemContainer.rect.width;        
        // One item per step plus one for the final state. For example, 3 steps give 4 items.
        int gameStepCnt = gameLogic.ExerciseData.stepTransformations.Count + 1;

        for (int i = 0; i < gameStepCnt; i++)
        {

            SequenceItem item = Instantiate(ItemElement);

            // Only the last item has no step type, because it stands for the state after all
            // steps.
            if (i < gameStepCnt - 1)
            {
                gameLogic.ExerciseData.stepTransformations[i].Match(
                    (TranslationStep translation) => {
                        // Item labels are 1-based, while click targets use the 0-based index.
                        item.Init(i + 1, ReactionStepContainer.StepType.Translation);
                    },
                    (RotationStep rotation) => {
                        item.Init(i + 1, ReactionStepContainer.StepType.Rotation);
                    },
                    (AdjustStep adjust) => {
                        item.Init(i + 1, ReactionStepContainer.StepType.Adjust);
                    },
                     (BondChangeStep bondChange) => {
                         item.Init(i + 1, ReactionStepContainer.StepType.BondConfigChange);
                     });
            }
            else
            {
                item.Init(i + 1);
            }

            item.transform.SetParent(ItemContainer, false);
            // Items are spread from 0 to the full width. For example, with width 300 and 4 items,
            // they sit at x = 0, 100, 200 and 300.
            item.transform.localPosition = new Vector3((width * i / (gameStepCnt - 1)), 0, 0);

            EventTrigger trigger = item.GetComponent<EventTrigger>();
            EventTrigger.Entry pointerClickEntry = new EventTrigger.Entry();
            pointerClickEntry.eventID = EventTriggerType.PointerClick;

            // The loop variable i is one variable shared by the whole loop. The listener runs
            // after the loop, so it needs its own copy of this iteration's value.
            uint targetId = (uint)i;
            pointerClickEntry.callback.AddListener(delegate (BaseEventData eventData)
            {
                // Any running playback is stopped first, so the play-to action starts from a
                // stopped sequence.
                gameLogic.QueueSequenceAction(GameLogic.SequenceControlAction.BuildStopSequenceAction());

                gameLogic.QueueSequenceAction(GameLogic.SequenceControlAction.BuildPlaySequenceToAction(targetId, delegate (bool finished) { }));
            });

            trigger.triggers.Add(pointerClickEntry);


            ItemElements.Add(item);
            prevColor.Add(item.Image.color);
        }

        // Everything starts greyed, then items 0 through the index returned by
        // gameLogic.SetupSequence are shown. The indicator moves to that last shown item.
        GreyoutAllItems(true);
        SetActiveSequenceIndexRange(0, gameLogic.SetupSequence(), true);
    }

    /// <summary>
    /// Silently does nothing unless 0 &lt;= from &lt;= to &lt; item count. Focus is cleared first,
    /// and only the to item gets focus once the indicator arrives.
    /// </summary>
    public void SetActiveSequenceIndexRange(int from, int to, bool active, bool animate = false)
    {
        if (0 <= from && to < ItemElements.Count && from <= to)
        {
            ClearFocus();
            for (int i = from; i <= to; i++)
            {                
                GreyoutItem(i, !active, animate);
            }
            Indicator.AnimateTo(ItemElements[to].gameObject, () => { ItemElements[to].InFocus = true; });
        }
    }


    public void SetActiveSequenceIndex(int index)
    {
        if (0 <= index && index < ItemElements.Count)
        {
            ClearFocus();
            Indicator.AnimateTo(ItemElements[index].gameObject, () => { ItemElements[index].InFocus = true; });
        }
    }

    /// <summary>
    /// Does nothing if the button is disabled. During playback a press only stops the sequence and
    /// does not start a hold.
    /// </summary>
    public void OnDownPrevState()
    {
        if (!PrevButton.interactable)
            return;

        if (gameLogic.SequenceIsPlaying())
        {
            gameLogic.QueueSequenceAction(GameLogic.SequenceControlAction.BuildStopSequenceAction());
            return;
        }

        prevButtonDown = true;
    }

    /// <summary>
    /// Steps back once only if the press was not already used by a stop or by the one-second hold
    /// in Update.
    /// </summary>
    public void OnUpPrevState()
    {
        if (prevButtonDown)
        {
            prevButtonDown = false;
            gameLogic.QueueSequenceAction(GameLogic.SequenceControlAction.BuildPrevStateAction(delegate (bool fin) { }));
            prevButtonDownCount = 0;
        }
    }

    /// <summary>
    /// Same rules as OnDownPrevState, but for the Next button.
    /// </summary>
    public void OnDownNextState()
    {
        if (!NextButton.interactable)
            return;

        if (gameLogic.SequenceIsPlaying())
        {
            gameLogic.QueueSequenceAction(GameLogic.SequenceControlAction.BuildStopSequenceAction());
            return;
        }

        nextButtonDown = true;
    }

    /// <summary>
    /// Steps forward once unless the hold already triggered the jump to the end.
    /// </summary>
    public void OnUpNextState()
    {
        if (nextButtonDown)
        {
            nextButtonDown = false;
            gameLogic.QueueSequenceAction(GameLogic.SequenceControlAction.BuildNextStateAction(delegate (bool fin) { }));
            nextButtonDownCount = 0;
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Hold time builds up only while a press is pending.
        if (prevButtonDown)
            prevButtonDownCount += Time.deltaTime;

        if (nextButtonDown)
            nextButtonDownCount += Time.deltaTime;

        // After one second of holding, the jump is queued and the down flag is cleared, so the
        // release queues no extra single step.
        float fastForwardDelay = 1.0f;
        if (prevButtonDownCount >= fastForwardDelay)
        {
            gameLogic.QueueSequenceAction(GameLogic.SequenceControlAction.BuildPlaySequenceToAction(0, delegate (bool finished) { }));

            prevButtonDown = false;
            prevButtonDownCount = 0;
        }

        if (nextButtonDownCount >= fastForwardDelay)
        {
            // Plays to index stepTransformations.Count + 1. For example, with 3 steps that is 4.
            gameLogic.QueueSequenceAction(GameLogic.SequenceControlAction.BuildPlaySequenceToAction((uint)(gameLogic.ExerciseData.stepTransformations.Count+1), delegate (bool finished) { }));

            nextButtonDown = false;
            nextButtonDownCount = 0;
        }
    }


    public void GreyoutPrevButton(bool greyout)
    {
        GreyoutButton(PrevButton, greyout);
    }

    public void GreyoutNextButton(bool greyout)
    {
        GreyoutButton(NextButton, greyout);
    }

    public void GreyoutIndicator(bool greyout)
    {
        Image image = Indicator.GetComponent<Image>();
        Color color = image.color;
        color.a = greyout ? GreyoutAlpha : 1;
        image.color = color;
    }

    /// <summary>
    /// Indices outside the item range are ignored.
    /// </summary>
    public void GreyoutItem(int itemIdx, bool greyout, bool animate = false)
    {
        if (0 <= itemIdx && itemIdx < ItemElements.Count)
        {
            Image image = ItemElements[itemIdx].Image;
            if (animate)
            {
                // ChangeImageAlpha is called with speed 0.2 per second, so the fade between opaque
                // and GreyoutAlpha takes about 5 seconds.
                StartCoroutine(ChangeImageAlpha(image, greyout ? 1 : GreyoutAlpha, greyout ? GreyoutAlpha : 1, 0.2f));
            }
            else
            {
                Color color = image.color;
                color.a = greyout ? GreyoutAlpha : 1;
                image.color = color;
            }
        }
    }

    /// <summary>
    /// Always switches instantly, without animation.
    /// </summary>
    public void GreyoutAllItems(bool greyout)
    {
        for (int itemIdx = 0; itemIdx < ItemElements.Count; itemIdx++)
        {
            GreyoutItem(itemIdx, greyout);
        }
    }

    public void ClearFocus()
    {
        for (int itemIdx = 0; itemIdx < ItemElements.Count; itemIdx++)
        {
            ItemElements[itemIdx].InFocus = false;
        }
    }

    /// <summary>
    /// Both the normal and highlighted colors get the greyed alpha, and greying also disables the
    /// button. That makes OnDownPrevState and OnDownNextState ignore it.
    /// </summary>
    private void GreyoutButton(Button btn, bool greyout)
    {
        ColorBlock colorBlock = btn.colors;
        Color normalColor = colorBlock.normalColor;
        normalColor.a = greyout ? GreyoutAlpha : 1;
        colorBlock.normalColor = normalColor;
        Color highlightedColor = colorBlock.highlightedColor;
        highlightedColor.a = greyout ? GreyoutAlpha : 1;
        colorBlock.highlightedColor = highlightedColor;
        btn.colors = colorBlock;
        btn.interactable = !greyout;
    }

    /// <summary>
    /// t runs from 0 up to 1 when rising, or from 1 down to 0 when falling, so the lerp always
    /// moves from the from alpha to the to alpha. The loop changes only alpha and waits one frame
    /// per step.
    /// </summary>
    private IEnumerator ChangeImageAlpha(Image img, float from, float to, float speed)
    {
        Color c = img.color;
        bool desc = from > to;
        float sign = desc ? -1 : +1;
        float t = desc ? 1 : 0;
        while ((desc && t >= 0) || (!desc && t <= 1))
        {
            c.a = Mathf.Lerp(desc ? to : from, desc ? from : to, t);
            img.color = c;

            yield return null;
            t += sign * speed * Time.deltaTime;
        }
    }
}
