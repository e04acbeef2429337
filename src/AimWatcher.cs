/*
 * Each frame, casts a ray from this transform's position along its forward axis. The ray's length
 * is the camera's far clip minus CameraFarClipOffset, optionally capped by MaxRayLength. The first
 * collider hit on Mask decides the result: its AimHover gets OnHover and its enabled AimTarget
 * gets OnEnter, each only when it differs from the current one. The previous hover or target is
 * ended first. The ray, its length and the hit flags are written to the shared view model.
 */
using UnityEngine;

public class AimWatcher : ActiveComponent
{
    float _maxRayLength;

    public AimTarget _currentTarget;
    public AimHover _currentHover;
    
    public Camera Camera;
    public float CameraFarClipOffset;
    public bool Enabled = true;
    public LayerMask Mask;
    public bool ShowDebugRay;

    public float MaxRayLength
    {
        get { return _maxRayLength; }
        set { _maxRayLength = value; }
    }

    protected override void OnInit()
    {
        UpdateRay();
    }

    void UpdateRay()
    {
        _viewModel.AimRay = new Ray(transform.position, transform.forward);
        // 100 is the length used when neither an assigned nor a main camera exists.
        _viewModel.AimRayLength = 100;

        if (Camera == null)
        {
            Camera = Camera.main;
        }
            
        if (Camera != null)
        {
            _viewModel.AimRayLength = Camera.farClipPlane - CameraFarClipOffset;
        }

        // A zero MaxRayLength means no cap. For example, a far clip of 1000, an offset of 0 and a
        // maximum of 50 give 50.
        if (_maxRayLength != 0)
        {
            _viewModel.AimRayLength =  Mathf.Clamp(_viewModel.AimRayLength, 0, _maxRayLength);
        }
    }

    void ClearHover()
    {
        if (_currentHover != null)
        {
            _currentHover.OnHoverEnd();
            _currentHover = null;
        }
    }

    void ClearTarget()
    {
        if (_currentTarget != null)
        {
            _currentTarget.OnExit();
            _currentTarget = null;
        }
    }

    void Update()
    {
        if (_viewModel == null)
            return;
        if (!Enabled)
            return;

        UpdateRay();

        RaycastHit hit;
        
        var isTargetRaycasted = false;
        var isHoverRaycasted = false;
        if (Physics.Raycast(_viewModel.AimRay, out hit, _viewModel.AimRayLength, Mask))
        {
            var hitObject = hit.collider.gameObject;

            // The length is shortened to the hit distance, so the debug ray ends at the hit point.
            _viewModel.AimRayLength = Vector3.Distance(_viewModel.AimRay.origin, hit.point);
            _viewModel.SomethingRaycasted = true;
            // Unity's object-to-bool conversion makes this true only when the hit object has an
            // AimBrushCanvas.
            _viewModel.BurshCanvasRaycasted = hitObject.GetComponent<AimBrushCanvas>();

            var aimHover = hitObject.GetComponent<AimHover>();
            if (aimHover != null)
            {
				{
                    isHoverRaycasted = true;
                }

                // Hover is switched only when the object changes, so OnHover is not called again
                // every frame.
                if (aimHover != _currentHover)
                {
                    ClearHover();

                    _currentHover = aimHover;
                    aimHover.OnHover();
                }
            }

            var aimTarget = hitObject.GetComponent<AimTarget>();
            // A disabled AimTarget counts as no target, so the current target is exited below.
            if (aimTarget != null && aimTarget.enabled)
            {
                {
                    isTargetRaycasted = true;
                }

                _viewModel.IsTargetRaycasted = true;
                if (aimTarget != _currentTarget)
                {
                    ClearTarget();
                    _currentTarget = aimTarget;
                    _currentTarget.OnEnter();
                }
            }
        }
        else
        {
            _viewModel.SomethingRaycasted = false;
            _viewModel.BurshCanvasRaycasted = false;
        }

        // Covers both a miss and a hit on an object without an AimHover.
        if (!isHoverRaycasted)
        {
            ClearHover();
        }

        if (!isTargetRaycasted)
        {
            // ClearTarget calls OnExit, which stops any running activation and reports it as
            // interrupted.
            ClearTarget();

            if (_viewModel.IsTargetRaycasted)
            {
                _viewModel.IsTargetRaycasted = false;
            }
        }

        if (ShowDebugRay)
        {
            Debug.DrawRay(_viewModel.AimRay.origin, _viewModel.AimRay.direction*_viewModel.AimRayLength,
                isTargetRaycasted ? Color.green : Color.red);
        }
    }
}
