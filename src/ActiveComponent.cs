using System.Collections.Generic;
using App.Controllers;
using App.Data;
using App.Models;
using App.Views;
using UnityEngine;

/// <summary>
/// Base of the game's scripts: shares the model, view model, view, controller and static data, and
/// gives a logical Init/Enable/Disable cycle apart from MonoBehaviour.enabled.
/// </summary>
public class ActiveComponent : MonoBehaviour
{
	protected static Model _model;
	protected static ViewModel _viewModel;
	protected static View _view;
	protected static Controller _controller;
	protected static StaticData _staticData;

	protected static bool IsGeneralInited { get; private set; }

	/// <summary>
	/// Views that follow this component's Enable/Disable through SwitchChildren.
	/// </summary>
	protected readonly List<ActiveComponent> Children = new List<ActiveComponent>();

	public bool IsInited { get; private set; }

	/// <summary>
	/// True from Init on: components that are only inited count as enabled.
	/// </summary>
	public bool IsEnabled { get; private set; }

	protected static void InitGeneralComponents(Model model, Controller controller, View view, ViewModel viewModel, StaticData staticData)
	{
		_model = model;
		_controller = controller;
		_view = view;
		_viewModel = viewModel;
		_staticData = staticData;
		IsGeneralInited = true;
	}

	/// <summary>
	/// OnInit runs once per component; later calls do nothing.
	/// </summary>
	public virtual void Init()
	{
		if (IsInited)
			return;
		IsInited = true;
		IsEnabled = true;
		OnInit();
	}

	protected virtual void OnInit()
	{
	}

	public virtual void Enable()
	{
		IsEnabled = true;
		OnACEnabled();
	}

	public virtual void Disable()
	{
		IsEnabled = false;
		OnACDisabled();
	}

	protected virtual void OnACEnabled()
	{
	}

	protected virtual void OnACDisabled()
	{
	}

	protected void SwitchChildren(bool enabled)
	{
		foreach (var child in Children)
		{
			if (enabled)
				child.Enable();
			else
				child.Disable();
		}
	}
}
