/*
 * Base state controller that raises StateDone at most once per enable; Enable re-arms it and asks
 * for a visual update.
 */
using Unity.Components.Events;

namespace App.Controllers {
    public class StateController : ActiveComponent {
        private bool IsDoneFired;

        public WeakEvent<int> StateDone = new WeakEvent<int>();

        public bool IsVisualUpdateRequired { get; set; }

        public override void Enable() {
            IsVisualUpdateRequired = true;
            IsDoneFired = false;
            base.Enable();
        }

        /// <summary>
        /// Calls made after the first one, or while the controller is disabled, are ignored until
        /// Enable clears IsDoneFired.
        /// </summary>
        protected void FireStateDone(int direction = 1) {
            if (IsEnabled && !IsDoneFired) {
                StateDone.Invoke(direction);
                IsDoneFired = true;
            }
        }
    }
}
