/*
 * Shows the localized text of the view model's current dialog in a bound UI Text, and hides the
 * text when no dialog is set. It binds its scene objects under its own transform and subscribes to
 * DialogChanged on init.
 */
using UnityEngine;
using UnityEngine.UI;
using Text = UnityEngine.UI.Text;
using App.Data;

namespace App.Views
{
    public class SubtitlesView : ActiveComponent
    {
        [SceneBind("SubtitlesText")]
        private Text _text;

        protected override void OnInit()
        {
            SceneBindContainer.BindObjects(this, transform);
            ActiveComponent._viewModel.DialogChanged.AddListener(OnDialogChanged);
            // Draws once at once, so the text matches a dialog that was already set before this
            // view subscribed.
            OnDialogChanged();
        }

        // The view model outlives this view, so its listener goes with the view.
        private void OnDestroy()
        {
            ActiveComponent._viewModel.DialogChanged.RemoveListener(OnDialogChanged);
        }

        private void OnDialogChanged()
        {
            Dialog d = ActiveComponent._viewModel.CurrentDialog;
            if (d != null)
            {
                _text.text = Localization.TextResources.GetString(d.Id);
                _text.enabled = true;
            }
            else
            {
                _text.text = string.Empty;
                _text.enabled = false;
            }
        }
    }
}
