using System.Collections.Generic;
using UnityEngine;

namespace Unity.Components.Scene
{
    /// <summary>
    /// Placed in a scene: after the scene loads, the persistent object named Target is moved under
    /// the anchor; before the next load it is taken back out, so it survives the load.
    /// </summary>
    public class SceneAnchor : MonoBehaviour
    {
        public string Target;

        private Transform _attached;

        public static List<SceneAnchor> AttachAnchors()
        {
            var attached = new List<SceneAnchor>();
            foreach (var anchor in Object.FindObjectsOfType<SceneAnchor>())
            {
                var go = GameObject.Find(anchor.Target);
                if (go == null)
                    continue;
                anchor._attached = go.transform;
                go.transform.parent = anchor.transform;
                go.transform.localPosition = Vector3.zero;
                go.transform.localRotation = Quaternion.identity;
                attached.Add(anchor);
            }
            return attached;
        }

        public static void DettachAnchors(List<SceneAnchor> anchors)
        {
            foreach (var anchor in anchors)
            {
                if (anchor._attached == null)
                    continue;
                anchor._attached.parent = null;
                Object.DontDestroyOnLoad(anchor._attached.gameObject);
                anchor._attached = null;
            }
        }
    }
}
