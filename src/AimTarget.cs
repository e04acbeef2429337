/*
 * Turns a sustained gaze into an activation. A caller such as AimWatcher calls OnEnter and OnExit,
 * and while an activation runs, Update adds unscaled time to a hold length that Progress divides
 * by ActivationDuration. Listeners get Started, then Updated every frame, then either Completed
 * when progress reaches 1 or Interrupted when the activation stops early. The static Current keeps
 * the last target whose activation started, so TryToInterrupt can stop it from anywhere.
 */
using System;
using Unity.Components.Events;
using UnityEngine;

public class AimTarget : MonoBehaviour
{
    public const float DEFAULT_ACTIVATION_TIME = 1f;
    public const float LONG_ACTIVATION_TIME = 3f;

	public static AimTarget Current;

    //Time of activation (gaze time)
    //It means how long user need to look on this object to activate it
    public float ActivationDuration = DEFAULT_ACTIVATION_TIME;

    //Additional delay before activation
    public float ActivationDelay;

    public AimHover LinkedAimHover;

    public WeakEvent<AimTarget> ActivationStarted = new WeakEvent<AimTarget>();
    public WeakEvent<AimTarget> ActivationUpdated = new WeakEvent<AimTarget>();
    public WeakEvent<AimTarget> ActivationCompleted = new WeakEvent<AimTarget>();
    public WeakEvent<AimTarget> ActivationInterrupted = new WeakEvent<AimTarget>();

    float _holdLength;
    bool _activation;

    /// <summary>
    /// When set and returning false, StartActivation does nothing, so no events are raised.
    /// </summary>
    public Func<AimTarget, bool> IsActivatable;

    bool _isInited;

    public Collider Collider;


    void Start()
    {
        TryToInit();
    }

    public void TryToInit()
    {
        if (!_isInited)
        {
            Init();
        }
    }

    void Init()
    {
        var collider = GetComponent<Collider>();
        if (collider == null)
        {
            collider = gameObject.AddComponent<BoxCollider>();
        }

        // The collider is marked as a trigger, so the target takes part in no physical collisions.
        collider.isTrigger = true;

        _isInited = true;
    }

    void Update()
    {
        if (_activation)
        {
			// Unscaled time keeps gaze progress running when Time.timeScale is zero, as in a
			// paused game.
			_holdLength += Time.unscaledDeltaTime;
			if (Progress >= 1)
            {
                // Stopped at full progress, so it is not reported as interrupted; the reset progress
                // is still reported.
                StopActivation();
                _holdLength = -1;
                ActivationUpdated.Invoke(this);
                ActivationCompleted.Invoke(this);
            }
            else
            {
                ActivationUpdated.Invoke(this);
            }
        }
    }

    void StartActivation()
    { 
        if (IsActivatable != null) { 
            if (!IsActivatable.Invoke(this)) { 
                return;
            }
        }

        // With a zero duration the activation completes at once. _activation stays false, so
        // Started and Updated are not raised and Current is not changed.
        if (ActivationDuration == 0)
        {
            ActivationCompleted.Invoke(this);
            return;
        }

        // Entering again while an activation runs does not reset its progress.
        if (!_activation)
        {
            Current = this;
            // The hold starts at minus the delay, so Progress stays 0 until the delay has passed.
            // For example, with a delay of 0.5 and a duration of 1, Progress reaches 1 after 1.5
            // seconds.
            _holdLength = -1f * ActivationDelay;
            _activation = true;
            ActivationStarted.Invoke(this);
        }
    }

    public void StopActivation()
    {
        if (_activation)
        {
            _activation = false;
            // A stop after full progress is not reported as an interruption, because Update has
            // already reported completion.
            if (Progress < 1)
            {
                _holdLength = -1;
                ActivationUpdated.Invoke(this);
                ActivationInterrupted.Invoke(this);
            }
        }
    }

    /// <summary>
    /// Resumes from zero without the delay and without raising ActivationStarted or setting
    /// Current.
    /// </summary>
    public void RestartActivation()
    {
        _activation = true;
        _holdLength = 0;
    }

    public float Progress
    {
        get
        {
            if (ActivationDuration == 0)
            {
                return 1;
            }

            // A negative hold clamps to 0. For example, a hold of 0.5 with a duration of 2 gives
            // 0.25.
            return Mathf.Clamp01(_holdLength/ActivationDuration);
        }
    }

    public void Enable()
    {
        enabled = true;
    }

    public void Disable()
    {
        enabled = false;
    }

    public void OnEnter()
    {
        // A disabled target ignores enter and exit, so its hover and activation state are left
        // unchanged.
        if (!enabled)
        {
            return;
        }

        if (LinkedAimHover != null)
        {
            LinkedAimHover.OnHover();
        }

        StartActivation();
    }

    public void OnExit()
    {
        if (!enabled)
        {
            return;
        }

        if (LinkedAimHover != null)
        {
            LinkedAimHover.OnHoverEnd();
        }

        StopActivation();
    }

    public static void TryToInterrupt()
    {
        if (Current != null)
        {
            Current.StopActivation();
        }
    }
}
