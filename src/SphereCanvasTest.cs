/*
 * Exercises SphereCanvas. Each Space press pins the bound overtip UI object at the camera's look
 * point, at the distance of the next entry in Objects, taken in round-robin order. Remove is
 * called first once an object has been chosen.
 */
using UnityEngine;
using Unity.Components.UI;
using UnityEngine.UI;

public class SphereCanvasTest : MonoBehaviour 
{
    [SceneBind(true)]
    private SphereCanvas _sphereCanvas;

    [SceneBind("OgranelleOvertip", true)]
    private Transform _uiObject;

	[SceneBind("HelmetUI")]
	private Transform _canvas;

    public Transform[] Objects;
    private int index = 0;

    Transform _object;

    void Start()
    {
        SceneBindContainer.BindObjects(this);
        _sphereCanvas.Center = Camera.main.transform;

        _sphereCanvas.FlatCanvas = _canvas;
    }

    void Update()
    {
        if  (Input.GetKeyDown(KeyCode.Space))
        {
            if (_object != null)
            {
                _sphereCanvas.Remove(_uiObject);
            }
            // The modulo wraps the index. For example, with 3 objects, presses pick entries 0, 1,
            // 2, 0 in turn.
            _object = Objects[index%Objects.Length];
            _sphereCanvas.AddOnLookPointAndFix(_object, _uiObject);
            index++;
        }
    }
}
