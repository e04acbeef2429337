/*
 * Projects UI elements onto a sphere around Center, with a radius equal to Center's distance from
 * FlatCanvas. Each element is placed along the direction from Center to its world target. It is
 * rotated to Center's rotation with the local z roll removed, combined with FlatCanvas's local
 * rotation. Update repositions the registered items every frame. AddOnLookPointAndFix places an
 * element once, straight ahead, without registering it.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Positions UI Canvas elements as they are placed on sphere centered on given transform
/// </summary>
namespace Unity.Components.UI
{
    public class SphereCanvas : MonoBehaviour
    {
        public Transform Center;
        public Transform FlatCanvas;

        private class Item
        {
            public Transform WorldElement;
            public Transform UIElement;
            /// <summary>
            /// Used only when WorldElement is null. A zero value counts as unset, and UpdateItem
            /// skips such an item.
            /// </summary>
            public Vector3 WorldPosition = Vector3.zero;
        }

        private List<Item> _items = new List<Item>();

        public void Remove(Transform r)
        {
            Item it = null;
            foreach (var i in _items)
            {
                if (i.UIElement == r)
                {
                    it = i;
                    break;
                }
            }
            // When nothing matches, it is null, and removing null from the list removes nothing.
            _items.Remove(it);
        }

        public void Add(Transform worldObject, Transform uiObject)
        {
            Item i = new Item() { WorldElement = worldObject, UIElement = uiObject };
            _items.Add(i);
            UpdateItem(i);
        }

        public void Add(Vector3 worldPos, Transform uiObject)
        {
            Item i = CreateItem(worldPos, uiObject);
            
            _items.Add(i);
            UpdateItem(i);
        }

        Item CreateItem(Vector3 worldPos, Transform uiObject)
        {
            return new Item() {  WorldPosition = worldPos, UIElement = uiObject};
        }

        public void AddOnLookPoint(Transform worldObject, Transform uiObject)
        {
            float dist = Vector3.Distance(Center.position, worldObject.position);
            // The look point keeps the world object's distance but lies straight along
            // Center.forward. For example, an object 5 units away gives a point 5 units ahead.
            Vector3 p = Center.position + dist*Center.forward;
            Add(p, uiObject);
        }

        public void AddOnLookPointAndFix(Transform worldObject, Transform uiObject)
        {
            float dist = Vector3.Distance(Center.position, worldObject.position);
            Vector3 p = Center.position + dist * Center.forward;
            Item i = CreateItem(p, uiObject);
            UpdateItem(i);
        }

        void UpdateItem(Item i)
        {
            if (i.UIElement != null)
            {
                if (i.WorldElement != null || i.WorldPosition != Vector3.zero)
                {
                    Vector3 worldPos = i.WorldPosition;

                    if (i.WorldElement != null)
                    {
                        worldPos = i.WorldElement.position;
                    }
                    // Only the direction is kept, then it is rescaled to the canvas radius. For
                    // example, a target 20 units away with the canvas 2 units away places the
                    // element 2 units out toward the target.
                    Vector3 dir = (worldPos - Center.position).normalized;
                    float dist = Vector3.Distance(Center.position, FlatCanvas.position);
                    i.UIElement.position = Center.position + dir*dist;
                    Quaternion rot = Center.rotation;
                    var angs = rot.eulerAngles;
						
					// Removing Center's local z roll stops elements from tilting with it.
					angs.z -= Center.localRotation.eulerAngles.z;
					rot = Quaternion.Euler(angs);
					i.UIElement.rotation = rot*FlatCanvas.localRotation;					
                    
                }
            }
        }

        void Update()
        {
            foreach (var i in _items)
            {
                UpdateItem(i);
            }
        }
    }
}
