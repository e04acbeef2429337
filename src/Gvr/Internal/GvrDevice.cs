/*
 * Connects the native gvrunity plugin to the Android device base class. Settings and lifecycle
 * calls (start, pause, resume, stop, recenter) go straight to native functions. UpdateState first
 * polls native event flags, which may reload the screen data, and then reads the head pose.
 * UpdateScreenData reads the viewer and screen profile. It then fills the eye poses, projections,
 * viewports and texture size either from native view parameters or, in debug mode, from the
 * profile in C#. PostRender passes the stereo texture to native code and fires a render plugin
 * event.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using UnityEngine;

namespace Gvr.Internal {
  public abstract class GvrDevice : BaseAndroidDevice {
    // The event ID to use with GL.IssuePluginEvent.
    private const int kRenderEvent = 0x47554342;

    // Native event flags.  Must match native GvrUnityApp::EventFlags.
    private const int kTriggered = 1 << 0;
    private const int kTilted = 1 << 1;
    private const int kProfileChanged = 1 << 2;
    private const int kVRBackButtonPressed = 1 << 3;

    private const string dllName = "gvrunity";

    [DllImport(dllName)]
    private static extern void Start();
    [DllImport(dllName)]
    private static extern void SetTextureId(int id);
    [DllImport(dllName)]
    private static extern bool SetDefaultProfile(byte[] uri, int size);
    [DllImport(dllName)]
    private static extern void SetUnityVersion(byte[] version_str, int version_length);
    [DllImport(dllName)]
    private static extern void EnableDistortionCorrection(bool enable);
    [DllImport(dllName)]
    private static extern void EnableElectronicDisplayStabilization(bool enable);
    [DllImport(dllName)]
    private static extern void SetNeckModelFactor(float factor);
    [DllImport(dllName)]
    private static extern void ResetHeadTracker();

    [DllImport(dllName)]
    private static extern int GetEventFlags();
    [DllImport(dllName)]
    private static extern void GetProfile(float[] profile);
    [DllImport(dllName)]
    private static extern void GetHeadPose(float[] pose);
    [DllImport(dllName)]
    private static extern void GetViewParameters(float[] viewParams);

    [DllImport(dllName)]
    private static extern void Pause();
    [DllImport(dllName)]
    private static extern void Resume();
    [DllImport(dllName)]
    private static extern void Stop();

    /// <summary>
    /// The buffer sizes match what is read from them. headData holds one 4x4 matrix (16). viewData
    /// holds six matrices (96), two viewports (8), two orientations and a texture size (4), 108 in
    /// all. profileData holds indices 0 to 12.
    /// </summary>
    float[] headData = new float[16];
    float[] viewData = new float[108];
    float[] profileData = new float[13];

    /// Head/eye matrices from native.
    Matrix4x4 headView = new Matrix4x4();
    Matrix4x4 leftEyeView = new Matrix4x4();
    Matrix4x4 rightEyeView = new Matrix4x4();

    /// Debug options to disable native features and replicate them in C#.
    protected bool debugDisableNativeProjections = false;
    protected bool debugDisableNativeUILayer = false;

    protected GvrDevice() {}

    public override void SetDistortionCorrectionEnabled(bool enabled) {
      EnableDistortionCorrection(enabled);
    }

    public override void SetNeckModelScale(float scale) {
      SetNeckModelFactor(scale);
    }

    public override void SetElectronicDisplayStabilizationEnabled(bool enabled) {
      EnableElectronicDisplayStabilization(enabled);
    }

    // Pass device params URI to native code only on Android.
    public override bool SetDefaultDeviceProfile(Uri uri) {
      // The URI goes to native code as UTF-8 bytes with an explicit length; no terminator is
      // added.
      byte[] uriBytes = Encoding.UTF8.GetBytes(uri.ToString());
      return SetDefaultProfile(uriBytes, uriBytes.Length);
    }

    public override void Init() {
      byte[] versionStrBytes = Encoding.UTF8.GetBytes(Application.unityVersion);
      // The Unity version is passed before Start initialises the native side.
      SetUnityVersion(versionStrBytes, versionStrBytes.Length);
      Start();
    }

    public override void UpdateState() {
      // Check native state for events.
      ProcessEvents();

      // Read head pose.
      GetHeadPose(headData);
      ExtractMatrix(ref headView, headData);
      // The pose is the inverse of the native head view matrix.
      headPose.SetRightHanded(headView.inverse);
    }

    public override void UpdateScreenData() {
      // Echo profile data from native.
      UpdateProfile();

      // The debug flag makes C# compute the eyes instead of using native projections.
      if (debugDisableNativeProjections) {
        ComputeEyesFromProfile();
      } else {
        UpdateView();
      }

      // Raise the profile changed flag for the app.
      profileChanged = true;
    }

    public override void Recenter() {
      ResetHeadTracker();
    }

    public override void PostRender(RenderTexture stereoScreen) {
      SetTextureId(stereoScreen.GetNativeTexturePtr().ToInt32());
      GL.IssuePluginEvent(kRenderEvent);
    }

    public override void OnPause(bool pause) {
      if (pause) {
        Pause();
      } else {
        Resume();
      }
    }

    public override void OnApplicationQuit() {
      Stop();
      base.OnApplicationQuit();
    }

    private void UpdateView() {
      // Get view parameters from native.
      GetViewParameters(viewData);

      // Read eye matrices.
      int offset = 0;
      // Each ExtractMatrix call returns the next offset. Eye views sit at 0-15 and 16-31, the four
      // projections at 32-95, the viewports at 96-103, the orientations at 104-105 and the texture
      // size at 106-107.
      offset = ExtractMatrix(ref leftEyeView, viewData, offset);
      offset = ExtractMatrix(ref rightEyeView, viewData, offset);
      leftEyePose.SetRightHanded(leftEyeView.inverse);
      rightEyePose.SetRightHanded(rightEyeView.inverse);

      // Read projection matrices.
      offset = ExtractMatrix(ref leftEyeDistortedProjection, viewData, offset);
      offset = ExtractMatrix(ref rightEyeDistortedProjection, viewData, offset);
      offset = ExtractMatrix(ref leftEyeUndistortedProjection, viewData, offset);
      offset = ExtractMatrix(ref rightEyeUndistortedProjection, viewData, offset);

      // Read distorted viewports.
      leftEyeUndistortedViewport.Set(viewData[offset + 0], viewData[offset + 1],
                                     viewData[offset + 2], viewData[offset + 3]);
      // The distorted viewports are set equal to the undistorted ones.
      leftEyeDistortedViewport = leftEyeUndistortedViewport;
      offset += 4;
      rightEyeUndistortedViewport.Set(viewData[offset + 0], viewData[offset + 1],
                                      viewData[offset + 2], viewData[offset + 3]);
      rightEyeDistortedViewport = rightEyeUndistortedViewport;
      offset += 4;

      // Read orientation and recommended texture size.
      leftEyeOrientation = (int)viewData[offset + 0];
      rightEyeOrientation = (int)viewData[offset + 1];
      offset += 2;
      recommendedTextureSize = new Vector2(viewData[offset + 0], viewData[offset + 1]);
      offset += 2;
    }

    private void UpdateProfile() {
      // Get profile from native.
      GetProfile(profileData);

      // Parse into structs.
      GvrProfile.Viewer viewer = new GvrProfile.Viewer();
      GvrProfile.Screen screen = new GvrProfile.Screen();
      viewer.maxFOV.outer = profileData[0];
      viewer.maxFOV.upper = profileData[1];
      viewer.maxFOV.inner = profileData[2];
      viewer.maxFOV.lower = profileData[3];
      screen.width = profileData[4];
      screen.height = profileData[5];
      screen.border = profileData[6];
      viewer.lenses.separation = profileData[7];
      viewer.lenses.offset = profileData[8];
      viewer.lenses.screenDistance = profileData[9];
      viewer.lenses.alignment = (int)profileData[10];
      // Only two distortion coefficients are read, at indices 11 and 12.
      viewer.distortion.Coef = new float[] {
        profileData[11], profileData[12]
      };

      // Commit changes.
      Profile.screen = screen;
      Profile.viewer = viewer;

      // Compute inverse distortion
      float[] eyeTan = new float[4];
      // The inverse distortion is approximated up to the largest radius of the left eye's no-lens
      // tangent angles.
      Profile.GetLeftEyeNoLensTanAngles(eyeTan);
      float maxRadius = GvrProfile.GetMaxRadius(eyeTan);
      Profile.viewer.inverse =
          GvrProfile.ApproximateInverse(Profile.viewer.distortion, maxRadius, 100);
    }

    /// <summary>
    /// Fills the matrix row by row: data[i + 4r + c] goes to row r and column c. The method returns
    /// the starting offset plus 16, so calls can be chained.
    /// </summary>
    private static int ExtractMatrix(ref Matrix4x4 mat, float[] data, int i = 0) {
      for (int r = 0; r < 4; ++r) {
        for (int c = 0; c < 4; ++c, ++i) {
          mat[r, c] = data[i];
        }
      }
      return i;
    }

    protected virtual void ProcessEvents() {
      // Each flag is a separate bit, and all three bools are rewritten on every call. For example,
      // flags 5 sets triggered, clears tilted and the back button, and reloads screen data.
      int flags = GetEventFlags();
      triggered = ((flags & kTriggered) != 0);
      tilted = ((flags & kTilted) != 0);
      backButtonPressed = ((flags & kVRBackButtonPressed) != 0);
      if ((flags & kProfileChanged) != 0) {
        UpdateScreenData();
      }
    }
  }
}
