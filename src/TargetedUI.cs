/*
 * Lets a UI element be operated by gaze. It gets or creates an AimTarget on the same object and
 * turns that target's activation events into pointer events on the element. When activation starts
 * it raises the view model's UIActivationStarted and sends pointer enter. Each progress update
 * copies Progress into the view model. An interruption sends pointer exit, and completion sends
 * click, exit and deselect. OnActivated and OnActivatedNoSender are raised from completion
 * directly, or, when a Button is present, through its onClick. EnableUI and DisableUI set
 * interactability and keep the target's enabled state in step.
 */
using UnityEngine;
using UnityEngine.UI;

using Unity.Components.Events;
using UnityEngine.EventSystems;

[RequireComponent(typeof(AimTarget))]
public class
  TargetedUI : ActiveComponent
{
    public WeakEvent<TargetedUI> OnActivated = new WeakEvent<TargetedUI>();
    public WeakEvent OnActivatedNoSender = new WeakEvent();

    AimTarget _aimTarget;
    Selectable _element;
    Button _button;

    bool _subscribed;
    PointerEventData _pointer;
    /// <summary>
    /// Starts true, which matches a newly enabled AimTarget.
    /// </summary>
    bool _isActive = true;

    #region Component default methods

    void Start()
    {
        // Start and OnInit may both run. TryToFindComponents checks _aimTarget, so listeners
        // are added only once.
        TryToFindComponents();
    }

    protected override void OnInit()
    {
        base.OnInit();
        TryToFindComponents();
    }

    void TryToFindComponents()
    {
        if (_aimTarget == null)
        {
            FindComponents();
        }
    }

    void FindComponents()
    {
        _element = GetComponent<Selectable>();
        _aimTarget = global::Unity.Components.Scene.Scene.GetOrCreate<AimTarget>(this.gameObject);
        // TryToInit makes sure the target has a trigger collider, even when this runs before the
        // target's own Start.
        _aimTarget.TryToInit();

        _aimTarget.ActivationStarted.AddListener(OnActivationStarted);
        _aimTarget.ActivationUpdated.AddListener(OnProgressUpdated);
        _aimTarget.ActivationCompleted.AddListener(OnTargetActivated);
        _aimTarget.ActivationInterrupted.AddListener(OnActivationInterrupted);

        // One PointerEventData, taken from the EventSystem current at this moment, is reused for
        // every simulated pointer event.
        _pointer = new PointerEventData(EventSystem.current);

        _button = GetComponent<Button>();
        if (_button != null)
        {
            // A normal click also raises OnActivated and OnActivatedNoSender.
            _button.onClick.AddListener(OnButtonClicked);
        }

        _subscribed = true;
    }

    void OnButtonClicked()
    {
        OnActivated.Invoke(this);
        OnActivatedNoSender.Invoke();
    }

    void OnDestroy()

    {
        TryToUnsubscribe();
        // Listeners are removed before the AimTarget component is destroyed along with this one.
        Destroy(_aimTarget);
    }

    void TryToUnsubscribe()
    {
        if (_subscribed)
        {
            if (_button != null)
            {
                _button.onClick.RemoveListener(OnButtonClicked);
            }

            // A disabled target ignores OnEnter and OnExit, so gaze no longer activates this
            // element.
            this._aimTarget.enabled = false;
            _subscribed = false;
        }
    }

    void UpdateTarget()
    {
        // The target is switched only when its state differs from _isActive.
        if (!_isActive && _aimTarget.enabled)
        {
            _aimTarget.Disable();
        }
        else if (_isActive && !_aimTarget.enabled)
        {
            _aimTarget.Enable();
        }
    }

    #endregion

    #region Event handlers

    void OnActivationInterrupted(AimTarget sender)
    {
        if (_element != null)
        {
            // Pointer events are sent only when the object has a Selectable element.
            ExecuteEvents.Execute<IPointerExitHandler>(this.gameObject, _pointer, ExecuteEvents.pointerExitHandler);
        }
    }

    void OnActivationStarted(AimTarget sender)
    {
        if (_viewModel != null)
        {
            _viewModel.UIActivationStarted.Invoke();
        }

        if (_element != null)
        {
            ExecuteEvents.Execute<IPointerEnterHandler>(this.gameObject, _pointer, ExecuteEvents.pointerEnterHandler);
        }
    }

    void OnTargetActivated(AimTarget sender)
    {
        if (_element != null)
        {
            ExecuteEvents.Execute<IPointerClickHandler>(this.gameObject, _pointer, ExecuteEvents.pointerClickHandler);
            ExecuteEvents.Execute<IPointerExitHandler>(this.gameObject, _pointer, ExecuteEvents.pointerExitHandler);
            ExecuteEvents.Execute<UnityEngine.EventSystems.IDeselectHandler>(this.gameObject, _pointer,
                ExecuteEvents.deselectHandler);
        }

        // With a Button, the simulated click above reaches OnButtonClicked through onClick.
        // Calling it here too would raise the events twice.
        if (_button == null)
        {
            OnButtonClicked();
        }
    }

    void OnProgressUpdated(AimTarget sender)
    {
        if (_viewModel != null)
        {
            // After completion or interruption this receives 0, because the hold length is reset
            // to -1 first.
            _viewModel.Progress = sender.Progress;
        }
    }

    #endregion

    public AimTarget AimTarget
    {
        get { return _aimTarget; }
    }

    public void SwitchUI(bool enabled)
    {
        if (enabled)
        {
            EnableUI();
        }
        else
        {        
			DisableUI();
        }
    }

    public void EnableUI()
    {
        // Finding components here lets the UI be switched before Start or OnInit has run.
        TryToFindComponents();

        if (_element != null)
        {
            _element.interactable = true;
        }

        this._isActive = true;
        UpdateTarget();
    }

    public void DisableUI()
    {
        TryToFindComponents();

        if (_element != null)
        {
            _element.interactable = false;
        }

        this._isActive = false;
        UpdateTarget();
    }
}
