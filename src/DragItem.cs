/*
 * Adds drag tracking to a click item. A press records the pointer's screen position, and each hold
 * measures the offset from it. Once that offset passes 18 pixels, the item counts as dragging and
 * publishes diff. Releasing clears the dragging flag.
 */
using UnityEngine;

public class DragItem : ClickItem
{
    /// <summary>
    /// Squared so OnStateHold can compare sqrMagnitude without a square root: 18*18 = 324, so a
    /// move of (15, 10) gives 325 and starts a drag.
    /// </summary>
    private static float START_DRAG_THRESHOLD_SQR = ((float) 18) * ((float) 18);
    private Vector2 startPos = Vector2.zero;
    private Vector2 _diff = Vector2.zero;
    public Vector2 diff = Vector2.zero;
    public bool isDragging;

    public override void Init()
    {
        base.Init();
        isDragging = false;
    }

    protected override void OnStateDown()
    {
        if (!Application.isEditor)
        {
            if (Input.touches.Length > 0)
            {
                startPos.x = Input.touches[0].position.x;
                startPos.y = Input.touches[0].position.y;
            }
        }
        else
        {
            startPos.x = Input.mousePosition.x;
            startPos.y = Input.mousePosition.y;
        }
        // Calls this class's Reset, which zeroes the offsets and the dragging flag but not the
        // base click state.
        Reset();
    }

    protected override void OnStateHold()
    {
        Vector2 m;
        if (!Application.isEditor)
        {
            if (Input.touches.Length > 0)
            {
                var pos = Input.touches[0].position;
                m.x = pos.x;
                m.y = Input.touches[0].position.y;
            }
            else
            {
                // With no touch the offset becomes zero, which never starts a drag.
                m = startPos;
            }
        }
        else
        {
            Vector3 p = Input.mousePosition;
            m.x = p.x;
            m.y = Input.mousePosition.y;
        }
        _diff = m - startPos;
        if (!isDragging && _diff.sqrMagnitude > START_DRAG_THRESHOLD_SQR)
            isDragging = true;
        if (isDragging)
            diff = _diff;
    }

    protected override void OnStateUp()
    {
        isDragging = false;
    }

    public void ResetDragDiff()
    {
        bool d = isDragging;
        // Re-records the start position and zeroes both offsets but keeps the dragging flag, so
        // later diff values are measured from the current pointer.
        OnStateDown();
        isDragging = d;
    }

    public override void Reset()
    {
        _diff = diff = Vector2.zero;
        isDragging = false;
    }

    public void FullReset()
    {
        Reset();
        base.Reset();
    }
}
