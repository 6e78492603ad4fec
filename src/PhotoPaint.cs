/*
 * Runs a full-screen photo decorating editor. A static entry point lazily builds one persistent UI
 * object and opens it with a base photo, an existing ink overlay and a sticker list. When the user
 * finishes, it hands back a PNG of the overlay plus the encoded sticker layout. Pen and eraser
 * edit only the overlay array; a display array is recomposited per pixel from base and overlay and
 * uploaded to the texture at most once per frame through a dirty flag. Stickers stay as data and
 * are shown as separate RawImage views over the card. Update polls keyboard and mouse directly and
 * hit-tests its own button list, while game input maps stay disabled until close re-enables
 * exactly the ones it turned off.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using GameNetcodeStuff;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace PolaroidCompany
{
    /// <summary>
    /// 꾸미기 화면 — 좌우 반반.
    /// 왼쪽: 커다란 폴라로이드 카드 (사진 + 도장 찍기 + 자유롭게 그리기)
    /// 오른쪽: 도구 패널 (펜·지우개·도장 / 색 / 굵기 / 도장 종류 / 실행취소 / 완료)
    /// 펜/지우개는 비파괴 — 사진과 "얹혀 있는 레이어"를 따로 다룬다.
    /// </summary>
    internal class PhotoPaint : MonoBehaviour
    {
        /// <summary>
        /// The single instance behind every static call; it is created on the first Begin, survives
        /// scene loads and is reused by later opens.
        /// </summary>
        static PhotoPaint inst;

        /// <summary>
        /// False before the first Begin and after any Close.
        /// </summary>
        public static bool IsOpen => inst != null && inst.open;

        /// <summary>
        /// Indexed by colorIdx; Build lays these out five per row, so ten entries give two rows of
        /// swatches.
        /// </summary>
        static readonly Color32[] Palette = { // 검정·흰색 / 빨강·주황·노랑 / 초록 / 하늘·파랑·보라 / 분홍
            new Color32(30,30,34,255), new Color32(255,255,255,255),
            new Color32(235,64,64,255), new Color32(255,150,40,255), new Color32(255,214,60,255),
            new Color32(80,196,100,255), new Color32(90,190,240,255), new Color32(60,100,220,255), new Color32(160,100,220,255), new Color32(255,140,190,255),
        };
        /// <summary>
        /// Brush radii in card pixels, not diameters; the eraser adds 4 on top of these in both
        /// Stamp and UpdateCursor.
        /// </summary>
        static readonly int[] Sizes = { 3, 7, 14 };
        /// <summary>
        /// Rebuilt on each access so it follows the current Lang strings; its order must match
        /// Sizes.
        /// </summary>
        static string[] SizeNames => new[] { Lang.Get("pp_thin"), Lang.Get("pp_mid"), Lang.Get("pp_thick") };
        /// <summary>
        /// Accent tints highlighted buttons and section labels; BtnBg tints buttons whose selector
        /// is false.
        /// </summary>
        static readonly Color Accent = new Color(0.93f, 0.4f, 0.36f);
        static readonly Color BtnBg = new Color(0.2f, 0.19f, 0.23f);

        enum Mode { Pen, Eraser, Sticker }

        /// <summary>
        /// Gates Update, LateUpdate and the cursor coroutine.
        /// </summary>
        bool open;
        /// <summary>
        /// Cleared in Close, so the callback fires at most once per Open.
        /// </summary>
        Action<byte[], string> onDone;
        /// <summary>
        /// Held by reference from the caller; the code here only reads it.
        /// </summary>
        Color32[] basePx;      // 원본 사진 — 손대지 않는다
        Color32[] overlay;     // 사진 위에 "얹히는" 레이어 (펜·지우개 흔적)
        /// <summary>
        /// Stamp patches it per touched pixel, Open and Undo rebuild it fully, and ClearAll copies
        /// basePx into it.
        /// </summary>
        Color32[] disp;        // 보여줄 것 = base ⊕ overlay (매번 다시 만든다)
        Texture2D tex;
        bool dirty;            // 그린 직후 한 번만 GPU로 보낸다 — 매 프레임 보내면 느려진다
        /// <summary>
        /// List order is draw order: later entries are drawn on top, and HitSticker scans from the
        /// end so the topmost sticker wins.
        /// </summary>
        List<Sticker> stickers = new List<Sticker>();

        /// <summary>
        /// Defaults select the third palette entry and the middle size (radius 7).
        /// </summary>
        int colorIdx = 2, sizeIdx = 1;
        int pendingSticker = -1;   // 붙일 도장 (-1이면 도장 모드에서 기존 도장을 만진다)
        int selected = -1;         // 손잡이를 보여 주는 도장
        Mode mode = Mode.Pen;

        /// <summary>
        /// Set on a card press and cleared in Update as soon as the left button is no longer held.
        /// </summary>
        bool drawing, dragging;
        /// <summary>
        /// lastPx is the previous stroke point in card pixels, so Line can join frames; dragOffset
        /// is the sticker centre minus the grab point.
        /// </summary>
        Vector2 lastPx, dragOffset;
        /// <summary>
        /// Each entry pairs a clone of the overlay with a copy of the sticker list, taken before an
        /// edit.
        /// </summary>
        readonly List<(Color32[], List<Sticker>)> undo = new List<(Color32[], List<Sticker>)>();
        /// <summary>
        /// A view pool that grows but is never shrunk; surplus views are deactivated.
        /// </summary>
        readonly List<RawImage> stickerViews = new List<RawImage>();
        /// <summary>
        /// rt is the click area, act runs on click, img is the background that Refresh tints, and
        /// sel decides the tint; a null sel leaves the button at its initial colour.
        /// </summary>
        readonly List<(RectTransform rt, Action act, Image img, Func<bool> sel)> buttons = new List<(RectTransform, Action, Image, Func<bool>)>();

        /// <summary>
        /// root is the canvas rect; the cursor dot and brush ring are positioned in its local
        /// space.
        /// </summary>
        RectTransform root, cardRt, stickerLayer, cursorRt, ringRt, selRt;
        Image ringImg;
        RawImage cardImg;
        TextMeshProUGUI hintText;
        /// <summary>
        /// Static, so they are built once and shared.
        /// </summary>
        static Sprite dotSprite, ringSprite;

        /// <summary>
        /// done(png, 도장배치) — png가 비어 있으면 펜/지우개를 쓰지 않은 것이다.
        /// </summary>
        public static void Begin(Color32[] basePixels, Color32[] overlayPixels, List<Sticker> st, Action<byte[], string> done)
        {
            // First use builds the whole UI once; later calls skip straight to Open.
            if (inst == null)
            {
                var go = new GameObject("PolaroidPhotoPaint");
                UnityEngine.Object.DontDestroyOnLoad(go);
                inst = go.AddComponent<PhotoPaint>();
                inst.Build();
            }
            // Every Begin goes through Open, which resets mode, selection and undo history.
            inst.Open(basePixels, overlayPixels, st, done);
        }
        public static void Cancel() { if (inst != null && inst.open) inst.Close(false); }

        /// <summary>
        /// Null when the network manager does not exist yet.
        /// </summary>
        PlayerControllerB Local => GameNetworkManager.Instance != null ? GameNetworkManager.Instance.localPlayerController : null;

        void Open(Color32[] basePixels, Color32[] overlayPixels, List<Sticker> st, Action<byte[], string> done)
        {
            onDone = done;
            basePx = basePixels;
            // The overlay is cloned so strokes never write into the caller's array; a null or
            // wrong-length overlay is replaced by a fully transparent one.
            overlay = overlayPixels != null && overlayPixels.Length == basePx.Length
                ? (Color32[])overlayPixels.Clone() : new Color32[basePx.Length];
            disp = new Color32[basePx.Length];
            // Pixels with zero overlay alpha show the base directly instead of going through
            // PhotoCompose.Over.
            for (int i = 0; i < disp.Length; i++)
                disp[i] = overlay[i].a == 0 ? basePx[i] : PhotoCompose.Over(basePx[i], overlay[i]);
            // A copy of the list, so adding or removing stickers leaves the caller's list
            // unchanged.
            stickers = st != null ? new List<Sticker>(st) : new List<Sticker>();
            if (tex == null)
            {
                // Created once at 528×642, the same size Stamp, ToCard and Close use; SetPixels32
                // below expects disp to hold exactly 528×642 pixels, so basePixels must be that
                // long.
                tex = new Texture2D(528, 642, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp };
            }
            tex.SetPixels32(disp);
            tex.Apply();
            cardImg.texture = tex;

            // Dropping old history keeps Undo from returning to a previous session's state.
            undo.Clear();
            mode = Mode.Pen;
            pendingSticker = -1;
            selected = -1;
            drawing = dragging = false;
            RebuildStickerViews();
            Refresh();
            open = true;
            // The object must be active before StartCoroutine, because Unity cannot start a
            // coroutine on an inactive object.
            gameObject.SetActive(true);
            LockGameInput(true);
            StartCoroutine(KeepArrowHidden());
        }

        /// <summary>
        /// 포인터 락을 풀어 두면 화살표가 다시 생길 수 있다.
        /// 그래서 화면이 다시 그려진 직후(WaitForEndOfFrame)마다 숨긴다.
        /// </summary>
        IEnumerator KeepArrowHidden()
        {
            // One yield instruction is reused each frame; the loop also stops when Close
            // deactivates the object, which halts its coroutines.
            var eof = new WaitForEndOfFrame();
            while (open) { yield return eof; if (open) Cursor.visible = false; }
        }

        // 다른 곳에서 화살표를 한 번 돌려놓아도, 다음 Update 뒤에 다시 숨긴다.
        void LateUpdate() { if (open) Cursor.visible = false; }

        // 꾸미는 동안 시점이 돌지 않게 플레이어 입력을 잠근다
        // (마우스를 움직이면 화면이 같이 돌아가서, 펜을 쓰기 어렵다).
        readonly List<InputActionMap> disabledMaps = new List<InputActionMap>();

        /// <summary>
        /// true disables game input and frees the pointer; false re-enables what the previous true
        /// call disabled and locks the pointer again.
        /// </summary>
        void LockGameInput(bool lockIt)
        {
            if (lockIt)
            {
                // Starts a fresh record so only maps disabled in this call are restored later.
                disabledMaps.Clear();
                // 설정에서 쓰는 PlayerInput의 현재 키 설정 맵(시점·이동 포함)을 끈다
                try
                {
                    // Each source has its own try, so failing on one still lets the other be
                    // disabled.
                    PlayerInput pi = IngamePlayerSettings.Instance != null ? IngamePlayerSettings.Instance.playerInput : null;
                    if (pi != null && pi.actions != null) DisableAll(pi.actions);
                }
                catch (Exception e) { Plugin.Log.LogWarning("입력 잠금 실패(설정 입력): " + e.Message); }
                // 게임의 실제 조작 입력(localPlayerController.playerActions.asset)도 끈다.
                // 게임 입력만 맵 단위로 멈추고 버튼은 그대로 둔다.
                try
                {
                    PlayerControllerB local = Local;
                    // Reads the playerActions field, public or not, then its asset property by
                    // reflection; a null at any step ends with the warning instead of an
                    // exception.
                    FieldInfo f = local != null ? typeof(PlayerControllerB).GetField("playerActions",
                        BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public) : null;
                    object actions = f != null ? f.GetValue(local) : null;
                    PropertyInfo p = actions != null ? actions.GetType().GetProperty("asset") : null;
                    var asset = p != null ? p.GetValue(actions) as InputActionAsset : null;
                    if (asset != null) DisableAll(asset);
                    else Plugin.Log.LogWarning("플레이어 입력을 찾지 못했습니다 (꾸미는 동안 시점이 돌아갈 수 있음)");
                }
                catch (Exception e) { Plugin.Log.LogWarning("입력 잠금 실패(플레이어 입력): " + e.Message); }
                // Unlocked so the pointer can move freely over the card and the panel.
                Cursor.lockState = CursorLockMode.None;
                Cursor.visible = false; // 꾸미는 동안은 화살표를 숨긴다 — 브러시 모양이 곧 커서
                return;
            }
            // 자기가 끈 것만 다시 켠다 — 원래부터 꺼져 있던 맵은 건드리지 않는다
            foreach (var m in disabledMaps)
                try { if (m != null) m.Enable(); } catch { }
            disabledMaps.Clear();
            // On close the pointer is locked and hidden whatever its state was before Open.
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
        }

        /// <summary>
        /// Maps already disabled are skipped, so they are not recorded and the unlock pass leaves
        /// them off.
        /// </summary>
        void DisableAll(InputActionAsset asset)
        {
            foreach (var m in asset.actionMaps)
            {
                if (!m.enabled) continue;
                m.Disable();
                disabledMaps.Add(m);
            }
        }

        /// <summary>
        /// open is cleared first so Update, LateUpdate and the coroutine stop hiding the cursor
        /// before input is restored and the callback runs.
        /// </summary>
        void Close(bool save)
        {
            open = false;
            drawing = dragging = false;
            gameObject.SetActive(false);
            LockGameInput(false);
            if (save && onDone != null)
            {
                // An empty array is the "no ink" signal documented on Begin.
                byte[] png = new byte[0];
                bool anyInk = false;
                // Only nonzero alpha counts, so an overlay erased back to fully transparent also
                // yields an empty PNG.
                for (int i = 0; i < overlay.Length; i++) if (overlay[i].a != 0) { anyInk = true; break; }
                if (anyInk)
                {
                    // A temporary texture holds the overlay alone, without the photo, and is
                    // destroyed right after encoding; the display texture is left as is.
                    var tmp = new Texture2D(528, 642, TextureFormat.RGBA32, false);
                    tmp.SetPixels32(overlay);
                    tmp.Apply();
                    png = tmp.EncodeToPNG();
                    UnityEngine.Object.Destroy(tmp);
                }
                // Stickers are encoded even when the PNG is empty.
                onDone(png, Sticker.Encode(stickers));
            }
            // Also cleared on cancel, so a cancelled session never calls back.
            onDone = null;
        }

        void Update()
        {
            if (!open) return;
            // 꾸미는 동안은 매 프레임 포인터 락을 풀고 화살표를 숨겨 둔다.
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = false;

            var kb = Keyboard.current;
            var mouse = Mouse.current;
            if (kb != null)
            {
                // Escape cancels and Enter saves; both return at once so nothing else runs on a
                // closed editor.
                if (kb.escapeKey.wasPressedThisFrame) { Close(false); return; }
                if (kb.enterKey.wasPressedThisFrame || kb.numpadEnterKey.wasPressedThisFrame) { Close(true); return; }
                if (kb.leftCtrlKey.isPressed || kb.rightCtrlKey.isPressed)
                {
                    // Ctrl+Z undoes one step; Refresh is not called here, only after panel
                    // buttons.
                    if (kb.zKey.wasPressedThisFrame) Undo();
                }
                // These keys act only while a sticker is selected, and each pushes an undo
                // snapshot first.
                if (selected >= 0)
                {
                    // 한 번 누를 때마다 15도씩 돌린다.
                    if (kb.qKey.wasPressedThisFrame) { PushUndo(); Rotate(selected, 15f); }
                    // E turns the other way, by −15 degrees.
                    if (kb.eKey.wasPressedThisFrame) { PushUndo(); Rotate(selected, -15f); }
                    // Delete or Backspace removes the selected sticker.
                    if (kb.deleteKey.wasPressedThisFrame || kb.backspaceKey.wasPressedThisFrame)
                    { PushUndo(); RemoveSticker(selected); }
                }
            }
            if (mouse == null) return;

            Vector2 sp = mouse.position.ReadValue();
            // c is computed even off the card; overCard says whether it lies inside.
            bool overCard = ToCard(sp, out Vector2 c);

            // Buttons are tested in registration order, the first hit wins, and a button hit
            // suppresses the card press; the null camera suits the overlay canvas.
            if (mouse.leftButton.wasPressedThisFrame)
            {
                bool hitButton = false;
                foreach (var b in buttons)
                {
                    if (RectTransformUtility.RectangleContainsScreenPoint(b.rt, sp, null))
                    { b.act(); Refresh(); hitButton = true; break; }
                }
                if (!hitButton && overCard) PressCard(c);
            }
            // Right click deletes the topmost sticker under the pointer in any mode.
            if (mouse.rightButton.wasPressedThisFrame && overCard)
            {
                int hit = HitSticker(c);
                if (hit >= 0) { PushUndo(); RemoveSticker(hit); }
            }
            // Checked before the stroke and drag steps, so nothing continues past the frame the
            // button is released.
            if (!mouse.leftButton.isPressed) { drawing = false; dragging = false; }

            // c may lie outside the card; Stamp clamps its box, so a stroke dragged off the edge
            // is clipped rather than failing.
            if (drawing) { Line(lastPx, c); lastPx = c; }
            if (dragging && selected >= 0)
            {
                var st0 = stickers[selected];
                // Pointer plus grab offset, clamped to the card: grabbing a sticker at (120,90)
                // from (100,100) gives offset (20,−10), and moving to (520,5) puts it at (540→528,
                // −5→0).
                st0.x = Mathf.Clamp(c.x + dragOffset.x, 0f, 528f);
                st0.y = Mathf.Clamp(c.y + dragOffset.y, 0f, 642f);
                stickers[selected] = st0;
            }
            // Each scroll step multiplies or divides the scale by 1.08 within 0.3–3; from 2.9 one
            // step up gives 3.13, clamped to 3. Scaling pushes no undo snapshot.
            float scroll = mouse.scroll.ReadValue().y;
            if (selected >= 0 && Mathf.Abs(scroll) > 0.01f)
            {
                var st = stickers[selected];
                st.scale = Mathf.Clamp(st.scale * (scroll > 0 ? 1.08f : 1f / 1.08f), 0.3f, 3f);
                stickers[selected] = st;
            }

            // The texture is uploaded once per frame however many stamps ran.
            if (dirty)
            {
                tex.SetPixels32(disp);
                tex.Apply();
                dirty = false;
            }
            // Views are repositioned every frame so a dragged sticker follows the pointer.
            UpdateStickerViews();
            UpdateCursor(sp, overCard);
        }

        void PressCard(Vector2 c)
        {
            if (mode == Mode.Sticker)
            {
                // A pending sticker is placed at the press point, selected and dragged with zero
                // offset, so it follows the pointer until release.
                if (pendingSticker >= 0)
                {
                    // 새로 놓는 것도 되돌리기에 담는다.
                    PushUndo();
                    stickers.Add(new Sticker { idx = pendingSticker, x = c.x, y = c.y, scale = 1f, rot = 0f });
                    selected = stickers.Count - 1;
                    pendingSticker = -1;
                    dragging = true;
                    dragOffset = Vector2.zero;
                    RebuildStickerViews();
                    Refresh();
                }
                else
                {
                    // A hit sticker moves to the end of the list to draw on top, so its index
                    // changes and selected takes the new last index.
                    int hit = HitSticker(c);
                    if (hit >= 0)
                    {
                        PushUndo(); // 집기만 해도 되돌리기에 쌓인다
                        // 맨 위로 올려 그리고 잡는다
                        var take = stickers[hit];
                        stickers.RemoveAt(hit);
                        stickers.Add(take);
                        selected = stickers.Count - 1;
                        dragging = true;
                        // Keeps the grab point under the pointer instead of snapping the centre to
                        // it.
                        dragOffset = new Vector2(take.x - c.x, take.y - c.y);
                        RebuildStickerViews();
                    }
                    else selected = -1;
                }
            }
            else
            {
                // One undo snapshot per stroke rather than per stamp; the first stamp at the press
                // point makes a click without movement leave a dot.
                PushUndo();
                drawing = true;
                lastPx = c;
                Stamp(c);
            }
        }

        /// <summary>
        /// A circle test around each centre that ignores rotation, scanning from the top of the
        /// draw order.
        /// </summary>
        int HitSticker(Vector2 c)
        {
            for (int i = stickers.Count - 1; i >= 0; i--)
            {
                var s = stickers[i];
                // The hit radius is half the view size: 55 card pixels at scale 1.
                if (Vector2.Distance(c, new Vector2(s.x, s.y)) < StickerLib.BaseSize * s.scale * 0.5f) return i;
            }
            return -1;
        }
        void Rotate(int i, float deg)
        {
            var s = stickers[i];
            // Keeps the angle in 0–360: 0 − 15 gives 345.
            s.rot = Mathf.Repeat(s.rot + deg, 360f);
            stickers[i] = s;
        }
        void RemoveSticker(int i)
        {
            // Selection is cleared because removal shifts the later indices.
            stickers.RemoveAt(i);
            selected = -1;
            RebuildStickerViews();
        }

        /// <summary>화면 좌표 → 카드 안의 픽셀 좌표(0,0=왼쪽 아래). 카드 밖이면 false.</summary>
        bool ToCard(Vector2 screen, out Vector2 c)
        {
            // Local y grows upward, so v = 0 is the card's bottom edge; a point at the horizontal
            // centre gives u = 0.5 and c.x = 264. Both edges count as inside.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(cardRt, screen, null, out var local);
            var r = cardRt.rect;
            float u = (local.x - r.xMin) / r.width;
            float v = (local.y - r.yMin) / r.height;
            c = new Vector2(u * 528f, v * 642f);
            return u >= 0 && u <= 1 && v >= 0 && v <= 1;
        }

        // ---------- 그리기 ----------

        void Line(Vector2 a, Vector2 b)
        {
            // Stamps are spaced at most 0.4 × radius apart, and at least 1 pixel; radius 7 over 20
            // pixels gives spacing 2.8 and ceil(7.14) = 8 steps.
            float radius = Sizes[sizeIdx];
            float dist = Vector2.Distance(a, b);
            int steps = Mathf.Max(1, Mathf.CeilToInt(dist / Mathf.Max(1f, radius * 0.4f)));
            // Starts at i = 1 because point a was already stamped by the press or the previous
            // frame.
            for (int i = 1; i <= steps; i++) Stamp(Vector2.Lerp(a, b, (float)i / steps));
        }

        void Stamp(Vector2 c)
        {
            int radius = Sizes[sizeIdx] + (mode == Mode.Eraser ? 4 : 0); // 지우개는 조금 크다
            // The box is clamped to the card and padded by a pixel for the soft edge; the overlay
            // index below assumes a row width of 528.
            int minX = Mathf.Max(0, (int)c.x - radius - 1), maxX = Mathf.Min(528 - 1, (int)c.x + radius + 1);
            int minY = Mathf.Max(0, (int)c.y - radius - 1), maxY = Mathf.Min(642 - 1, (int)c.y + radius + 1);
            var pen = Palette[colorIdx];
            for (int y = minY; y <= maxY; y++)
            {
                for (int x = minX; x <= maxX; x++)
                {
                    // Distance is measured from the pixel centre, hence the +0.5.
                    float d = Mathf.Sqrt((x + 0.5f - c.x) * (x + 0.5f - c.x) + (y + 0.5f - c.y) * (y + 0.5f - c.y));
                    // Coverage is 1 inside radius − 0.5 and falls to 0 at radius + 0.5, which gives a
                    // one-pixel soft edge.
                    float cover = Mathf.Clamp01(radius + 0.5f - d);
                    if (cover <= 0f) continue;
                    int i = y * 528 + x;
                    Color32 o = overlay[i];
                    // The eraser only scales alpha by (1 − cover) and keeps the colour: alpha 200
                    // under cover 0.5 becomes 100, and full cover reaches 0.
                    if (mode == Mode.Eraser) o.a = (byte)(o.a * (1f - cover));
                    else
                    {
                        // Paints an opaque pen colour with coverage cover over the existing
                        // overlay: ona is the combined alpha, and dividing by it un-premultiplies
                        // the colour. Cover 0.5 on an empty pixel gives ona 0.5, the pen colour
                        // unchanged and alpha 127.
                        float ow = o.a / 255f, ona = cover + ow * (1f - cover);
                        // ona is zero only when both cover and existing alpha are zero; this
                        // avoids dividing by it.
                        if (ona <= 0f) continue;
                        o = new Color32(
                            (byte)((pen.r * cover + o.r * ow * (1f - cover)) / ona),
                            (byte)((pen.g * cover + o.g * ow * (1f - cover)) / ona),
                            (byte)((pen.b * cover + o.b * ow * (1f - cover)) / ona),
                            (byte)(ona * 255f));
                    }
                    overlay[i] = o;
                    // Only touched display pixels are recomposited, which keeps a stroke cheap.
                    disp[i] = o.a == 0 ? basePx[i] : PhotoCompose.Over(basePx[i], o);
                }
            }
            dirty = true;
        }

        // ---------- 되돌리기 ----------

        void PushUndo()
        {
            // Taken before a change; the overlay is cloned because Stamp writes into it in place.
            // Past 20 entries the oldest snapshot is dropped.
            undo.Add(((Color32[])overlay.Clone(), new List<Sticker>(stickers)));
            if (undo.Count > 20) undo.RemoveAt(0);
        }
        void Undo()
        {
            // An empty history makes Undo a no-op.
            if (undo.Count == 0) return;
            var (o, s) = undo[undo.Count - 1];
            undo.RemoveAt(undo.Count - 1);
            // The snapshot array is adopted directly; it has already been removed from history, so
            // nothing else shares it.
            overlay = o;
            stickers = s;
            // A full recomposite, since the restored overlay can differ anywhere.
            for (int i = 0; i < disp.Length; i++)
                disp[i] = overlay[i].a == 0 ? basePx[i] : PhotoCompose.Over(basePx[i], overlay[i]);
            // Selection is cleared because restored indices may not match.
            selected = -1;
            dirty = true;
            RebuildStickerViews();
        }
        void ClearAll()
        {
            // Undoable: the old overlay survives in the snapshot while a fresh transparent array
            // replaces it.
            PushUndo();
            overlay = new Color32[basePx.Length];
            Array.Copy(basePx, disp, disp.Length);
            stickers.Clear();
            selected = -1;
            dirty = true;
            RebuildStickerViews();
        }

        // ---------- 도장 모양 ----------

        void RebuildStickerViews()
        {
            // New views are anchored at the layer's bottom-left corner, so card pixels times the
            // UI scale give their position.
            while (stickerViews.Count < stickers.Count)
            {
                var rt = Rect("Sticker", stickerLayer, Vector2.zero, Vector2.one * StickerLib.BaseSize);
                rt.anchorMin = rt.anchorMax = Vector2.zero;
                var v = rt.gameObject.AddComponent<RawImage>();
                v.raycastTarget = false;
                stickerViews.Add(v);
            }
            for (int i = 0; i < stickerViews.Count; i++)
            {
                // Surplus views are hidden, not destroyed; an out-of-range idx leaves the view's
                // previous texture.
                bool on = i < stickers.Count;
                stickerViews[i].gameObject.SetActive(on);
                if (on && stickers[i].idx >= 0 && stickers[i].idx < StickerLib.Tex.Length)
                    stickerViews[i].texture = StickerLib.Tex[stickers[i].idx];
            }
            UpdateStickerViews();
        }
        void UpdateStickerViews()
        {
            var r = cardRt.rect;
            // Only the width ratio is used; the card keeps the 528:642 aspect from Build, so the
            // same factor serves y.
            float ppp = r.width / 528f; // 카드 픽셀 → UI 단위
            for (int i = 0; i < stickers.Count && i < stickerViews.Count; i++)
            {
                var s = stickers[i];
                var rt = stickerViews[i].rectTransform;
                rt.anchoredPosition = new Vector2(s.x * ppp, s.y * ppp);
                // At scale 1 the view is BaseSize card pixels across.
                rt.sizeDelta = Vector2.one * StickerLib.BaseSize * s.scale * ppp;
                rt.localRotation = Quaternion.Euler(0, 0, s.rot);
            }
            bool hasSel = selected >= 0 && selected < stickers.Count;
            selRt.gameObject.SetActive(hasSel);
            if (hasSel)
            {
                var s = stickers[selected];
                selRt.anchoredPosition = new Vector2(s.x * ppp, s.y * ppp);
                // The selection ring is 14 UI units wider than the sticker and moved last so it
                // draws over every sticker view.
                selRt.sizeDelta = Vector2.one * (StickerLib.BaseSize * s.scale * ppp + 14);
                selRt.SetAsLastSibling();
            }
        }

        void UpdateCursor(Vector2 screen, bool overCard)
        {
            // With the card about 740 units wide, ppp ≈ 1.40, so the pen at radius 7 gets a ring
            // of 14 × 1.40 + 4 ≈ 23.6 units, never below 10.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(root, screen, null, out var local);
            cursorRt.anchoredPosition = local;
            ringRt.anchoredPosition = local;
            bool drawRing = overCard && mode != Mode.Sticker;
            ringRt.gameObject.SetActive(drawRing);
            if (drawRing)
            {
                float ppp = cardRt.rect.width / 528f;
                int radius = Sizes[sizeIdx] + (mode == Mode.Eraser ? 4 : 0);
                ringRt.sizeDelta = Vector2.one * Mathf.Max(10f, radius * 2f * ppp + 4f);
                // White for the eraser, the pen colour otherwise.
                ringImg.color = mode == Mode.Eraser ? Color.white : (Color)Palette[colorIdx];
            }
            // Both go last among their siblings, the dot after the ring so it stays on top.
            ringRt.SetAsLastSibling();
            cursorRt.SetAsLastSibling();
        }

        /// <summary>
        /// Recolours each button that has a selector and picks the hint from the mode and any
        /// pending sticker.
        /// </summary>
        void Refresh()
        {
            foreach (var b in buttons)
                if (b.img != null && b.sel != null) b.img.color = b.sel() ? Accent : BtnBg;
            if (hintText != null)
                hintText.text = mode == Mode.Sticker
                    ? (pendingSticker >= 0 ? Lang.Get("pp_hint_place") : Lang.Get("pp_hint_sticker"))
                    : Lang.Get("pp_hint_draw");
        }

        // ---------- 화면 만들기 ----------

        void Build()
        {
            // An overlay canvas at sort order 70; matching height 1 scales the layout with screen
            // height against 1080.
            var canvas = gameObject.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = 70;
            var scaler = gameObject.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920, 1080);
            scaler.matchWidthOrHeight = 1f;
            root = (RectTransform)transform;

            if (dotSprite == null) { dotSprite = Circle(64, false); ringSprite = Circle(96, true); }

            // A full-screen dim layer behind the editor.
            var dim = Rect("Dim", transform, Vector2.zero, Vector2.zero);
            dim.anchorMin = Vector2.zero; dim.anchorMax = Vector2.one; dim.offsetMin = dim.offsetMax = Vector2.zero;
            Img(dim, new Color(0.05f, 0.05f, 0.07f, 0.85f));

            // 카드 — 528×642(H/W=1.2165)
            float ch = 900f, cw = ch * 528f / 642f;
            // ch 900 gives cw ≈ 740.2, keeping the card at the 528:642 pixel aspect; the shadow
            // sits slightly offset below it.
            var cardShadow = Rect("Shadow", transform, new Vector2(-180, -12), new Vector2(cw, ch));
            Img(cardShadow, new Color(0, 0, 0, 0.4f));
            cardRt = Rect("Card", transform, new Vector2(-190, 0), new Vector2(cw, ch));
            cardImg = cardRt.gameObject.AddComponent<RawImage>();
            cardImg.raycastTarget = false;
            // Stretched over the card with a bottom-left pivot, so sticker and selection positions
            // measure from the card's bottom-left corner.
            stickerLayer = Rect("Stickers", cardRt, Vector2.zero, Vector2.zero);
            stickerLayer.anchorMin = Vector2.zero; stickerLayer.anchorMax = Vector2.one;
            stickerLayer.offsetMin = stickerLayer.offsetMax = Vector2.zero;
            stickerLayer.pivot = Vector2.zero; // 자식의 anchoredPosition이 카드 왼쪽 아래 원점이 된다
            // One selection ring, reused and moved by UpdateStickerViews.
            selRt = Rect("Selected", stickerLayer, Vector2.zero, Vector2.one * 100f);
            selRt.anchorMin = selRt.anchorMax = Vector2.zero;
            var selOut = selRt.gameObject.AddComponent<Image>();
            selOut.sprite = ringSprite;
            selOut.color = new Color(1, 1, 1, 0.9f);
            selOut.raycastTarget = false;

            // 도구 패널
            var panel = Rect("Panel", transform, new Vector2(470, 0), new Vector2(400, 960));
            Img(panel, new Color(0.1f, 0.095f, 0.12f, 0.96f));
            Label(panel, Lang.Get("pp_title"), new Vector2(0, 430), 34, Color.white, 360);
            Label(panel, Lang.Get("pp_sub"), new Vector2(0, 392), 17, new Color(1, 1, 1, 0.55f), 360);

            // 그리기 도구 — 펜이 기본이다
            Button(panel, Lang.Get("pp_pen"), new Vector2(-124, 336), new Vector2(112, 52), () => { mode = Mode.Pen; pendingSticker = -1; selected = -1; }, () => mode == Mode.Pen);
            // Pen and eraser clear any pending or selected sticker; the sticker button keeps them.
            Button(panel, Lang.Get("pp_eraser"), new Vector2(0, 336), new Vector2(112, 52), () => { mode = Mode.Eraser; pendingSticker = -1; selected = -1; }, () => mode == Mode.Eraser);
            Button(panel, Lang.Get("pp_sticker"), new Vector2(124, 336), new Vector2(112, 52), () => { mode = Mode.Sticker; }, () => mode == Mode.Sticker);

            // 색표
            Label(panel, Lang.Get("pp_color"), new Vector2(-160, 284), 21, Accent, 60);
            for (int i = 0; i < Palette.Length; i++)
            {
                // A per-iteration copy, so each closure sees its own index rather than the shared
                // loop variable.
                int idx = i;
                // Five swatches per row, 68 apart, rows 62 apart: i = 7 lands at x = 0, y = 178.
                float x = -136 + (i % 5) * 68, y = 240 - (i / 5) * 62;
                var btn = Rect("Ring", panel, new Vector2(x, y), new Vector2(56, 56));
                var img = Img(btn, BtnBg);
                Img(Rect("Swatch", btn, Vector2.zero, new Vector2(42, 42)), Palette[i]);
                // Picking a colour switches to the pen, and a swatch is highlighted only while the
                // pen is active.
                buttons.Add((btn, () => { colorIdx = idx; if (mode != Mode.Pen) { mode = Mode.Pen; selected = -1; pendingSticker = -1; } }, img,
                    () => colorIdx == idx && mode == Mode.Pen));
            }

            // 굵기
            Label(panel, Lang.Get("pp_size"), new Vector2(-150, 140), 21, Accent, 80);
            for (int i = 0; i < Sizes.Length; i++)
            {
                int idx = i;
                Button(panel, SizeNames[i], new Vector2(-124 + i * 124, 98), new Vector2(112, 48), () => sizeIdx = idx, () => sizeIdx == idx);
            }

            // 도장 종류
            Label(panel, Lang.Get("pp_sticker"), new Vector2(-142, 46), 21, Accent, 100);
            // At most 16 sticker buttons, four per row 84 apart: i = 5 lands at x = −42, y = −78.
            for (int i = 0; i < StickerLib.Tex.Length && i < 16; i++)
            {
                int idx = i;
                float x = -126 + (i % 4) * 84, y = -(i / 4) * 78;
                var btn = Rect("StickerBtn", panel, new Vector2(x, y), new Vector2(72, 72));
                var img = Img(btn, BtnBg);
                var pic = Rect("Pic", btn, Vector2.zero, new Vector2(60, 60));
                var picImg = pic.gameObject.AddComponent<RawImage>();
                picImg.texture = StickerLib.Tex[i];
                picImg.raycastTarget = false;
                // Choosing a sticker arms it as pending; its button stays highlighted until it is
                // placed or the mode changes.
                buttons.Add((btn, () => { mode = Mode.Sticker; pendingSticker = idx; selected = -1; }, img, () => pendingSticker == idx));
            }

            var hintRt = Rect("Hint", panel, new Vector2(0, -318), new Vector2(380, 40));
            hintText = hintRt.gameObject.AddComponent<TextMeshProUGUI>();
            SetFont(hintText); hintText.fontSize = 17; hintText.alignment = TextAlignmentOptions.Center;
            hintText.color = new Color(1, 1, 1, 0.6f); hintText.raycastTarget = false;

            // Undo, clear and cancel have no selector, so they keep BtnBg; done always returns
            // true and shows the accent.
            Button(panel, Lang.Get("pp_undo"), new Vector2(-92, -368), new Vector2(170, 52), Undo);
            Button(panel, Lang.Get("pp_clear"), new Vector2(92, -368), new Vector2(170, 52), ClearAll);
            Button(panel, Lang.Get("pp_cancel"), new Vector2(-92, -432), new Vector2(170, 60), () => Close(false));
            Button(panel, Lang.Get("pp_done"), new Vector2(92, -432), new Vector2(170, 60), () => Close(true), () => true);

            // 브러시 자국(두께만큼 커지는 고리)과 커서
            ringRt = Rect("BrushRing", transform, Vector2.zero, Vector2.one * 20);
            // The ring previews the brush size over the card, and the dot replaces the hidden
            // system cursor.
            ringImg = ringRt.gameObject.AddComponent<Image>();
            ringImg.sprite = ringSprite;
            ringImg.raycastTarget = false;
            cursorRt = Rect("CursorDot", transform, Vector2.zero, new Vector2(14, 14));
            var cd = cursorRt.gameObject.AddComponent<Image>();
            cd.sprite = dotSprite;
            cd.color = new Color(0.08f, 0.08f, 0.1f, 1);
            cd.raycastTarget = false;
            // 어두운 바탕에서도 보이게 가운데에 흰 방울이 있다
            var cd2 = Rect("In", cursorRt, Vector2.zero, new Vector2(8, 8)).gameObject.AddComponent<Image>();
            cd2.sprite = dotSprite;
            cd2.color = Color.white;
            cd2.raycastTarget = false;

            // The initial tints are set, then the object stays inactive until Open.
            Refresh();
            gameObject.SetActive(false);
        }

        /// <summary>하얀 방울 스프라이트(가장자리에 1px 안티앨리어싱). ring=true면 두께 약 4px인 고리.</summary>
        static Sprite Circle(int size, bool ring)
        {
            // Alpha runs from 1 to 0 across the last pixel before c − 0.5; for a ring the inner
            // cut fades in around c − 4.5. At size 96 the band is about 44–47 from the centre.
            var t = new Texture2D(size, size, TextureFormat.RGBA32, false) { hideFlags = HideFlags.HideAndDontSave };
            float c = size / 2f;
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    float d = Vector2.Distance(new Vector2(x + 0.5f, y + 0.5f), new Vector2(c, c));
                    float a = Mathf.Clamp01(c - 0.5f - d);
                    if (ring) a = Mathf.Min(a, Mathf.Clamp01(d - (c - 4.5f)));
                    t.SetPixel(x, y, new Color(1, 1, 1, a));
                }
            }
            t.Apply();
            return Sprite.Create(t, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f));
        }

        /// <summary>
        /// Registering in buttons is what makes it clickable, since Update hit-tests that list;
        /// earlier registrations win overlaps.
        /// </summary>
        void Button(RectTransform parent, string text, Vector2 pos, Vector2 size, Action act, Func<bool> sel = null)
        {
            var rt = Rect("Btn", parent, pos, size);
            var img = Img(rt, BtnBg);
            Label(rt, text, Vector2.zero, 21, Color.white, size.x);
            buttons.Add((rt, act, img, sel));
        }
        /// <summary>
        /// Centre pivot and anchors, so pos is an offset from the parent's centre.
        /// </summary>
        internal static RectTransform Rect(string name, Transform parent, Vector2 pos, Vector2 size)
        {
            var rt = new GameObject(name, typeof(RectTransform)).transform as RectTransform;
            rt.SetParent(parent, false);
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.anchoredPosition = pos;
            rt.sizeDelta = size;
            return rt;
        }
        internal static Image Img(RectTransform rt, Color c)
        {
            // Raycasts are off because clicks are handled by Update, not the event system.
            var i = rt.gameObject.AddComponent<Image>();
            i.color = c;
            i.raycastTarget = false;
            return i;
        }
        static void SetFont(TextMeshProUGUI t)
        {
            // Borrows the HUD chat font when it exists; otherwise TextMeshPro's default stays.
            var hud = HUDManager.Instance;
            if (hud != null && hud.chatText != null) t.font = hud.chatText.font;
        }
        internal static TextMeshProUGUI Label(RectTransform parent, string s, Vector2 pos, float size, Color col, float width)
        {
            // The box is 1.6 × the font size tall so one line fits.
            var rt = Rect("Text", parent, pos, new Vector2(width, size * 1.6f));
            var t = rt.gameObject.AddComponent<TextMeshProUGUI>();
            SetFont(t);
            t.fontSize = size;
            t.alignment = TextAlignmentOptions.Center;
            t.color = col;
            t.raycastTarget = false;
            t.text = s;
            return t;
        }
    }
}
