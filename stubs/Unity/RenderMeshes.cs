// Stand-in for UnityEngine's Mesh, MeshFilter, the renderers, Material and Shader (the engine and its
// renderer are not rebuilt here): they hold the data the code sets and reads back; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine;

public sealed class Mesh : Object
{
    Vector3[] m_Vertices = new Vector3[0], m_Normals = new Vector3[0];
    Vector2[][] m_UVs = new Vector2[8][];
    List<int[]> m_SubMeshes = new() { new int[0] };

    public IndexFormat indexFormat { get; set; }
    public Bounds bounds { get; set; }

    public Vector3[] vertices { get => (Vector3[])m_Vertices.Clone(); set => m_Vertices = (Vector3[])value.Clone(); }
    public Vector2[] uv { get => (Vector2[])(m_UVs[0] ?? new Vector2[0]).Clone(); set => m_UVs[0] = (Vector2[])value.Clone(); }
    public void SetVertices(List<Vector3> inVertices) => m_Vertices = inVertices.ToArray();
    public void SetNormals(List<Vector3> inNormals) => m_Normals = inNormals.ToArray();
    public void SetUVs(int channel, List<Vector2> uvs) => m_UVs[channel] = uvs.ToArray();
    public void GetUVs(int channel, List<Vector2> uvs)
    {
        uvs.Clear();
        if (m_UVs[channel] != null) uvs.AddRange(m_UVs[channel]);
    }

    public int subMeshCount
    {
        get => m_SubMeshes.Count;
        set
        {
            while (m_SubMeshes.Count < value) m_SubMeshes.Add(new int[0]);
            if (m_SubMeshes.Count > value) m_SubMeshes.RemoveRange(value, m_SubMeshes.Count - value);
        }
    }
    /// <summary>Every sub-mesh's triangles one after another; setting it leaves one sub-mesh.</summary>
    public int[] triangles
    {
        get { var all = new List<int>(); foreach (var s in m_SubMeshes) all.AddRange(s); return all.ToArray(); }
        set { subMeshCount = 1; SetTriangles(value, 0, true); }
    }
    public void SetTriangles(int[] triangles, int submesh, bool calculateBounds = true)
    {
        // Neither the sub-mesh index nor the triangle indices are checked here: an index past the
        // sub-mesh count throws from the list, and indices beyond the vertex count are stored as
        // given, unlike Unity, which logs an error and does not set the triangles.
        m_SubMeshes[submesh] = (int[])triangles.Clone();
        if (calculateBounds) RecalculateBounds();
    }

    public void RecalculateBounds()
    {
        if (m_Vertices.Length == 0) { bounds = default; return; }
        var b = new Bounds(m_Vertices[0], Vector3.zero);
        foreach (var v in m_Vertices) b.Encapsulate(v);
        bounds = b;
    }

    /// <summary>Each vertex gets the area-weighted sum of its triangles' normals; clockwise triangles face the viewer, as in Unity.</summary>
    public void RecalculateNormals()
    {
        var n = new Vector3[m_Vertices.Length];
        foreach (var s in m_SubMeshes)
            for (int i = 0; i + 2 < s.Length; i += 3)
            {
                Vector3 a = m_Vertices[s[i]];
                Vector3 f = Vector3.Cross(m_Vertices[s[i + 1]] - a, m_Vertices[s[i + 2]] - a);
                n[s[i]] += f; n[s[i + 1]] += f; n[s[i + 2]] += f;
            }
        for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
        m_Normals = n;
    }

    // Sends the data to the graphics card in Unity; the stand-in keeps it readable either way.
    public void UploadMeshData(bool markNoLongerReadable) { }

    protected internal override Object CloneAsset()
    {
        var m = (Mesh)base.CloneAsset();
        m.m_Vertices = (Vector3[])m_Vertices.Clone();
        m.m_Normals = (Vector3[])m_Normals.Clone();
        m.m_UVs = Array.ConvertAll(m_UVs, a => (Vector2[])a?.Clone());
        m.m_SubMeshes = m_SubMeshes.ConvertAll(t => (int[])t.Clone());
        return m;
    }
}

public sealed class MeshFilter : Component
{
    [field: SerializeField] public Mesh sharedMesh { get; set; }
}

public class Renderer : Component
{
    public bool enabled = true;
    public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
    [SerializeField] Material[] m_Materials = new Material[0];

    public Material[] sharedMaterials { get => (Material[])m_Materials.Clone(); set => m_Materials = (Material[])value.Clone(); }
    public Material sharedMaterial
    {
        get => m_Materials.Length > 0 ? m_Materials[0] : null;
        set
        {
            var a = m_Materials.Length > 0 ? (Material[])m_Materials.Clone() : new Material[1];
            a[0] = value;
            m_Materials = a;
        }
    }
}

public class MeshRenderer : Renderer { }

public class SkinnedMeshRenderer : Renderer
{
    public Transform[] bones = new Transform[0];
    public Transform rootBone;
}

public class Material : Object
{
    readonly Dictionary<string, Color> colors = new();
    readonly Dictionary<string, float> floats = new();
    readonly Dictionary<string, Texture> textures = new();
    readonly HashSet<string> keywords = new();

    public Shader shader { get; set; }

    public Material(Shader shader) { this.shader = shader; }
    public Material(Material source)
    {
        shader = source.shader;
        name = source.name;
        colors = new(source.colors);
        floats = new(source.floats);
        textures = new(source.textures);
        keywords = new(source.keywords);
    }

    public Texture mainTexture { get => GetTexture("_MainTex"); }

    public void SetColor(string name, Color value) => colors[name] = value;
    public void SetFloat(string name, float value) => floats[name] = value;
    public void SetTexture(string name, Texture value) => textures[name] = value;
    public Texture GetTexture(string name) => textures.TryGetValue(name, out var v) ? v : null;
    public void EnableKeyword(string keyword) => keywords.Add(keyword);
    public void DisableKeyword(string keyword) => keywords.Remove(keyword);

    protected internal override Object CloneAsset() => new Material(this);
}

public sealed class Shader : Object
{
    static readonly Dictionary<string, Shader> known = new();

    /// <summary>The stand-in has every shader: any name gives one, the same object each time.</summary>
    public static Shader Find(string name)
    {
        if (string.IsNullOrEmpty(name)) return null;
        if (!known.TryGetValue(name, out var s)) known[name] = s = new Shader { name = name };
        return s;
    }
}
