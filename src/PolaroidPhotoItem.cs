/*
 * A grabbable photo card that shows a networked picture, fades it in over a develop period timed
 * by the server clock, lets the local holder view it full screen or paint on it, and can stick it
 * to a ship wall. Picture data arrives as PhotoData through Apply, from ServerSpawn, from the
 * server's own PhotoStore in RequestImage, from Receive, or from the static pending table when
 * data lands before the item exists locally. Apply decodes and composites the layers into fullTex.
 * RefreshDevelop then blends toward that result in showTex, and SetFace puts the current texture
 * on the card material and on any open viewer. The save data holds just photoId, and the picture
 * is looked up again by that id.
 */
using System;
using System.Collections.Generic;
using GameNetcodeStuff;
using HarmonyLib;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;

namespace PolaroidCompany
{
    public class PolaroidPhotoItem : GrabbableObject
    {
        /// <summary>
        /// Key into PhotoStore; 0 means unassigned, and server lookups, wall saves and edits skip
        /// it.
        /// </summary>
        public int photoId;
        /// <summary>
        /// Last applied PhotoData; SetWall writes wall state into it and RefreshDevelop reads its
        /// develop timing from it.
        /// </summary>
        internal PhotoData data;
        bool hasImage;
        Material faceMat;
        /// <summary>
        /// fullTex holds the finished composite and showTex the partly developed frame.
        /// </summary>
        Texture2D fullTex, showTex;
        /// <summary>
        /// fullPx is the composite, showPx a scratch buffer for developing, basePx the decoded card
        /// without drawings (null for old-format images), overlayPx the drawing layer or null.
        /// </summary>
        Color32[] fullPx, showPx, basePx, overlayPx;
        List<Sticker> stickerList = new List<Sticker>();
        /// <summary>
        /// nextDevelopAt throttles develop redraws, nextRequest paces client fetches, and lastK is
        /// the last develop factor drawn, with -1 meaning nothing drawn yet.
        /// </summary>
        float nextDevelopAt, nextRequest, lastK = -1f;
        /// <summary>
        /// The server uses this as a once flag; clients count fetch attempts against a cap of 10.
        /// </summary>
        int requests;
        /// <summary>
        /// Set after the first landing check and by SetWall, so CheckShip's reparenting happens at
        /// most once until reset.
        /// </summary>
        bool shipChecked;
        bool viewing;
        /// <summary>
        /// Update's left click and ItemActivate can both reach ToggleView in one frame; this frame
        /// stamp lets only the first one act.
        /// </summary>
        int lastClickFrame = -1;
        /// <summary>
        /// The arm rig is rebuilt only when the holding player changes.
        /// </summary>
        PlayerControllerB rigFor;
        ArmRig armsRig;
        internal bool onWall;
        Vector3 wallPos;
        Quaternion wallRot = Quaternion.identity;
        GameObject preview;
        Transform visual;
        static Mesh faceMesh;
        static Texture2D blankTex;
        /// <summary>
        /// Photo data that arrived for a network id before that item existed locally; Start removes
        /// and applies its entry.
        /// </summary>
        static readonly Dictionary<ulong, PhotoData> pending = new Dictionary<ulong, PhotoData>();

        /// <summary>
        /// Blank card until a picture exists, the partial frame while development is below 0.999,
        /// otherwise the full picture.
        /// </summary>
        Texture CurrentTex { get { return !hasImage ? blankTex : lastK < 0.999f ? showTex : fullTex; } }

        public override void Start()
        {
            visual = transform.Find("Visual");
            if (visual != null)
            {
                PolaroidAssets.ApplyMaterials(visual);
                // The prefab's own image child is hidden; the picture is shown on the added
                // CardFace instead.
                Transform image = FindDeep(visual, "PhotoImage");
                if (image != null) image.gameObject.SetActive(false);
                // 사진 위에 실제 사진 화면(사진심)을 올려서 보여줌
                Transform face = FindDeep(visual, "Photo");
                if (face != null)
                {
                    // The face mesh is static and built once, shared by every photo.
                    if (faceMesh == null) faceMesh = PhotoCard.FaceMesh();
                    GameObject fo = new GameObject("CardFace");
                    fo.layer = face.gameObject.layer;
                    fo.transform.SetParent(face, false);
                    fo.AddComponent<MeshFilter>().sharedMesh = faceMesh;
                    MeshRenderer fr = fo.AddComponent<MeshRenderer>();
                    // Each card gets its own material copy so textures don't leak between photos;
                    // OnDestroy destroys it.
                    faceMat = new Material(PolaroidAssets.Get("사진_테두리"));
                    faceMat.SetColor("_BaseColor", Color.white);
                    faceMat.SetColor("_Color", Color.white);
                    faceMat.SetFloat("_Smoothness", 0.35f);
                    fr.sharedMaterial = faceMat;
                    // 원래 카드의 렌더러를 주 렌더러로 지정
                    MeshRenderer own = face.GetComponent<MeshRenderer>();
                    if (own != null) mainObjectRenderer = own;
                }
            }
            if (blankTex == null) blankTex = MakeBlank();
            SetFace(CurrentTex);
            // Apply can run before Start, as ServerSpawn calls it right after spawning, and at
            // that point faceMat did not exist yet, so the face is set again here.
            if (hasImage) RefreshDevelop(true);
            if (itemProperties != null) PolaroidAssets.EnsureSfx(itemProperties);
            // A failing base Start is logged as a warning instead of skipping the steps below.
            try { base.Start(); } catch (Exception e) { Plugin.Log.LogWarning("사진 Start 오류: " + e.Message); }
            try { SetScrapValue(0); } catch { }
            // NetworkObjectId is used here to claim data that Receive parked before this item was
            // found.
            if (pending.TryGetValue(NetworkObjectId, out PhotoData d))
            {
                pending.Remove(NetworkObjectId);
                Apply(d);
            }
            // The first client fetch waits half a second after Start.
            nextRequest = Time.time + 0.5f;
        }

        // 사진이 도착하기 전 보여줄 흰 카드 (사진 자리는 아직 현상 전 색)
        static Texture2D MakeBlank()
        {
            // The card is 528×642, filled with Paper; rows 141–614 and columns 27–500, a 474×474
            // square, get the Undeveloped color.
            const int w = 528, h = 642;
            Texture2D t = new Texture2D(w, h, TextureFormat.RGBA32, false);
            t.wrapMode = TextureWrapMode.Clamp;
            Color32[] px = new Color32[w * h];
            for (int i = 0; i < px.Length; i++) px[i] = PhotoCard.Paper;
            for (int y = 141; y < 615; y++)
                for (int x = 27; x < 501; x++)
                    px[y * w + x] = PhotoCard.Undeveloped;
            t.SetPixels32(px);
            t.Apply();
            return t;
        }

        /// <summary>
        /// Depth-first search that checks t itself first and returns the first match, or null.
        /// </summary>
        static Transform FindDeep(Transform t, string name)
        {
            if (t.name == name) return t;
            foreach (Transform c in t)
            {
                Transform r = FindDeep(c, name);
                if (r != null) return r;
            }
            return null;
        }

        void SetFace(Texture t)
        {
            if (faceMat != null && t != null)
            {
                faceMat.SetTexture("_BaseColorMap", t);
                faceMat.SetTexture("_MainTex", t);
            }
            // An open viewer is kept in step with the card face.
            if (viewing) PhotoViewer.SetTexture(t);
        }

        bool IsLocalHolder { get { return playerHeldBy != null && GameNetworkManager.Instance != null && playerHeldBy == GameNetworkManager.Instance.localPlayerController; } }

        public override void Update()
        {
            if (itemProperties != null)
            {
                // Hold offsets are read from config every frame, so changed values take effect
                // while holding.
                itemProperties.positionOffset = Cfg.V(Cfg.PhotoHoldPos);
                itemProperties.rotationOffset = Cfg.V(Cfg.PhotoHoldRot);
            }
            try { base.Update(); } catch { }
            bool held = IsLocalHolder && !isPocketed;
            // Input is read only for the local holder with the item in hand, no paint or pose
            // editor open, and a locked cursor.
            if (held && !PhotoPaint.IsOpen && !PoseEditor.IsOpen && Cursor.lockState == CursorLockMode.Locked)
            {
                var mouse = Mouse.current;
                var kb = Keyboard.current;
                if (mouse != null && mouse.leftButton.wasPressedThisFrame) ToggleView();
                if (viewing && mouse != null && mouse.rightButton.wasPressedThisFrame) CloseView();
                if (viewing && kb != null && KeyDown(kb, Cfg.PaintKey.Value)) StartPaint();
                // Wall aiming runs only while not viewing; any other case hides the preview.
                if (!viewing && kb != null) UpdateWallAim(kb); else HidePreview();
            }
            else HidePreview();
            // Closes the viewer as soon as the item is pocketed or leaves the local player's
            // hands.
            if (viewing && !held) CloseView();
            // 붙여 둔 사진을 다시 줍는 순간 벽에서 뗌
            if (onWall && isHeld)
            {
                onWall = false;
                data.onWall = false;
                var nm = NetworkManager.Singleton;
                if (nm != null && nm.IsServer && photoId != 0) PhotoStore.SetWall(photoId, false, Vector3.zero, Quaternion.identity);
            }
            // 우주선 안쪽 바닥 위에 놓이면 안에 있는 물건으로 처리
            CheckShip();
            // Keeps fetching until a picture exists, then advances development every frame.
            if (!hasImage) RequestImage(); else RefreshDevelop(false);
        }

        static bool KeyDown(Keyboard kb, string key)
        {
            Key k;
            // The config key name is parsed case-insensitively; an unknown name or None returns
            // false, so that binding never fires.
            if (!Enum.TryParse(key, true, out k) || k == Key.None) return false;
            return kb[k].wasPressedThisFrame;
        }

        // 우주선 안쪽 바닥에 놓이면 한 번 처리 — 우주선에 붙여 함께 움직이게 함
        void CheckShip()
        {
            // Skipped while held or on a wall and until the base logic reports the floor target
            // reached.
            if (shipChecked || isHeld || !reachedFloorTarget || onWall) return;
            shipChecked = true;
            StartOfRound sor = StartOfRound.Instance;
            if (sor != null && sor.shipBounds != null && sor.shipBounds.bounds.Contains(transform.position))
            {
                isInShipRoom = true;
                isInElevator = true;
                if (transform.parent != sor.elevatorTransform && parentObject == null)
                {
                    // Reparenting keeps the world position, then the floor and fall positions are
                    // rewritten in the elevator's local space to match the new parent.
                    transform.SetParent(sor.elevatorTransform, true);
                    targetFloorPosition = transform.localPosition;
                    startFallingPosition = transform.localPosition;
                }
            }
        }

        void RequestImage()
        {
            var nm = NetworkManager.Singleton;
            if (nm != null && nm.IsServer)
            {
                // The server tries once; if PhotoStore has nothing, requests stays 1 and no retry
                // happens until LoadItemSaveData resets it.
                if (photoId != 0 && requests == 0)
                {
                    requests = 1;
                    // 서버도 저장된 사진이 있으면 그대로 보여줌 (호스트)
                    byte[] saved = PhotoStore.Get(photoId);
                    if (saved != null)
                    {
                        // developSeconds 0 makes the saved picture show fully developed at once.
                        PhotoData d = new PhotoData { photoId = photoId, developSeconds = 0f, jpg = saved };
                        d.onWall = PhotoStore.GetWall(photoId, out d.wallPos, out d.wallRot);
                        PhotoStore.GetLayers(photoId, out d.overlay, out d.stickers);
                        Apply(d);
                    }
                }
            }
            else if (Time.time >= nextRequest && requests < 10)
            {
                // Clients ask at most 10 times, 2 s apart: the first at 0.5 s after Start, the
                // last near 18.5 s.
                requests++;
                nextRequest = Time.time + 2f;
                PolaroidNet.RequestPhoto(NetworkObjectId);
            }
        }

        // 현상: 서버 시각을 기준으로 현상 시간 동안 점점 또렷해짐
        void RefreshDevelop(bool force)
        {
            float k = 1f;
            if (data.developSeconds > 0f)
            {
                double now = NetworkManager.Singleton != null ? NetworkManager.Singleton.ServerTime.Time : 0;
                // k is the elapsed fraction of the develop time on the server clock, then
                // smoothstepped: with 10 s develop and 2.5 s elapsed, 0.25 becomes 0.0625 × 2.5 =
                // 0.15625; at 5 s, 0.5 stays 0.5.
                k = Mathf.Clamp01((float)((now - data.developStart) / data.developSeconds));
                k = k * k * (3f - 2f * k);
            }
            // Unchanged progress needs no redraw unless forced.
            if (!force && Mathf.Approximately(k, lastK)) return;

            // When finished, lastK = 1 makes CurrentTex return fullTex, and later frames stop at
            // the unchanged check.
            if (k >= 0.999f)
            {
                lastK = 1f;
                SetFace(fullTex);
                return;
            }
            // Unforced redraws happen at most every 0.12 s, about eight per second.
            if (!force && Time.time < nextDevelopAt) return;
            nextDevelopAt = Time.time + 0.12f;
            lastK = k;
            if (showTex == null) { showTex = new Texture2D(528, 642, TextureFormat.RGBA32, false); showTex.wrapMode = TextureWrapMode.Clamp; }
            // Allocated lazily to match fullPx; Apply clears it when a new picture arrives.
            if (showPx == null) showPx = new Color32[fullPx.Length];
            PhotoCard.Develop(fullPx, showPx, k);
            showTex.SetPixels32(showPx);
            showTex.Apply();
            SetFace(showTex);
        }

        internal void Apply(PhotoData d)
        {
            data = d;
            photoId = d.photoId;
            // The wall state is applied before the image check, so placement holds even without
            // picture bytes; save is false because this only mirrors existing state.
            if (d.onWall) SetWall(true, d.wallPos, d.wallRot, false);
            // Empty bytes leave any earlier picture untouched.
            if (d.jpg == null || d.jpg.Length == 0) return;
            // LoadImage resizes the texture to the decoded image, so the 2×2 start size is a
            // placeholder.
            if (fullTex == null) { fullTex = new Texture2D(2, 2, TextureFormat.RGBA32, false); fullTex.wrapMode = TextureWrapMode.Clamp; }
            if (!fullTex.LoadImage(d.jpg)) return;
            showPx = null;
            // 이전 방식으로 찍힌 사진은 바탕 없이 카메라가 준 화면 그대로를 사진으로 씀
            if (fullTex.width != 528 || fullTex.height != 642)
            {
                fullPx = fullTex.GetPixels32();
                basePx = null;
                lastK = 1f;
                hasImage = true;
                SetFace(fullTex);
                return;
            }
            basePx = fullTex.GetPixels32();
            // 예전 방식으로 저장한 사진은 그림층이 없음 → 카드는 그대로 두고 그림층만 빈칸
            overlayPx = null;
            if (d.overlay != null && d.overlay.Length > 0)
            {
                Texture2D ov = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                // The drawing layer is used only if it decodes to exactly the card size; otherwise
                // it is dropped.
                if (ov.LoadImage(d.overlay) && ov.width == fullTex.width && ov.height == fullTex.height) overlayPx = ov.GetPixels32();
                Destroy(ov);
            }
            stickerList = Sticker.Decode(d.stickers);
            // Card, drawings and stickers are merged into one pixel array that becomes the full
            // picture.
            fullPx = PhotoCompose.Composite(basePx, overlayPx, stickerList);
            fullTex.SetPixels32(fullPx);
            fullTex.Apply();
            hasImage = true;
            // Resetting lastK makes the forced refresh redraw even if progress matches the
            // previous picture.
            lastK = -1f;
            RefreshDevelop(true);
        }

        internal static void Receive(ulong netId, PhotoData d)
        {
            // If the item isn't spawned here yet, the data is parked in pending, replacing any
            // earlier entry for that id.
            PolaroidPhotoItem item = Find(netId);
            if (item != null) item.Apply(d);
            else pending[netId] = d;
        }

        internal static PolaroidPhotoItem Find(ulong netId)
        {
            var nm = NetworkManager.Singleton;
            if (nm != null && nm.SpawnManager.SpawnedObjects.TryGetValue(netId, out NetworkObject no) && no != null)
                return no.GetComponent<PolaroidPhotoItem>();
            return null;
        }

        public override void ItemActivate(bool used, bool buttonDown = true)
        {
            base.ItemActivate(used, buttonDown);
            // Shares ToggleView with the left click in Update; the frame stamp keeps the two from
            // cancelling each other.
            if (buttonDown && !PhotoPaint.IsOpen) ToggleView();
        }

        void ToggleView()
        {
            if (!IsLocalHolder || isPocketed) return;
            int frame = Time.frameCount;            // 같은 프레임의 클릭은 한 번만
            if (lastClickFrame == frame) return;
            lastClickFrame = frame;
            if (viewing) CloseView();
            else { viewing = true; PhotoViewer.Open(CurrentTex, hasImage); }
        }

        void CloseView()
        {
            if (!viewing) return;
            viewing = false;
            PhotoViewer.Close();
        }

        void StartPaint()
        {
            // Painting needs the separate card layer, so blank and old-format photos can't be
            // edited.
            if (!hasImage || basePx == null) return;
            CloseView();
            ulong id = NetworkObjectId;
            // The editor starts from the current layers, and its callback sends the drawing PNG
            // and sticker string under this item's network id.
            PhotoPaint.Begin(basePx, overlayPx, stickerList, (png, st) => PolaroidNet.SendPhotoEdit(id, png, st));
        }

        // 서버: 꾸민 결과를 저장하고 다시 현상시켜 모두에게 보냄
        internal void ServerEdit(byte[] png, string stickers)
        {
            // Does nothing for unassigned photos or photos without picture bytes.
            if (photoId == 0 || data.jpg == null) return;
            PhotoStore.PutLayers(photoId, png, stickers);
            PhotoData d = data;
            d.photoId = photoId;
            // Null layers become empty values so receivers get a defined overlay and sticker
            // string.
            d.overlay = png ?? new byte[0];
            d.stickers = stickers ?? "";
            d.developSeconds = 0f;          // 고친 사진은 다시 현상하지 않고 바로 보임
            // The server applies the edit itself, then broadcasts the same data to everyone.
            Apply(d);
            PolaroidNet.BroadcastPhoto(NetworkObjectId, d);
            Plugin.Log.LogInfo("[사진] 꾸민 사진 저장 " + photoId);
        }

        // --- 벽 붙이기: 우주선 안쪽 벽을 가리키고 벽 붙이기 키를 누르면 거기에 붙음 ---
        // 벽에서 떼려면 다시 집으면 됨
        void UpdateWallAim(Keyboard kb)
        {
            Vector3 pos;
            Quaternion rot;
            // With no valid wall target the preview is hidden and the key is ignored.
            if (!WallTarget(out pos, out rot)) { HidePreview(); return; }
            ShowPreview(pos, rot);
            if (KeyDown(kb, Cfg.WallKey.Value)) PlaceOnWall(pos, rot);
        }

        // 바라보는 곳이 우주선 안쪽의 벽이면 그 자리/방향
        bool WallTarget(out Vector3 pos, out Quaternion rot)
        {
            pos = Vector3.zero;
            rot = Quaternion.identity;
            StartOfRound sor = StartOfRound.Instance;
            Camera cam = playerHeldBy != null ? playerHeldBy.gameplayCamera : null;
            if (sor == null || cam == null || sor.shipBounds == null) return false;
            RaycastHit hit;
            // Casts 3 m along the camera's view, ignoring trigger colliders.
            if (!Physics.Raycast(new Ray(cam.transform.position, cam.transform.forward), out hit, 3f, sor.collidersAndRoomMaskAndDefault, QueryTriggerInteraction.Ignore))
                return false;
            // Rejects hits whose normal is more than 30° from horizontal, since the sine of 30° is
            // 0.5.
            if (Mathf.Abs(hit.normal.y) > 0.5f) return false;            // 바닥이나 천장은 아님
            if (!sor.shipBounds.bounds.Contains(hit.point)) return false;  // 우주선 밖은 아님
            // 사진의 세로가 벽을 따라 수직으로 감, 앞면은 벽에서 방 안쪽을 봄
            Vector3 up = Vector3.ProjectOnPlane(Vector3.up, hit.normal).normalized;
            rot = Quaternion.LookRotation(up, hit.normal);
            // A 6 mm offset keeps the card off the wall surface.
            pos = hit.point + hit.normal * 0.006f;
            return true;
        }

        // 붙일 자리를 미리보기로 보여 줌: 같은 모양이 살짝 커졌다 작아지며
        void ShowPreview(Vector3 pos, Quaternion rot)
        {
            if (preview == null && visual != null)
            {
                // The preview is a copy of Visual with colliders removed, so it can't block rays
                // or players.
                preview = Instantiate(visual.gameObject);
                preview.name = "PolaroidWallPreview";
                foreach (Collider c in preview.GetComponentsInChildren<Collider>(true)) Destroy(c);
            }
            if (preview == null) return;
            if (!preview.activeSelf) preview.SetActive(true);
            preview.transform.SetPositionAndRotation(pos, rot);
            preview.transform.localScale = transform.lossyScale;
            // The scale pulses by ±3% at 6 rad/s, one cycle about every 1.05 s.
            float pulse = 1f + 0.03f * Mathf.Sin(Time.time * 6f);
            preview.transform.localScale *= pulse;
        }

        void HidePreview() { if (preview != null && preview.activeSelf) preview.SetActive(false); }

        // 벽에 붙인다 (모두에게 알림)
        void PlaceOnWall(Vector3 pos, Quaternion rot)
        {
            Transform dock = StartOfRound.Instance.elevatorTransform;
            // The spot is stored relative to the elevator, so the photo moves with the ship.
            Vector3 lp = dock.InverseTransformPoint(pos);
            Quaternion lr = Quaternion.Inverse(dock.rotation) * rot;
            HidePreview();
            CloseView();
            PolaroidNet.SendPhotoWall(NetworkObjectId, lp, lr);
            // The local copy applies the state without saving; the network message carries it to
            // the others.
            SetWall(true, lp, lr, false);
            // 손에서 내려놓음
            try { playerHeldBy.DiscardHeldObject(false, null, default(Vector3), true); }
            catch (Exception e) { Plugin.Log.LogWarning("사진 내려놓기 실패: " + e.Message); }
            Plugin.Log.LogInfo("[사진] 벽에 붙임 " + photoId);
        }

        internal void SetWall(bool on, Vector3 lp, Quaternion lr, bool save)
        {
            onWall = on;
            wallPos = lp;
            wallRot = lr;
            data.onWall = on;
            data.wallPos = lp;
            data.wallRot = lr;
            // Blocks CheckShip while the photo hangs, and after it is taken down.
            shipChecked = true;          // 벽에 붙어 있는 동안은 착지 처리 안 함
            if (save && photoId != 0) PhotoStore.SetWall(photoId, on, lp, lr);
        }

        public override void LateUpdate()
        {
            base.LateUpdate();
            // While hung and not held, the photo is pinned to its ship-local spot every frame, and
            // the fall state is marked as landed there so base motion keeps it in place.
            if (onWall && !isHeld)
            {
                // 벽에 붙은 동안은 우주선 좌표를 매 프레임 덧씀
                StartOfRound sor = StartOfRound.Instance;
                if (sor != null)
                {
                    Transform dock = sor.elevatorTransform;
                    if (transform.parent != dock) transform.SetParent(dock, true);
                    transform.localPosition = wallPos;
                    transform.localRotation = wallRot;
                    targetFloorPosition = wallPos;
                    startFallingPosition = wallPos;
                    fallTime = 1f;
                    reachedFloorTarget = true;
                    hasHitGround = true;
                    isInShipRoom = true;
                    isInElevator = true;
                }
                return;
            }
            // From here on, runs only for the local holder with the item in hand and parented.
            if (!IsLocalHolder || isPocketed || parentObject == null) return;
            PlayerControllerB player = playerHeldBy;
            Camera cam = player.gameplayCamera;
            if (cam == null || !cam.isActiveAndEnabled) return;
            Transform ch = cam.transform;
            // Places the card in front of the camera using the configured first-person offsets.
            transform.SetPositionAndRotation(ch.position + ch.rotation * Cfg.V(Cfg.PhotoFpPos), ch.rotation * Quaternion.Euler(Cfg.V(Cfg.PhotoFpRot)));
            if (rigFor != player) { rigFor = player; armsRig = ArmRig.From(player.thisPlayerModelArms); }
            if (armsRig == null || !armsRig.Valid) return;
            // The right hand is pulled to a point just beside the card, with an elbow hint set
            // relative to the camera, by two-bone IK.
            Vector3 target = transform.TransformPoint(new Vector3(0.036f, 0f, -0.05f));
            Vector3 elbow = armsRig.upperR.position + ch.rotation * new Vector3(0.35f, -0.5f, -0.1f);
            TwoBoneIK.Solve(armsRig.upperR, armsRig.lowerR, armsRig.handR, target, null, elbow, 1f);
        }

        public override void PocketItem()
        {
            CloseView();
            HidePreview();
            try { base.PocketItem(); } catch { }
        }

        public override void DiscardItem()
        {
            CloseView();
            HidePreview();
            try { base.DiscardItem(); } catch { }
        }

        public override int GetItemDataToSave()
        {
            // Only the id is saved; the picture is fetched again from PhotoStore by that id.
            return photoId;
        }

        public override void LoadItemSaveData(int saveData)
        {
            photoId = saveData;
            // Resetting requests lets the server's RequestImage read PhotoStore again for the
            // loaded id.
            requests = 0;
        }

        public override void OnDestroy()
        {
            CloseView();
            if (preview != null) Destroy(preview);
            // Per-instance textures and material are destroyed here; the static blank texture and
            // face mesh stay shared.
            if (fullTex != null) Destroy(fullTex);
            if (showTex != null) Destroy(showTex);
            if (faceMat != null) Destroy(faceMat);
            base.OnDestroy();
        }

        internal static void ServerSpawn(int id, float develop, Vector3 pos, Quaternion rot, byte[] jpg)
        {
            var nm = NetworkManager.Singleton;
            // Server only, and only when the photo prefab is available.
            if (nm == null || !nm.IsServer || Plugin.PhotoPrefab == null) return;
            // Stored before spawning, so later lookups of this id find the picture.
            PhotoStore.Put(id, jpg);
            GameObject go = UnityEngine.Object.Instantiate(Plugin.PhotoPrefab, pos, rot);
            PolaroidPhotoItem item = go.GetComponent<PolaroidPhotoItem>();
            item.photoId = id;
            item.fallTime = 0f;
            NetworkObject no = go.GetComponent<NetworkObject>();
            no.Spawn(false);
            PhotoData d = new PhotoData
            {
                photoId = id, developSeconds = develop, developStart = nm.ServerTime.Time, jpg = jpg,
                overlay = new byte[0], stickers = ""
            };
            item.Apply(d);
            PolaroidNet.BroadcastPhoto(no.NetworkObjectId, d);
            // Size is logged in whole kilobytes by integer division.
            Plugin.Log.LogInfo("[사진] 새 사진 " + id + " (" + (jpg.Length / 1024) + "KB, 현상 " + develop.ToString("0.0") + "초)");
        }
    }
}
