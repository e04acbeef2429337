/*
 * One history card: Redraw fills its counter, result image and outcome text from a stage's meta
 * event.
 */
using App.Views;
using App.Models;
using UnityEngine;
using UnityEngine.UI;

namespace App.Views.Meta
{
    public class HistoryItemView : BasicView
    {
        [SceneBind("Counter")] private Text _counter;
        [SceneBind("Text")] private Text _text;
        
        [SceneBind] private RawImage _img;

        protected override void OnInit()
        {
            base.OnInit();

            SceneBindContainer.BindObjects(this, transform);
        }

        public void Redraw(Stage stage, int number, int max)
        {
            MetaEvent me = stage.Event;
            // Shows position out of total; for example, number 3 and max 5 give "3/5".
            _counter.text = string.Format("{0}/{1}", number, max);
            _img.texture = View.GetMetaEventResultImage(stage);
            // The outcome text depends on the event's winning emotion index and on whether the
            // event ended vacant.
            _text.text = Controllers.Logic.GetMetaEventOutText(me, me.WinEmotionIndex, me.isVacant);
        }
    }
}
