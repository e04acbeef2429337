/*
 * Drives a gaze reticle each frame: SetTarget turns a point into a depth along the parent's local
 * z, and Update springs the current depth, focus ring, progress ring and colour toward their
 * targets using unscaled time. Scale grows in proportion to depth relative to the starting
 * distance, so the reticle keeps the same apparent size. SwitchBrush swaps between the ring
 * renderers and the brush child, and Hide and Show set only the target alpha, which the colour
 * spring then fades.
 */
using UnityEngine;
using App.Views;

public class Reticle : BasicView
{
	[Range(0,1)]
	public float Progress;
	public bool Focused;
	float _currentFocalDepth = 1;
	float _targetFocalDepth = 1;
	float _focalDepthSpeed;
	public bool ImmediateJump;
	MeshRenderer _meshRenderer;
	MeshRenderer _meshRendererProgress;
	MeshRenderer _meshRendererBrush;
	public Color Color = Color.white;
	Color _currentColor;
	Vector4 _colorSpeed;

	bool _brushEnabled;
	float _reticleTransition;
	float _reticleTransitionSpeed;
	float _reticleTransitionTarget;

	void Awake()
	{
		_meshRenderer = GetComponent<MeshRenderer>();
		// Expects children named progress and brush that carry MeshRenderers.
		_meshRendererProgress = transform.FindChild("progress").GetComponent<MeshRenderer>();
		_meshRendererBrush = transform.FindChild("brush").GetComponent<MeshRenderer>();
		SetAndApplyColor(Color);
	}

	Vector3 _originalScale;
	float _distance;

	void Start()
	{
		_originalScale = transform.localScale;
		// Reference depth at which the reticle has its original scale.
		_distance = transform.localPosition.z;
	}

	void UpdateReticle()
	{
		UpdateReticlePosition();

		if (Focused)
			_reticleTransitionTarget = 1;
		else
			_reticleTransitionTarget = 0;

		_reticleTransition = Smoothing.SpringSmooth(_reticleTransition, _reticleTransitionTarget, ref _reticleTransitionSpeed, 0.1f, Time.unscaledDeltaTime);
		
		// The fourth component goes from 0.7 when unfocused toward 0 as the focus transition
		// reaches 1.
		_meshRenderer.material.SetVector("_Reticle", new Vector4(0.0f, 0.0f, 1f, (1 - _reticleTransition) * 0.7f));

		_meshRendererProgress.material.SetVector("_Reticle", new Vector4(0.0f, 0.0f, GetViewProgress(), 0f));
		
		if(_currentColor != Color)
		{
			_currentColor.r = Smoothing.SpringSmooth(_currentColor.r, Color.r, ref _colorSpeed.x, 0.1f, Time.unscaledDeltaTime);
			_currentColor.g = Smoothing.SpringSmooth(_currentColor.g, Color.g, ref _colorSpeed.y, 0.1f, Time.unscaledDeltaTime);
			_currentColor.b = Smoothing.SpringSmooth(_currentColor.b, Color.b, ref _colorSpeed.z, 0.1f, Time.unscaledDeltaTime);
			_currentColor.a = Smoothing.SpringSmooth(_currentColor.a, Color.a, ref _colorSpeed.w, 0.1f, Time.unscaledDeltaTime);
            SetAndApplyColor(_currentColor);
		}
	}

    private float GetViewProgress()
    {
        float fadeLength = _meshRendererProgress.material.GetFloat("_FadeLength");
        // Maps Progress 0..1 onto -fadeLength..1 so the fade edge starts fully off; for example
        // fadeLength 0.2 and Progress 0.5 give 1.2 * 0.5 - 0.2 = 0.4.
        return (fadeLength + 1) * Progress - fadeLength;
    }

	void UpdateReticlePosition()
	{
		if (ImmediateJump)
			_currentFocalDepth = _targetFocalDepth;
		else
		{
			float spring = 0.05f;
			// Moving outward uses spring 0.5 and moving inward uses 0.05, so the two directions
			// settle at different rates.
			if (_targetFocalDepth >= _currentFocalDepth)
				spring = 0.5f;
			_currentFocalDepth = Smoothing.SpringSmooth(_currentFocalDepth, _targetFocalDepth, ref _focalDepthSpeed, spring, Time.unscaledDeltaTime);
		}
		transform.localPosition = new Vector3(0, 0, _currentFocalDepth);

		// For example, a starting depth of 2 and a current depth of 4 double the original scale.
		transform.localScale = _originalScale * (_currentFocalDepth / _distance);
	}

	public void SetDistance(float distance)
	{
		_targetFocalDepth = distance;
	}

    private void SetAndApplyColor(Color c)
    {
        _currentColor = c;
        _meshRenderer.material.color = _currentColor;
        _meshRendererProgress.material.color = _currentColor;
    }


    /// <summary>
    /// Shows the ring or the brush
    /// </summary>
	public void SwitchBrush(bool active)
	{
		// Repeated calls with the same state are ignored, so renderer flags are only written on a
		// change.
		if (_brushEnabled == active)
			return;

		_brushEnabled = active;
		if (_brushEnabled)
		{
			_meshRendererBrush.enabled = true;
			_meshRenderer.enabled = false;
			_meshRendererProgress.enabled = false;
		}
		else
		{
			_meshRendererBrush.enabled = false;
			_meshRenderer.enabled = true;
			_meshRendererProgress.enabled = true;
		}
	}

	void Update()
	{
		UpdateReticle();
	}

	public void Hide()
	{
		Color.a = 0;
	}

	public void Show()
	{
		Color.a = 1;
	}

	public void SetTarget(Ray ray, float distance)
	{
		SetTarget(ray.origin + ray.direction * distance);
	}

	public void SetTarget(Vector3 worldPosition)
	{
		// Only the z of the point in the parent's space is used, so the reticle stays on the
		// parent's forward axis.
		var localRayEnd = transform.parent.InverseTransformPoint(worldPosition);
		SetDistance(localRayEnd.z);
	}
}
