/*
 * Tracks hover state: OnHover sets the flag, OnHoverEnd clears it, and disabling the component
 * ends hover.
 */
using UnityEngine;

public class AimBrushCanvas : AimHover
{
    
}

public class AimHover : ActiveComponent
{
    protected bool IsHovered;

    public virtual void OnHover()
    {
        IsHovered = true;
    }

    public virtual void OnHoverEnd()
    {
        IsHovered = false;
    }

    void OnDisable()
    {
        OnHoverEnd();
    }
}
