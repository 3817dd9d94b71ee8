/*
 * A slot that holds at most one Electron. Dropped stores the electron, moves it onto the slot and
 * hides the slot's renderer. Removed empties the slot and shows the renderer again.
 */
using UnityEngine;

using LanguageExt;

public class ElectronSink : MonoBehaviour
{
    public Color SinkFillColor = new Color(1f, 1f, 1f, 1f);

    private Option<Electron> droppedElectron;

    private bool init = false;

    private Renderer internalRenderer;

    private void Start()
    {
        Init();
    }

    private void Init()
    {
        // Removed and Dropped also call this, since CreateElectron can drop into a slot before its
        // Start has run.
        if(init) return;
        else init = true;

        internalRenderer = GetComponent<Renderer>();
        droppedElectron = Option<Electron>.None;
    }

    private void Update()
    {
    }

    public bool IsFull
    {
        get { return droppedElectron.HasSome; }
    }

    public Option<Electron> Electron
    {
        get { return droppedElectron; }
    }

    public void Removed(Electron electron)
    {
        Init();
        // The argument is not checked. Whatever electron the slot holds is cleared.
        droppedElectron = Option<Electron>.None;
        internalRenderer.enabled = true;
    }

    public void Dropped(Electron electron)
    {
        Init();
        droppedElectron = Option<Electron>.Some(electron);
        droppedElectron.ExecSome(e =>
        {
            // Puts the electron under the slot's parent, then copies the slot's localPosition so
            // both share one coordinate space.
            e.gameObject.transform.SetParent(transform.parent);
            e.transform.localScale = Vector3.one;
            e.transform.localPosition = transform.localPosition;
        });
        internalRenderer.enabled = false;
    }
}
