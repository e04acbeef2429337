/*
 * Colors three trophy indicator images from the view's colors config: each set flag gives its own
 * trophy color, and each unset flag gives the shared none color.
 */
using App.Data;
using UnityEngine.UI;

namespace App.Views
{
    public class TrophyOvertipView : OvertipView
    {
        [SceneBind("Good")]
        private Image _good;

        [SceneBind("Bad")]
        private Image _bad;

        [SceneBind("Vacant")]
        private Image _vacant;

        public void Redraw(bool good, bool bad, bool vacant)
        {
            var cfg = _view.ColorsConfig;
            _good.color = good ? cfg.TrophyGoodColor : cfg.TrophyNoneColor;
            _bad.color = bad ? cfg.TrophyBadColor : cfg.TrophyNoneColor;
            _vacant.color = vacant ? cfg.TrophyVacantColor : cfg.TrophyNoneColor;
        }
    }
}
