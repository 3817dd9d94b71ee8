/*
 * Lets a UI card be dragged sideways while vertical gestures are passed on to the enclosing
 * ScrollRect. OnInitializePotentialDrag records the press point. OnBeginDrag compares that point
 * with the current position to choose between dragging the card and scrolling, and OnDrag and
 * OnEndDrag act on that choice. Init must run before any drag, since it finds the parent Canvas,
 * ScrollRect and UIRoot and adds a pointer-exit listener to parentBox. Touch input is locked
 * during a gesture and unlocked when it ends or when the pointer leaves the panel.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;


public class DraggableCard : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IInitializePotentialDragHandler {

    protected Vector3 startPosition;
    protected Vector3 localPosition;
    protected Vector3 startDragPosition;
    protected Transform startParent;
    protected bool      dragging;
    public    EventTrigger parentBox;
    protected Canvas rootCanvas;

    protected ScrollRect    scrollRect;
    protected Vector2       dragTestPos;
    protected UIRoot        uiRoot;
    protected bool          scrolling;

    public virtual void Start() {
	}


    public void Init() {
        // With a 30-pixel threshold, a drag begins only after that much movement, so OnBeginDrag
        // has a clear offset to judge direction from.
        EventSystem.current.pixelDragThreshold = 30;
        var exit = new EventTrigger.Entry();
        exit.eventID = EventTriggerType.PointerExit;
        exit.callback = new EventTrigger.TriggerEvent();
        UnityEngine.Events.UnityAction<BaseEventData> functionCall = new UnityEngine.Events.UnityAction<BaseEventData>(this.PointerExitPanel);
        exit.callback.AddListener(functionCall);
        // Leaving parentBox while a card is being dragged ends the drag through PointerExitPanel.
        this.parentBox.triggers.Add(exit);
        this.rootCanvas     = UnityUtils.FindComponentInParents<Canvas>( this.gameObject );
        this.scrollRect     = UnityUtils.FindComponentInParents<ScrollRect>( this.gameObject );
        this.uiRoot         = UnityUtils.FindComponentInParents<UIRoot>( this.gameObject );
	}
	
	
	public virtual void Update () {
    }


    #region IInitializePotentialDragHandler Members

    public virtual void OnInitializePotentialDrag( PointerEventData eventData ) {
        this.dragTestPos = eventData.position;
    }


    #endregion


    #region IBeginDragHandler, IDragHandler, IEndDragHandler Members


    public virtual void OnBeginDrag( PointerEventData eventData ) {
        TouchInput.Instance.LockInput(true);
        var offset = this.dragTestPos - eventData.position;
        // Horizontal movement wins only if it is strictly larger, so an offset of (40, 10) drags
        // the card, while (10, 10) scrolls.
        if( Mathf.Abs(offset.x) > Mathf.Abs(offset.y) ) {
            this.scrolling  = false;
            this.dragging   = true;
            this.scrollRect.StopMovement();
        }
        else {
            this.scrolling = true;
            ExecuteEvents.beginDragHandler( this.scrollRect, eventData );
        }
        // The saved local position is where OnEndDrag animates the card back to.
        this.startPosition = this.transform.position;
        this.localPosition = this.transform.localPosition;
        this.startParent   = this.transform.parent;
    }


    public virtual void OnDrag( PointerEventData eventData ) {
        if( !this.scrolling && this.dragging ) {
            var newPos = this.transform.position;
            // Only x follows the pointer, so the card slides horizontally.
            newPos.x            = eventData.position.x;
            this.transform.position = newPos;
        }

        if( this.scrolling ) {
            ExecuteEvents.scrollHandler( this.scrollRect, eventData );
            ExecuteEvents.dragHandler( this.scrollRect, eventData );
        }
    }


    public virtual void OnEndDrag( PointerEventData eventData ) {
        TouchInput.Instance.LockInput(false);
        if( !this.scrolling && this.dragging ) {
            StartCoroutine(SmoothMove( this.transform.localPosition,this.localPosition, 0.2f));
            this.dragging = false;
        }

        if( this.scrolling ) {
            ExecuteEvents.endDragHandler( this.scrollRect, eventData );
            this.dragging = false;
        }
    }

    /// <summary>
    /// On the last step t can pass 1, but SmoothStep clamps it, so the final frame lands exactly on
    /// endpos.
    /// </summary>
    IEnumerator SmoothMove(Vector3 startpos, Vector3 endpos, float seconds)
    {
        float t = 0f;
        while(t <= 1.0f)
        {
            t += Time.deltaTime / seconds;
            transform.localPosition = Vector3.Lerp(startpos, endpos, Mathf.SmoothStep(0f, 1f, t));
            yield return null;
        }
    }

    #endregion

    public void PointerExit(BaseEventData data)
    {
        TouchInput.Instance.LockInput(false);
    }
    private void PointerExitPanel(BaseEventData data)
    {
        TouchInput.Instance.LockInput(false);
        if (!scrolling && dragging)
        {
            // A null event is fine here because OnEndDrag reads eventData only in its scrolling
            // branch, and scrolling is false on this path.
            OnEndDrag(null);
            uiRoot.ActivateAtomPanel(false);
            DraggedOut();
        }
    }

    /// <summary>
    /// Subclasses override this hook, which runs after a card is dragged out of the panel. It does
    /// nothing here.
    /// </summary>
    public virtual void DraggedOut()
    {
        
    }

}
