/*
 * Plain settings object whose public fields carry defaults for loading timeouts, VR mode,
 * education mode, voice, music and UI volumes, the fade length, and the locations of static data
 * and feedback.
 */
namespace App.Data {
    public class Config {
        /// <summary>
        /// Section length to loading scene
        /// </summary>
        public float LoadingTimeout;
        public VRSwitcher.VRMode VrMode;
        public bool EduMode;
        public string StaticDataSheetID = "YOUR_DATA_SHEET_ID";
        public float VRHSWLoadingTimeout = 7;
        public float VoiceVolume = 1.0f;
        public float MusicVolume = 0.6f;
        public float UIVolume = 0.7f;

        public string FeedbackUrl = "http://feedback.example";
        public string StaticDataPath = "data";

        public float FadeLength = 0.5f;
        public string OculusStoreAppId = "YOUR_OCULUS_APP_ID";
    }
}
