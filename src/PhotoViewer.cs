/*
 * Shows a texture full-screen on a slightly tilted card over a dimmed backdrop, with a fade and
 * scale in and out. One viewer is made the first time Open is called and kept across scene loads
 * in a static instance. Open and Close only set the open flag and a start time. Update works out
 * alpha, scale and rotation from the unscaled time since that moment. Once a close has fully
 * faded, Update deactivates the object, and the next Open turns it on again.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PolaroidCompany {
    // 사진을 크게 보여주는 화면 효과(서서히 나타남)
    internal class PhotoViewer : MonoBehaviour {
        /// <summary>
        /// Made lazily by Get; Close and SetTexture do nothing while this is null, so neither of
        /// them ever creates the viewer.
        /// </summary>
        static PhotoViewer inst;

        CanvasGroup group;
        RectTransform card;
        RawImage image;
        TextMeshProUGUI hint;

        float openAt;
        bool open;

        /// <summary>
        /// Returns the existing viewer, or builds it once; DontDestroyOnLoad keeps the object and
        /// its UI alive through scene changes.
        /// </summary>
        static PhotoViewer Get() {
            if (inst != null) return inst;
            var go = new GameObject("PolaroidPhotoViewer");
            DontDestroyOnLoad(go);
            inst = go.AddComponent<PhotoViewer>();
            inst.Build();
            return inst;
        }

        // 사진 보기 열기 (canPaint = 칠하기 키 안내를 함께 띄움)
        public static void Open(Texture tex, bool canPaint) {
            var v = Get();
            v.image.texture = tex;
            v.image.color = Color.white;
            // The hint always ends with the close text; with canPaint, the paint text (holding the
            // configured key in upper case) comes first, then six spaces.
            v.hint.text = (canPaint ? Lang.Get("pv_paint",
                              Cfg.PaintKey.Value.ToUpper()) + "      " : "") + Lang.Get("pv_close");
            v.open = true;
            // Resetting the start time restarts the 0.18 s curve from zero, so opening during a
            // fade-out starts again from alpha 0 and fades in.
            v.openAt = Time.unscaledTime;
            v.gameObject.SetActive(true);
        }

        public static void Close() {
            if (inst == null) return;
            inst.open = false;
            // Only state changes here; Update plays the fade-out from full alpha and deactivates
            // the object when it ends.
            inst.openAt = Time.unscaledTime;
        }

        // 보여 주는 그림을 바꾼다
        public static void SetTexture(Texture t) {
            if (inst != null && inst.image != null) inst.image.texture = t;
        }

        /// <summary>
        /// Builds the overlay once: a screen-space canvas at sorting order 55, a full-screen dim
        /// layer, the card with an offset shadow behind the picture, and the hint text below.
        /// </summary>
        void Build() {
            var canvas = gameObject.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = 55;
            var scaler = gameObject.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920, 1080);
            // A match value of 1 scales by screen height alone, so the card keeps the same share
            // of the screen height at any aspect ratio.
            scaler.matchWidthOrHeight = 1f;

            group = gameObject.AddComponent<CanvasGroup>();
            group.alpha = 0f;
            // With raycasts off on the group and on every graphic, the overlay never takes clicks
            // away from the game.
            group.blocksRaycasts = false;
            group.interactable = false;

            var dim = Rect("Dim", transform, Vector2.zero, Vector2.zero);
            dim.anchorMin = Vector2.zero;
            dim.anchorMax = Vector2.one;
            dim.offsetMin = dim.offsetMax = Vector2.zero;
            Img(dim, new Color(0f, 0f, 0f, 0.6f));

            // 가운데의 사진
            card = Rect("Card", transform, new Vector2(0f, 20f), new Vector2(674.3925f, 820f));
            Img(Rect("Shadow", card, new Vector2(10f, -12f), new Vector2(674.3925f, 820f)),
                new Color(0f, 0f, 0f, 0.35f));
            var pic = Rect("Picture", card, Vector2.zero, new Vector2(674.3925f, 820f));
            image = pic.gameObject.AddComponent<RawImage>();
            image.raycastTarget = false;

            var hrt = Rect("Hint", transform, new Vector2(0f, -420f), new Vector2(900f, 50f));
            hint = hrt.gameObject.AddComponent<TextMeshProUGUI>();
            var hud = HUDManager.Instance;
            // Uses the HUD chat font when the HUD is present; otherwise the text keeps its default
            // font.
            if (hud != null && hud.chatText != null) hint.font = hud.chatText.font;
            hint.fontSize = 24f;
            hint.alignment = TextAlignmentOptions.Center;
            hint.color = new Color(1f, 1f, 1f, 0.75f);
            hint.raycastTarget = false;
            hint.text = Lang.Get("pv_close");
        }

        void Update() {
            float dur = 0.18f;
            // k runs from 0 to 1 over 0.18 s of unscaled time, so the fade still plays when the
            // time scale is 0. e is the smoothstep of k, e.g. k = 0.25 gives 0.0625 × 2.5 =
            // 0.15625.
            float k = Mathf.Clamp01((Time.unscaledTime - openAt) / dur);
            float e = k * k * (3f - 2f * k);
            float a = open ? e : 1f - e;
            group.alpha = a;
            // Scale grows from 0.85 to 1 only while opening and stays at 1 while closing; rotation
            // follows alpha from -4 to -1.5 degrees both ways.
            card.localScale = Vector3.one * Mathf.Lerp(0.85f, 1f, open ? e : 1f);
            card.localRotation = Quaternion.Euler(0f, 0f, Mathf.Lerp(-4f, -1.5f, a));
            // Alpha is already 0 here, so turning off the object just stops Update until the next
            // Open.
            if (!open && k >= 1f) gameObject.SetActive(false);
        }

        /// <summary>
        /// Anchor and pivot sit at the parent's centre, so pos is an offset from that centre and
        /// size is in reference pixels.
        /// </summary>
        static RectTransform Rect(string name, Transform parent, Vector2 pos, Vector2 size) {
            var go = new GameObject(name, typeof(RectTransform));
            var rt = (RectTransform)go.transform;
            rt.SetParent(parent, false);
            rt.pivot = rt.anchorMax = rt.anchorMin = new Vector2(0.5f, 0.5f);
            rt.anchoredPosition = pos;
            rt.sizeDelta = size;
            return rt;
        }

        static void Img(RectTransform rt, Color c) {
            var i = rt.gameObject.AddComponent<Image>();
            i.color = c;
            i.raycastTarget = false;
        }
    }
}
