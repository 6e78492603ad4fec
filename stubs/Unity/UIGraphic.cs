// Stand-in for Unity UI (UnityEngine.UI: CanvasScaler, Graphic, Image, RawImage; the engine and its UI renderer
// are not rebuilt here): the values the project sets, kept for layout and for the host's `screen` report
// (ScreenReport, which lists what a player would see on the canvases).
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;

namespace UnityEngine.UI;

public class CanvasScaler : MonoBehaviour
{
    public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize }

    [SerializeField] ScaleMode m_UiScaleMode = ScaleMode.ConstantPixelSize;
    [SerializeField] Vector2 m_ReferenceResolution = new Vector2(800f, 600f);
    [SerializeField] float m_MatchWidthOrHeight;

    public ScaleMode uiScaleMode { get => m_UiScaleMode; set => m_UiScaleMode = value; }
    public Vector2 referenceResolution { get => m_ReferenceResolution; set => m_ReferenceResolution = value; }
    public float matchWidthOrHeight { get => m_MatchWidthOrHeight; set => m_MatchWidthOrHeight = value; }

    // Scale With Screen Size, matching width or height: the log-space blend of the two ratios.
    internal float ScreenScale()
    {
        float w = Mathf.Log(Screen.width / m_ReferenceResolution.x, 2f), h = Mathf.Log(Screen.height / m_ReferenceResolution.y, 2f);
        return Mathf.Pow(2f, Mathf.Lerp(w, h, m_MatchWidthOrHeight));
    }
}

public abstract class Graphic : MonoBehaviour
{
    [SerializeField] Color m_Color = Color.white;
    [SerializeField] bool m_RaycastTarget = true;

    public virtual Color color { get => m_Color; set => m_Color = value; }
    public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
    public RectTransform rectTransform => (RectTransform)transform;

    // A graphic needs a RectTransform, so adding one turns the object's Transform into one, as in Unity.
    protected internal override void OnComponentAdded() => gameObject.UseTransform<RectTransform>();
}

public class Image : Graphic
{
    [SerializeField] Sprite m_Sprite;
    public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
}

public class RawImage : Graphic
{
    [SerializeField] Texture m_Texture;
    public Texture texture { get => m_Texture; set => m_Texture = value; }
}

/// <summary>What the current peer's player sees on screen, for the host's `screen` command and for tests.</summary>
public static class ScreenReport
{
    /// <summary>
    /// Each active root canvas (by sortingOrder), then each visible image and text under it: kind, name, text,
    /// screen rectangle in pixels (x, y from the bottom left, width x height) and alpha (colour × every CanvasGroup above).
    /// </summary>
    public static List<string> Lines()
    {
        var ci = CultureInfo.InvariantCulture;
        var lines = new List<string>();
        var corners = new Vector3[4];
        var canvases = World.Current.objects.Select(go => go.GetComponent<Canvas>())
            .Where(c => c != null && c.isActiveAndEnabled && c.gameObject.InScene && c.isRootCanvas).OrderBy(c => c.sortingOrder);
        foreach (var canvas in canvases.ToList())
        {
            lines.Add(string.Format(ci, "Canvas {0} (order {1}, scale {2:0.##})", canvas.name, canvas.sortingOrder, canvas.scaleFactor));
            foreach (var g in canvas.GetComponentsInChildren<Graphic>())
            {
                float a = g.color.a;
                for (var t = g.transform; t != null; t = t.m_Parent)
                    foreach (var group in t.GetComponents<CanvasGroup>()) if (group.enabled) a *= group.alpha;
                string text = (g as TextMeshProUGUI)?.text;
                if (!g.enabled || a <= 0f || text == "") continue;
                g.rectTransform.GetWorldCorners(corners);
                float x0 = corners.Min(c => c.x), y0 = corners.Min(c => c.y), x1 = corners.Max(c => c.x), y1 = corners.Max(c => c.y);
                string kind = text != null ? "Text" : g is RawImage ? "RawImage" : "Image";
                lines.Add(string.Format(ci, "  {0} {1}{2} ({3}, {4}, {5}x{6}) alpha {7:0.00}", kind, g.name,
                    text == null ? "" : " \"" + text.Replace("\n", "\\n") + "\"",
                    Mathf.RoundToInt(x0), Mathf.RoundToInt(y0), Mathf.RoundToInt(x1 - x0), Mathf.RoundToInt(y1 - y0), a));
            }
        }
        return lines;
    }
}
