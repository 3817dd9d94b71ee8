/*
 * A draggable card for one atom candidate: it shows the candidate's label and remaining count,
 * refuses to start a drag once the count is zero, and asks game logic to create an atom from its
 * descriptor when dragged out.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
  

public class AtomCard : DraggableCard
{

   
    public Text                     atomName;
    public Text                     numberOfAtomsLeft;
    private AtomCandidateDescriptor descriptor;

    public override void Start()
    {
        base.Start();
    }

    public override void Update()
    {
        base.Update();
        // A negative count shows no number, so the text is only refreshed for counts of zero or
        // more.
        if(descriptor != null && descriptor.numberOfAtomsLeft >= 0)
            numberOfAtomsLeft.text = descriptor.numberOfAtomsLeft + "";
    }

    public override void DraggedOut()
    {
       
        base.DraggedOut();
        uiRoot.gameLogic.CreateDraggableAtom(descriptor);
    }

    public override void OnBeginDrag(PointerEventData eventData)
    {
        base.OnBeginDrag(eventData);
        if (descriptor.numberOfAtomsLeft == 0)
        {
            // Cleared after the base call, so a card with no atoms left does not drag.
            dragging = false;
        }
    }

    public AtomCandidateDescriptor Descriptor
    {
        get { return descriptor; }
        set { descriptor = value;
              atomName.text = descriptor.label;
              if (descriptor.numberOfAtomsLeft >= 0)
                  numberOfAtomsLeft.text = descriptor.numberOfAtomsLeft + "";
              else
                  numberOfAtomsLeft.text = "";

            }
    }
    
}
