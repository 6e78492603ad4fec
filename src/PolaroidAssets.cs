/*
 * Supplies the materials and sounds used by the camera and photo items. A material is made per
 * model material name, cached, and applied to instantiated meshes by name. It uses HDRP/Lit when
 * that shader is found, otherwise a copy of a flashlight material taken from the game's item list,
 * otherwise the Standard shader. Sounds are synthesised in code: short knock clips fill in missing
 * item sounds at registration, and the shutter clip is built at round start, when the flashlight's
 * light, material and handling sounds are also picked up.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GameNetcodeStuff;
using UnityEngine;
using Path = System.IO.Path;

namespace PolaroidCompany {
    internal static class PolaroidAssets {
        /// <summary>
        /// Keyed by material name; an entry that is null or destroyed is rebuilt on the next Get.
        /// </summary>
        static readonly Dictionary<string, Material> mats = new Dictionary<string, Material>();
        static Shader litShader;
        static Material template;   // 손전등에서 가져온 재질(셰이더·기본 설정 참고용)
        public static AudioClip ShutterClip;
        static AudioClip grabClip, dropClip, pocketClip;
        public static Light LightTemplate;

        // 게임에 들어왔을 때: 손전등에서 빛·소리와 재질 형식을 가져온다
        public static void InitFromGame() {
            if (ShutterClip == null) ShutterClip = MakeShutterClip();
            var sor = StartOfRound.Instance;
            // Before the item list exists this returns early and leaves the light and material
            // templates unset.
            if (sor == null || sor.allItemsList == null) return;
            foreach (var item in sor.allItemsList.itemsList) {
                if (item == null || item.spawnPrefab == null || item.itemName == null) continue;
                // Any item whose name contains "flashlight" in any case counts. The light and
                // material come from the first match that has them, while each later match
                // overwrites the camera's sounds.
                if (item.itemName.ToLower().Contains("flashlight")) {
                    if (LightTemplate == null) LightTemplate = item.spawnPrefab.GetComponentInChildren<Light>(true);
                    if (template == null) {
                        var mr = item.spawnPrefab.GetComponentInChildren<MeshRenderer>(true);
                        if (mr != null) template = mr.sharedMaterial;
                    }
                    var cam = Plugin.CameraItem;
                    if (cam != null) {
                        if (item.grabSFX != null) cam.grabSFX = item.grabSFX;
                        if (item.dropSFX != null) cam.dropSFX = item.dropSFX;
                        if (item.pocketSFX != null) cam.pocketSFX = item.pocketSFX;
                    }
                }
            }
        }

        // 아이템에 소리가 없을 때 쓰는 기본 소리(둔탁한 툭 소리)
        public static void EnsureSfx(Item it) {
            // Each generated clip is made the first time it is needed and then shared by every
            // item that lacks that sound.
            if (it.grabSFX == null) it.grabSFX = grabClip ?? (grabClip = Knock("PolaroidGrab", 900f, 0.07f, 0.5f));
            if (it.dropSFX == null) it.dropSFX = dropClip ?? (dropClip = Knock("PolaroidDrop", 180f, 0.16f, 0.8f));
            if (it.pocketSFX == null) it.pocketSFX = pocketClip ?? (pocketClip = Knock("PolaroidPocket", 520f, 0.09f, 0.45f));
        }

        static AudioClip Knock(string name, float freq, float len, float gain) {
            // A sine tone plus a short noise burst at 44100 samples per second. For example, len
            // 0.07 gives 3087 samples, the tone envelope falls by a factor of e every 0.0175 s,
            // and the noise falls every 0.01 s.
            int n = (int)(44100 * len);
            var d = new float[n];
            // The seed is the name length, so a given clip comes out the same on every run.
            var rnd = new System.Random(name.Length);
            for (int i = 0; i < n; i++) {
                float t = i / 44100f;
                float env = Mathf.Exp(-t / (len * 0.25f));
                float v = Mathf.Sin(6.2831855f * freq * t) * 0.7f
                        + (float)(rnd.NextDouble() * 2 - 1) * 0.3f * Mathf.Exp(-t / 0.01f);
                d[i] = v * env * gain;
            }
            var clip = AudioClip.Create(name, n, 1, 44100, false);
            clip.SetData(d, 0);
            return clip;
        }

        // 부품별 재질
        public static Material Get(string name) {
            Material m;
            if (mats.TryGetValue(name, out m) && m != null) return m;
            // With no loaded model or no matching definition, Create gets null and returns a plain
            // material with no colour set.
            m = Create(Plugin.Model != null ? Plugin.Model.FindMat(name) : null);
            mats[name] = m;
            return m;
        }

        static Material Create(GlbModel.MatDef d) {
            // The shader lookup is repeated on every Create for as long as it returns null.
            if (litShader == null) litShader = Shader.Find("HDRP/Lit");
            Material m;
            if (litShader != null) {
                m = new Material(litShader);
            } else if (template != null) {
                // HDRP 셰이더가 없으면 손전등 재질을 복사해서 부품 색만 바꾼다
                m = new Material(template);
                // Texture maps and their keywords are removed so only the flat colours set below
                // show on the copied material.
                m.SetTexture("_BaseColorMap", null);
                m.SetTexture("_NormalMap", null);
                m.SetTexture("_MaskMap", null);
                m.SetTexture("_EmissiveColorMap", null);
                m.DisableKeyword("_NORMALMAP");
                m.DisableKeyword("_MASKMAP");
            } else {
                m = new Material(Shader.Find("Standard"));
            }
            if (d == null) return m;
            m.name = "Polaroid_" + d.name;
            // Model colours are linear and .gamma converts them before they are set. Alpha is
            // forced to 1, and both _BaseColor and _Color are set so that either shader family
            // picks up the colour.
            var c = d.baseLinear.gamma;
            c.a = 1f;
            m.SetColor("_BaseColor", c);
            m.SetColor("_Color", c);
            m.SetFloat("_Metallic", d.metallic);
            // Smoothness is the inverse of roughness, e.g. roughness 0.3 gives smoothness 0.7.
            m.SetFloat("_Smoothness", 1f - d.roughness);
            // Emission is turned on only when some emissive channel is above 0.0001, and it is
            // scaled by the configured factor before conversion.
            if (d.emissiveLinear.maxColorComponent > 0.0001f) {
                Color e = d.emissiveLinear * Cfg.EmissionScale.Value;
                m.SetColor("_EmissiveColor", e.gamma);
                m.EnableKeyword("_EMISSION");
            }
            return m;
        }

        // 인스턴스화한 모델에 재질을 이름별로 다시 붙인다
        public static void ApplyMaterials(Transform root) {
            // Only meshes listed in GlbModel.MeshMaterialNames are changed; the material array
            // keeps the order of the listed names.
            foreach (var mf in root.GetComponentsInChildren<MeshFilter>(true)) {
                if (mf.sharedMesh == null) continue;
                string[] names;
                if (!GlbModel.MeshMaterialNames.TryGetValue(mf.sharedMesh, out names)) continue;
                var mr = mf.GetComponent<MeshRenderer>();
                if (mr == null) continue;
                var m = new Material[names.Length];
                for (int i = 0; i < names.Length; i++) m[i] = Get(names[i]);
                mr.sharedMaterials = m;
            }
        }

        // 셔터 소리와 사진이 나오는 모터 소리를 합성해서 만든다
        static AudioClip MakeShutterClip() {
            // The clip spans 1.75 s: a noise click at 0, a 2200 Hz blip from 10 ms, a second click
            // from 65 ms, and from 0.45 s a 1.2 s motor hum of 96 and 193 Hz sawtooth waves
            // wobbled at 14 Hz.
            float len = 1.75f;
            int n = (int)(44100 * len);
            var d = new float[n];
            var rnd = new System.Random(7);
            for (int i = 0; i < n; i++) {
                float t = i / 44100f;
                float v = 0f;
                if (t < 0.05f) v += (float)(rnd.NextDouble() * 2 - 1) * Mathf.Exp(-t / 0.006f) * 0.9f;
                float mt = t - 0.065f;
                if (mt > 0f && mt < 0.050f) v += (float)(rnd.NextDouble() * 2 - 1) * Mathf.Exp(-mt / 0.008f) * 0.55f;
                float bt = t - 0.010f;
                if (bt > 0f && bt < 0.040f) v += Mathf.Sin(6.2831855f * 2200f * bt) * Mathf.Exp(-bt / 0.010f) * 0.25f;
                float st = t - 0.450f;
                if (st > 0f && st < 1.200f) {
                    // The envelope ramps up over 60 ms and down over the last 150 ms; e.g. st =
                    // 1.125 gives 1 × (0.075 / 0.15) = 0.5.
                    float e = Mathf.Clamp01(st / 0.060f) * Mathf.Clamp01((1.200f - st) / 0.150f);
                    float phr = (st * 96f) % 1f, phr2 = (st * 193f) % 1f;
                    float saw = 2f * phr - 1f, saw2 = 2f * phr2 - 1f;
                    float warm = 0.75f + 0.25f * Mathf.Sin(6.2831855f * 14f * st);
                    v += (saw * 0.18f + saw2 * 0.08f
                          + (float)(rnd.NextDouble() * 2 - 1) * 0.05f) * e * warm;
                }
                // The summed layers are clamped to ±1 and then scaled by 0.8, so no sample goes
                // past 0.8.
                d[i] = Mathf.Clamp(v, -1f, 1f) * 0.8f;
            }
            var clip = AudioClip.Create("PolaroidShutter", n, 1, 44100, false);
            clip.SetData(d, 0);
            return clip;
        }

        public static Sprite LoadIcon(string path) {
            if (!File.Exists(path)) return null;
            var tex = new Texture2D(2, 2, TextureFormat.RGBA32, false);
            // LoadImage replaces the 2×2 placeholder with the decoded size; if decoding fails,
            // this returns null instead of a sprite.
            if (!ImageConversion.LoadImage(tex, File.ReadAllBytes(path))) return null;
            return Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
        }
    }
}
