/*
 * Keeps one view of this kind open at a time. Enabling a view raises the shared
 * SingleWindowStatusRequest with itself, and every other subscribed view disables itself in
 * response. While the static Locked field holds a view, every other view ignores both Enable and
 * Disable.
 */
using UnityEngine;
using App.Views;

namespace App.Views
{
    public class SingleView : BasicView
    {
        public static SingleView Locked = null;

        public override void Init()
        {
            ActiveComponent._viewModel.SingleWindowStatusRequest.AddListener(OnSingleWindowStatusRequest);
            base.Init();
        }

        protected void OnSingleWindowStatusRequest(SingleView v)
        {
            if (v != this) //Just disable any other opened single window and keep them opened
            {
                // Disable still checks Locked, so a locked view stays open despite this request.
                Disable();
            }
        }

        public override void Enable()
        {
            if (Locked != null && Locked != this)
            {
                return; //Do not enable while other window is shown
            }

            ActiveComponent._viewModel.SingleWindowStatusRequest.Invoke(this);
            base.Enable();
        }

        public override void Disable()
        {
            if (Locked != null && Locked != this)
            {
                return;
            }
            base.Disable();
        }
    }
}
