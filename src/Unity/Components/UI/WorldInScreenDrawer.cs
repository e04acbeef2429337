using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Unity.Components.Events;

namespace Unity.Components.UI
{
    /// <summary>
    /// Task: drawing transients 3d objects in rect UI element.
    /// </summary>
    public class WorldInScreenDrawer : MonoBehaviour
    {
        public RectTransform ScreenRect;

        private List<Item> _items = new List<Item>();
        private List<Item> _todel = new List<Item>();
        
        void Start()
        {
            if (ScreenRect == null)
                ScreenRect = GetComponent<RectTransform>();
        }

        /// <summary>
        /// Add object to draw in UI element.
        /// </summary>
        /// <param name="worldObject">World object.</param>
        /// <param name="uiObject">UI object.</param>
        public void Add( Transform worldObject, Graphic uiObject )
        {
            Add( worldObject, uiObject, 0, null );
        }
        /// <summary>
        /// Add object to draw in UI element.
        /// </summary>
        /// <param name="worldObject">World object.</param>
        /// <param name="uiObject">UI object.</param>
        /// <param name="duration">Duration.</param>
        public void Add( Transform worldObject, Graphic uiObject, float duration )
        {
            Add( worldObject, uiObject, duration, null );
        }

        /// <summary>
        /// Add item to draw in UI element.
        /// </summary>
        /// <param name="worldObject">World object.</param>
        /// <param name="uiObject">UI object.</param>
        /// <param name="duration">Duration.</param>
        /// <param name="onTimeout">On timeout handler.</param>
        public void Add( Transform worldObject, Graphic uiObject, float duration, Action<Graphic> onTimeout )
        {
            // A duration of 0 means the item never times out, since EndTime 0 is the "no timeout"
            // mark. Real time is used, so timeScale and pause do not change the lifetime.
            float endTime = 0;
            if ( duration != 0 )
                endTime = Time.realtimeSinceStartup + duration;

            var item = new Item() { WorldElement = worldObject, UIElement = uiObject, EndTime = endTime, OnTimeout = onTimeout };
            _items.Add( item );
        }

        void Update()
        {
            // Removals are collected here and applied after the loop, because removing from _items
            // while enumerating it would throw.
            _todel.Clear();
            foreach ( var item in _items )
            {
                //check ttl
                if ( item.EndTime != 0 && Time.realtimeSinceStartup > item.EndTime )
                    _todel.Add( item );
                //if exists
                else if ( item.UIElement != null && item.WorldElement != null )
                    item.UIElement.rectTransform.anchoredPosition = UnityUtils.GetCanvasCoordinated( ScreenRect, item.WorldElement.position, false );
                else
                    //delete it
                    _todel.Add( item );
            }

            // OnTimeout fires for expired items and also for items whose world or UI object was
            // destroyed. In the second case the passed Graphic may be null.
            foreach ( var del in _todel )
            {
                _items.Remove( del );
                EventHelper.Invoke<Graphic>( del.OnTimeout, del.UIElement );
            }
        }

        /// <summary>
        /// Drawn item.
        /// </summary>
        class Item
        {
            public Transform WorldElement;
            public float EndTime;
            public Graphic UIElement;
            public Action<Graphic> OnTimeout;
        }
    }
}
