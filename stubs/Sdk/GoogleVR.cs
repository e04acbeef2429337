// Stand-in for the Google VR SDK: GvrViewer and GvrController driven by the host, plus the Gvr.Internal base types GvrDevice.cs builds on.
using System;
using UnityEngine;

public class GvrViewer
{
    static GvrViewer s_Instance;
    public static GvrViewer Instance { get { return s_Instance ?? (s_Instance = new GvrViewer()); } }

    readonly GvrPulse m_Tap = new GvrPulse();

    // The host has no tilt gesture.
    public bool Tilted { get { return false; } }
    public bool Triggered { get { return m_Tap.Down; } }

    // Stand-in extra: a viewer-button tap seen during the next frame only.
    public void Tap() { m_Tap.Fire(); }

    // The device's recentre: the head's yaw (the main camera's local rotation) goes back to straight ahead.
    public void Recenter()
    {
        Console.WriteLine("[Gvr] Recenter");
        var cam = Camera.main;
        if (cam != null) cam.transform.localRotation = Quaternion.identity;
    }
}

public static class GvrController
{
    static readonly GvrPulse s_Click = new GvrPulse(), s_App = new GvrPulse();

    public static GvrConnectionState State { get; set; }
    public static Quaternion Orientation { get; set; } = Quaternion.identity;
    public static bool IsTouching { get; set; }
    public static bool ClickButtonDown { get { return s_Click.Down; } }
    public static bool AppButtonDown { get { return s_App.Down; } }

    // Stand-in extras: a click / app button press seen as "down" during the next frame only.
    public static void Click() { s_Click.Fire(); }
    public static void App() { s_App.Fire(); }
}

// A press seen during the next frame only. An asset marker dies with the world, so Engine.Start drops pending and past presses.
sealed class GvrPulse
{
    static GameObject s_World;
    GameObject m_World;
    int m_Frame;

    public void Fire()
    {
        if (!s_World) s_World = UnityStub.Assets.Prefab("GvrPulseWorld");
        m_World = s_World;
        m_Frame = Time.frameCount + 1;
    }

    public bool Down { get { return m_World && Time.frameCount == m_Frame; } }
}

namespace Gvr.Internal
{
    public class ControllerState
    {
    }

    public class Pose3D
    {
    }

    public class MutablePose3D : Pose3D
    {
        public void SetRightHanded(Matrix4x4 matrix) { }
    }

    public class GvrProfile
    {
        public struct Screen { public float width, height, border; }
        public struct Lenses { public float separation, offset, screenDistance; public int alignment; }
        public struct MaxFOV { public float outer, upper, inner, lower; }

        // Radial distortion r * (1 + k1 r^2 + k2 r^4 + ...); no coefficients = no distortion.
        public struct Distortion
        {
            public float[] Coef;

            public float distort(float r)
            {
                float r2 = r * r, p = 1f, f = 1f;
                if (Coef != null) foreach (var k in Coef) { p *= r2; f += k * p; }
                return r * f;
            }
        }

        public struct Viewer { public Lenses lenses; public MaxFOV maxFOV; public Distortion distortion, inverse; }

        public Screen screen;
        public Viewer viewer;

        // Tan-angles (left, top, right, bottom) the left eye sees of its half screen without the lens, limited by the viewer's FOV.
        public void GetLeftEyeNoLensTanAngles(float[] result)
        {
            float d = viewer.lenses.screenDistance, hw = screen.width / 4, hh = screen.height / 2;
            float cx = viewer.lenses.separation / 2 - hw;
            float cy = -(viewer.lenses.offset - screen.border - hh) * viewer.lenses.alignment;
            result[0] = Mathf.Max(viewer.inverse.distort(-Mathf.Tan(viewer.maxFOV.outer * Mathf.Deg2Rad)), (cx - hw) / d);
            result[1] = Mathf.Min(viewer.inverse.distort(Mathf.Tan(viewer.maxFOV.upper * Mathf.Deg2Rad)), (cy + hh) / d);
            result[2] = Mathf.Min(viewer.inverse.distort(Mathf.Tan(viewer.maxFOV.inner * Mathf.Deg2Rad)), (cx + hw) / d);
            result[3] = Mathf.Max(viewer.inverse.distort(-Mathf.Tan(viewer.maxFOV.lower * Mathf.Deg2Rad)), (cy - hh) / d);
        }

        public static float GetMaxRadius(float[] tanAngles)
        {
            float x = Mathf.Max(Mathf.Abs(tanAngles[0]), Mathf.Abs(tanAngles[2]));
            float y = Mathf.Max(Mathf.Abs(tanAngles[1]), Mathf.Abs(tanAngles[3]));
            return Mathf.Sqrt(x * x + y * y);
        }

        // Least-squares fit of R * (1 + c1 R^2 + ... + c6 R^12) = r over samples r in (0, maxRadius], R = distort(r) (R scaled to 0..1 while solving).
        public static Distortion ApproximateInverse(Distortion distort, float maxRadius, int numSamples)
        {
            const int n = 6;
            var m = new double[n, n + 1];
            var p = new double[n];
            double top = distort.distort(maxRadius);
            for (int i = 1; i <= numSamples; i++)
            {
                double r = maxRadius * i / numSamples, R = distort.distort((float)r), s = R / top, v = R;
                for (int j = 0; j < n; j++) { v *= s * s; p[j] = v; }
                for (int a = 0; a < n; a++)
                {
                    for (int b = 0; b < n; b++) m[a, b] += p[a] * p[b];
                    m[a, n] += p[a] * (r - R);
                }
            }
            for (int c = 0; c < n; c++)
            {
                int piv = c;
                for (int row = c + 1; row < n; row++) if (Math.Abs(m[row, c]) > Math.Abs(m[piv, c])) piv = row;
                for (int k = 0; k <= n; k++) { var t = m[c, k]; m[c, k] = m[piv, k]; m[piv, k] = t; }
                for (int row = 0; row < n; row++)
                    if (row != c) { double f = m[row, c] / m[c, c]; for (int k = c; k <= n; k++) m[row, k] -= f * m[c, k]; }
            }
            var coef = new float[n];
            for (int j = 0; j < n; j++) coef[j] = (float)(m[j, n] / m[j, j] / Math.Pow(top, 2 * j + 2));
            return new Distortion { Coef = coef };
        }
    }

    public abstract class BaseVRDevice
    {
        public GvrProfile Profile { get; } = new GvrProfile();

        protected MutablePose3D headPose = new MutablePose3D();
        protected MutablePose3D leftEyePose = new MutablePose3D();
        protected MutablePose3D rightEyePose = new MutablePose3D();
        protected Matrix4x4 leftEyeDistortedProjection, rightEyeDistortedProjection;
        protected Matrix4x4 leftEyeUndistortedProjection, rightEyeUndistortedProjection;
        protected Rect leftEyeDistortedViewport, rightEyeDistortedViewport;
        protected Rect leftEyeUndistortedViewport, rightEyeUndistortedViewport;
        protected Vector2 recommendedTextureSize;
        protected int leftEyeOrientation, rightEyeOrientation;
        public bool triggered, tilted, profileChanged, backButtonPressed;

        public abstract void Init();
        public abstract void SetDistortionCorrectionEnabled(bool enabled);
        public abstract void SetNeckModelScale(float scale);
        public virtual void SetElectronicDisplayStabilizationEnabled(bool enabled) { }
        public virtual bool SetDefaultDeviceProfile(Uri uri) { return false; }
        public abstract void UpdateState();
        public abstract void UpdateScreenData();
        public abstract void Recenter();
        public abstract void PostRender(RenderTexture stereoScreen);
        public virtual void OnPause(bool pause) { }
        public virtual void OnApplicationQuit() { }

        // Eye projections from the viewer profile: bare-screen angles for the undistorted ones, seen through the lens for the distorted ones.
        protected void ComputeEyesFromProfile()
        {
            var t = new float[4];
            Profile.GetLeftEyeNoLensTanAngles(t);
            leftEyeUndistortedProjection = Frustum(t[0], t[2], t[3], t[1]);
            rightEyeUndistortedProjection = Frustum(-t[2], -t[0], t[3], t[1]);
            for (int i = 0; i < 4; i++) t[i] = Profile.viewer.distortion.distort(t[i]);
            leftEyeDistortedProjection = Frustum(t[0], t[2], t[3], t[1]);
            rightEyeDistortedProjection = Frustum(-t[2], -t[0], t[3], t[1]);
            leftEyeUndistortedViewport.Set(0f, 0f, 0.5f, 1f);
            rightEyeUndistortedViewport.Set(0.5f, 0f, 0.5f, 1f);
            leftEyeDistortedViewport = leftEyeUndistortedViewport;
            rightEyeDistortedViewport = rightEyeUndistortedViewport;
        }

        // Off-axis perspective matrix from tan-angles, near 0.1, far 1000 (OpenGL convention, as Unity's projections).
        static Matrix4x4 Frustum(float left, float right, float bottom, float top)
        {
            const float near = 0.1f, far = 1000f;
            var m = new Matrix4x4();
            m[0, 0] = 2f / (right - left);
            m[0, 2] = (right + left) / (right - left);
            m[1, 1] = 2f / (top - bottom);
            m[1, 2] = (top + bottom) / (top - bottom);
            m[2, 2] = -(far + near) / (far - near);
            m[2, 3] = -2f * far * near / (far - near);
            m[3, 2] = -1f;
            return m;
        }
    }

    public abstract class BaseAndroidDevice : BaseVRDevice
    {
    }
}
