/*
 * Declares the mod's settings and binds them in two groups: player-facing entries with Korean and
 * English names go to the given config file, and fixed internal entries go to a separate throwaway
 * file. Bind has to run once before any entry is read, since every field stays null until then. V
 * turns the comma-separated vector strings used for hold positions and rotations into a Vector3.
 */
using System.Globalization;
using BepInEx.Configuration;
using UnityEngine;

namespace PolaroidCompany
{
    /// <summary>
    /// All members are static so any code can read a setting directly, e.g. Cfg.Price.Value, once
    /// Bind has run.
    /// </summary>
    internal static class Cfg
    {
        // ---- Player-facing settings ----
        public static ConfigEntry<int> Price;
        public static ConfigEntry<Language> Lang;
        public static ConfigEntry<string> HoldAnim;
        public static ConfigEntry<bool> TwoHandedAnim;
        /// <summary>
        /// Position and rotation entries are stored as "x,y,z" text and decoded with V, so they
        /// need exactly three comma-separated parts.
        /// </summary>
        public static ConfigEntry<string> HoldPos;
        public static ConfigEntry<string> HoldRot;

        public static ConfigEntry<float> RaiseTime;
        public static ConfigEntry<float> LowerTime;
        /// <summary>
        /// ArcHeight, OverlayStart, EmissionScale and DetectThirdPerson are bound to the hidden
        /// file, so players cannot change them.
        /// </summary>
        public static ConfigEntry<float> ArcHeight;
        public static ConfigEntry<float> OverlayStart;
        public static ConfigEntry<float> ZoomFov;
        public static ConfigEntry<float> HoldAfterShot;
        public static ConfigEntry<float> ShotCooldown;
        public static ConfigEntry<float> FlashBrightness;
        public static ConfigEntry<float> EmissionScale;
        public static ConfigEntry<float> ModelScale;
        public static ConfigEntry<bool> DetectThirdPerson;

        // ---- Viewfinder zoom ----
        public static ConfigEntry<float> ZoomMin;     // narrowest = max zoom-in
        public static ConfigEntry<float> ZoomMax;     // widest = max zoom-out
        /// <summary>
        /// At the defaults, zooming from 56 to the narrowest 18 covers 38 degrees, or 9.5 wheel
        /// steps of 4.
        /// </summary>
        public static ConfigEntry<float> ZoomStep;

        // ---- Photo ----
        public static ConfigEntry<float> DevelopMin;
        public static ConfigEntry<float> DevelopMax;
        public static ConfigEntry<string> PhotoHoldPos;
        public static ConfigEntry<string> PhotoHoldRot;
        public static ConfigEntry<string> PhotoFpPos;
        public static ConfigEntry<string> PhotoFpRot;
        public static ConfigEntry<float> PhotoScale;

        // ---- Photo quality / colour ----
        public static ConfigEntry<float> RenderScale;
        public static ConfigEntry<float> PhotoContrast;
        public static ConfigEntry<float> PhotoSaturation;
        public static ConfigEntry<float> PhotoGamma;
        /// <summary>
        /// PhotoQuality and RenderScale give their ranges only in the description text; no
        /// acceptable-value range is attached, so whatever the file holds is returned as is.
        /// </summary>
        public static ConfigEntry<int> PhotoQuality;

        public static ConfigEntry<string> PaintKey;
        public static ConfigEntry<string> WallKey;

        // ---- Internal only (never shown anywhere) ----
        // Bound to a throwaway temp file that is never saved, so the player's
        // config file doesn't list these entries.
        static ConfigFile hidden;

        /// <summary>
        /// Must be called with the player's config file before any entry is used.
        /// </summary>
        public static void Bind(ConfigFile c)
        {
            // The leading numbers in the section names keep the groups in a fixed order when they
            // are sorted by name.
            Lang                = c.Bind("1. 일반 (General)", "언어 (Language)", Language.Korean,
                "화면 글자 언어 (게임 재시작 후 적용) / Display language (restart required): Korean, English, Chinese, Japanese");
            Price               = c.Bind("1. 일반 (General)", "가격 (Price)", 100,
                "터미널 상점 가격 / Store price (credits)");
            PaintKey            = c.Bind("2. 조작 키 (Keys)", "꾸미기 키 (Decorate key)", "R",
                "사진을 크게 볼 때 이 키로 꾸미기 / Key to decorate while viewing a photo");
            WallKey             = c.Bind("2. 조작 키 (Keys)", "벽에 붙이기 키 (Hang on wall key)", "F",
                "사진을 들고 함선 벽을 보며 누르기 / Key to hang a photo on the ship wall");
            ModelScale          = c.Bind("3. 카메라 (Camera)", "카메라 크기 (Camera size)", 2.03f,
                "카메라 크기 배율 (End 편집기에서도 조절) / Camera size multiplier");
            RaiseTime           = c.Bind("3. 카메라 (Camera)", "올리는 시간 (Raise time)", 0.38f,
                "카메라를 눈까지 올리는 시간(초) / Seconds to raise the camera to your eye");
            LowerTime           = c.Bind("3. 카메라 (Camera)", "내리는 시간 (Lower time)", 0.3f,
                "카메라를 내리는 시간(초) / Seconds to lower the camera");
            HoldAfterShot       = c.Bind("3. 카메라 (Camera)", "찍고 나서 유지 시간 (Hold after shot)", 0.45f,
                "찰칵 후 자동으로 내리기까지(초) / Seconds before lowering after a shot");
            ShotCooldown        = c.Bind("3. 카메라 (Camera)", "연속 촬영 대기 (Shot cooldown)", 0.8f,
                "다음 촬영까지 대기(초) / Seconds between shots");
            FlashBrightness     = c.Bind("3. 카메라 (Camera)", "플래시 밝기 (Flash brightness)", 1f,
                "주변을 비추는 플래시 빛 배율 / Flash light multiplier");

            ZoomFov             = c.Bind("4. 뷰파인더 (Viewfinder)", "기본 시야각 (Default FOV)", 56f,
                "뷰파인더 기본 시야각 (게임 기본 66) / Viewfinder default FOV");
            ZoomMin             = c.Bind("4. 뷰파인더 (Viewfinder)", "최대 줌 시야각 (Max zoom FOV)", 18f,
                "휠로 줌 인 할 수 있는 가장 좁은 시야각 / Narrowest FOV when zooming in");
            ZoomMax             = c.Bind("4. 뷰파인더 (Viewfinder)", "최소 줌 시야각 (Min zoom FOV)", 70f,
                "휠로 줌 아웃 할 수 있는 가장 넓은 시야각 / Widest FOV when zooming out");
            ZoomStep            = c.Bind("4. 뷰파인더 (Viewfinder)", "휠 한 칸 줌 (Zoom per wheel step)", 4f,
                "휠 한 칸에 바뀌는 시야각 / FOV change per wheel step");

            PhotoScale          = c.Bind("5. 사진 (Photo)", "사진 크기 (Photo size)", 2.4f,
                "사진 크기 배율 (게임 재시작 후 적용) / Photo size multiplier (restart required)");
            DevelopMin          = c.Bind("5. 사진 (Photo)", "현상 시간 최소 (Develop min)", 5f,
                "사진이 다 나타나기까지 최소(초) / Minimum seconds to develop");
            DevelopMax          = c.Bind("5. 사진 (Photo)", "현상 시간 최대 (Develop max)", 10f,
                "사진이 다 나타나기까지 최대(초) / Maximum seconds to develop");
            PhotoQuality        = c.Bind("5. 사진 (Photo)", "JPG 품질 (JPG quality)", 92,
                "사진 화질 50~100 / Photo quality 50-100");
            RenderScale         = c.Bind("5. 사진 (Photo)", "촬영 해상도 배율 (Render scale)", 2f,
                "클수록 선명 1~4 / Higher is sharper, 1-4");
            PhotoContrast       = c.Bind("5. 사진 (Photo)", "대비 (Contrast)", 1.12f, "사진 대비 보정 / Photo contrast");
            PhotoSaturation     = c.Bind("5. 사진 (Photo)", "채도 (Saturation)", 1.12f, "사진 채도 보정 / Photo saturation");
            PhotoGamma          = c.Bind("5. 사진 (Photo)", "감마 (Gamma)", 1.08f, "1보다 크면 덜 뿌옇게 / Above 1 = less washed out");

            // The fresh GUID in the file name means no file exists there yet, so every hidden
            // entry starts from the default written in code.
            hidden              = new ConfigFile(System.IO.Path.Combine(System.IO.Path.GetTempPath(),
                "PolaroidCompany_internal_" + System.Guid.NewGuid().ToString("N") + ".cfg"), false);
            // With save-on-set off, assigning to these entries changes them in memory only.
            hidden.SaveOnConfigSet = false;
            HoldAnim            = hidden.Bind("i", "HoldAnim", "HoldLung", "");
            TwoHandedAnim       = hidden.Bind("i", "TwoHandedAnim", true, "");
            // Vector defaults use '.' decimals and ',' separators to match V's invariant-culture
            // parsing, e.g. "0,0.03,0" becomes (0, 0.03, 0).
            HoldPos             = hidden.Bind("i", "HoldPos", "0,0.03,0", "");
            HoldRot             = hidden.Bind("i", "HoldRot", "0,0,0", "");
            ArcHeight           = hidden.Bind("i", "ArcHeight", 0.05f, "");
            OverlayStart        = hidden.Bind("i", "OverlayStart", 0.72f, "");
            EmissionScale       = hidden.Bind("i", "EmissionScale", 30f, "");
            DetectThirdPerson   = hidden.Bind("i", "DetectThirdPerson", true, "");
            PhotoFpPos          = hidden.Bind("i", "PhotoFpPos", "0.15,-0.16,0.42", "");
            PhotoFpRot          = hidden.Bind("i", "PhotoFpRot", "-82,-8,0", "");
            PhotoHoldPos        = hidden.Bind("i", "PhotoHoldPos", "0,0.02,0", "");
            PhotoHoldRot        = hidden.Bind("i", "PhotoHoldRot", "90,0,0", "");
        }

        /// <summary>
        /// Splits on commas only, so a decimal comma such as "0,5,1,2" gives four parts and the
        /// result is Vector3.zero.
        /// </summary>
        public static Vector3 V(ConfigEntry<string> e)
        {
            var p = e.Value.Split(',');
            if (p.Length != 3) return Vector3.zero;
            // The TryParse results are ignored, so a part that fails to parse comes out as 0:
            // "1,abc,3" gives (1, 0, 3).
            float.TryParse(p[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out float x);
            float.TryParse(p[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out float y);
            float.TryParse(p[2].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out float z);
            return new Vector3(x, y, z);
        }
    }
}
