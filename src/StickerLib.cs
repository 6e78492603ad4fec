using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace PolaroidCompany
{
    // 모드 폴더의 stickers/*.png — 꾸미기 화면의 도장 목록
    internal static class StickerLib
    {
        // Sticker.idx indexes this array, so the order must be the same on every peer: file name order.
        public static Texture2D[] Tex = new Texture2D[0];

        // Card pixels across a sticker view at scale 1; PhotoPaint and PhotoCompose both draw at this size.
        public const float BaseSize = 110f;

        public static void Load(string folder)
        {
            var list = new List<Texture2D>();
            if (Directory.Exists(folder))
            {
                string[] files = Directory.GetFiles(folder, "*.png");
                Array.Sort(files, StringComparer.Ordinal);
                foreach (string f in files)
                {
                    // The 2x2 size is a placeholder; LoadImage resizes the texture to the image.
                    var tex = new Texture2D(2, 2, TextureFormat.RGBA32, false) { name = Path.GetFileNameWithoutExtension(f) };
                    if (ImageConversion.LoadImage(tex, File.ReadAllBytes(f))) list.Add(tex);
                    else Plugin.Log.LogWarning("도장 그림을 읽지 못함: " + f);
                }
            }
            Tex = list.ToArray();
            Plugin.Log.LogInfo("도장 " + Tex.Length + "개 불러옴");
        }
    }
}
