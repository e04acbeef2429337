/*
 * Base view that switches a GameObject together with its optional Canvas. Instance Enable and
 * Disable use the canvas cached at init, while the static overloads all lead to the three-argument
 * SetActive.
 */
using UnityEngine;

namespace App.Views
{
    public class BasicView : ActiveComponent
    {
        protected Canvas _canvas;

        public override void Init()
        {
            // Cached before base init so Enable and Disable can use it; it may be null.
            _canvas = gameObject.GetComponent<Canvas>();
            base.Init();
        }

        public override void Enable()
        {
            SetActive(gameObject, _canvas, true);
            base.Enable();
        }

        public override void Disable()
        {
            SetActive(gameObject, _canvas, false);
            base.Disable();
        }

		public static void TrySetActive(Transform root, bool enabled)
	    {
		    // Unlike the Transform overload below, this one ignores a null root.
		    if (root != null)
				SetActive(root.gameObject, enabled);
	    }

		public static void SetActive(Transform root, bool enabled)
		{
			SetActive(root.gameObject, enabled);
		}

		public static void SetActive(GameObject root, bool enabled)
		{
			SetActive(root, root.GetComponent<Canvas>(), enabled);
		}

	    public static void SetActive(GameObject root, Canvas c, bool enabled)
	    {
		    // A missing canvas is allowed, and then only the GameObject is switched.
		    if (c != null)
			    c.enabled = enabled;
		    root.SetActive(enabled);
	    }

        public virtual void Switch()
        {
            if (IsEnabled)
                Disable();
            else
                Enable();
        }
    }
}
