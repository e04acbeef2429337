/*
 * Lays five history cards on an arc around this object and turns the arc toward the latest
 * finished stage. OnInit clones the scene card four times, places the copies at even angle steps
 * and calls Redraw. Redraw shows one card per stage that has a result and sets a target rotation.
 * Update approaches that target at RSpeed degrees per second.
 */
using System.Linq.Expressions;
using App.Views;
using App.Views.Meta;
using App.Models;
using UnityEngine;

namespace App.Views.Meta
{
    public class HistoryView : BasicView
    {
        [SceneBind("HistoryItem", true)] private HistoryItemView _h1;
        [SceneBind("Player")] private Transform _player;
        
        public float FirstItemAngle;
        public int I;
        
        public float TotalDegrees = 270;
        public float RSpeed = 1.0f;
        
        private float _radius;
        
        /// <summary>
        /// Fixed at five; the TotalDegrees / 5 spacing and GetRotation both assume this count.
        /// </summary>
        private HistoryItemView[] _items = new HistoryItemView[5];
        private Quaternion _target;

        protected override void OnInit()
        {
            base.OnInit();
            
            SceneBindContainer.BindObjects(this, transform);

            _items[0] = _h1;
            
            for (int i = 1; i < _items.Length; i++)
                _items[i] = _h1.CloneUIElement().GetComponent<HistoryItemView>();

            foreach (var item in _items)
                item.Init();

            _target = transform.localRotation;

            // The scene card's distance from the centre sets the radius used for every card.
            _radius = Vector3.Distance(transform.position, _h1.transform.position);

            Vector3 f = (_h1.transform.position - transform.position).normalized;
            
            for (int i = 0; i < _items.Length; i++)
            {
                // Cards are TotalDegrees / 5 apart about the Y axis; with 270 that is 54°, so
                // cards sit at 0, 54, 108, 162 and 216° from the first.
                Vector3 d = Quaternion.Euler(0, i * TotalDegrees / 5f, 0) * f;
                
                _items[i].transform.position = transform.position + _radius * d;

                _items[i].transform.LookAt(transform);
                // LookAt aims the forward axis at the centre; the extra half-turn points it away
                // instead.
                _items[i].transform.Rotate(0, 180.0f, 0);
            }
            
            Redraw();
        }
        
        public void Redraw()
        {   
            int hists = 0;
            int actual_stages = ActiveComponent._model.Stages.Count;
            
            for (int i = 0; i < _items.Length; i++)
            {
                bool shown = false;
                if (i < actual_stages)
                {
                    Stage s = ActiveComponent._model.Stages[i];

                    // A stage gets a card only once its ResultDestiny is set; stages without one,
                    // or indices past the stage count, hide theirs.
                    if (s.ResultDestiny != null)
                    {
                        shown = true;
                        _items[i].Enable();

                        _items[i].Redraw(s, i + 1, ActiveComponent._model.ComplexitySet.Stages.Count);

                        hists++;
                    }
                }

                if (!shown)
                    _items[i].Disable();
            }

            if (hists == 0)
            {
                // With nothing to show, the arc snaps to GetRotation(-1), one step before the
                // first card, without animating.
                transform.localRotation = GetRotation(-1);
                _target = transform.localRotation;
            }
            else
            {
                // Otherwise Update eases the rotation toward the newest card; for example, three
                // shown cards target GetRotation(2).
                _target = GetRotation(hists - 1);
            }
        }
        
        private void Update()
        {
            if (_target != transform.localRotation)
            {
                transform.localRotation = Quaternion.RotateTowards(transform.localRotation, _target, this.RSpeed*Time.deltaTime);
            }
        }

        private Quaternion GetRotation(int items)
        {
            // Each item subtracts TotalDegrees / 5: with FirstItemAngle 0 and a 270 total, items 2
            // gives -108° and items -1 gives 54°.
            return Quaternion.Euler(0, FirstItemAngle + (-items * TotalDegrees / 5f), 0);
        }
    }
}
