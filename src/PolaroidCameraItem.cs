/*
 * Makes a held item behave as an instant camera: the local holder's clicks raise it to the eye,
 * fire the shutter and lower it, and PolaroidNet mirrors aim and shots to other clients. Update
 * polls input, reapplies the configured hold offsets and scale, and moves the aim value toward 0
 * or 1, then AnimateShot drives the button, flash, body kick and print eject from the time since
 * the last shot. LateUpdate eases aim, places the item and solves arm IK against the gameplay
 * camera, keeps a duplicate of the visual for the body model in first person, and fades in the
 * viewfinder, hiding the model and zooming the FOV. A local shot captures a JPEG at end of frame
 * and sends it once the eject finishes. Pocketing, discarding or destroying runs ForceReset to
 * undo all of this.
 */
using System;
using System.Collections;
using GameNetcodeStuff;
using UnityEngine;
using UnityEngine.InputSystem;

namespace PolaroidCompany
{
    /// <summary>
    /// Per-instance state lives here, except the freecam probe fields, which are static and shared
    /// by every camera.
    /// </summary>
    public class PolaroidCameraItem : GrabbableObject
    {
        /// <summary>
        /// Found by name under the "Visual" child in CacheParts; any of them may be null, and every
        /// user checks for that.
        /// </summary>
        private Transform visual, bodyNode, button, glow, flashAnchor, photo;
        private Light flashLight;
        /// <summary>
        /// Read from the light once it is built; AnimateShot multiplies it by the configured
        /// brightness and a linear decay.
        /// </summary>
        private float flashBaseIntensity = 1f;
        /// <summary>
        /// Rest poses captured once, so AnimateShot offsets from them each frame instead of
        /// accumulating.
        /// </summary>
        private Vector3 buttonRest, photoRest;
        private Quaternion bodyRest;
        /// <summary>
        /// Starting far in the past keeps AnimateShot's elapsed time beyond every effect window,
        /// and lets the first cooldown check in OnPrimary pass.
        /// </summary>
        private float shotTime = -99f; // Time.time of the last shutter press (-99 = never)

        /// <summary>
        /// Includes inactive children; SetHidden toggles these.
        /// </summary>
        private Renderer[] myRenderers;

        // ========================================================
        //  조준 흐름 — 마우스 버튼으로만
        //   좌클릭: · 아직 안 올림 → 눈에 대기
        //           · 다 올라감   → 찰칵 (쿨타임 경과 시)
        //   우클릭: 내리기
        //   자동: 찰칵 후 HoldAfterShot 초 뒤 내려감
        // ========================================================
        private bool aimWanted;
        /// <summary>
        /// Raise progress from 0 (lowered) to 1 (at the eye), moved toward aimWanted in Update and
        /// eased by Smoother in LateUpdate.
        /// </summary>
        private float aim;
        /// <summary>
        /// Armed by a local Shoot; Update lowers the camera once Time.time reaches autoLowerAt.
        /// </summary>
        private bool autoLower;
        private float autoLowerAt;

        /// <summary>
        /// Tracks the last applied hide state, so SetHidden only acts on changes.
        /// </summary>
        private bool hiddenModel;
        /// <summary>
        /// Remembers the exact arms renderer that was disabled, so it can be re-enabled later.
        /// </summary>
        private SkinnedMeshRenderer hiddenArms;

        /// <summary>
        /// The camera whose FOV was changed, so restoring writes back to that camera.
        /// </summary>
        private Camera fovCam;
        private bool fovActive;
        /// <summary>
        /// Captured from the camera when zooming begins and written back when the viewfinder fades
        /// out.
        /// </summary>
        private float baseFov = 66f;
        /// <summary>
        /// A negative value means no zoom level is chosen yet; the next zoom reloads Cfg.ZoomFov.
        /// </summary>
        private float zoomFov = -1f;
        /// <summary>
        /// True only while this instance is driving the shared viewfinder overlay, so it hides only
        /// an overlay it showed.
        /// </summary>
        private bool overlayOwned;

        // ---- 3인칭 복제본 -----------------
        private GameObject dbl;
        /// <summary>
        /// Parts of the duplicate whose local transforms are copied from the originals each frame,
        /// so the duplicate replays the same shot animation.
        /// </summary>
        private Transform dblBody, dblButton, dblGlow, dblPhoto;
        /// <summary>
        /// The item pose solved for the body rig in first person; UpdateDouble places the duplicate
        /// there.
        /// </summary>
        private Quaternion tpRot = Quaternion.identity;
        private Vector3 tpPos;
        /// <summary>
        /// Used only to log a view-mode change once per switch.
        /// </summary>
        private bool lastFpView = true;
        /// <summary>
        /// Starts at -1, so the first UpdateDouble always applies a layer.
        /// </summary>
        private int visualLayer = -1;

        /// <summary>
        /// Model-space point, before scale, that is placed on the hold target.
        /// </summary>
        private static readonly Vector3 CenterLocal = new Vector3(0f, 0.058f, 0f);
        /// <summary>
        /// Model-space viewfinder point, before scale, that is placed on the eye target; both
        /// offsets are multiplied by the lossy scale in SolveBody.
        /// </summary>
        private static readonly Vector3 ViewfinderLocal = new Vector3(0f, 0.098f, -0.065f);

        /// <summary>
        /// The requested state, not the animated progress in aim.
        /// </summary>
        public bool IsAiming => aimWanted;

        /// <summary>
        /// True only on the client whose local player holds this item; it gates input, capture,
        /// overlay and broadcasts.
        /// </summary>
        private bool IsLocalHolder =>
            playerHeldBy != null
            && GameNetworkManager.Instance != null
            && playerHeldBy == GameNetworkManager.Instance.localPlayerController;

        // ------------------------------------------------------------------
        public override void Start()
        {
            // CacheParts runs before base.Start, so mainObjectRenderer is already assigned when
            // the base setup runs.
            CacheParts();
            base.Start();
            // Update repeats this call every frame.
            PolaroidNet.EnsureRegistered();
        }

        /// <summary>
        /// Idempotent once Visual is found. If there is no Visual child it leaves everything null,
        /// and Update retries each frame.
        /// </summary>
        private void CacheParts()
        {
            if (visual != null) return;

            visual = transform.Find("Visual");
            if (visual == null) return;

            // Materials are applied before the parts are looked up and before the duplicate can be
            // cloned from this visual.
            PolaroidAssets.ApplyMaterials(visual);
            bodyNode = Deep(visual, "Body");
            button = Deep(visual, "ShutterButton");
            glow = Deep(visual, "FlashGlow");
            flashAnchor = Deep(visual, "FlashBurst");
            photo = Deep(visual, "Photo");

            if (bodyNode != null) bodyRest = bodyNode.localRotation;
            if (button != null) buttonRest = button.localPosition;
            if (photo != null) photoRest = photo.localPosition;

            // FlashBurst keeps only its transform and becomes the parent of the real light. Its
            // mesh is destroyed immediately and its scale reset to one so the child light is not
            // scaled.
            if (flashAnchor != null)
            {
                var mr = flashAnchor.GetComponent<MeshRenderer>();
                if (mr != null) DestroyImmediate(mr);
                var mf = flashAnchor.GetComponent<MeshFilter>();
                if (mf != null) DestroyImmediate(mf);
                flashAnchor.localScale = Vector3.one;
                MakeFlashLight();
            }

            // 바닐라 코드(CameraEffect / BeginGrabObject 등)가 mainObjectRenderer 로
            // 몸통 렌더러를 참조하므로, 없으면 NRE 를 막기 위해 직접 지정한다.
            var body = (bodyNode != null) ? bodyNode.GetComponent<MeshRenderer>() : null;
            // Only overwritten when a Body MeshRenderer exists.
            if (body != null) mainObjectRenderer = body;

            // Taken after the flash light exists, so the light's renderers, if any, are included
            // too.
            myRenderers = visual.GetComponentsInChildren<Renderer>(true);
        }

        /// 실시간 플래시 광원 — PolaroidAssets 의 조명 템플릿을 FlashBurst 아래에 복제해 달고,
        /// 평소엔 꺼둔다. 템플릿이 없으면 직접 만든 스포트라이트를 쓴다.
        private void MakeFlashLight()
        {
            // The light goes under flashAnchor in both branches, then its local transform is reset
            // so it points along FlashBurst's axes.
            GameObject go;
            if (PolaroidAssets.LightTemplate != null)
            {
                go = Instantiate(PolaroidAssets.LightTemplate.gameObject, flashAnchor);
                // Child objects of the cloned template are removed, keeping a single light object.
                foreach (Transform c in go.transform) Destroy(c.gameObject);
                // 비시각 컴포넌트만 제거하고,
                // Light + HDAdditionalLightData 는 반드시 유지한다.
                foreach (var comp in go.GetComponents<Component>())
                {
                    // Transform, Light and any component whose type name contains
                    // AdditionalLightData survive. Matching by name keeps the pipeline's extra
                    // light data without referencing its type.
                    if (comp is Transform) continue;
                    if (comp is Light) continue;
                    if (comp.GetType().Name.Contains("AdditionalLightData")) continue;
                    DestroyImmediate(comp);
                }
                flashLight = go.GetComponent<Light>();
            }
            else
            {
                // Fallback spot light used when no template is loaded.
                go = new GameObject("PolaroidFlashLight");
                go.transform.SetParent(flashAnchor, false);
                flashLight = go.AddComponent<Light>();
                flashLight.type = LightType.Spot;
                flashLight.range = 14f;
                flashLight.spotAngle = 110f;
                flashLight.intensity = 30f;
            }

            go.transform.localPosition = Vector3.zero;
            go.transform.localRotation = Quaternion.identity;
            go.transform.localScale = Vector3.one;

            if (flashLight != null)
            {
                // 스포트라이트 콘을 최소 100도로 넓힌다.
                flashLight.spotAngle = Mathf.Max(flashLight.spotAngle, 100f);
                // The base intensity comes from the template or from the fallback 30. The light
                // stays off until AnimateShot's flash window.
                flashBaseIntensity = flashLight.intensity;
                flashLight.enabled = false;
            }
        }

        /// <summary>
        /// Depth-first, pre-order search that returns the first transform with that exact name,
        /// including t itself, or null.
        /// </summary>
        private static Transform Deep(Transform t, string name)
        {
            if (t.name == name) return t;
            foreach (Transform c in t)
            {
                var r = Deep(c, name);
                if (r != null) return r;
            }
            return null;
        }

        // ------------------------------------------------------------------
        //  버튼 입력
        //   1) 바닐라가 호출하는 ItemActivate 로 잡는다.
        //   2) Update 의 Mouse.current 폴링으로도 잡는다.
        // ------------------------------------------------------------------
        public override void ItemActivate(bool used, bool buttonDown = true)
        {
            // The base handler runs first; only the press edge triggers the camera. Update's mouse
            // polling can also call OnPrimary in the same frame, which the frame guard absorbs.
            base.ItemActivate(used, buttonDown);
            if (buttonDown) OnPrimary();
        }

        private void OnPrimary()
        {
            // Only the local holder with the item in hand and the pose editor closed reacts.
            if (!IsLocalHolder || isPocketed) return;
            if (PoseEditor.IsOpen) return;
            if (lastPrimaryFrame == Time.frameCount) return; // 같은 프레임에 두 경로로 중복 호출되지 않게
            lastPrimaryFrame = Time.frameCount;

            // The first press raises the camera. Later presses fire only once aim is at least 0.98
            // and the cooldown has passed; presses during the raise do nothing. With a 1 s
            // cooldown and a shot at 10.0, a press at 10.8 is ignored and one at 11.1 fires.
            if (!aimWanted)
            {
                SetAim(true, true);
            }
            else if (aim >= 0.98f && Time.time - shotTime > Cfg.ShotCooldown.Value)
            {
                Shoot(true);
            }
        }

        /// <summary>
        /// Starts at -1, so the first call in any frame passes the guard.
        /// </summary>
        private int lastPrimaryFrame = -1;

        /// <summary>
        /// Does nothing when the state is unchanged, so no duplicate messages are sent. broadcast
        /// is false for changes that came from the network, so they are not echoed back.
        /// </summary>
        private void SetAim(bool v, bool broadcast)
        {
            if (aimWanted == v) return;
            aimWanted = v;
            Plugin.Log.LogInfo("[카메라] " + (v ? "눈에 대기" : "내리기")
                + (broadcast ? "" : " (다른 플레이어)"));
            // Lowering cancels any pending auto-lower.
            if (!v) autoLower = false;
            if (broadcast) PolaroidNet.SendAim(this, v);
        }

        private void Shoot(bool broadcast)
        {
            // Every client that runs Shoot sets shotTime, so remote players see the same button,
            // flash and eject animation.
            shotTime = Time.time;
            Plugin.Log.LogInfo("[카메라] 찰칵" + (broadcast ? "" : " (다른 플레이어)"));
            if (playerHeldBy != null && playerHeldBy.itemAudio != null
                && PolaroidAssets.ShutterClip != null)
                playerHeldBy.itemAudio.PlayOneShot(PolaroidAssets.ShutterClip, 1f);

            // Only the holder's client flashes the overlay, schedules the auto-lower and captures
            // the photo, so each shot produces one photo.
            if (IsLocalHolder)
            {
                ViewfinderOverlay.Get().Flash();
                autoLower = true;
                autoLowerAt = Time.time + Cfg.HoldAfterShot.Value;
                StartCoroutine(CaptureAndSend());
            }

            if (broadcast) PolaroidNet.SendShoot(this);
        }

        /// <summary>
        /// Remote messages are ignored for the local holder, whose own state is authoritative;
        /// applying them with broadcast false prevents a relay loop.
        /// </summary>
        public void RemoteSetAim(bool v) { if (!IsLocalHolder) SetAim(v, false); }
        public void RemoteShoot() { if (!IsLocalHolder) Shoot(false); }

        // ------------------------------------------------------------------
        //  입력 폴링 (Update 에서 수행. base.Update 는 아이템 조작을 처리한다)
        // ------------------------------------------------------------------
        public override void Update()
        {
            // 바닐라 Update 는 절대 건너뛰지 않는다. 오류가 나도 한 번만 기록하고 계속한다.
            try { base.Update(); }
            catch (Exception e)
            {
                // Only the first failure is logged, so a repeating error does not flood the log.
                if (!loggedBaseErr)
                {
                    loggedBaseErr = true;
                    Plugin.Log.LogWarning("바닐라 Update 오류(무시하고 계속): " + e.Message);
                }
            }

            // Registration and shutter SFX setup are retried every frame, so they succeed whenever
            // their dependencies become ready.
            PolaroidNet.EnsureRegistered();
            if (itemProperties != null) PolaroidAssets.EnsureSfx(itemProperties);

            if (visual == null) CacheParts();

            // 손 anchor 오프셋 — 오브젝트에 박혀 있지 않고, 여기서 매 프레임 강제한다.
            if (itemProperties != null)
            {
                // The configured hold offsets are rewritten every frame, so config changes apply
                // while the item is held.
                itemProperties.positionOffset = Cfg.V(Cfg.HoldPos);
                itemProperties.rotationOffset = Cfg.V(Cfg.HoldRot);
            }

            // 모델 크기 강제 (originalScale 도 함께 맞춘다)
            float s = Mathf.Clamp(Cfg.ModelScale.Value, 0.3f, 5f);
            // Writes only on a real change. originalScale is updated with it so base code that
            // restores the scale keeps the configured size.
            if (Mathf.Abs(transform.localScale.x - s) > 0.0001f)
            {
                transform.localScale = Vector3.one * s;
                originalScale = transform.localScale;
            }

            if (IsLocalHolder)
            {
                var p = playerHeldBy;

                // 차단 조건 결합
                bool uiOpen = !PoseEditor.IsOpen && p.quickMenuManager != null && p.quickMenuManager.isMenuOpen;
                // Any blocking state lowers an aiming camera and tells other clients.
                bool halt = p.isPlayerDead || isPocketed || p.isClimbingLadder
                            || p.inTerminalMenu || p.isTypingChat || uiOpen;

                if (aimWanted && halt) SetAim(false, true);

                // 마우스 폴링 — 좌클릭 들기/찰칵, 우클릭 내리기.
                // 커서가 잠겨 있을 때만(시점 조작 중에만) 반응하고,
                // 메뉴/터미널이 떠 있으면 마우스를 넘기지 않는다.
                bool cursorFree = Cursor.lockState != CursorLockMode.Locked;
                // Mouse clicks count only while the cursor is locked, i.e. during normal look
                // control, and when nothing blocks.
                if (!halt && !cursorFree && !PoseEditor.IsOpen && Mouse.current != null)
                {
                    if (Mouse.current.leftButton.wasPressedThisFrame) OnPrimary();
                    if (aimWanted && Mouse.current.rightButton.wasPressedThisFrame) SetAim(false, true);
                }

                // 자동 내려가기 (찰칵 후 N초)
                if (autoLower && Time.time >= autoLowerAt)
                {
                    autoLower = false;
                    SetAim(false, true);
                }
            }

            // When nobody holds the item or it is pocketed, aim snaps to zero on every client
            // without a broadcast.
            if (playerHeldBy == null || isPocketed)
            {
                aimWanted = false;
                aim = 0f;
            }

            // Travel per frame is deltaTime divided by the duration, so a full raise takes
            // RaiseTime seconds (0.4 s gives 0.4 s). Durations under 0.05 s are treated as 0.05 s.
            float dur = aimWanted ? Cfg.RaiseTime.Value : Cfg.LowerTime.Value;
            aim = Mathf.MoveTowards(aim, aimWanted ? 1f : 0f, Time.deltaTime / Mathf.Max(0.05f, dur));

            // Runs on every client whether or not the item is held, using the shared shotTime.
            AnimateShot();
        }

        /// <summary>
        /// Set after the first base Update failure is logged.
        /// </summary>
        private bool loggedBaseErr;

        // ------------------------------------------------------------------
        //  Capture + send — reads the scene after this frame finishes, waits
        //  until the print has finished ejecting, then sends the new photo
        //  from the ejected print's position.
        // ------------------------------------------------------------------
        private const float EjectDone = 1.65f;

        private IEnumerator CaptureAndSend()
        {
            // Copied so that a later shot does not stretch this coroutine's wait.
            float shot = shotTime;
            // Capture happens after the frame has finished rendering.
            yield return new WaitForEndOfFrame();

            byte[] jpg = null;
            // A failed capture leaves jpg null; the coroutine still waits out the eject and then
            // sends nothing.
            try { jpg = PhotoCard.Capture(playerHeldBy.gameplayCamera); }
            catch (Exception e) { Plugin.Log.LogWarning("사진 캡처 실패: " + e.Message); }

            while (Time.time - shot < EjectDone) yield return null;
            if (jpg == null) yield break;

            // Uses the duplicate's print when it is visible, the item's own print otherwise, and a
            // point 0.15 ahead of the item if neither exists.
            Transform src = (dbl != null && dbl.activeSelf && dblPhoto != null) ? dblPhoto : photo;
            Vector3 start = (src != null)
                ? src.position
                : transform.position + transform.forward * 0.15f;
            Quaternion rot = (src != null) ? src.rotation : transform.rotation;
            // Lifted by 0.02 above the print.
            start.y += 0.02f;

            // The upper bound is never below the minimum; DevelopMin 5 with DevelopMax 3 gives
            // exactly 5.
            float develop = UnityEngine.Random.Range(Cfg.DevelopMin.Value,
                                                     Mathf.Max(Cfg.DevelopMin.Value, Cfg.DevelopMax.Value));
            // The id is drawn from 1 up to int.MaxValue - 1, since the integer Range excludes its
            // upper bound.
            PolaroidNet.SendPhotoNew(UnityEngine.Random.Range(1, int.MaxValue),
                                     develop, start, rot, jpg);
        }

        /// <summary>
        /// Every effect is a fixed timeline in seconds since the last shot; with the initial -99
        /// value, t is huge and everything sits at rest.
        /// </summary>
        private void AnimateShot()
        {
            float t = Time.time - shotTime;

            // --- shutter button press, click, glow ---
            if (button != null)
            {
                // The button goes down over 0.05 s, holds until 0.16 s and rises by 0.24 s. At t =
                // 0.2, press = 1 - 0.04/0.08 = 0.5, or 1.3 mm down.
                float press = t < 0f ? 0f
                    : t < 0.05f ? t / 0.05f
                    : t < 0.16f ? 1f
                    : t < 0.24f ? 1f - (t - 0.16f) / 0.08f
                    : 0f;
                button.localPosition = buttonRest + Vector3.down * 0.0026f * press;
            }

            // Outside 0.10–0.24 s the glow is scaled almost to zero instead of being disabled.
            bool flashing = t >= 0.10f && t < 0.24f;
            if (glow != null) glow.localScale = flashing ? Vector3.one : Vector3.one * 0.0001f;

            if (flashLight != null)
            {
                // The light is on from 0.10 to 0.19 s. Intensity falls linearly over 0.12 s, so it
                // is still at 25% of base times brightness when it cuts off at 0.19 s.
                bool fl = t >= 0.10f && t < 0.19f;
                flashLight.enabled = fl;
                if (fl)
                    flashLight.intensity = flashBaseIntensity
                        * Cfg.FlashBrightness.Value * (1f - (t - 0.10f) / 0.12f);
            }

            // --- small body jolt when the shutter fires (single kick, settle) ---
            if (bodyNode != null)
            {
                // The pitch kick in degrees swings to -2.5 by 0.14 s, overshoots to +0.8 by 0.26 s
                // and settles at 0 by 0.40 s.
                float kick = 0f;
                if (t >= 0.10f && t < 0.14f) kick = -2.5f * (t - 0.10f) / 0.04f;
                else if (t >= 0.14f && t < 0.26f) kick = Mathf.Lerp(-2.5f, 0.8f, (t - 0.14f) / 0.12f);
                else if (t >= 0.26f && t < 0.40f) kick = Mathf.Lerp(0.8f, 0f, (t - 0.26f) / 0.14f);
                bodyNode.localRotation = bodyRest * Quaternion.Euler(kick, 0f, 0f);
            }

            // --- photo ejecting ---
            if (photo != null)
            {
                // The eject runs from 0.45 to 1.60 s as an ease-out with a decaying seven-cycle
                // wobble, reaching at most 0.09 × 1.02 forward. At t = 1.025, e = 0.5 and pop is
                // about 0.78, roughly 7 cm out.
                float e = Mathf.Clamp01((t - 0.45f) / 1.15f);
                float pop = 1f - Mathf.Pow(1f - e, 2.2f)
                            + 0.012f * Mathf.Sin(e * Mathf.PI * 14f) * (1f - e);
                if (t > EjectDone) pop = 0f;   // removed after the 1.65s eject
                photo.localPosition = photoRest + Vector3.forward * 0.09f * Mathf.Clamp(pop, 0f, 1.02f);
            }
        }

        // ==================================================================
        //  포즈 엔진: 손 IK + 아이템 배치 → LateUpdate 에서 적용.
        // ==================================================================
        private PlayerControllerB rigFor;
        /// <summary>
        /// Built for the holder stored in rigFor and rebuilt whenever the holder changes.
        /// </summary>
        private ArmRig armsRig, bodyRig;

        /// <summary>
        /// Invalid rigs are still returned; SolveBody then places the item but skips the arm IK.
        /// </summary>
        private ArmRig GetRig(bool fp)
        {
            if (rigFor != playerHeldBy)
            {
                rigFor = playerHeldBy;
                armsRig = ArmRig.From(playerHeldBy.thisPlayerModelArms);
                bodyRig = ArmRig.From(playerHeldBy.thisPlayerModel);
                if (!armsRig.Valid || !bodyRig.Valid)
                    Plugin.Log.LogWarning("팔 뼈대를 찾지 못했습니다. (카메라는 올라가지만 팔 IK 는 꺼짐)");
            }
            return fp ? armsRig : bodyRig;
        }

        /// <summary>
        /// Runs after base LateUpdate and after animation, so the pose and IK written here override
        /// the animated bones for this frame.
        /// </summary>
        public override void LateUpdate()
        {
            base.LateUpdate();

            bool holder = IsLocalHolder;
            // Only the local holder can be in first person; on every other client the body-rig
            // path is used.
            bool fp = holder && IsFirstPersonView();
            if (fp != lastFpView) { lastFpView = fp; if (holder) Plugin.Log.LogInfo("[카메라] 보기 모드: " + (fp ? "1인칭" : "3인칭(자유시점)")); }

            float e = Smoother(aim);
            // Posing needs a holder, an unpocketed item and a parentObject.
            bool held = playerHeldBy != null && !isPocketed && parentObject != null;

            if (held) ApplyPose(fp, e);

            // The duplicate exists only for a local holder in first person.
            UpdateDouble(held && fp);
            if (fp) UpdateFirstPerson(e);
            else RestoreFirstPerson();
        }

        /// <summary>
        /// With detection off this always reports first person. A disabled gameplay camera means
        /// third person. Otherwise, every 0.25 s it scans all cameras for another one whose name
        /// contains "freecam", ignoring case.
        /// </summary>
        private bool IsFirstPersonView()
        {
            if (!Cfg.DetectThirdPerson.Value) return true;
            var p = playerHeldBy;
            if (p.gameplayCamera == null || !p.gameplayCamera.isActiveAndEnabled) return false;
            if (Time.unscaledTime >= freecamCheckAt)
            {
                freecamCheckAt = Time.unscaledTime + 0.25f;   // 0.25초마다만 검사 (GC 없음)
                freecamOn = false;
                foreach (var cam in Camera.allCameras)
                {
                    if (cam == null || cam == p.gameplayCamera) continue;
                    if (cam.name.IndexOf("freecam", StringComparison.OrdinalIgnoreCase) >= 0)
                    { freecamOn = true; break; }
                }
            }
            return !freecamOn;   // 자유시점(freecam)이 켜져 있으면 3인칭으로 본다
        }

        /// <summary>
        /// Static, so the scan result is shared by all camera instances.
        /// </summary>
        private static float freecamCheckAt;
        private static bool freecamOn;

        /// <summary>
        /// In first person the body rig is solved without moving the item, only to get the
        /// duplicate's pose, and the arms rig then moves the item. In third person the body rig
        /// does both.
        /// </summary>
        private void ApplyPose(bool fp, float e)
        {
            float s = transform.lossyScale.x;

            if (fp)
            {
                SolveBody(GetRig(false), false, e, s, false, out tpPos, out tpRot);
                SolveBody(GetRig(true), true, e, s, true, out _, out _);
            }
            else
            {
                SolveBody(GetRig(false), false, e, s, true, out tpPos, out tpRot);
            }
        }

        /// <summary>
        /// Blends the held pose H toward the eye pose E by e, using the pose tables indexed by Pose
        /// constants.
        /// </summary>
        private void SolveBody(ArmRig rig, bool fp, float e, float s, bool moveItem, out Vector3 outPos, out Quaternion outRot)
        {
            var p = playerHeldBy;
            var gp = p.gameplayCamera.transform;
            // H is the held pose and E the eye pose.
            var H = fp ? Pose.FpHold : Pose.TpHold;
            var E = fp ? Pose.FpEye : Pose.TpEye;

            // 3인칭에서 아이템을 움직일 때는 가슴과 머리를 플레이어의 오른쪽 축 기준으로 기울인다.
            if (!fp && moveItem && rig != null)
            {
                // The lean is tilted about the player's right axis, and skipped below 0.01
                // degrees. It is applied before the chest position is read below, so the lean also
                // moves the third-person base.
                var axis = p.transform.right;
                float leanChest = Mathf.Lerp(H.F[Pose.Spine], E.F[Pose.Spine], e);
                float leanHead = Mathf.Lerp(H.F[Pose.Head], E.F[Pose.Head], e);
                if (rig.chest != null && Mathf.Abs(leanChest) > 0.01f) rig.chest.rotation = Quaternion.AngleAxis(leanChest, axis) * rig.chest.rotation;
                if (rig.head != null && Mathf.Abs(leanHead) > 0.01f) rig.head.rotation = Quaternion.AngleAxis(leanHead, axis) * rig.head.rotation;
            }

            var camPos = gp.position;
            var camRot = gp.rotation;

            Vector3 baseP; Quaternion baseR;
            // The first-person base is the camera itself. In third person it is the chest, with
            // the player's yaw only, falling back to the raw forward when the flattened one is
            // near zero, and to 1.6 above the player when there is no chest.
            if (fp)
            {
                baseP = gp.position;
                baseR = gp.rotation;
            }
            else
            {
                var fwd = Vector3.ProjectOnPlane(p.transform.forward, Vector3.up);
                if (fwd.sqrMagnitude < 1e-6f) fwd = p.transform.forward;
                baseR = Quaternion.LookRotation(fwd.normalized, Vector3.up);
                baseP = (rig != null && rig.chest != null) ? rig.chest.position : p.transform.position + Vector3.up * 1.6f;
            }

            // Each target subtracts its rotated, scaled model offset, so the model center lands on
            // the hold point and the viewfinder lands on the eye point.
            var hr = baseR * Quaternion.Euler(H.V[Pose.CamRot]);
            var er = camRot * Quaternion.Euler(E.V[Pose.CamRot]);
            var hp = baseP + baseR * H.V[Pose.CamPos] - hr * (CenterLocal * s);
            var ep = camPos + camRot * E.V[Pose.CamPos] - er * (ViewfinderLocal * s);

            // ---- final item pose ---------------------------------
            var path = Quaternion.Slerp(baseR, camRot, e);
            var ip = Vector3.Lerp(hp, ep, e) + path * Vector3.up * (Cfg.ArcHeight.Value * Mathf.Sin(e * Mathf.PI));
            var ir = Quaternion.Slerp(hr, er, e);

            if (moveItem) transform.SetPositionAndRotation(ip, ir);
            outPos = ip;
            outRot = ir;

            // Without a valid rig, the item pose is still produced and only the arms are left
            // alone.
            if (rig == null || !rig.Valid) return;

            // Shoulders are twisted before IK, so the upper arms start from their adjusted
            // positions.
            Twist(rig.shoulderR, path, Vector3.Lerp(H.V[Pose.ShoulderR], E.V[Pose.ShoulderR], e));
            Twist(rig.shoulderL, path, Vector3.Lerp(H.V[Pose.ShoulderL], E.V[Pose.ShoulderL], e));

            // Hand targets and elbow hints are offsets in the item's frame and the path frame,
            // scaled with the item for the hands.
            var tr = ip + ir * (Vector3.Lerp(H.V[Pose.RHandPos], E.V[Pose.RHandPos], e) * s);
            var tl = ip + ir * (Vector3.Lerp(H.V[Pose.LHandPos], E.V[Pose.LHandPos], e) * s);
            var elbowHintR = rig.upperR.position + path * Vector3.Lerp(H.V[Pose.ElbowR], E.V[Pose.ElbowR], e);
            var elbowHintL = rig.upperL.position + path * Vector3.Lerp(H.V[Pose.ElbowL], E.V[Pose.ElbowL], e);

            TwoBoneIK.Solve(rig.upperR, rig.lowerR, rig.handR, tr, null, elbowHintR, 1f);
            TwoBoneIK.Solve(rig.upperL, rig.lowerL, rig.handL, tl, null, elbowHintL, 1f);

            // Hand twists come after IK, so the IK solve does not overwrite them.
            Twist(rig.handR, path, Vector3.Lerp(H.V[Pose.RHandRot], E.V[Pose.RHandRot], e));
            Twist(rig.handL, path, Vector3.Lerp(H.V[Pose.LHandRot], E.V[Pose.LHandRot], e));
        }

        private void UpdateDouble(bool on)
        {
            // The visual uses layer 6 unless the duplicate is on, in which case it takes the
            // first-person arms' layer.
            int targetLayer = 6;
            if (on && playerHeldBy != null && playerHeldBy.thisPlayerModelArms != null)
                targetLayer = playerHeldBy.thisPlayerModelArms.gameObject.layer;

            // The layer change is recursive and is done only when the target layer changes.
            if (visual != null && targetLayer != visualLayer) { SetLayer(visual, targetLayer); visualLayer = targetLayer; }

            if (!on)
            {
                if (dbl != null && dbl.activeSelf) dbl.SetActive(false);
                return;
            }

            // Created lazily; if Visual is missing it stays null and nothing is shown.
            if (dbl == null) MakeDouble();
            if (dbl == null) return;
            if (!dbl.activeSelf) dbl.SetActive(true);

            // The duplicate follows the body model's layer.
            if (playerHeldBy.thisPlayerModel != null)
            {
                int mirrorLayer = playerHeldBy.thisPlayerModel.gameObject.layer;
                if (dbl.layer != mirrorLayer) SetLayer(dbl.transform, mirrorLayer);
            }

            // Placed at the body-rig pose from ApplyPose, with the world scale copied because the
            // duplicate is an unparented root object.
            dbl.transform.SetPositionAndRotation(tpPos, tpRot);
            dbl.transform.localScale = transform.lossyScale;
            CopyLocal(bodyNode, dblBody);
            CopyLocal(button, dblButton);
            CopyLocal(glow, dblGlow);
            CopyLocal(photo, dblPhoto);
        }

        /// <summary>
        /// Clones the visual with every light object and collider removed. Its renderers are
        /// re-enabled because SetHidden may have disabled them on the source at clone time.
        /// </summary>
        private void MakeDouble()
        {
            if (visual == null) return;
            dbl = Instantiate(visual.gameObject);
            dbl.name = "PolaroidMirrorDouble";

            // 복제본이 빛·물리까지 다시 켜면 안 된다.
            foreach (var l in dbl.GetComponentsInChildren<Light>(true)) if (l != null) DestroyImmediate(l.gameObject);
            foreach (var c in dbl.GetComponentsInChildren<Collider>(true)) if (c != null) DestroyImmediate(c);

            foreach (var r in dbl.GetComponentsInChildren<Renderer>(true)) r.enabled = true;
            dblBody = Deep(dbl.transform, "Body");
            dblButton = Deep(dbl.transform, "ShutterButton");
            dblGlow = Deep(dbl.transform, "FlashGlow");
            dblPhoto = Deep(dbl.transform, "Photo");
        }

        private static void CopyLocal(Transform from, Transform to)
        {
            if (from == null || to == null) return;
            to.localPosition = from.localPosition;
            to.localRotation = from.localRotation;
            to.localScale = from.localScale;
        }

        /// <summary>
        /// Applies the layer to t and all its descendants recursively.
        /// </summary>
        private static void SetLayer(Transform t, int layer)
        {
            t.gameObject.layer = layer;
            foreach (Transform c in t) SetLayer(c, layer);
        }

        /// <summary>
        /// Applies an Euler rotation given in frame's axes on top of the current world rotation;
        /// near-zero angles are skipped.
        /// </summary>
        private static void Twist(Transform t, Quaternion frame, Vector3 euler)
        {
            if (t == null || euler.sqrMagnitude < 1e-6f) return;
            t.rotation = frame * Quaternion.Euler(euler) * Quaternion.Inverse(frame) * t.rotation;
        }

        public void EditorAim(bool eye)
        {
            // Only the local holder can change aim this way, and the change is broadcast.
            if (IsLocalHolder) SetAim(eye, true);
        }

        /// <summary>
        /// Quintic smootherstep, 6x⁵ − 15x⁴ + 10x³, which has zero slope at 0 and 1. An input of
        /// 0.25 gives about 0.10, and 0.5 gives 0.5.
        /// </summary>
        private static float Smoother(float x)
        {
            x = Mathf.Clamp01(x);
            return x * x * x * (x * (x * 6f - 15f) + 10f);
        }

        private void UpdateFirstPerson(float e)
        {
            // The viewfinder remaps e from [start, 1] to [0, 1]; with start 0.6, e = 0.8 gives
            // 0.5. Capping start at 0.99 keeps the divisor above zero.
            float start = Mathf.Clamp(Cfg.OverlayStart.Value, 0f, 0.99f);
            bool editing = PoseEditor.IsOpen && PoseEditor.HideViewfinder;
            // 뷰파인더는 OverlayStart 이후 구간에서만 서서히 나타난다.
            float ov = editing ? 0f : Mathf.Clamp01((e - start) / (1f - start));

            // The overlay is driven while any raise remains and hidden once, when this instance
            // gave it up.
            if (e > 0.0001f || ov > 0f) { ViewfinderOverlay.Get().Set(ov); overlayOwned = true; }
            else if (overlayOwned) { ViewfinderOverlay.HideNow(); overlayOwned = false; }

            // The model and arms hide only when the viewfinder is essentially opaque.
            SetHidden(ov >= 0.995f);

            var cam = playerHeldBy != null ? playerHeldBy.gameplayCamera : null;
            if (cam != null)
            {
                if (ov > 0f)
                {
                    // The base FOV is captured once per zoom session, on the first frame the
                    // viewfinder is visible.
                    if (!fovActive) { fovActive = true; fovCam = cam; baseFov = cam.fieldOfView; }
                    if (zoomFov < 0f) zoomFov = Cfg.ZoomFov.Value;
                    // Scrolling only counts when fully raised. Scrolling up lowers the FOV by
                    // ZoomStep, zooming in, clamped to ZoomMin..ZoomMax.
                    if (ov >= 0.99f && Mouse.current != null && !PoseEditor.IsOpen)
                    {
                        float sy = Mouse.current.scroll.ReadValue().y;
                        if (Mathf.Abs(sy) > 0.01f)
                            zoomFov = Mathf.Clamp(zoomFov - Mathf.Sign(sy) * Cfg.ZoomStep.Value, Cfg.ZoomMin.Value, Cfg.ZoomMax.Value);
                    }
                    // The FOV blends with the overlay fade. With a base of 66 and zoom of 33 the
                    // overlay shows a factor of 2; the Max keeps the divisor at least 1.
                    cam.fieldOfView = Mathf.Lerp(baseFov, zoomFov, ov);
                    ViewfinderOverlay.Get().SetZoom(baseFov / Mathf.Max(1f, zoomFov));
                }
                else if (fovActive) { cam.fieldOfView = baseFov; fovActive = false; zoomFov = -1f; }
            }
        }

        /// <summary>
        /// Renderers named FlashBurst keep their state. Showing re-enables only the arms renderer
        /// that was hidden earlier.
        /// </summary>
        private void SetHidden(bool hide)
        {
            if (hide == hiddenModel) return;
            hiddenModel = hide;
            Plugin.Log.LogInfo("[카메라] 1인칭 모델 " + (hide ? "숨김" : "다시 보임"));

            if (myRenderers != null)
                foreach (var r in myRenderers)
                    if (r != null && r.gameObject.name != "FlashBurst") r.enabled = !hide;

            if (hide && playerHeldBy != null)
            {
                hiddenArms = playerHeldBy.thisPlayerModelArms;
                if (hiddenArms != null) hiddenArms.enabled = false;
            }
            else if (!hide && hiddenArms != null)
            {
                hiddenArms.enabled = true;
                hiddenArms = null;
            }
        }

        /// <summary>
        /// Undoes hiding, zoom and the overlay whenever the view is not local first person.
        /// </summary>
        private void RestoreFirstPerson()
        {
            SetHidden(false);
            if (fovActive && fovCam != null) fovCam.fieldOfView = baseFov;
            fovActive = false;
            if (overlayOwned) { ViewfinderOverlay.HideNow(); overlayOwned = false; }
        }

        // ------------------------------------------------------------------
        //  주머니에 넣기 / 버리기 / 파괴 시 조준 상태가 남아 있지 않도록 정리.
        //  바닐라 PocketItem/DiscardItem 의 예외는 기록만 하고 삼킨다.
        // ------------------------------------------------------------------
        private void ForceReset()
        {
            // Lowering is broadcast only if this client holds the item and was aiming. Every local
            // effect is undone, and zoomFov is cleared so the next zoom starts from config.
            bool held = IsLocalHolder;
            if (aimWanted && held) PolaroidNet.SendAim(this, false);
            aimWanted = false; autoLower = false; aim = 0f;
            SetHidden(false); UpdateDouble(false);
            if (fovActive && fovCam != null) fovCam.fieldOfView = baseFov;
            fovActive = false; zoomFov = -1f;
            if (overlayOwned) { ViewfinderOverlay.HideNow(); overlayOwned = false; }
        }

        public override void PocketItem()
        {
            // ForceReset runs before the base call, so IsLocalHolder is evaluated with the holder
            // state as it was on entry.
            ForceReset();
            try { base.PocketItem(); }
            catch (Exception e) { Plugin.Log.LogWarning("바닐라 PocketItem 오류: " + e.Message); }
        }

        public override void DiscardItem()
        {
            ForceReset();
            try { base.DiscardItem(); }
            catch (Exception e) { Plugin.Log.LogWarning("바닐라 DiscardItem 오류: " + e.Message); }
        }

        public override void OnDestroy()
        {
            // The duplicate is a separate root object, so it is destroyed explicitly with the
            // item.
            ForceReset();
            if (dbl != null) Destroy(dbl);
            base.OnDestroy();
        }
    }
}
