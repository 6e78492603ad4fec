// Stand-in for UnityEngine.RectTransform and RectTransformUtility (the engine and its UI renderer are not rebuilt
// here): Unity's layout maths for a screen-space overlay canvas. The pivot's local position follows from the
// anchors, the pivot and anchoredPosition inside the parent's rect, so the Transform hierarchy (with rotation
// and scale) puts a UI object's world position in screen pixels.
namespace UnityEngine;

public sealed class RectTransform : Transform
{
    [SerializeField] Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
    [SerializeField] Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
    [SerializeField] Vector2 m_AnchoredPosition;
    [SerializeField] Vector2 m_SizeDelta = new Vector2(100f, 100f);
    [SerializeField] Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

    public Vector2 anchorMin { get => m_AnchorMin; set { m_AnchorMin = value; Place(); } }
    public Vector2 anchorMax { get => m_AnchorMax; set { m_AnchorMax = value; Place(); } }
    public Vector2 anchoredPosition { get => m_AnchoredPosition; set { m_AnchoredPosition = value; Place(); } }
    public Vector2 sizeDelta { get => m_SizeDelta; set { m_SizeDelta = value; Place(); } }
    // As in Unity, a new pivot keeps anchoredPosition, so the rect moves around the pivot's point.
    public Vector2 pivot { get => m_Pivot; set { m_Pivot = value; Place(); } }

    public Vector2 offsetMin
    {
        get => m_AnchoredPosition - Vector2.Scale(m_SizeDelta, m_Pivot);
        set
        {
            Vector2 d = value - offsetMin;
            m_SizeDelta -= d;
            m_AnchoredPosition += Vector2.Scale(d, Vector2.one - m_Pivot);
            Place();
        }
    }
    public Vector2 offsetMax
    {
        get => m_AnchoredPosition + Vector2.Scale(m_SizeDelta, Vector2.one - m_Pivot);
        set
        {
            Vector2 d = value - offsetMax;
            m_SizeDelta += d;
            m_AnchoredPosition += Vector2.Scale(d, m_Pivot);
            Place();
        }
    }

    /// <summary>The local rect, relative to the pivot: its size from the parent's rect, the anchors and sizeDelta.</summary>
    public Rect rect
    {
        get
        {
            Vector2 s = Drive() ? m_SizeDelta
                : Vector2.Scale(m_Parent is RectTransform p ? p.rect.size : Vector2.zero, m_AnchorMax - m_AnchorMin) + m_SizeDelta;
            return new Rect(-m_Pivot.x * s.x, -m_Pivot.y * s.y, s.x, s.y);
        }
    }

    /// <summary>Bottom-left, top-left, top-right, bottom-right, in world space (screen pixels on an overlay canvas).</summary>
    public void GetWorldCorners(Vector3[] fourCornersArray)
    {
        PlaceChain();
        Rect r = rect;
        fourCornersArray[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0f));
        fourCornersArray[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0f));
        fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0f));
        fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0f));
    }

    // A root canvas covers the screen: size screen / scaleFactor, centred, scaled by scaleFactor.
    bool Drive()
    {
        var canvas = m_GameObject != null ? m_GameObject.GetComponent<Canvas>() : null;
        if (canvas == null || canvas.renderMode == RenderMode.WorldSpace || !canvas.isRootCanvas) return false;
        float sf = canvas.scaleFactor;
        m_AnchorMin = m_AnchorMax = Vector2.zero;
        m_Pivot = new Vector2(0.5f, 0.5f);
        m_SizeDelta = new Vector2(Screen.width / sf, Screen.height / sf);
        rotation = Quaternion.identity;
        position = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
        Vector3 ps = m_Parent != null ? m_Parent.lossyScale : Vector3.one;
        m_LocalScale = new Vector3(sf / ps.x, sf / ps.y, sf / ps.z);
        m_AnchoredPosition = m_LocalPosition;
        return true;
    }

    // localPosition = the anchor reference point in the parent's rect (the anchors lerped by the pivot) + anchoredPosition.
    void Place()
    {
        if (Drive()) return;
        Rect p = m_Parent is RectTransform pr ? pr.rect : default;
        Vector2 a = m_AnchorMin + Vector2.Scale(m_AnchorMax - m_AnchorMin, m_Pivot);
        Vector2 lp = p.position + Vector2.Scale(p.size, a) + m_AnchoredPosition;
        m_LocalPosition = new Vector3(lp.x, lp.y, m_LocalPosition.z);
    }

    /// <summary>Lays out this rect and every rect above it, so world positions are current (parents may have changed).</summary>
    internal void PlaceChain()
    {
        for (Transform t = this; t != null; t = t.m_Parent) if (t is RectTransform r) r.Place();
    }
}

public static class RectTransformUtility
{
    public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam) =>
        ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out var local) && rect.rect.Contains(local);

    /// <summary>
    /// The point under the screen point on the rect's plane, in the rect's local space (relative to its pivot).
    /// Only overlay canvases are laid out here, so the point goes straight into the screen as Unity does for a null camera.
    /// </summary>
    public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
    {
        localPoint = Vector2.zero;
        rect.PlaceChain();
        Vector3 origin = new Vector3(screenPoint.x, screenPoint.y, -100f), normal = rect.rotation * Vector3.back;
        float den = Vector3.Dot(Vector3.forward, normal);
        if (Mathf.Abs(den) < 1e-6f) return false;
        float t = Vector3.Dot(rect.position - origin, normal) / den;
        if (t < 0f) return false;
        localPoint = rect.InverseTransformPoint(origin + Vector3.forward * t);
        return true;
    }
}
