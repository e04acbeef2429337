using UnityEngine;

namespace Unity.Components.Scene
{
    /// <summary>
    /// Scene service bound by the controller at boot; it has no members of its own.
    /// </summary>
    public class SceneFactory : MonoBehaviour
    {
    }
}
