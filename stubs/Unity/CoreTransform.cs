// Stand-in for UnityEngine.Transform (the engine is not rebuilt here): the hierarchy and its maths
// (local and world position, rotation, scale), child lookup and sibling order.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine;

public class Transform : Component, IEnumerable
{
    [SerializeField] internal Vector3 m_LocalPosition;
    [SerializeField] internal Quaternion m_LocalRotation = Quaternion.identity;
    [SerializeField] internal Vector3 m_LocalScale = Vector3.one;
    internal Transform m_Parent;
    internal readonly List<Transform> children = new();

    public Vector3 localPosition { get => m_LocalPosition; set => m_LocalPosition = value; }
    public Quaternion localRotation { get => m_LocalRotation; set => m_LocalRotation = value; }
    public Vector3 localScale { get => m_LocalScale; set => m_LocalScale = value; }
    public Vector3 localEulerAngles { get => m_LocalRotation.eulerAngles; }

    public Vector3 position
    {
        get => m_Parent == null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition);
        set => m_LocalPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value);
    }
    public Quaternion rotation
    {
        get => m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation;
        set => m_LocalRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value;
    }
    public Vector3 eulerAngles { get => rotation.eulerAngles; }
    // Scale is taken axis by axis (no skew), which is exact for the uniform scales used here.
    public Vector3 lossyScale => m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale);

    public Vector3 forward { get => rotation * Vector3.forward; }
    public Vector3 right => rotation * Vector3.right;

    public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
    public Vector3 InverseTransformPoint(Vector3 p) => Vector3.Scale(Inv(lossyScale), Quaternion.Inverse(rotation) * (p - position));
    public Vector3 TransformDirection(Vector3 d) => rotation * d;

    static Vector3 Inv(Vector3 s) => new Vector3(s.x == 0 ? 0 : 1 / s.x, s.y == 0 ? 0 : 1 / s.y, s.z == 0 ? 0 : 1 / s.z);

    public void SetPositionAndRotation(Vector3 p, Quaternion r) { rotation = r; position = p; }

    public Transform parent { get => m_Parent; }
    public void SetParent(Transform p, bool worldPositionStays)
    {
        if (p == m_Parent) return;
        Vector3 wp = position, ws = lossyScale;
        Quaternion wr = rotation;
        bool wasActive = gameObject.activeInHierarchy;
        m_Parent?.children.Remove(this);
        m_Parent = p;
        p?.children.Add(this);
        if (worldPositionStays)
        {
            rotation = wr;
            position = wp;
            m_LocalScale = p == null ? ws : Vector3.Scale(ws, Inv(p.lossyScale));
        }
        // Only the inactive-to-active change is handled here. Moving an active object under an
        // inactive parent sends no OnDisable in this stub, whereas Unity disables it.
        if (!wasActive && gameObject.activeInHierarchy) gameObject.Activate();
    }

    public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

    /// <summary>Direct children by name; "a/b" walks a path.</summary>
    public Transform Find(string n)
    {
        var t = this;
        foreach (var part in n.Split('/'))
        {
            Transform hit = null;
            foreach (var c in t.children) if (!c.destroyed && c.name == part) { hit = c; break; }
            if (hit == null) return null;
            t = hit;
        }
        return t;
    }

    public void SetSiblingIndex(int i)
    {
        // A root Transform keeps its place in this stub. Unity reorders it among the scene's root
        // objects.
        if (m_Parent == null) return;
        m_Parent.children.Remove(this);
        m_Parent.children.Insert(Mathf.Clamp(i, 0, m_Parent.children.Count), this);
    }
    public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
}
