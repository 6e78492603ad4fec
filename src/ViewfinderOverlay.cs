using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PolaroidCompany {
    // 눈에 댄 카메라의 뷰파인더 (어두운 테두리, 모서리 표시, 배율, 찰칵 섬광)
    internal class ViewfinderOverlay : MonoBehaviour {
        /// <summary>
        /// The one overlay, created on first use and kept across scene loads.
        /// </summary>
        static ViewfinderOverlay inst;

        // The photo is the centre square of the view, the full screen height. The window is a
        // little inside it, as a real viewfinder shows a bit less than the print gets.
        const float Half = 520f;

        CanvasGroup group;
        Image flash;
        TextMeshProUGUI zoom;
        float flashAt = -99f;

        public static ViewfinderOverlay Get() {
            if (inst != null) return inst;
            var go = new GameObject("PolaroidViewfinder");
            DontDestroyOnLoad(go);
            inst = go.AddComponent<ViewfinderOverlay>();
            inst.Build();
            inst.Set(0f);
            return inst;
        }

        // 불투명도 a 로 보이기 (0 이면 숨김)
        public void Set(float a) {
            group.alpha = a;
            // An inactive overlay costs nothing while the camera is lowered.
            gameObject.SetActive(a > 0f);
        }

        public void SetZoom(float m) {
            // Invariant culture keeps "x2.0" from turning into "x2,0" on some systems.
            zoom.text = Lang.Get("vf_zoom", m.ToString("0.0", CultureInfo.InvariantCulture));
        }

        // 찰칵 순간 화면 전체가 하얗게 번쩍
        public void Flash() {
            flashAt = Time.unscaledTime;
            flash.color = Color.white;
        }

        public static void HideNow() {
            if (inst == null) return;
            inst.Set(0f);
        }

        void Build() {
            var canvas = gameObject.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // Below the photo viewer (55), which never opens while aiming anyway.
            canvas.sortingOrder = 50;
            var scaler = gameObject.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920, 1080);
            // Scaling by height keeps the window matched to the captured square, which is always
            // the full screen height.
            scaler.matchWidthOrHeight = 1f;

            group = gameObject.AddComponent<CanvasGroup>();
            group.alpha = 0f;
            // The viewfinder never catches clicks; the camera reads the mouse itself.
            group.blocksRaycasts = false;
            group.interactable = false;

            // 어두운 테두리: 창 밖 네 변 (화면 비율이 달라도 가장자리까지 덮도록 늘인다)
            var dark = new Color(0f, 0f, 0f, 0.82f);
            PhotoPaint.Img(Stretch("Left", new Vector2(0f, 0f), new Vector2(0.5f, 1f), Vector2.zero, new Vector2(-Half, 0f)), dark);
            PhotoPaint.Img(Stretch("Right", new Vector2(0.5f, 0f), new Vector2(1f, 1f), new Vector2(Half, 0f), Vector2.zero), dark);
            PhotoPaint.Img(Stretch("Top", new Vector2(0.5f, 0.5f), new Vector2(0.5f, 1f), new Vector2(-Half, Half), new Vector2(Half, 0f)), dark);
            PhotoPaint.Img(Stretch("Bottom", new Vector2(0.5f, 0f), new Vector2(0.5f, 0.5f), new Vector2(-Half, 0f), new Vector2(Half, -Half)), dark);

            // 모서리 표시와 가운데 십자
            var mark = new Color(1f, 1f, 1f, 0.8f);
            const float c = Half - 40f, len = 60f, th = 3f;
            for (int sx = -1; sx <= 1; sx += 2)
                for (int sy = -1; sy <= 1; sy += 2) {
                    // Each corner is an L: one bar along x and one along y, meeting at the corner.
                    PhotoPaint.Img(PhotoPaint.Rect("Corner", transform, new Vector2(sx * (c - len / 2f), sy * c), new Vector2(len, th)), mark);
                    PhotoPaint.Img(PhotoPaint.Rect("Corner", transform, new Vector2(sx * c, sy * (c - len / 2f)), new Vector2(th, len)), mark);
                }
            PhotoPaint.Img(PhotoPaint.Rect("CrossH", transform, Vector2.zero, new Vector2(36f, 2f)), mark);
            PhotoPaint.Img(PhotoPaint.Rect("CrossV", transform, Vector2.zero, new Vector2(2f, 36f)), mark);

            var root = (RectTransform)transform;
            zoom = PhotoPaint.Label(root, Lang.Get("vf_zoom", "1.0"), new Vector2(c - 90f, c - 40f), 30f, mark, 200f);
            PhotoPaint.Label(root, Lang.Get("vf_hint"), new Vector2(0f, -c + 10f), 22f, new Color(1f, 1f, 1f, 0.7f), 900f);

            // The flash sits on top of everything and starts clear.
            var frt = Stretch("Flash", Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
            flash = PhotoPaint.Img(frt, new Color(1f, 1f, 1f, 0f));
        }

        void Update() {
            // Unscaled time, like the photo viewer, so the fade runs whatever the time scale.
            float k = Mathf.Clamp01((Time.unscaledTime - flashAt) / 0.18f);
            flash.color = new Color(1f, 1f, 1f, 1f - k);
        }

        RectTransform Stretch(string name, Vector2 min, Vector2 max, Vector2 offMin, Vector2 offMax) {
            var rt = PhotoPaint.Rect(name, transform, Vector2.zero, Vector2.zero);
            rt.anchorMin = min;
            rt.anchorMax = max;
            rt.offsetMin = offMin;
            rt.offsetMax = offMax;
            return rt;
        }
    }
}
