using System.Collections.Generic;
using UnityEngine;

namespace PolaroidCompany
{
    // 사진 + 그림층 + 도장을 한 장의 카드로 합친다 (꾸미기 화면이 보여 준 그대로)
    internal static class PhotoCompose
    {
        const int W = 528, H = 642;

        // Straight (non-premultiplied) alpha "over": above is laid on below.
        public static Color32 Over(Color32 below, Color32 above)
        {
            float a = above.a / 255f, b = below.a / 255f * (1f - a), outA = a + b;
            if (outA <= 0f) return new Color32(0, 0, 0, 0);
            return new Color32(
                (byte)((above.r * a + below.r * b) / outA + 0.5f),
                (byte)((above.g * a + below.g * b) / outA + 0.5f),
                (byte)((above.b * a + below.b * b) / outA + 0.5f),
                (byte)(outA * 255f + 0.5f));
        }

        public static Color32[] Composite(Color32[] basePx, Color32[] overlay, List<Sticker> stickers)
        {
            var card = (Color32[])basePx.Clone();
            if (overlay != null && overlay.Length == card.Length)
                for (int i = 0; i < card.Length; i++)
                    if (overlay[i].a != 0) card[i] = Over(card[i], overlay[i]);
            if (stickers == null) return card;
            foreach (var s in stickers)
            {
                // An index the sticker folder doesn't hold is left out, as the paint screen shows no picture for it.
                if (s.idx < 0 || s.idx >= StickerLib.Tex.Length) continue;
                Texture2D tex = StickerLib.Tex[s.idx];
                Color32[] px = tex.GetPixels32();
                int tw = tex.width, th = tex.height;
                float size = StickerLib.BaseSize * s.scale;
                if (size <= 0f) continue;
                // The view is turned counter-clockwise by rot, so each card pixel is turned back
                // by -rot into the sticker's own square and sampled there (nearest texel).
                float rad = s.rot * Mathf.Deg2Rad, cos = Mathf.Cos(rad), sin = Mathf.Sin(rad);
                float reach = size * 0.7072f;   // half the diagonal of the turned square
                int minX = Mathf.Max(0, Mathf.FloorToInt(s.x - reach)), maxX = Mathf.Min(W - 1, Mathf.CeilToInt(s.x + reach));
                int minY = Mathf.Max(0, Mathf.FloorToInt(s.y - reach)), maxY = Mathf.Min(H - 1, Mathf.CeilToInt(s.y + reach));
                for (int y = minY; y <= maxY; y++)
                {
                    for (int x = minX; x <= maxX; x++)
                    {
                        float dx = x + 0.5f - s.x, dy = y + 0.5f - s.y;
                        float u = (dx * cos + dy * sin) / size + 0.5f;
                        float v = (-dx * sin + dy * cos) / size + 0.5f;
                        if (u < 0f || u >= 1f || v < 0f || v >= 1f) continue;
                        Color32 c = px[Mathf.Min(th - 1, (int)(v * th)) * tw + Mathf.Min(tw - 1, (int)(u * tw))];
                        if (c.a != 0) card[y * W + x] = Over(card[y * W + x], c);
                    }
                }
            }
            return card;
        }
    }
}
