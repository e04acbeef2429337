// Stand-in for the Unity engine's uGUI graphics: Canvas, CanvasRenderer, Graphic (with real colour/alpha cross-fades), Text, Image, RawImage.
using System.Collections;

namespace UnityEngine
{
    /// <summary>
    /// Empty here, with no render mode, sorting or scaling settings, unlike Unity's Canvas.
    /// </summary>
    public sealed class Canvas : Behaviour
    {
    }

    // Holds the tint the cross-fades animate; the drawn colour is Graphic.color times this colour.
    public sealed class CanvasRenderer : Component
    {
        Color m_Color = Color.white;

        public void SetColor(Color color) { m_Color = color; }
        public Color GetColor() { return m_Color; }
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform), typeof(CanvasRenderer))]
    public abstract class Graphic : MonoBehaviour
    {
        [SerializeField] Color m_Color = Color.white;
        int m_Tween;

        public virtual Color color { get { return m_Color; } set { m_Color = value; } }
        public RectTransform rectTransform { get { return transform as RectTransform; } }
        public CanvasRenderer canvasRenderer { get { return GetComponent<CanvasRenderer>(); } }

        public void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
        {
            CrossFadeColor(targetColor, duration, ignoreTimeScale, useAlpha, true);
        }

        public void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB)
        {
            // Nothing checks for a missing CanvasRenderer here, so a graphic without one throws.
            // Unity's CrossFadeColor returns without fading when canvasRenderer is null.
            var start = canvasRenderer.GetColor();
            int id = ++m_Tween;
            if ((!useRGB && !useAlpha) || start.Equals(targetColor)) return;
            if (!useRGB) { targetColor.r = start.r; targetColor.g = start.g; targetColor.b = start.b; }
            if (!useAlpha) targetColor.a = start.a;
            if (gameObject.activeInHierarchy) StartCoroutine(Tween(id, start, targetColor, duration, ignoreTimeScale));
            else canvasRenderer.SetColor(targetColor);
        }

        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            CrossFadeColor(new Color(0f, 0f, 0f, alpha), duration, ignoreTimeScale, true, false);
        }

        // Like Unity's tween runner: the first step runs at once, a newer fade cancels this one.
        IEnumerator Tween(int id, Color from, Color to, float duration, bool ignoreTimeScale)
        {
            for (float elapsed = 0f; elapsed < duration && id == m_Tween; )
            {
                elapsed += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
                canvasRenderer.SetColor(Color.Lerp(from, to, elapsed / duration));
                yield return null;
            }
            if (id == m_Tween) canvasRenderer.SetColor(to);
        }
    }

    public class Text : Graphic
    {
        [SerializeField] string m_Text = "";
        [SerializeField] int m_FontSize = 14;

        public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
        public int fontSize { get { return m_FontSize; } set { m_FontSize = value; } }
    }

    public class Image : Graphic
    {
        [SerializeField] Sprite m_Sprite;
        [SerializeField] float m_FillAmount = 1f;

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
        public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
    }

    public class RawImage : Graphic
    {
        [SerializeField] Texture m_Texture;

        public Texture texture { get { return m_Texture; } set { m_Texture = value; } }
    }
}
