using UnityEngine;

/// <summary>
/// Turns TouchKit gestures into actions: taps, dragging atoms, rotating, pinch-zooming and panning
/// the camera, and horizontal swipes for the UI.
/// </summary>
public class TouchInput : MonoBehaviour {

    public float                zoomSpeed;
    public float                doubleClickTime = 1;

    public UIRoot               uiRoot;
    public MoleculeCamera       myCamera;

    private TKPanRecognizer     panRecognizer;
    private TKTapRecognizer     touchRecognizer;
    private LinearPinchRecognizer pinchRecognizer;

    private bool                isPanning = false;
    private Draggable           moveObject = null;

    private GameLogic           gameLogic;

    private Vector2             lastDragDist = Vector2.zero;
    private bool                zooming = false;
    private bool                ignorePan;
    private float               timeOfLastTouch = 0;
    private bool                lockInput = false;

    private static TouchInput   instance;

    public static TouchInput    Instance
    {
        get { return instance; }
    }

    void Awake()
    {
        // The last TouchInput to wake becomes the static Instance.
        instance = this;
    }
        
    void Start()
    {
        gameLogic = this.GetComponent<GameLogic>();

        panRecognizer = new TKPanRecognizer();
        panRecognizer.boundaryFrame = null;
        // we can limit the number of touches required for a pan
        panRecognizer.maximumNumberOfTouches = 1;
        panRecognizer.minimumNumberOfTouches = 1;

        // gestureRecognizedEvent gets called when a pan moves and it starts off with having the requisite number of touches
        panRecognizer.gestureRecognizedEvent += PanStarted;

        // gestureCompleteEvent is fired whenever a pan is complete. Every pan will have a single gestureRecognizedEvent
        // followed eventually by a single gestureCompleteEvent
        panRecognizer.gestureCompleteEvent += PanEnded;

        TouchKit.addGestureRecognizer(panRecognizer);

        touchRecognizer = new TKTapRecognizer();
        touchRecognizer.gestureRecognizedEvent += Touched;

        TouchKit.addGestureRecognizer(touchRecognizer);

        pinchRecognizer = new LinearPinchRecognizer();

        // gestureRecognizedEvent gets called whenever the touches move during a drag
        pinchRecognizer.gestureRecognizedEvent += Pinch;
        // gestureCompleteEvent gets called when the touches are let up ending the drag
        pinchRecognizer.gestureCompleteEvent += PinchEnded;

        TouchKit.addGestureRecognizer(pinchRecognizer);

        TKSwipeRecognizer swipeR;
        swipeR = new TKSwipeRecognizer(TKSwipeDirection.Horizontal);
        swipeR.gestureRecognizedEvent += Swipe;
        TouchKit.addGestureRecognizer(swipeR);

        ConnectionStateHandler.Instance.ConnectionStateChange += StateChanged;
    }

    void Touched(TKTapRecognizer touch)
    {
        if (lockInput)
            return;
        gameLogic.FullscreenTouch();
        myCamera.RotationSpeed = Vector2.zero;
        // A second tap within doubleClickTime seconds sends the camera home and does not raycast.
        // The timer restarts, so a third quick tap counts as another double tap.
        if (Time.time - timeOfLastTouch < doubleClickTime)
        {
            myCamera.RotateHome();
            timeOfLastTouch = Time.time;
            return;
        }
        timeOfLastTouch = Time.time;
        // note: iOS has origin on top-left, new unity 2d has origin bottom-left
        Vector3 cur = new Vector3(touch.touchLocation().x, touch.touchLocation().y, 0);
        Ray ray = Camera.main.ScreenPointToRay(cur);

        // Both 3D and 2D colliders along the ray get Touched, and so does every hit, not just the
        // nearest.
        foreach (RaycastHit hit in Physics.RaycastAll(ray))
        {
            ITouchable accept = hit.collider.gameObject.GetComponent(
                typeof(ITouchable)) as ITouchable;
            if (accept != null)
            {
                accept.Touched();
            }
        }
        foreach (RaycastHit2D hit in Physics2D.RaycastAll(ray.origin, ray.direction))
        {
            ITouchable accept = hit.collider.gameObject.GetComponent(
                typeof(ITouchable)) as ITouchable;
            if (accept != null)
            {
                accept.Touched();
            }
        }
    }

    void Pinch(LinearPinchRecognizer pinch)
    {
        if (lockInput)
            return;
        zooming = true;
        // pinch.deltaScale gives you the distance in points since the last event. 
        // If you want to know the change since the pinch began you can use pinch.totalMovement instead.
        myCamera.Zoom(pinch.deltaScale * zoomSpeed);

        Vector3 posDelta = Vector3.zero;
        // The pinch centre moving by 100 points pans the camera by 1 unit, the opposite way.
        posDelta.x = -pinch.centerDeltaMovement.x * .01f;
        posDelta.y = -pinch.centerDeltaMovement.y * .01f;
        myCamera.MoveCamera(posDelta);
    }

    void PinchEnded(LinearPinchRecognizer pinch)
    {
        if (lockInput)
            return;
        zooming = false;
        lastDragDist = Vector2.zero;
    }

    void Update()
    {

        // Touch input is turned off while remote controlled and on otherwise. It is only written
        // when the state differs.
        if(TouchKit.instance.enabled == WAS.Instance.IsRemoteControlled)
            TouchKit.instance.enabled = !WAS.Instance.IsRemoteControlled;
    }

    public void StartDrag(Draggable draggableObject)
    {
        if (lockInput)
            return;
        moveObject = draggableObject;
        moveObject.DragBegin(Vector2.zero);
        isPanning = true;
        ignorePan = false;
    }

    void PanStarted(TKPanRecognizer pan)
    {
        if (lockInput)
            return;
        // Any pan stops the leftover rotation from an earlier flick.
        myCamera.RotationSpeed = Vector2.zero;
        
        if (!zooming && !ignorePan)
        {

            // note: iOS has origin on top-left, new unity 2d has origin bottom-left
            Vector3 cur = new Vector3(pan.touchLocation().x, pan.touchLocation().y, 0);
            Ray ray = Camera.main.ScreenPointToRay(cur);

            if (!isPanning)
            {
                float xPanelSize = TouchKit.instance.runtimeScaleModifier.x * TouchKit.instance.designTimeResolution.x;
                float xPos = pan.touchLocation().x / xPanelSize;
                // A pan that starts in the outer 10% on either side is ignored until it ends,
                // which leaves the screen edges free for swipes. For example, x = 50 on a
                // 1000-point-wide panel gives 0.05.
                if (xPos > 0.9f || xPos < 0.1f)
                {
                    ignorePan = true;
                    return;
                }
                foreach (RaycastHit hit in Physics.RaycastAll(ray))
                {
                    Draggable accept = hit.collider.gameObject.GetComponent<Draggable>();
                    if (accept != null && accept.IsDraggable)
                    {
                        moveObject = accept;
                        // Only the first draggable hit starts a drag. After that the same pan goes
                        // on moving that object.
                        moveObject.DragBegin(cur);
                        isPanning = true;
                        return;
                    }
                }
            }
            isPanning = true;
            if (moveObject != null)
            {
                moveObject.DragMove(cur);
                lastDragDist = Vector2.zero;
            }
            else if (!zooming) //rotate
            {
                lastDragDist = Vector2.zero;
                myCamera.RotateCamera(pan.deltaTranslation * .1f);
                // The pan's speed in points per second, kept so PanEnded can turn it into a spin
                // that carries on.
                lastDragDist = pan.deltaTranslation * (1 / Time.deltaTime);
            }
        }
    }

    void PanEnded(TKPanRecognizer pan)
    {
        if (lockInput)
            return;
        if (moveObject != null)
            moveObject.DragEnd(Vector3.zero);
        moveObject = null;
        isPanning = false;
        ignorePan = false;
        // After a drag or zoom, lastDragDist is zero, so no spin is left behind. It is cleared
        // once used, so an ignored pan from a screen edge does not spin the camera again.
        myCamera.RotationSpeed = lastDragDist * .1f;
        lastDragDist = Vector2.zero;
    }

    public void Swipe(TKSwipeRecognizer swipe)
    {
        if (lockInput)
            return;
        float xPanelSize = TouchKit.instance.runtimeScaleModifier.x * TouchKit.instance.designTimeResolution.x;
        float xPos = swipe.startPoint.x / xPanelSize;
        if (swipe.completedSwipeDirection == TKSwipeDirection.Left)
        {
            uiRoot.SwipeLeft(xPos);
        }
        if (swipe.completedSwipeDirection == TKSwipeDirection.Right)
        {
            uiRoot.SwipeRight(xPos);
        }
    }

    public void LockInput(bool lockInput)
    {
        this.lockInput = lockInput;
    }

    public void StateChanged(ConnectionStateHandler.ConnectionState oldState, ConnectionStateHandler.ConnectionState newState)
    {
        // Switching to remote mode ends any drag in progress, so the next pan starts afresh.
        if(newState == ConnectionStateHandler.ConnectionState.remoteMode)
        if (moveObject != null)
        {
            moveObject.DragEnd(Vector3.zero);
            moveObject = null;
            isPanning = false;
        }
    }

    void OnDestroy()
    {
        ConnectionStateHandler.Instance.ConnectionStateChange -= StateChanged;
    }
}
