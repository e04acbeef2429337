/*
 * Main menu screen. It listens to the shared BottomMenu and re-raises its Start, Replay Tutorial
 * and Options presses as its own events. Each time it is enabled, it hides the movie screen and
 * lays out the menu's five slots with Start in the middle.
 */
using App.Models;
using Unity.Components.Events;

namespace App.Views
{
    public class MainMenuView : BasicView
    {
        private BottomMenu _menu;

        public WeakEvent OnStartClicked = new WeakEvent();
        public WeakEvent OnOptionsClicked = new WeakEvent();
        public WeakEvent OnTutorialClicked = new WeakEvent();
        
        protected override void OnInit()
        {
            base.OnInit();
            
            SceneBindContainer.BindObjects(this, transform);
            
            _menu = ActiveComponent._controller.BottomMenu;
            _menu.OnSelected.AddListener(OnButtonPressed);
        }

        private void OnButtonPressed(BottomMenuButton type)
        {
            // The BottomMenu belongs to the controller and this listener stays attached, so
            // presses are ignored while this view is disabled.
            if (!IsEnabled) return;
            
            if (type == BottomMenuButton.Start)
                OnStartClicked.Invoke();
            else if (type == BottomMenuButton.ReplayTutorial)
                OnTutorialClicked.Invoke();
            else if (type == BottomMenuButton.Options)
                OnOptionsClicked.Invoke();
        }

        protected override void OnACEnabled()
        {
            base.OnACEnabled();

            Meta.MovieScreenView.SwitchMovieScreen(false);
            
            bool isFirstSession = Controllers.Logic.IsFirstSessionEver();

            Log.Debug("launch number {0}", ActiveComponent._model.PersistentModel.LaunchNumber.ToString());
            
            // On a first session both side slots offer the tutorial; later the right one opens the options.
            var leftButton = BottomMenuButton.ReplayTutorial;
            var rightButton = isFirstSession ? BottomMenuButton.ReplayTutorial : BottomMenuButton.Options;
            
            // Five slots in order: left, empty, Start, empty, right.
            _menu.Rebind3DUI(
                leftButton, 
                BottomMenuButton.None, 
                BottomMenuButton.Start, 
                BottomMenuButton.None, 
                rightButton
                );
        }
    }
}
