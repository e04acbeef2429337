/*
 * Drives the aiming reticle from view-model data. Changes to progress, raycast or hand all re-run
 * one update that sets focus and progress. Without a hand, that update places the reticle at a
 * clamped, head-scaled distance; with a hand present, Update moves it every frame instead.
 */
using App.Data;
using App.Models;
using System;
using Unity.Components.Scene;
using UnityEngine;

namespace App.Views
{
    public class AimView : BasicView
    {
        [SceneBind("Reticle")]
        private Reticle _reticle;

        protected override void OnInit()
        {
            SceneBindContainer.BindObjects(this);
            _viewModel.ProgressChanged.AddListener(OnDataUpdated);
            _viewModel.TargetRaycastChanged.AddListener(OnDataUpdated);
            _viewModel.HandChanged.AddListener(OnDataUpdated);
            // Runs once so the reticle matches the current data before any change fires.
            OnDataUpdated();
        }

        public void HideAim()
        {
            _reticle.Hide();
        }

        public void ShowAim()
        {
            _reticle.Show();
        }

        private void OnDataUpdated()
        {
            _reticle.Focused = _viewModel.IsTargetRaycasted;
            UpdateTargetProgress(_viewModel.Progress);

            // With a hand present, ImmediateJump is set and the placement below is skipped,
            // because Update positions the reticle each frame.
            _reticle.ImmediateJump = _viewModel.IsHandPresented;
            if (_viewModel.IsHandPresented)
                return;
            var scale = VRSwitcher.Instance.HeadScale;
            // On a hit the reticle is pulled back from it by the scaled offset and kept between
            // the scaled min and max; with no hit it sits at the scaled default distance.
            if (_viewModel.IsTargetRaycasted)
                _reticle.SetTarget(_viewModel.AimRay, Mathf.Clamp(_viewModel.AimRayLength - scale * ViewModel.OFFSET_DISTANCE, scale * ViewModel.MIN_DISTANCE, scale * ViewModel.MAX_DISTANCE));
            else
                _reticle.SetDistance(ViewModel.DEFAULT_DISTANCE * scale);
        }

        private void Update()
        {
            if (_viewModel.IsHandPresented)
            {
                _reticle.SwitchBrush(_viewModel.BurshCanvasRaycasted);
                // Hand mode uses the raw ray length, with no offset or clamping.
                _reticle.SetTarget(_viewModel.AimRay, _viewModel.AimRayLength);
            }
        }

        private void UpdateTargetProgress(float value)
        {
            // Clamping means 1.3 shows as full and -0.2 as empty.
            _reticle.Progress = Mathf.Clamp01(value);
        }
    }
}
