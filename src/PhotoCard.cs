using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace PolaroidCompany
{
    /// <summary>
    /// 인화지 한 장: 528x642 카드 위 474x474 사진 창 (x 27..500, y 141..614, 아래 줄부터).
    /// PolaroidPhotoItem 의 MakeBlank 와 같은 배치를 쓴다. 크기가 다르면 예전 사진으로 취급된다.
    /// </summary>
    internal static class PhotoCard
    {
        const int W = 528, H = 642, Win = 474, Left = 27, Bottom = 141;

        // 따뜻한 흰 종이색과, 아직 현상되지 않은 인화면의 어두운 녹갈색
        public static readonly Color32 Paper = new Color32(244, 240, 229, 255);
        public static readonly Color32 Undeveloped = new Color32(58, 61, 50, 255);

        // 카메라 화면을 찍어 새 카드의 JPG 로 만든다
        public static byte[] Capture(Camera cam)
        {
            // Bind does not enforce the "1-4" of the description, so the clamp keeps a typo from
            // asking for a huge or empty render.
            int size = Mathf.RoundToInt(Win * Mathf.Clamp(Cfg.RenderScale.Value, 1f, 4f));
            RenderTexture rt = new RenderTexture(size, size, 24);
            Texture2D shot = new Texture2D(size, size, TextureFormat.RGBA32, false);
            RenderTexture oldTarget = cam.targetTexture, oldActive = RenderTexture.active;
            try
            {
                // A square target renders the camera's vertical view with a square aspect, so the
                // whole render is the centre square of what the player sees.
                cam.targetTexture = rt;
                cam.Render();
                RenderTexture.active = rt;
                shot.ReadPixels(new Rect(0, 0, size, size), 0, 0);
            }
            finally
            {
                // The gameplay camera must go back to the screen even if the render failed.
                cam.targetTexture = oldTarget;
                RenderTexture.active = oldActive;
                rt.Release();
                Object.Destroy(rt);
            }
            Color32[] src = shot.GetPixels32();
            Object.Destroy(shot);

            float contrast = Cfg.PhotoContrast.Value, sat = Cfg.PhotoSaturation.Value, gamma = Cfg.PhotoGamma.Value;
            Color32[] px = new Color32[W * H];
            for (int i = 0; i < px.Length; i++) px[i] = Paper;
            // Box filter: each window pixel averages the block of render pixels it covers. Integer
            // edges keep every render pixel in exactly one block at any render scale.
            for (int y = 0; y < Win; y++)
            {
                int y0 = y * size / Win, y1 = Math.Max(y0 + 1, (y + 1) * size / Win);
                for (int x = 0; x < Win; x++)
                {
                    int x0 = x * size / Win, x1 = Math.Max(x0 + 1, (x + 1) * size / Win);
                    int r = 0, g = 0, b = 0;
                    for (int sy = y0; sy < y1; sy++)
                        for (int sx = x0; sx < x1; sx++)
                        {
                            Color32 c = src[sy * size + sx];
                            r += c.r; g += c.g; b += c.b;
                        }
                    float n = (x1 - x0) * (y1 - y0) * 255f;
                    px[(Bottom + y) * W + Left + x] = Grade(r / n, g / n, b / n, contrast, sat, gamma);
                }
            }

            Texture2D card = new Texture2D(W, H, TextureFormat.RGBA32, false);
            card.SetPixels32(px);
            byte[] jpg = card.EncodeToJPG(Mathf.Clamp(Cfg.PhotoQuality.Value, 50, 100));
            Object.Destroy(card);
            Plugin.Log.LogInfo("[사진] 촬영 " + size + "px → 카드 " + jpg.Length + " 바이트");
            return jpg;
        }

        // 대비 → 채도 → 감마 순서로 색 보정
        static Color32 Grade(float r, float g, float b, float contrast, float sat, float gamma)
        {
            // Contrast pivots on mid grey, so 0.5 stays 0.5 and the ends spread apart.
            r = (r - 0.5f) * contrast + 0.5f;
            g = (g - 0.5f) * contrast + 0.5f;
            b = (b - 0.5f) * contrast + 0.5f;
            // Saturation pivots on the pixel's own luma, so greys keep their brightness.
            float l = 0.299f * r + 0.587f * g + 0.114f * b;
            r = l + (r - l) * sat;
            g = l + (g - l) * sat;
            b = l + (b - l) * sat;
            // Clamped before the power, because a negative base has no real power.
            return new Color32(Channel(r, gamma), Channel(g, gamma), Channel(b, gamma), 255);
        }

        static byte Channel(float c, float gamma)
        {
            // A gamma above 1 darkens the mid tones, so the print looks less washed out.
            return (byte)Mathf.RoundToInt(Mathf.Clamp01(Mathf.Pow(Mathf.Clamp01(c), gamma)) * 255f);
        }

        // 현상 정도 k 의 카드: 사진 창만 현상 전 색에서 사진으로 바뀌고 종이는 그대로
        public static void Develop(Color32[] full, Color32[] show, float k)
        {
            for (int i = 0; i < full.Length; i++)
            {
                int x = i % W, y = i / W;
                bool window = x >= Left && x < Left + Win && y >= Bottom && y < Bottom + Win;
                show[i] = window ? Color32.Lerp(Undeveloped, full[i], k) : full[i];
            }
        }

        // 사진 면 전체에 카드 텍스처(528x642)를 바로 보이게 붙이는 사각형
        public static Mesh FaceMesh()
        {
            // The print in the model is 0.088 x 0.107 m, the card's own 528:642, 2 mm thick in the
            // node's XZ plane, face up (+Y) with the window toward +Z, so its top edge is +Z. The
            // face sits 0.2 mm above the surface (y 0.001) so it never fights the card for depth.
            const float hw = 0.044f, hh = 0.0535f, lift = 0.0012f;
            Mesh m = new Mesh { name = "PolaroidCardFace" };
            m.vertices = new[]
            {
                new Vector3(-hw, lift, -hh), new Vector3(hw, lift, -hh),
                new Vector3(-hw, lift, hh), new Vector3(hw, lift, hh),
            };
            // Seen from above with the top edge away, U runs left to right and V bottom to top,
            // so the texture is not mirrored.
            m.uv = new[] { new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(0f, 1f), new Vector2(1f, 1f) };
            // Clockwise seen from +Y, which is Unity's front face.
            m.triangles = new[] { 0, 2, 1, 1, 2, 3 };
            m.RecalculateNormals();
            m.RecalculateBounds();
            return m;
        }
    }
}
