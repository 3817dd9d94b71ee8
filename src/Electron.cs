/*
 * A draggable electron that moves on a plane facing the camera and snaps into free ElectronSink
 * slots under the pointer. DragBegin enlarges it. DragMove tracks the pointer and swaps Sink
 * between slots, calling Removed on a slot it leaves. DragEnd calls Dropped on the slot it holds
 * and shrinks it back. Update eases the size toward targetSize, eases the position toward
 * targetPos while dragged, and keeps the electron turned toward the camera.
 */
using UnityEngine;
using System;

using LanguageExt;
using galvelor.Utils;
using play.Utils;

public class Electron : Draggable
{
    private float radius = 0.5f;
    private float targetSize = 0.5f;
    private float actualSize = 0.5f;

    public TextMesh label;

    public float scaleSpeed;

    public Option<ElectronSink> Sink { get; set; }

    public uint Id {get;set;}
    private bool isDraggable = true;

    public float fadeOutTime;

    public bool isDragged {get; set;}
    /// <summary>
    /// Dragging also needs the game to be in bond placement mode. gameLogic is only found in Start,
    /// so the getter needs Start to have run.
    /// </summary>
    public override bool IsDraggable {
        get {
            if( isDraggable 
                && gameLogic.IMode == GameLogic.InteractionMode.BondPlacement) {
                return true;
            } else {
                return false;
            }
        }
        set {
            isDraggable = value;
        }
    }

    private Vector3 targetPos;

    private GameLogic gameLogic;

    private Renderer localRenderer;

    private void Start()
    {
        localRenderer = GetComponent<Renderer>();
        targetPos = transform.position;
        // Gives each electron its own material instance, so changes to it do not reach other
        // electrons using the shared material.
        localRenderer.material = UnityEngine.Object.Instantiate(localRenderer.material);
        gameLogic = UnityUtils.FindComponentInParents<GameLogic>(gameObject);
    }

    private void Update()
    {
        // The size changes by at most scaleSpeed units per second.
        actualSize = Mathf.MoveTowards(actualSize, targetSize, Time.deltaTime*scaleSpeed);
        transform.localScale = new Vector3(actualSize, actualSize, actualSize);

        if(isDragged)
        {
            if(Sink.HasSome) {
                // When it holds a slot, the electron glides toward it; otherwise it follows the
                // pointer point exactly.
                transform.position = MathUtils.ExponentialDecayFilter(transform.position, targetPos, 0.05f, Time.deltaTime);
            } else {
                transform.position = targetPos;
            }
        }
        transform.rotation = Quaternion.LookRotation(transform.position - Camera.main.transform.position, Camera.main.transform.up);
    }

    public override void DragBegin(Vector3 pos)
    {
        isDragged = true;
        // Doubles the size while dragged. Only a drop into a slot returns it to radius.
        targetSize = radius*2f;

        // The plane runs through the electron, perpendicular to the view direction, so dragging
        // keeps its current depth.
        Plane plane = new Plane(Camera.main.transform.forward, transform.position);
        Ray ray = Camera.main.ScreenPointToRay(pos);
        float dist;
        if(plane.Raycast(ray, out dist))
        {
            targetPos = ray.GetPoint(dist);
        }
    }

    public override void DragMove(Vector3 pos)
    {
        Plane plane = new Plane(Camera.main.transform.forward, transform.position);
        Ray ray = Camera.main.ScreenPointToRay(pos);
        float dist;
        if(plane.Raycast(ray, out dist))
        {
            targetPos = ray.GetPoint(dist);
        }

        // Every collider along the ray is checked, and the first free sink in the hits array wins.
        RaycastHit[] hits = Physics.RaycastAll(ray);
        foreach(RaycastHit hit in hits)
        {
            ElectronSink hitSink = hit.collider.gameObject.GetComponent<ElectronSink>();
            if(hitSink != null)
            {
                // A slot holding this very electron counts as full. An electron made by
                // CreateElectron into slot S therefore releases S on the first move over it
                // (Removed, vibrate, Sink none), and takes S back on the next move.
                if(!hitSink.IsFull)
                {
                    if(Sink.HasNone && Preferences.Instance.VibPreferences.Vibrate) { 
                        Handheld.Vibrate();
                    }

                    if(Sink.HasSome)
                    {
                        // Frees the previous slot when the electron moves on to another one.
                        if(Sink.Map(v => v != hitSink, () => false)) {
                            Sink.ExecSome(s => s.Removed(this));
                        }
                    }
                    targetPos = hitSink.transform.position;
                    // The new slot is only held here. Dropped is not called until DragEnd, so the
                    // slot stays free in the meantime.
                    Sink = Option<ElectronSink>.Some(hitSink);
                    return;
                }
            }
        }

        // No free slot under the pointer: the held slot is released once, and the electron holds
        // no slot until it is over a free one again.
        if(Sink.HasSome)
        {
            Sink.ExecSome(s => s.Removed(this));
            if(Preferences.Instance.VibPreferences.Vibrate) { 
                Handheld.Vibrate();
            }
            Sink = Option<ElectronSink>.None;
        }
    }

    public override void DragEnd(Vector3 pos)
    {
        isDragged = false;
        // With no slot held, the electron stays where the drag left it and keeps its enlarged
        // size.
        if(Sink.HasSome)
        {
            Sink.ExecSome(s => s.Dropped(this));
            targetSize = radius;
        }
    }
}
