/*
 * Drags the floating window with the pointer but never previews docking or docks on release.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UndockableTitleBar : WindowTitleBar
{
    public override void OnDrag(PointerEventData eventData)
    {
        MoveFloatingToPointer(eventData);
    }

    public override void OnEndDrag(PointerEventData eventData)
    {
    }
}
