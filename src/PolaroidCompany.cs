/*
 * Holds the add-on's settings, finds a player's arm bones and bends them, and turns binary glTF
 * bytes into Unity meshes and object trees. Cfg.Bind must run before any setting is read. It puts
 * the price, the language and two keys in the player's config file, and every fixed tuning value
 * in a throwaway config, so those always keep the defaults written here. ArmRig picks arm,
 * shoulder and spine bones out of a skinned mesh by name, and TwoBoneIK rotates an upper/lower/end
 * chain so the end reaches a point. GlbModel.Load parses a file once into meshes, material
 * definitions and a node list, and Instantiate or InstantiateNode can then build GameObjects from
 * that data any number of times.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using BepInEx;
using BepInEx.Configuration;
using GameNetcodeStuff;
using HarmonyLib;
using LethalLib.Modules;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Unity.Netcode;
using IO = System.IO.File;

namespace PolaroidCompany
{
    /// <summary>
    /// Every entry is null until Bind has run, so reading any of them earlier throws.
    /// </summary>
    static class Cfg
    {
        public static ConfigEntry<int> Price;
        public static ConfigEntry<Language> Lang;
        public static ConfigEntry<string> HoldAnim, HoldPos, HoldRot;
        public static ConfigEntry<bool> TwoHandedAnim;
        public static ConfigEntry<float> RaiseTime, LowerTime, ArcHeight, OverlayStart, ZoomFov,
                                         HoldAfterShot, ShotCooldown, FlashBrightness, EmissionScale;
        public static ConfigEntry<float> ModelScale;
        public static ConfigEntry<bool> DetectThirdPerson;
        public static ConfigEntry<float> ZoomMin, ZoomMax, ZoomStep, DevelopMin, DevelopMax;
        public static ConfigEntry<string> PhotoHoldPos, PhotoHoldRot, PhotoFpPos, PhotoFpRot;
        public static ConfigEntry<float> PhotoScale;
        public static ConfigEntry<float> RenderScale;
        public static ConfigEntry<float> PhotoContrast, PhotoSaturation, PhotoGamma;
        public static ConfigEntry<int> PhotoQuality;
        public static ConfigEntry<string> PaintKey, WallKey, ViewKey;
        static ConfigFile hidden;

        /// <summary>
        /// Entries bound to c are stored in the player's config file and can be changed there.
        /// Entries bound to hidden are not.
        /// </summary>
        public static void Bind(ConfigFile c)
        {
            Lang = c.Bind("1. 일반 (General)", "언어 (Language)", Language.Korean,
                "화면 글자 언어 (게임 재시작 후 적용) / Display language (restart required): Korean, English, Chinese, Japanese");
            Price = c.Bind("1. 일반 (General)", "카메라 가격 (Camera price)", 100, "터미널 상점 가격 / Store price (credits)");

            // 사용자가 실제로 조절할 단축키만 사진 설정 파일에 남긴다.
            ViewKey = c.Bind("2. 단축키 (Keys)", "사진 크게 보기 (View photo)", "LeftClick",
                "사진을 들고 이 키로 크게 보기. LeftClick 또는 키 이름(V, Q ...) / Key to view a held photo. LeftClick or a key name (V, Q ...)");
            WallKey = c.Bind("2. 단축키 (Keys)", "벽에 붙이기 (Hang on wall)", "F",
                "사진을 들고 함선 벽을 보며 누르기. 키 이름(F, G ...) / Key to hang a photo on the ship wall");
            // 손 모양, 카메라 회전, 촬영 보정은 제작팀 기준값으로 코드에 고정한다.
            hidden = new ConfigFile(
                Path.Combine(Path.GetTempPath(), "PolaroidCompany_internal_" + System.Guid.NewGuid().ToString("N") + ".cfg"),
                false);
            // Without this, setting an entry's value could write the throwaway file out.
            hidden.SaveOnConfigSet = false;
            var h = hidden;
            PaintKey = h.Bind("i", "PaintKey", "R", "");
            ModelScale = h.Bind("i", "ModelScale", 2.03f, "");
            RaiseTime = h.Bind("i", "RaiseTime", 0.38f, "");
            LowerTime = h.Bind("i", "LowerTime", 0.30f, "");
            HoldAfterShot = h.Bind("i", "HoldAfterShot", 0.45f, "");
            ShotCooldown = h.Bind("i", "ShotCooldown", 0.80f, "");
            FlashBrightness = h.Bind("i", "FlashBrightness", 1f, "");
            ZoomFov = h.Bind("i", "ZoomFov", 56f, "");
            ZoomMin = h.Bind("i", "ZoomMin", 18f, "");
            ZoomMax = h.Bind("i", "ZoomMax", 70f, "");
            ZoomStep = h.Bind("i", "ZoomStep", 4f, "");
            PhotoScale = h.Bind("i", "PhotoScale", 2.4f, "");
            DevelopMin = h.Bind("i", "DevelopMin", 5f, "");
            DevelopMax = h.Bind("i", "DevelopMax", 10f, "");
            PhotoQuality = h.Bind("i", "PhotoQuality", 92, "");
            RenderScale = h.Bind("i", "RenderScale", 2f, "");
            PhotoContrast = h.Bind("i", "PhotoContrast", 1.12f, "");
            PhotoSaturation = h.Bind("i", "PhotoSaturation", 1.12f, "");
            PhotoGamma = h.Bind("i", "PhotoGamma", 1.08f, "");
            HoldAnim = h.Bind("i", "HoldAnim", "HoldLung", "");
            TwoHandedAnim = h.Bind("i", "TwoHandedAnim", true, "");
            // Vector settings are stored as "x,y,z" text and are read through V.
            HoldPos = h.Bind("i", "HoldPos", "0,0.03,0", "");
            HoldRot = h.Bind("i", "HoldRot", "0,0,0", "");
            ArcHeight = h.Bind("i", "ArcHeight", 0.05f, "");
            OverlayStart = h.Bind("i", "OverlayStart", 0.72f, "");
            EmissionScale = h.Bind("i", "EmissionScale", 30f, "");
            DetectThirdPerson = h.Bind("i", "DetectThirdPerson", true, "");
            PhotoFpPos = h.Bind("i", "PhotoFpPos", "0.15,-0.16,0.42", "");
            PhotoFpRot = h.Bind("i", "PhotoFpRot", "-82,-8,0", "");
            PhotoHoldPos = h.Bind("i", "PhotoHoldPos", "0,0.02,0", "");
            PhotoHoldRot = h.Bind("i", "PhotoHoldRot", "90,0,0", "");
        }

        /// <summary>사진 크게 보기 = 마우스 좌클릭(LeftClick)인지</summary>
        public static bool ViewIsClick
        {
            get
            {
                // A null value is treated like an empty one.
                string s = (ViewKey.Value ?? "").Trim().ToLowerInvariant();
                // An empty key also counts as left click, so clearing the setting falls back to
                // the mouse.
                return s == "" || s == "leftclick" || s == "lmb" || s == "mouse0" || s == "좌클릭";
            }
        }

        /// <summary>화면에 표시할 이름: 좌클릭 → LMB, 그 외 키는 이름 그대로(V, Q ...)</summary>
        public static string ViewKeyLabel => ViewIsClick ? "LMB" : ViewKey.Value.Trim().ToUpper();

        /// <summary>
        /// Parses with InvariantCulture, so a dot is the decimal mark in every locale. Any part
        /// that fails to parse becomes 0: "0,0.03,0" gives (0, 0.03, 0), "a,1,2" gives (0, 1, 2),
        /// and "1,2" (two parts) gives Vector3.zero.
        /// </summary>
        public static Vector3 V(ConfigEntry<string> e)
        {
            var p = e.Value.Split(',');
            if (p.Length != 3) return Vector3.zero;
            float.TryParse(p[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var x);
            float.TryParse(p[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var y);
            float.TryParse(p[2].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var z);
            return new Vector3(x, y, z);
        }
    }

    /// <summary>
    /// Holds bone Transforms found by name. Only the six arm bones are required for Valid;
    /// shoulders, chest and head may stay null.
    /// </summary>
    sealed class ArmRig
    {
        public Transform upperR, lowerR, handR, upperL, lowerL, handL, shoulderR, shoulderL, chest, head;
        public bool Valid => upperR != null && lowerR != null && handR != null &&
                             upperL != null && lowerL != null && handL != null;
        public SkinnedMeshRenderer source;
        
        /// <summary>
        /// A null renderer gives a rig with every bone null, which is not Valid. Names must match
        /// exactly. If a name appears twice among the bones, the later one wins.
        /// </summary>
        public static ArmRig From(SkinnedMeshRenderer smr)
        {
            var r = new ArmRig { source = smr };
            if (smr == null) return r;
            foreach (var t in smr.bones)
            {
                if (t == null) continue;
                switch (t.name)
                {
                    case "arm.R_upper":  r.upperR = t; break;
                    case "arm.R_lower":  r.lowerR = t; break;
                    case "hand.R":       r.handR = t; break;
                    case "arm.L_upper":  r.upperL = t; break;
                    case "arm.L_lower":  r.lowerL = t; break;
                    case "hand.L":       r.handL = t; break;
                    case "shoulder.R":   r.shoulderR = t; break;
                    case "shoulder.L":   r.shoulderL = t; break;
                    case "spine.003":    r.chest = t; break;
                    case "spine.004":    r.head = t; break;
                }
            }
            return r;
        }
    }

    static class TwoBoneIK
    {
        /// <summary>
        /// Bends the chain in three steps. First it sets the shoulder and elbow angles by the law
        /// of cosines so the chain spans the target distance. Then it swings the upper bone so the
        /// end points at the target. Last it twists about the shoulder-to-target line toward hint,
        /// and optionally sets the end's world rotation.
        /// </summary>
        public static void Solve(Transform upper, Transform lower, Transform end,
                                 Vector3 target, Quaternion? targetRot, Vector3 hint, float poleWeight)
        {
            var ap = upper.position;
            var bp = lower.position;
            var ep = end.position;
            float ab = (bp - ap).magnitude;
            float bc = (ep - bp).magnitude;
            // A bone of near-zero length makes the triangle undefined, so the pose is left
            // unchanged.
            if (ab < 1e-4f || bc < 1e-4f) return;
            // Capping at 0.999 of full reach keeps the arm slightly bent, so the elbow plane and
            // the acos inputs never become degenerate. A target beyond reach is still aimed at,
            // just not touched.
            float target_len = Mathf.Clamp((target - ap).magnitude, 0.01f, (ab + bc) * 0.999f);
            // a0 is the current angle at the shoulder between the upper bone and the line to the
            // end; b0 is the current angle at the elbow.
            float a0 = Angle(ep - ap, bp - ap);
            float b0 = Angle(ap - bp, ep - bp);
            // a1 and b1 are the wanted shoulder and elbow angles for a triangle with sides ab, bc
            // and target_len. Example: ab = bc = 0.3 and target_len = 0.3 give (0.09 - 0.09 -
            // 0.09) / -0.18 = 0.5 for both, so a1 = b1 = 60°.
            float a1 = Mathf.Acos(Mathf.Clamp((bc * bc - ab * ab - target_len * target_len) / (-2f * ab * target_len), -1f, 1f));
            float b1 = Mathf.Acos(Mathf.Clamp((target_len * target_len - ab * ab - bc * bc) / (-2f * ab * bc), -1f, 1f));
            // The axis is the normal of the plane the arm bends in. When the arm is straight, that
            // plane is taken from the hint, and failing that from world up.
            Vector3 axis = Vector3.Cross(ep - ap, bp - ap);
            if (axis.sqrMagnitude < 1e-10f) axis = Vector3.Cross(ep - ap, hint - ap);
            if (axis.sqrMagnitude < 1e-10f) axis = Vector3.Cross(ep - ap, Vector3.up);
            axis.Normalize();
            upper.rotation = Quaternion.AngleAxis((a1 - a0) * Mathf.Rad2Deg, axis) * upper.rotation;
            lower.rotation = Quaternion.AngleAxis((b1 - b0) * Mathf.Rad2Deg, axis) * lower.rotation;
            
            // The end moved with its parents, so its new position must be read again before
            // aiming. ap does not change, because rotating upper does not move its own pivot.
            ep = end.position;
            upper.rotation = Quaternion.FromToRotation(ep - ap, target - ap) * upper.rotation;
            // 팔꿈치 방향(pole target)으로 상단 관절을 비틀어 팔 방향을 제어
            Vector3 goal = (target - ap).normalized;
            // The elbow and the hint are both projected onto the plane across the
            // shoulder-to-target line, so the swing only turns the elbow around that line.
            Vector3 toElbow = Vector3.ProjectOnPlane(lower.position - ap, goal);
            Vector3 toHint = Vector3.ProjectOnPlane(hint - ap, goal);
            if (toElbow.sqrMagnitude > 1e-8f && toHint.sqrMagnitude > 1e-8f)
            {
                // Rotating about goal keeps the end on the target while the elbow moves toward the
                // hint. poleWeight 0.5 applies half the angle; values outside 0..1 are clamped.
                float swing = Vector3.SignedAngle(toElbow, toHint, goal) * Mathf.Clamp01(poleWeight);
                upper.rotation = Quaternion.AngleAxis(swing, goal) * upper.rotation;
            }
           
            // This is set last because it is a world rotation, and any later turn of upper or
            // lower would carry the end away from it.
            if (targetRot.HasValue) end.rotation = targetRot.Value;
        }

        static float Angle(Vector3 x, Vector3 y) => Mathf.Acos(Mathf.Clamp(Vector3.Dot(x.normalized, y.normalized), -1f, 1f));
    }

    /// <summary>GLB 로더 (glTF 2.0)</summary>
    public class GlbModel
    {
        /// <summary>
        /// Local transform and hierarchy of one glTF node. Values are already converted to Unity's
        /// left-handed axes. mesh -1 means no mesh, and children holds indices into nodes.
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

        /// <summary>
        /// Material factors from the file. Colours stay in linear space, and the emission strength
        /// extension is already multiplied into emissiveLinear.
        /// </summary>
        public class MatDef
        {
            public string name;
            public Color baseLinear = Color.white;
            public float metallic = 0f, roughness = 0.5f;
            public Color emissiveLinear = Color.black;
            public bool blend = false;
        }

        byte[] bin;
        Dictionary<string, object> js;

        public readonly List<Node> nodes = new List<Node>();
        public readonly List<Mesh> meshes = new List<Mesh>();
        public readonly List<MatDef> mats = new List<MatDef>();
        
        public readonly List<int> roots = new List<int>();
        /// <summary>
        /// Static and shared by every loaded model. It maps each mesh to the material names of its
        /// submeshes in submesh order, with "" for a submesh that has no material.
        /// </summary>
        public static readonly Dictionary<Mesh, string[]> MeshMaterialNames = new Dictionary<Mesh, string[]>();

        public static GlbModel Load(byte[] data)
        {
            var m = new GlbModel();
            m.Parse(data);
            return m;
        }

        void Parse(byte[] data)
        {
            // The check compares the first four bytes with the GLB magic number.
            if (BitConverter.ToUInt32(data, 0) != 0x46546C67) throw new Exception("GLB 파일이 아닙니다");
            // The GLB header is 12 bytes. The JSON chunk's length sits at byte 12, its type at 16,
            // and its text starts at 20. The binary chunk follows with the same 8-byte chunk
            // header.
            int jsonLen = BitConverter.ToInt32(data, 12);
            string json = Encoding.UTF8.GetString(data, 20, jsonLen);
            js = MiniJson.O(MiniJson.Parse(json));
            int binOff = 20 + jsonLen;
            int binLen = BitConverter.ToInt32(data, binOff);
            bin = new byte[binLen];
            Buffer.BlockCopy(data, binOff + 8, bin, 0, binLen);

            // Materials are read before meshes because each primitive names its material by index
            // into mats.
            var matArr = MiniJson.L(MiniJson.Get(js, "materials"));
            if (matArr != null)
                foreach (var mo in matArr)
                {
                    var o = MiniJson.O(mo);
                    var d = new MatDef { name = (string)MiniJson.Get(o, "name") };
                    var pbr = MiniJson.O(MiniJson.Get(o, "pbrMetallicRoughness"));
                    var bc = MiniJson.L(MiniJson.Get(pbr, "baseColorFactor"));
                    if (bc != null) d.baseLinear = new Color(MiniJson.F(bc[0]), MiniJson.F(bc[1]), MiniJson.F(bc[2]), MiniJson.F(bc[3]));
                    if (MiniJson.Get(pbr, "metallicFactor") != null) d.metallic = MiniJson.F(MiniJson.Get(pbr, "metallicFactor"));
                    if (MiniJson.Get(pbr, "roughnessFactor") != null) d.roughness = MiniJson.F(MiniJson.Get(pbr, "roughnessFactor"));
                    var em = MiniJson.L(MiniJson.Get(o, "emissiveFactor"));
                    float strength = 1f;
                    // emissiveStrength multiplies emissiveFactor. Example: factor (1, 0.5, 0) with
                    // strength 4 gives (4, 2, 0, 1).
                    var ext = MiniJson.O(MiniJson.Get(MiniJson.O(MiniJson.Get(o, "extensions")), "KHR_materials_emissive_strength"));
                    if (ext != null) strength = MiniJson.F(MiniJson.Get(ext, "emissiveStrength"));
                    if (em != null) d.emissiveLinear = new Color(MiniJson.F(em[0]) * strength, MiniJson.F(em[1]) * strength, MiniJson.F(em[2]) * strength, 1f);
                    // Only "BLEND" sets blend. "MASK" and "OPAQUE" count as not blended.
                    d.blend = (string)MiniJson.Get(o, "alphaMode") == "BLEND";
                    mats.Add(d);
                }
           
            var meshArr = MiniJson.L(MiniJson.Get(js, "meshes"));
            // All primitives of one glTF mesh become submeshes of a single Unity mesh that share
            // one vertex list.
            foreach (var mo in meshArr)
            {
                var o = MiniJson.O(mo);
                var prims = MiniJson.L(MiniJson.Get(o, "primitives"));
                var verts = new List<Vector3>();
                var norms = new List<Vector3>();
                var uvs = new List<Vector2>();
                var subTris = new List<int[]>();
                var subMatNames = new List<string>();
                // If any primitive has UVs, every vertex gets one, with zero for primitives that
                // have none. This keeps the UV list the same length as the vertex list, which
                // SetUVs needs.
                bool anyUV = false;
                foreach (var po in prims)
                    if (MiniJson.O(MiniJson.Get(MiniJson.O(po), "attributes")).ContainsKey("TEXCOORD_0")) anyUV = true;
                foreach (var po in prims)
                {
                    var p = MiniJson.O(po);
                    var attrs = MiniJson.O(MiniJson.Get(p, "attributes"));
                    // baseV is the offset this primitive's vertices start at. It is added to every
                    // index below so the indices point into the shared list.
                    int baseV = verts.Count;
                    var pos = ReadFloats(MiniJson.I(MiniJson.Get(attrs, "POSITION")));
                    var nrm = ReadFloats(MiniJson.I(MiniJson.Get(attrs, "NORMAL")));
                    float[] uv = attrs.ContainsKey("TEXCOORD_0") ? ReadFloats(MiniJson.I(MiniJson.Get(attrs, "TEXCOORD_0"))) : null;
                    int n = pos.Length / 3;
                    for (int i = 0; i < n; i++)
                    {
                        // glTF is right-handed and Unity is left-handed, so X is negated on
                        // positions and normals. V is flipped as 1 - v because the two use
                        // opposite texture origins.
                        verts.Add(new Vector3(-pos[i * 3], pos[i * 3 + 1], pos[i * 3 + 2]));
                        norms.Add(new Vector3(-nrm[i * 3], nrm[i * 3 + 1], nrm[i * 3 + 2]));
                        if (anyUV)
                            uvs.Add(uv != null ? new Vector2(uv[i * 2], 1f - uv[i * 2 + 1]) : Vector2.zero);
                    }
                    var idx = ReadIndices(MiniJson.I(MiniJson.Get(p, "indices")));
                    var tris = new int[idx.Length];
                    
                    // Negating X mirrors the mesh and reverses its winding, so the second and
                    // third index of each triangle are swapped to keep front faces facing out.
                    for (int i = 0; i < idx.Length; i += 3) { tris[i] = idx[i] + baseV; tris[i + 1] = idx[i + 2] + baseV; tris[i + 2] = idx[i + 1] + baseV; }
                    subTris.Add(tris);
                    int matIdx = MiniJson.Get(p, "material") != null ? MiniJson.I(MiniJson.Get(p, "material")) : -1;
                    subMatNames.Add(matIdx >= 0 ? mats[matIdx].name : "");
                }
                var mesh = new Mesh { name = (string)MiniJson.Get(o, "name") };
                // 16-bit indices cannot address more than 65535 vertices, so larger meshes switch
                // to 32-bit.
                if (verts.Count > 65000) mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
                mesh.SetVertices(verts);
                mesh.SetNormals(norms);
                if (anyUV) mesh.SetUVs(0, uvs);
                mesh.subMeshCount = subTris.Count;
                // false skips per-submesh bounds calculation; bounds are recalculated once for the
                // whole mesh on the next line.
                for (int s = 0; s < subTris.Count; s++) mesh.SetTriangles(subTris[s], s, false);
                mesh.RecalculateBounds();
                // false keeps the mesh readable on the CPU, which FlipU relies on when it copies
                // the mesh and reads its UVs.
                mesh.UploadMeshData(false);
                meshes.Add(mesh);
                MeshMaterialNames[mesh] = subMatNames.ToArray();
            }

            var nodeArr = MiniJson.L(MiniJson.Get(js, "nodes"));
            foreach (var no in nodeArr)
            {
                var o = MiniJson.O(no);
                var n = new Node { name = (string)MiniJson.Get(o, "name") ?? "node" };
                var tt = MiniJson.L(MiniJson.Get(o, "translation"));
                var rr = MiniJson.L(MiniJson.Get(o, "rotation"));
                var ss = MiniJson.L(MiniJson.Get(o, "scale"));
                // Same handedness change as the vertices: the translation's X is negated, and the
                // rotation's Y and Z are negated.
                if (tt != null) n.t = new Vector3(-MiniJson.F(tt[0]), MiniJson.F(tt[1]), MiniJson.F(tt[2]));
                if (rr != null) n.r = new Quaternion(MiniJson.F(rr[0]), -MiniJson.F(rr[1]), -MiniJson.F(rr[2]), MiniJson.F(rr[3]));
                if (ss != null) n.s = new Vector3(MiniJson.F(ss[0]), MiniJson.F(ss[1]), MiniJson.F(ss[2]));
                if (MiniJson.Get(o, "mesh") != null) n.mesh = MiniJson.I(MiniJson.Get(o, "mesh"));
                var ch = MiniJson.L(MiniJson.Get(o, "children"));
                if (ch != null) foreach (var c in ch) n.children.Add(MiniJson.I(c));
                nodes.Add(n);
            }
            // Only the first scene's root nodes are used.
            var scene = MiniJson.O(MiniJson.L(MiniJson.Get(js, "scenes"))[0]);
            foreach (var r in MiniJson.L(MiniJson.Get(scene, "nodes"))) roots.Add(MiniJson.I(r));
        }

        /// <summary>
        /// Reads count × component floats at 4 bytes each, starting at the bufferView offset plus
        /// the accessor offset. Example: a VEC3 accessor with count 24 gives 72 floats.
        /// </summary>
        float[] ReadFloats(int accIndex)
        {
            var acc = MiniJson.O(MiniJson.L(MiniJson.Get(js, "accessors"))[accIndex]);
            var bv = MiniJson.O(MiniJson.L(MiniJson.Get(js, "bufferViews"))[MiniJson.I(MiniJson.Get(acc, "bufferView"))]);
            int comp = CompCount((string)MiniJson.Get(acc, "type"));
            int count = MiniJson.I(MiniJson.Get(acc, "count"));
            int off = MiniJson.I(MiniJson.Get(bv, "byteOffset")) + MiniJson.I(MiniJson.Get(acc, "byteOffset"));
            var r = new float[count * comp];
            for (int i = 0; i < r.Length; i++) r[i] = BitConverter.ToSingle(bin, off + i * 4);
            return r;
        }

        /// <summary>
        /// componentType 5123 is read as 16-bit and 5125 as 32-bit unsigned indices. Any other type
        /// is read one byte per index.
        /// </summary>
        int[] ReadIndices(int accIndex)
        {
            var acc = MiniJson.O(MiniJson.L(MiniJson.Get(js, "accessors"))[accIndex]);
            var bv = MiniJson.O(MiniJson.L(MiniJson.Get(js, "bufferViews"))[MiniJson.I(MiniJson.Get(acc, "bufferView"))]);
            int count = MiniJson.I(MiniJson.Get(acc, "count"));
            int ct = MiniJson.I(MiniJson.Get(acc, "componentType"));
            int off = MiniJson.I(MiniJson.Get(bv, "byteOffset")) + MiniJson.I(MiniJson.Get(acc, "byteOffset"));
            var r = new int[count];
            for (int i = 0; i < count; i++)
            {
                if (ct == 5123) r[i] = BitConverter.ToUInt16(bin, off + i * 2);
                else if (ct == 5125) r[i] = (int)BitConverter.ToUInt32(bin, off + i * 4);
                else r[i] = bin[off + i];
            }
            return r;
        }

        /// <summary>
        /// Unknown type names count as one component.
        /// </summary>
        static int CompCount(string t) => t == "SCALAR" ? 1 : t == "VEC2" ? 2 : t == "VEC3" ? 3 : t == "VEC4" ? 4 : 1;

        /// <summary>
        /// Builds every scene root under parent but returns only the first. Returns null when there
        /// are no roots.
        /// </summary>
        public GameObject Instantiate(Transform parent)
        {
            GameObject first = null;
            foreach (int r in roots)
            {
                var go = Build(r, parent);
                if (first == null) first = go;
            }
            
            return first;
        }

        /// <summary>
        /// Builds the first node whose name matches, with its children. Its position and rotation
        /// are reset so it sits at the parent's origin, while its scale is kept. Returns null if no
        /// node matches.
        /// </summary>
        public GameObject InstantiateNode(string name, Transform parent)
        {
            for (int i = 0; i < nodes.Count; i++)
            {
                if (nodes[i].name != name) continue;
                var go = Build(i, parent);
                go.transform.localPosition = Vector3.zero;
                go.transform.localRotation = Quaternion.identity;
               
                return go;
            }
            return null;
        }

        /// <summary>
        /// Works on a copy, so other renderers that share the original mesh keep their UVs. The
        /// copy is added to MeshMaterialNames so material lookups still find its submesh names.
        /// </summary>
        public static void FlipU(MeshFilter mf)
        {
            if (mf == null || mf.sharedMesh == null) return;
            var orig = mf.sharedMesh;
            var copy = UnityEngine.Object.Instantiate(orig);
            copy.name = orig.name + "_flip";
            var uvs = new List<Vector2>();
            copy.GetUVs(0, uvs);
            for (int k = 0; k < uvs.Count; k++) uvs[k] = new Vector2(1f - uvs[k].x, uvs[k].y);
            copy.SetUVs(0, uvs);
            if (MeshMaterialNames.TryGetValue(orig, out var names)) MeshMaterialNames[copy] = names;
            mf.sharedMesh = copy;
        }

        /// <summary>
        /// Recursively builds a node and its children. Each new object takes its parent's layer,
        /// and a root with no parent gets layer 0. Renderers get no material here;
        /// MeshMaterialNames and FindMat hold what is needed to assign them.
        /// </summary>
        GameObject Build(int ni, Transform parent)
        {
            var n = nodes[ni];
            var go = new GameObject(n.name);
            go.layer = parent != null ? parent.gameObject.layer : 0;
            go.transform.SetParent(parent, false);
            go.transform.localPosition = n.t;
            go.transform.localRotation = n.r;
            go.transform.localScale = n.s;
            if (n.mesh >= 0)
            {
                var mf = go.AddComponent<MeshFilter>();
                mf.sharedMesh = meshes[n.mesh];
                var mr = go.AddComponent<MeshRenderer>();
                mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
            }
            foreach (int c in n.children) Build(c, go.transform);
            return go;
        }

        /// <summary>
        /// Returns the first material with that exact name, or null if none matches.
        /// </summary>
        public MatDef FindMat(string name)
        {
            foreach (var d in mats) if (d.name == name) return d;
            return null;
        }
    }
}
