using UnityEngine;

namespace Utils
{
    public static class SceneData
    {
        /// <summary>
        /// Keeps the object's whole hierarchy across scene loads.
        /// </summary>
        public static void MakeObjectPersistent(GameObject go)
        {
            Object.DontDestroyOnLoad(go.transform.root.gameObject);
        }
    }
}
