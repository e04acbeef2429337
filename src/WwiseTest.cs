/*
 * Loads one Wwise bank at start and plays a set event from an on-screen button.
 */
using UnityEngine;

public class WwiseTest : MonoBehaviour
{
    uint bankid;
    public string BankName = "Test";
    public string EventName = "Play_Test";
    void Start()
    {
        AkSoundEngine.LoadBank(BankName, -1, out bankid);
    }

    void OnGUI()
    {
        GUILayout.Space(100);
        // Each click posts the event on this object.
        if (GUILayout.Button("Wwise Test"))
        {            
            AkSoundEngine.PostEvent(EventName, gameObject);
        }
    }
}
