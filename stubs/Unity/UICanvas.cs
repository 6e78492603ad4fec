// Stand-in for UnityEngine's Canvas, RenderMode and CanvasGroup (the engine and its UI renderer are not rebuilt
// here): what a canvas needs for layout (its root rect covers the screen at its scale factor) and for the
// host's `screen` report (sorting order, group alpha).
namespace UnityEngine;

public enum RenderMode { ScreenSpaceOverlay, WorldSpace }

public sealed class Canvas : Behaviour
{
    [SerializeField] RenderMode m_RenderMode;
    [SerializeField] int m_SortingOrder;
    [SerializeField] float m_ScaleFactor = 1f;

    public RenderMode renderMode { get => m_RenderMode; set => m_RenderMode = value; }
    public int sortingOrder { get => m_SortingOrder; set => m_SortingOrder = value; }

    public bool isRootCanvas
    {
        get
        {
            for (var t = transform.m_Parent; t != null; t = t.m_Parent) if (t.gameObject.GetComponent<Canvas>() != null) return false;
            return true;
        }
    }

    // Unity's CanvasScaler writes the factor each frame; here it is worked out when read.
    public float scaleFactor
    {
        get
        {
            var scaler = isRootCanvas ? GetComponent<UI.CanvasScaler>() : null;
            return scaler != null && scaler.enabled && scaler.uiScaleMode == UI.CanvasScaler.ScaleMode.ScaleWithScreenSize
                ? scaler.ScreenScale() : m_ScaleFactor;
        }
    }

    // A canvas needs a RectTransform, so adding one turns the object's Transform into one, as in Unity.
    protected internal override void OnComponentAdded() => gameObject.UseTransform<RectTransform>();
}

public sealed class CanvasGroup : Behaviour
{
    [SerializeField] float m_Alpha = 1f;
    [SerializeField] bool m_BlocksRaycasts = true;
    [SerializeField] bool m_Interactable = true;

    public float alpha { get => m_Alpha; set => m_Alpha = value; }
    public bool blocksRaycasts { get => m_BlocksRaycasts; set => m_BlocksRaycasts = value; }
    public bool interactable { get => m_Interactable; set => m_Interactable = value; }
}
