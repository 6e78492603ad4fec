/*
 * Adds two items to the game through LethalLib when the plugin loads: a buyable camera built from
 * a GLB model shipped beside the plugin, and a scrap photo whose value fields are all zero. Awake
 * binds the configuration, drops leftover entries, migrates stored photos and saves once. It then
 * loads the model and stickers, builds both prefabs and applies the Harmony patches. The camera
 * has to be built before the photo, because the photo reuses the camera's icon. The patches clear
 * stored photos when the ship resets on the server, set up game-derived assets and networking when
 * a round starts, and block scroll-wheel slot changes while the camera is aiming.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using GameNetcodeStuff;
using HarmonyLib;
using LethalLib.Modules;
using Unity.Netcode;
using UnityEngine;

namespace PolaroidCompany {
    [BepInPlugin(GUID, NAME, VERSION)]
    [BepInDependency(LethalLib.Plugin.ModGUID)]
    public class Plugin : BaseUnityPlugin {
        public const string GUID = "aldara.PolaroidCompany";
        public const string NAME = "PolaroidCompany";
        public const string VERSION = "1.0.0";

        internal static ManualLogSource Log;
        internal static Plugin Instance;
        /// <summary>
        /// These are set during Awake and read from other classes; if the model file is missing
        /// they stay null, because Awake returns before the items are built.
        /// </summary>
        internal static GlbModel Model;
        internal static Item CameraItem;
        internal static GameObject CameraPrefab;
        internal static Item PhotoItemProps;
        internal static GameObject PhotoPrefab;

        void Awake() {
            Log = Logger;
            Instance = this;
            Cfg.Bind(Config);
            Pose.Bind(Config);
            // With SaveOnConfigSet off, the cleanup and migration below change the config in
            // memory only, and the single Save afterwards writes everything once.
            Config.SaveOnConfigSet = false;
            CleanOldEntries();
            PhotoStore.MigrateAll();
            Config.Save();
            PoseEditor.Create();

            var dir = Path.GetDirectoryName(Info.Location);
            var glb = Path.Combine(dir, "polaroid_camera.glb");
            // Without the model file, Awake stops here: no items are registered and no patches are
            // applied.
            if (!File.Exists(glb)) {
                Log.LogError("polaroid_camera.glb 파일이 모드 폴더에 없습니다: " + glb);
                return;
            }
            Model = GlbModel.Load(File.ReadAllBytes(glb));
            StickerLib.Load(Path.Combine(dir, "stickers"));

            CreateCameraItem(dir);
            CreatePhotoItem();

            var harmony = new Harmony(GUID);
            harmony.PatchAll(typeof(Patches));
            harmony.PatchAll(typeof(TerminalAlias));
            // The scroll patch sits in its own try, so a failure here only loses the wheel lock
            // and the plugin still finishes loading.
            try { harmony.PatchAll(typeof(ScrollPatch)); }
            catch (Exception e) { Log.LogWarning("휠 잠금 패치 실패(줌할 때 슬롯이 바뀔 수 있음): " + e.Message); }
            Log.LogInfo("PolaroidCompany 1.0.0 로드 완료");
        }

        // 예전 버전에서 남은 설정 항목을 파일에서 제거
        void CleanOldEntries() {
            try {
                // ConfigFile keeps entries that were read from the file but never bound in this
                // non-public property, reached by reflection. Clearing it leaves them out of the
                // next save, and any failure is only logged.
                var prop = typeof(ConfigFile).GetProperty("OrphanedEntries",
                    System.Reflection.BindingFlags.NonPublic |
                    System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
                var orphan = prop != null ? prop.GetValue(Config) as IDictionary : null;
                if (orphan != null && orphan.Count > 0) {
                    Log.LogInfo("예전 설정 항목 " + orphan.Count + "개 정리");
                    orphan.Clear();
                }
            } catch (Exception e) { Log.LogWarning("설정 정리 실패: " + e.Message); }
        }

        // 인화된 사진(별도 아이템)
        void CreatePhotoItem() {
            var prefab = NetworkPrefabs.CreateNetworkPrefab("PolaroidPhoto");
            prefab.layer = 6;
            prefab.tag = "PhysicsProp";

            // The configured scale is clamped to 0.3–8, so a setting of 10 gives a scale of 8 and
            // 0.1 gives 0.3.
            prefab.transform.localScale = Vector3.one * Mathf.Clamp(Cfg.PhotoScale.Value, 0.3f, 8f);

            var src = prefab.AddComponent<AudioSource>();
            src.playOnAwake = false;
            src.spatialBlend = 1f;

            var col = prefab.AddComponent<BoxCollider>();
            col.size = new Vector3(0.09f, 0.02f, 0.11f);

            var visual = new GameObject("Visual");
            visual.layer = 6;
            visual.transform.SetParent(prefab.transform, false);
            var node = Model.InstantiateNode("Photo", visual.transform);
            // 사진 면의 텍스처를 좌우로 뒤집는다
            if (node != null) {
                var face = node.transform.Find("PhotoImage");
                if (face != null) GlbModel.FlipU(face.GetComponent<MeshFilter>());
            }

            // 스캔하면 이름이 나오게 스캔 노드를 단다
            var scanGo = new GameObject("ScanNode") { layer = 22 };
            scanGo.transform.SetParent(prefab.transform, false);
            scanGo.AddComponent<BoxCollider>().size = Vector3.one * 0.08f;
            var scan = scanGo.AddComponent<ScanNodeProperties>();
            scan.headerText = Lang.Get("photo_name");
            scan.subText = Lang.Get("photo_sub");
            scan.nodeType = 2;
            scan.minRange = 1;
            scan.maxRange = 13;
            scan.requiresLineOfSight = true;

            var item = ScriptableObject.CreateInstance<Item>();
            item.name = "PolaroidPhotoItem";
            item.itemName = Lang.Get("photo_name");
            item.spawnPrefab = prefab;
            item.weight = 1.0f;
            item.isScrap = true;
            item.minValue = 0;
            item.maxValue = 0;
            item.creditsWorth = 0;
            item.canBeGrabbedBeforeGameStart = true;
            item.itemSpawnsOnGround = true;
            item.saveItemVariable = true;
            item.twoHanded = false;
            item.twoHandedAnimation = false;
            item.holdButtonUse = false;
            // Hold offsets are read from config once, here; changing those values later does not
            // update this registered Item.
            item.positionOffset = Cfg.V(Cfg.PhotoHoldPos);
            item.rotationOffset = Cfg.V(Cfg.PhotoHoldRot);
            item.restingRotation = Vector3.zero;
            item.verticalOffset = 0.01f;
            item.allowDroppingAheadOfPlayer = true;
            item.meshVariants = new Mesh[0];
            item.materialVariants = new Material[0];
            item.toolTips = new[] { Lang.Get("tip_view"), Lang.Get("tip_wall", Cfg.WallKey.Value.ToUpper()) };
            // The icon is copied from the camera, so CreateCameraItem must run first; otherwise
            // the photo has no icon.
            item.itemIcon = CameraItem != null ? CameraItem.itemIcon : null;
            // This item sets no sounds of its own, so EnsureSfx fills in grab, drop and pocket
            // sounds with generated clips.
            PolaroidAssets.EnsureSfx(item);

            var comp = prefab.AddComponent<PolaroidPhotoItem>();
            comp.itemProperties = item;
            comp.grabbable = true;
            comp.grabbableToEnemies = true;

            PhotoItemProps = item;
            PhotoPrefab = prefab;

            Utilities.FixMixerGroups(prefab);
            Items.RegisterItem(item);
        }

        void CreateCameraItem(string dir) {
            var prefab = NetworkPrefabs.CreateNetworkPrefab("PolaroidCamera");
            prefab.layer = 6;
            prefab.tag = "PhysicsProp";
            // Model scale is clamped to 0.3–5. Because it is applied to the root, the model and
            // both colliders scale together.
            prefab.transform.localScale = Vector3.one * Mathf.Clamp(Cfg.ModelScale.Value, 0.3f, 5f);

            var src = prefab.AddComponent<AudioSource>();
            src.playOnAwake = false;
            src.spatialBlend = 1f;
            // Linear rolloff fades the camera's sounds evenly from full volume at 1 unit to
            // silence at 20.
            src.rolloffMode = AudioRolloffMode.Linear;
            src.minDistance = 1f;
            src.maxDistance = 20f;

            var col = prefab.AddComponent<BoxCollider>();
            // The collider centre is raised by half of its 0.12 height, so its bottom sits at the
            // prefab origin.
            col.center = new Vector3(0f, 0.058f, 0f);
            col.size = new Vector3(0.16f, 0.12f, 0.14f);

            var visual = new GameObject("Visual");
            visual.layer = 6;
            visual.transform.SetParent(prefab.transform, false);
            Model.Instantiate(visual.transform);

            // 스캔하면 이름이 나오게 스캔 노드를 단다
            var scanGo = new GameObject("ScanNode") { layer = 22 };
            scanGo.transform.SetParent(prefab.transform, false);
            scanGo.transform.localPosition = new Vector3(0f, 0.06f, 0f);
            scanGo.AddComponent<BoxCollider>().size = Vector3.one * 0.1f;
            var scan = scanGo.AddComponent<ScanNodeProperties>();
            scan.headerText = Lang.Get("cam_name");
            scan.subText = Lang.Get("cam_sub");
            scan.nodeType = 0;
            scan.minRange = 1;
            scan.maxRange = 13;
            scan.requiresLineOfSight = true;

            var item = ScriptableObject.CreateInstance<Item>();
            item.name = "PolaroidCameraItem";
            item.itemName = Lang.Get("cam_name");
            item.spawnPrefab = prefab;
            item.weight = 1.04f;
            item.canBeGrabbedBeforeGameStart = true;
            item.isScrap = false;
            // The same configured price is passed again at registration below.
            item.creditsWorth = Cfg.Price.Value;
            item.highestSalePercentage = 80;
            item.twoHanded = false;
            item.twoHandedAnimation = Cfg.TwoHandedAnim.Value;
            item.grabAnim = Cfg.HoldAnim.Value;
            item.holdButtonUse = false;
            item.requiresBattery = false;
            item.syncUseFunction = false;
            item.positionOffset = Cfg.V(Cfg.HoldPos);
            item.rotationOffset = Cfg.V(Cfg.HoldRot);
            item.restingRotation = Vector3.zero;
            item.verticalOffset = 0.01f;
            item.floorYOffset = 0;
            item.isConductiveMetal = false;
            item.allowDroppingAheadOfPlayer = true;
            item.meshVariants = new Mesh[0];
            item.materialVariants = new Material[0];
            item.toolTips = new[] { Lang.Get("tip_aim"), Lang.Get("tip_lower") };
            // The icon is null when icon_item.png is missing or cannot be decoded.
            item.itemIcon = PolaroidAssets.LoadIcon(Path.Combine(dir, "icon_item.png"));
            // Called after the icon is loaded and before InitFromGame; at round start these sounds
            // are replaced by flashlight sounds if one is found.
            PolaroidAssets.EnsureSfx(item);

            var comp = prefab.AddComponent<PolaroidCameraItem>();
            comp.itemProperties = item;
            comp.grabbable = true;
            comp.grabbableToEnemies = true;

            CameraItem = item;
            CameraPrefab = prefab;

            // This terminal node holds the camera's info text, shown without the previous screen
            // text.
            var node = ScriptableObject.CreateInstance<TerminalNode>();
            node.clearPreviousText = true;
            node.maxCharactersToType = 25;
            node.displayText = Lang.Get("term_info");

            Utilities.FixMixerGroups(prefab);
            // Registers the camera as a shop item, with node as its info page and the configured
            // price.
            Items.RegisterShopItem(item, null, null, node, Cfg.Price.Value);
        }
    }

    // 카메라로 조준하는 동안에는 마우스 휠로 슬롯이 바뀌지 않게 막는다
    [HarmonyPatch(typeof(PlayerControllerB), "ScrollMouse_performed")]
    internal static class ScrollPatch {
        [HarmonyPrefix]
        static bool Prefix(PlayerControllerB __instance) {
            var cam = __instance.currentlyHeldObjectServer as PolaroidCameraItem;
            return cam == null || !cam.IsAiming;
        }
    }

    internal static class Patches {
        // 배가 초기화되면 서버에서 저장된 사진을 지운다
        [HarmonyPatch(typeof(StartOfRound), "ResetShip")]
        [HarmonyPostfix]
        static void ResetShip() {
            var nm = NetworkManager.Singleton;
            // Only the server clears the save; clients, and runs with no NetworkManager, return
            // here.
            if (nm == null || !nm.IsServer) return;
            PhotoStore.ClearSave();
        }

        [HarmonyPatch(typeof(StartOfRound), "Start")]
        [HarmonyPostfix]
        static void StartOfRoundStart() {
            // Runs every time StartOfRound starts, so both calls repeat for each round setup;
            // InitFromGame only fills its cached templates while they are still null.
            PolaroidAssets.InitFromGame();
            PolaroidNet.EnsureRegistered();
        }
    }
}
