using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace PolaroidCompany
{
    /// <summary>
    /// End 키 자세 편집기 — 네 가지 자세(1인칭/3인칭, 들기/눈에 대기)와 카메라 크기를 마우스로 맞춘다.
    /// 바꾼 값은 곧바로 Pose.V/F에 들어가 들고 있는 카메라가 같은 프레임에 움직이고,
    /// 닫을 때 설정 파일에 저장된다.
    /// </summary>
    internal class PoseEditor : MonoBehaviour
    {
        static PoseEditor inst;

        public static bool IsOpen => inst != null && inst.open;
        /// <summary>
        /// 편집하는 동안 뷰파인더를 숨겨 눈에 댄 카메라가 보이게 한다 (카메라가 읽는다).
        /// </summary>
        public static bool HideViewfinder;

        static readonly Color Accent = new Color(0.93f, 0.4f, 0.36f);
        static readonly Color BtnBg = new Color(0.2f, 0.19f, 0.23f);

        bool open;
        int poseIdx, valueIdx, axis;

        GameObject canvasGo;
        TextMeshProUGUI nameText, vfText;
        readonly TextMeshProUGUI[] axisText = new TextMeshProUGUI[3];
        readonly RectTransform[] axisRows = new RectTransform[3];
        readonly List<RectTransform> floatRows = new List<RectTransform>();
        readonly List<(RectTransform rt, Action act, Image img, Func<bool> sel)> buttons = new List<(RectTransform, Action, Image, Func<bool>)>();

        // 값 목록의 줄 번호: 벡터 다음에 실수(3인칭만), 맨 끝이 카메라 크기
        static int SizeRow => Pose.VecNames.Length + Pose.FloatNames.Length;

        public static void Create()
        {
            if (inst != null) return;
            var go = new GameObject("PolaroidPoseEditor");
            UnityEngine.Object.DontDestroyOnLoad(go);
            // This object stays active so Update can see the End key; only the canvas child is
            // shown and hidden.
            inst = go.AddComponent<PoseEditor>();
        }

        static PolaroidCameraItem HeldCamera()
        {
            var gm = GameNetworkManager.Instance;
            var p = gm != null ? gm.localPlayerController : null;
            return p != null ? p.currentlyHeldObjectServer as PolaroidCameraItem : null;
        }

        void Open()
        {
            PhotoPaint.Cancel();
            // Built on first open, like PhotoPaint, so the HUD's font exists by then.
            if (canvasGo == null) Build();
            open = true;
            canvasGo.SetActive(true);
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            Aim();
            Refresh();
            Plugin.Log.LogInfo("[자세 편집기] 열기");
        }

        void Close()
        {
            open = false;
            canvasGo.SetActive(false);
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
            var cam = HeldCamera();
            if (cam != null) cam.EditorAim(false);
            // SaveOnConfigSet is off, so the values reach the player's file only here.
            Plugin.Instance.Config.Save();
            Plugin.Log.LogInfo("[자세 편집기] 닫기 (설정 저장)");
        }

        // 고른 자세가 눈에 대는 자세면 카메라를 눈에 대고, 아니면 내린다
        void Aim()
        {
            var cam = HeldCamera();
            if (cam != null) cam.EditorAim(Pose.All[poseIdx].Eye);
        }

        void Update()
        {
            var kb = Keyboard.current;
            if (kb != null && kb.endKey.wasPressedThisFrame)
            {
                if (open) Close(); else Open();
                return;
            }
            if (!open) return;
            // 다른 곳에서 포인터를 다시 잠가도 여는 동안은 풀어 둔다.
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;

            var mouse = Mouse.current;
            if (mouse == null) return;
            if (mouse.leftButton.wasPressedThisFrame)
            {
                Vector2 sp = mouse.position.ReadValue();
                foreach (var b in buttons)
                {
                    // Hidden rows (floats of first-person poses, Y/Z of a single value) take no
                    // clicks. Buttons are tested in build order and the first hit wins.
                    if (b.rt.gameObject.activeInHierarchy && RectTransformUtility.RectangleContainsScreenPoint(b.rt, sp, null))
                    { b.act(); Refresh(); break; }
                }
            }
            float scroll = mouse.scroll.ReadValue().y;
            // One wheel step per frame moves the picked axis by one step, whatever the wheel's
            // scale.
            if (Mathf.Abs(scroll) > 0.01f) { Change(axis, scroll > 0 ? 1 : -1); Refresh(); }
        }

        float Step()
        {
            if (valueIdx == SizeRow) return 0.01f;
            if (valueIdx >= Pose.VecNames.Length) return 0.5f;
            switch (Pose.VecKinds[valueIdx])
            {
                case Pose.Kind.Pos: return 0.005f;
                case Pose.Kind.Grip: return 0.003f;
                case Pose.Kind.Rot: return 1f;
                default: return 0.05f;
            }
        }

        void Change(int ax, int dir)
        {
            axis = ax;
            float d = dir * Step();
            var p = Pose.All[poseIdx];
            if (valueIdx == SizeRow)
            {
                // The camera clamps its size to 0.3–5, so the editor stays in the same range.
                Cfg.ModelScale.Value = Mathf.Clamp(Cfg.ModelScale.Value + d, 0.3f, 5f);
                return;
            }
            if (valueIdx >= Pose.VecNames.Length) p.F[valueIdx - Pose.VecNames.Length] += d;
            else
            {
                var v = p.V[valueIdx];
                v[ax] += d;
                p.V[valueIdx] = v;
            }
            p.Store();
        }

        void PickPose(int i)
        {
            poseIdx = i;
            // Lean and head tilt exist only for third-person poses.
            if (!Pose.All[i].ThirdPerson && valueIdx >= Pose.VecNames.Length && valueIdx != SizeRow) valueIdx = 0;
            Aim();
        }

        void PickValue(int i)
        {
            valueIdx = i;
            if (i >= Pose.VecNames.Length) axis = 0;
        }

        void ResetPose()
        {
            var p = Pose.All[poseIdx];
            p.ResetDefaults();
            Plugin.Log.LogInfo("[자세 편집기] 기본값으로 되돌림: " + p.Title);
        }

        static void ListAll()
        {
            var sb = new StringBuilder();
            foreach (var p in Pose.All) p.Describe(sb);
            Plugin.Log.LogInfo("[자세 편집기] 현재 값\n" + sb);
        }

        void ToggleViewfinder()
        {
            HideViewfinder = !HideViewfinder;
            Plugin.Log.LogInfo("[자세 편집기] 뷰파인더 " + (HideViewfinder ? "숨김" : "보임"));
        }

        string ValueName()
        {
            if (valueIdx == SizeRow) return Lang.Get("pe_size");
            if (valueIdx >= Pose.VecNames.Length) return Pose.FloatNames[valueIdx - Pose.VecNames.Length];
            return Pose.VecNames[valueIdx];
        }

        void Refresh()
        {
            foreach (var b in buttons)
                if (b.img != null && b.sel != null) b.img.color = b.sel() ? Accent : BtnBg;
            var p = Pose.All[poseIdx];
            foreach (var r in floatRows) r.gameObject.SetActive(p.ThirdPerson);
            nameText.text = p.Title + " · " + ValueName();

            bool vec = valueIdx < Pose.VecNames.Length;
            for (int i = 0; i < 3; i++) axisRows[i].gameObject.SetActive(vec || i == 0);
            if (vec)
            {
                string f = Pose.VecKinds[valueIdx] == Pose.Kind.Rot ? "0.0" : "0.000";
                Vector3 v = p.V[valueIdx];
                for (int i = 0; i < 3; i++) axisText[i].text = "XYZ"[i] + "  " + v[i].ToString(f, CultureInfo.InvariantCulture);
            }
            else if (valueIdx == SizeRow) axisText[0].text = Cfg.ModelScale.Value.ToString("0.00", CultureInfo.InvariantCulture);
            else axisText[0].text = p.F[valueIdx - Pose.VecNames.Length].ToString("0.0", CultureInfo.InvariantCulture);

            vfText.text = Lang.Get(HideViewfinder ? "pe_vf_hidden" : "pe_vf_shown");
        }

        // ---------- 화면 만들기 ----------

        void Build()
        {
            canvasGo = new GameObject("Canvas", typeof(RectTransform));
            canvasGo.transform.SetParent(transform, false);
            var canvas = canvasGo.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = 75;
            var scaler = canvasGo.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920, 1080);
            scaler.matchWidthOrHeight = 1f;

            // 가운데의 카메라가 보이게 패널은 왼쪽에 둔다
            var panel = PhotoPaint.Rect("Panel", canvasGo.transform, new Vector2(-640, 0), new Vector2(560, 1020));
            PhotoPaint.Img(panel, new Color(0.1f, 0.095f, 0.12f, 0.9f));
            PhotoPaint.Label(panel, Lang.Get("pe_title"), new Vector2(0, 470), 30, Color.white, 520);
            PhotoPaint.Label(panel, Lang.Get("pe_hint"), new Vector2(0, 436), 16, new Color(1, 1, 1, 0.55f), 520);

            for (int i = 0; i < Pose.All.Length; i++)
            {
                int idx = i;
                float x = -132 + (i % 2) * 264, y = 392 - (i / 2) * 48;
                Button(panel, Pose.All[i].Title, new Vector2(x, y), new Vector2(256, 42), () => PickPose(idx), () => poseIdx == idx);
            }

            // 값 목록 — 클릭해서 고른다
            for (int i = 0; i <= SizeRow; i++)
            {
                int idx = i;
                string name = i < Pose.VecNames.Length ? Pose.VecNames[i]
                    : i < SizeRow ? Pose.FloatNames[i - Pose.VecNames.Length] : Lang.Get("pe_size");
                var rt = Button(panel, name, new Vector2(0, 318 - i * 38), new Vector2(520, 34), () => PickValue(idx), () => valueIdx == idx, 18).rt;
                if (i >= Pose.VecNames.Length && i < SizeRow) floatRows.Add(rt);
            }

            nameText = PhotoPaint.Label(panel, "", new Vector2(0, -200), 20, Accent, 520);
            for (int i = 0; i < 3; i++)
            {
                int ax = i;
                float y = -248 - i * 50;
                axisRows[i] = PhotoPaint.Rect("Axis", panel, new Vector2(0, y), new Vector2(520, 44));
                Button(axisRows[i], "-", new Vector2(-200, 0), new Vector2(100, 44), () => Change(ax, -1));
                axisText[i] = Button(axisRows[i], "", Vector2.zero, new Vector2(280, 44), () => axis = ax, () => axis == ax).text;
                Button(axisRows[i], "+", new Vector2(200, 0), new Vector2(100, 44), () => Change(ax, 1));
            }

            Button(panel, Lang.Get("pe_reset"), new Vector2(-132, -410), new Vector2(256, 44), ResetPose);
            Button(panel, Lang.Get("pe_list"), new Vector2(132, -410), new Vector2(256, 44), ListAll);
            vfText = Button(panel, "", new Vector2(-132, -464), new Vector2(256, 44), ToggleViewfinder, () => HideViewfinder).text;

            canvasGo.SetActive(false);
        }

        (RectTransform rt, TextMeshProUGUI text) Button(RectTransform parent, string text, Vector2 pos, Vector2 size, Action act, Func<bool> sel = null, float fontSize = 21)
        {
            var rt = PhotoPaint.Rect("Btn", parent, pos, size);
            var img = PhotoPaint.Img(rt, BtnBg);
            var t = PhotoPaint.Label(rt, text, Vector2.zero, fontSize, Color.white, size.x);
            buttons.Add((rt, act, img, sel));
            return (rt, t);
        }
    }
}
