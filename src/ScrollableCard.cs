/*
 * Lets a card pass drag gestures on to the enclosing ScrollRect, so dragging a card scrolls the
 * list. Init must run before any drag: it raises the drag threshold and finds the parent Canvas,
 * ScrollRect and UIRoot. Once a drag moves more than one pixel from its start, begin, scroll, drag
 * and end events are relayed to the ScrollRect.
 */
using Data;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ScrollableCard : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler
{
    protected Vector3 startPosition;
    protected Vector3 localPosition;
    protected Vector3 startDragPosition;
    protected Transform startParent;
    protected bool dragging = false;
    public EventTrigger parentBox;
    protected Canvas rootCanvas;

    protected ScrollRect scrollRect;
    protected Vector2 dragTestPos;
    protected UIRoot uiRoot;

    // Use this for initialization
    private void Start()
    {
    }

    public void Init()
    {
        //seems to correct a problem where minor dragging would trigger a card change
        EventSystem.current.pixelDragThreshold = 30;
        rootCanvas = UnityUtils.FindComponentInParents<Canvas>(gameObject);
        scrollRect = UnityUtils.FindComponentInParents<ScrollRect>(gameObject);
        uiRoot = UnityUtils.FindComponentInParents<UIRoot>(gameObject);
    }

    protected bool scrolling;
    protected Vector2 scrollStart;

    public void OnBeginDrag(PointerEventData eventData)
    {
        scrollStart = eventData.position;
    }

    public void OnDrag(PointerEventData eventData)
    {
        // For example, a pointer moved 2 pixels starts relaying; the scrolling flag makes sure
        // beginDrag is sent only once per gesture.
        if ((scrollStart - eventData.position).magnitude > 1 && !scrolling)
        {
            scrolling = true;
            ExecuteEvents.beginDragHandler(scrollRect, eventData);
        }

        if (scrolling)
        {
            ExecuteEvents.scrollHandler(scrollRect, eventData);
            ExecuteEvents.dragHandler(scrollRect, eventData);
        }

    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (scrolling)
        {
            scrolling = false;
            ExecuteEvents.endDragHandler(scrollRect, eventData);
        }
    }

    // Update is called once per frame
    private void Update()
    {
    }
    
}
