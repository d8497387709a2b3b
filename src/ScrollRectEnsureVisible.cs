/*
 * Moves a ScrollRect's content so a target item's position lines up with the scroll rect's own
 * position.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(ScrollRect))]
public class ScrollRectEnsureVisible : MonoBehaviour
{
    public void CenterOnItem(RectTransform target)
    {
        var scrollRect = GetComponent<ScrollRect>();
        Vector3 delta = transform.position - target.position;
        // Only the axes the ScrollRect can scroll are moved, and z is zeroed so the content's
        // depth stays the same.
        if (!scrollRect.horizontal) delta.x = 0;
        if (!scrollRect.vertical) delta.y = 0;
        delta.z = 0;
        scrollRect.content.position += delta;
    }
}
