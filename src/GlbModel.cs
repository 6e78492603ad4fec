/*
 * Parses a binary glTF container into lists of material definitions, Unity meshes and nodes, then
 * builds GameObject hierarchies from those lists on request. Load runs the parse in order: header
 * and JSON chunk, then materials, so each mesh primitive can record its material name, then
 * meshes, nodes and the first scene's roots. Geometry and node transforms are mirrored on X while
 * parsing, turning glTF's right-handed space into Unity's left-handed one. Built objects share the
 * parsed meshes, and a static map from mesh to per-sub-mesh material names lets renderers be
 * paired with MatDef entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.Rendering;

namespace PolaroidCompany
{
    // Reads a binary .glb model and builds it as Unity meshes / objects, keeping
    // the original glTF material data.
    public class GlbModel
    {
        /// <summary>
        /// Holds glTF factors only, with no textures; fields absent from the file keep the defaults
        /// below.
        /// </summary>
        public class MatDef
        {
            public string name;
            public Color baseLinear = Color.white;   // glTF colours are linear
            public float metallic = 0f;
            public float roughness = 0.5f;
            /// <summary>
            /// Already multiplied by the emissive strength extension when present, so components
            /// can exceed 1.
            /// </summary>
            public Color emissiveLinear = Color.black;
            /// <summary>
            /// True only when alphaMode is exactly "BLEND"; any other mode leaves it false.
            /// </summary>
            public bool blend;
        }
        /// <summary>
        /// A node's position in the nodes list is its glTF index, which children and roots refer
        /// to.
        /// </summary>
        public class Node
        {
            public string name;
            public Vector3 t = Vector3.zero;
            public Quaternion r = Quaternion.identity;
            public Vector3 s = Vector3.one;
            public int mesh = -1;
            public List<int> children = new List<int>();
        }

        public readonly List<Node> nodes = new List<Node>();
        public readonly List<Mesh> meshes = new List<Mesh>();
        public readonly List<MatDef> mats = new List<MatDef>();
        /// <summary>
        /// Indices into nodes, taken from the first scene only.
        /// </summary>
        public readonly List<int> roots = new List<int>();
        // built mesh → glTF material name per sub-mesh
        public static readonly Dictionary<Mesh, string[]> MeshMaterialNames = new Dictionary<Mesh, string[]>();

        /// <summary>
        /// The raw BIN chunk, which ReadFloats and ReadIndices read at buffer-view plus accessor
        /// offsets.
        /// </summary>
        byte[] bin;
        Dictionary<string, object> js;

        /// <summary>
        /// Returns a fully parsed model with meshes already created; nothing enters the scene until
        /// Instantiate or InstantiateNode is called.
        /// </summary>
        public static GlbModel Load(byte[] data) { var g = new GlbModel(); g.Parse(data); return g; }

        void Parse(byte[] data)
        {
            // The first four bytes must equal the GLB magic number; any other file throws before
            // anything else is read.
            if (BitConverter.ToUInt32(data, 0) != 0x46546C67) throw new Exception("GLB 파일이 아닙니다");
            // The 12-byte header is followed by the JSON chunk's 4-byte length and 4-byte type, so
            // the JSON text starts at byte 20.
            int jsonLen = BitConverter.ToInt32(data, 12);
            js = MiniJson.O(MiniJson.Parse(Encoding.UTF8.GetString(data, 20, jsonLen)));
            // The BIN chunk is read right after the JSON: with jsonLen 1000, its length comes from
            // byte 1020 and its data is copied from byte 1028.
            int o = 20 + jsonLen;
            int binLen = BitConverter.ToInt32(data, o);
            bin = new byte[binLen];
            Buffer.BlockCopy(data, o + 8, bin, 0, binLen);

            // Materials come before meshes because each primitive's material index is turned into
            // a name through mats.
            var matsArr = MiniJson.L(MiniJson.Get(js, "materials"));
            if (matsArr != null) foreach (object m in matsArr)
            {
                var o2 = MiniJson.O(m);
                var d = new MatDef { name = (string)MiniJson.Get(o2, "name") };
                var pbr = MiniJson.O(MiniJson.Get(o2, "pbrMetallicRoughness"));
                var bc = MiniJson.L(MiniJson.Get(pbr, "baseColorFactor"));
                if (bc != null) d.baseLinear = new Color(MiniJson.F(bc[0]), MiniJson.F(bc[1]), MiniJson.F(bc[2]), MiniJson.F(bc[3]));
                if (MiniJson.Get(pbr, "metallicFactor") != null) d.metallic = MiniJson.F(MiniJson.Get(pbr, "metallicFactor"));
                if (MiniJson.Get(pbr, "roughnessFactor") != null) d.roughness = MiniJson.F(MiniJson.Get(pbr, "roughnessFactor"));
                var em = MiniJson.L(MiniJson.Get(o2, "emissiveFactor"));
                float strength = 1f;
                // When the strength extension is absent, strength stays 1; with emissiveFactor (1,
                // 0.5, 0) and strength 4 the stored colour is (4, 2, 0).
                var ext = MiniJson.O(MiniJson.Get(MiniJson.O(MiniJson.Get(o2, "extensions")), "KHR_materials_emissive_strength"));
                if (ext != null) strength = MiniJson.F(MiniJson.Get(ext, "emissiveStrength"));
                if (em != null) d.emissiveLinear = new Color(MiniJson.F(em[0]) * strength, MiniJson.F(em[1]) * strength, MiniJson.F(em[2]) * strength, 1f);
                d.blend = ((string)MiniJson.Get(o2, "alphaMode")) == "BLEND";
                mats.Add(d);
            }

            // Each glTF mesh becomes one Unity mesh, with each of its primitives appended as its
            // own sub-mesh.
            foreach (object mo in MiniJson.L(MiniJson.Get(js, "meshes")))
            {
                var me = MiniJson.O(mo);
                var prims = MiniJson.L(MiniJson.Get(me, "primitives"));
                var V = new List<Vector3>(); var N = new List<Vector3>(); var UV = new List<Vector2>();
                var subs = new List<int[]>(); var subMatNames = new List<string>();
                bool hasUV = false;
                // The UV check runs over all primitives first, so that if any has TEXCOORD_0,
                // every vertex gets a UV (zero where missing) and the UV list stays as long as the
                // vertex list.
                foreach (object p in prims) if (MiniJson.O(MiniJson.Get(MiniJson.O(p), "attributes")).ContainsKey("TEXCOORD_0")) hasUV = true;
                foreach (object p in prims)
                {
                    var pr = MiniJson.O(p);
                    var attr = MiniJson.O(MiniJson.Get(pr, "attributes"));
                    // Primitive indices are local, so they are shifted by the vertices already
                    // collected; after 24 earlier vertices, index 0 maps to 24.
                    int baseVertex = V.Count;
                    float[] pos = ReadFloats(MiniJson.I(MiniJson.Get(attr, "POSITION")));
                    float[] nrm = ReadFloats(MiniJson.I(MiniJson.Get(attr, "NORMAL")));
                    float[] uvs = attr.ContainsKey("TEXCOORD_0") ? ReadFloats(MiniJson.I(MiniJson.Get(attr, "TEXCOORD_0"))) : null;
                    int n = pos.Length / 3;
                    for (int i = 0; i < n; i++)
                    {
                        // Negating X mirrors positions and normals into Unity's handedness, and V
                        // becomes 1 - v because Unity's UV origin is at the bottom left.
                        V.Add(new Vector3(-pos[i * 3], pos[i * 3 + 1], pos[i * 3 + 2]));
                        N.Add(new Vector3(-nrm[i * 3], nrm[i * 3 + 1], nrm[i * 3 + 2]));
                        if (hasUV) UV.Add(uvs != null ? new Vector2(uvs[i * 2], 1f - uvs[i * 2 + 1]) : Vector2.zero);
                    }
                    int[] tri = ReadIndices(MiniJson.I(MiniJson.Get(pr, "indices")));
                    // mirroring flips winding; swap to keep faces visible
                    var swapped = new int[tri.Length];
                    // With 24 earlier vertices, triangle (0,1,2) becomes (24,26,25).
                    for (int i = 0; i < tri.Length; i += 3)
                    {
                        swapped[i] = tri[i] + baseVertex; swapped[i + 1] = tri[i + 2] + baseVertex; swapped[i + 2] = tri[i + 1] + baseVertex;
                    }
                    subs.Add(swapped);
                    // A primitive without a material gets an empty name, so the names stay aligned
                    // with sub-mesh indices.
                    int matIdx = MiniJson.Get(pr, "material") != null ? MiniJson.I(MiniJson.Get(pr, "material")) : -1;
                    subMatNames.Add(matIdx >= 0 ? mats[matIdx].name : "");
                }
                var mesh = new Mesh { name = (string)MiniJson.Get(me, "name") };
                // 16-bit indices cannot address more than 65535 vertices, so large merged meshes
                // switch to 32-bit before any triangles are set.
                if (V.Count > 65000) mesh.indexFormat = IndexFormat.UInt32;
                mesh.SetVertices(V); mesh.SetNormals(N);
                if (hasUV) mesh.SetUVs(0, UV);
                mesh.subMeshCount = subs.Count;
                // Bounds are not computed per sub-mesh but once, after all sub-meshes are set.
                for (int i = 0; i < subs.Count; i++) mesh.SetTriangles(subs[i], i, false);
                mesh.RecalculateBounds();
                // Passing false keeps the CPU copy readable, which FlipU needs when it copies the
                // mesh and reads its UVs.
                mesh.UploadMeshData(false);
                meshes.Add(mesh);
                // Keyed by the mesh object itself; entries from every Load stay in this static
                // map.
                MeshMaterialNames[mesh] = subMatNames.ToArray();
            }

            // Nodes are appended in glTF order, so list positions match the indices used by
            // children and scene roots.
            foreach (object no in MiniJson.L(MiniJson.Get(js, "nodes")))
            {
                var nObj = MiniJson.O(no);
                var nd = new Node { name = (string)MiniJson.Get(nObj, "name") ?? "node" };
                var tr = MiniJson.L(MiniJson.Get(nObj, "translation"));
                var rt = MiniJson.L(MiniJson.Get(nObj, "rotation"));
                var sc = MiniJson.L(MiniJson.Get(nObj, "scale"));
                // Translation is mirrored by negating X; for a rotation, mirroring across the YZ
                // plane negates the quaternion's Y and Z parts while X and W stay.
                if (tr != null) nd.t = new Vector3(-MiniJson.F(tr[0]), MiniJson.F(tr[1]), MiniJson.F(tr[2]));
                if (rt != null) nd.r = new Quaternion(MiniJson.F(rt[0]), -MiniJson.F(rt[1]), -MiniJson.F(rt[2]), MiniJson.F(rt[3]));
                if (sc != null) nd.s = new Vector3(MiniJson.F(sc[0]), MiniJson.F(sc[1]), MiniJson.F(sc[2]));
                if (MiniJson.Get(nObj, "mesh") != null) nd.mesh = MiniJson.I(MiniJson.Get(nObj, "mesh"));
                var ch = MiniJson.L(MiniJson.Get(nObj, "children"));
                if (ch != null) foreach (object c in ch) nd.children.Add(MiniJson.I(c));
                nodes.Add(nd);
            }
            // Only the first scene's root list is used.
            foreach (object ro in MiniJson.L(MiniJson.Get(MiniJson.O(MiniJson.L(MiniJson.Get(js, "scenes"))[0]), "nodes")))
                roots.Add(MiniJson.I(ro));
        }

        /// <summary>
        /// Reads count × components consecutive 4-byte floats from bufferView.byteOffset plus
        /// accessor byteOffset, so the data must be packed floats; a VEC3 accessor with count 100
        /// yields 300 floats from 1200 bytes.
        /// </summary>
        float[] ReadFloats(int accIndex)
        {
            var acc = MiniJson.O(MiniJson.L(MiniJson.Get(js, "accessors"))[accIndex]);
            var bv = MiniJson.O(MiniJson.L(MiniJson.Get(js, "bufferViews"))[MiniJson.I(MiniJson.Get(acc, "bufferView"))]);
            int comp = CompCount((string)MiniJson.Get(acc, "type"));
            int count = MiniJson.I(MiniJson.Get(acc, "count"));
            int offset = MiniJson.I(MiniJson.Get(bv, "byteOffset")) + MiniJson.I(MiniJson.Get(acc, "byteOffset"));
            float[] r = new float[count * comp];
            for (int i = 0; i < r.Length; i++) r[i] = BitConverter.ToSingle(bin, offset + i * 4);
            return r;
        }

        /// <summary>
        /// 5123 is read as 2-byte unsigned, 5125 as 4-byte unsigned, and any other componentType as
        /// single bytes.
        /// </summary>
        int[] ReadIndices(int accIndex)
        {
            var acc = MiniJson.O(MiniJson.L(MiniJson.Get(js, "accessors"))[accIndex]);
            var bv = MiniJson.O(MiniJson.L(MiniJson.Get(js, "bufferViews"))[MiniJson.I(MiniJson.Get(acc, "bufferView"))]);
            int count = MiniJson.I(MiniJson.Get(acc, "count"));
            int ct = MiniJson.I(MiniJson.Get(acc, "componentType"));
            int offset = MiniJson.I(MiniJson.Get(bv, "byteOffset")) + MiniJson.I(MiniJson.Get(acc, "byteOffset"));
            int[] r = new int[count];
            for (int i = 0; i < count; i++)
            {
                if (ct == 5123) r[i] = BitConverter.ToUInt16(bin, offset + i * 2);
                else if (ct == 5125) r[i] = (int)BitConverter.ToUInt32(bin, offset + i * 4);
                else r[i] = bin[offset + i];
            }
            return r;
        }

        static int CompCount(string t)
        {
            switch (t) { case "SCALAR": return 1; case "VEC2": return 2; case "VEC3": return 3; case "VEC4": return 4; }
            // Unknown type strings count as one component.
            return 1;
        }

        // ---- build ----
        public GameObject Instantiate(Transform parent)
        {
            // Builds every root under parent and returns the first one built, or null when there
            // are no roots.
            GameObject root = null;
            foreach (int r in roots)
            {
                var go = Build(r, parent);
                if (root == null) root = go;
            }
            return root;
        }

        // Build only the subtree rooted at a node with this name (e.g. the mounting plate).
        public GameObject InstantiateNode(string name, Transform parent)
        {
            for (int i = 0; i < nodes.Count; i++)
                if (nodes[i].name == name)
                {
                    // Only the first node with a matching name is built; its local position and
                    // rotation are reset so it sits at the parent's origin, but its scale is kept,
                    // and null is returned when no name matches.
                    var go = Build(i, parent);
                    go.transform.localPosition = Vector3.zero;
                    go.transform.localRotation = Quaternion.identity;
                    return go;
                }
            return null;
        }

        // Replaces the filter's mesh with a copy whose U texture coordinates are mirrored,
        // keeping the sub-mesh material names for the copy.
        public static void FlipU(MeshFilter mf)
        {
            if (mf == null || mf.sharedMesh == null) return;
            var src = mf.sharedMesh;
            // Working on a copy leaves the original mesh untouched for any other filter that
            // shares it.
            var m = UnityEngine.Object.Instantiate(src);
            m.name = src.name + "_flip";
            var uv = new List<Vector2>();
            m.GetUVs(0, uv);
            for (int i = 0; i < uv.Count; i++) uv[i] = new Vector2(1f - uv[i].x, uv[i].y);
            m.SetUVs(0, uv);
            string[] names;
            // The copy is a new dictionary key, so its names must be registered here or a lookup
            // on the flipped mesh finds nothing.
            if (MeshMaterialNames.TryGetValue(src, out names)) MeshMaterialNames[m] = names;
            mf.sharedMesh = m;
        }

        /// <summary>
        /// Recursively creates node ni and its subtree; each object takes the parent's layer (0
        /// without a parent) and gets the node's local transform after parenting with
        /// worldPositionStays false.
        /// </summary>
        GameObject Build(int ni, Transform parent)
        {
            var nd = nodes[ni];
            var go = new GameObject(nd.name);
            go.layer = parent != null ? parent.gameObject.layer : 0;
            go.transform.SetParent(parent, false);
            go.transform.localPosition = nd.t;
            go.transform.localRotation = nd.r;
            go.transform.localScale = nd.s;
            if (nd.mesh >= 0)
            {
                var mf = go.AddComponent<MeshFilter>();
                // The parsed mesh is shared by every instance, and no material is set here;
                // MeshMaterialNames and FindMat supply what is needed to assign them.
                mf.sharedMesh = meshes[nd.mesh];
                var mr = go.AddComponent<MeshRenderer>();
                mr.shadowCastingMode = ShadowCastingMode.On;
            }
            foreach (int c in nd.children) Build(c, go.transform);
            return go;
        }

        /// <summary>
        /// Returns the first MatDef whose name matches exactly, or null, which is how names from
        /// MeshMaterialNames map back to glTF factors.
        /// </summary>
        public MatDef FindMat(string name)
        {
            foreach (var m in mats) if (m.name == name) return m;
            return null;
        }
    }
}
