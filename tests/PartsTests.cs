// Job 13 (language) and the parts jobs rest on: the model's JSON, the sticker text, compositing, text fallback.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;
using Xunit;

namespace PolaroidCompany.Tests;

/// <summary>
/// Tests the building blocks the plug-in's features depend on, mostly without a running game. These
/// are the language setting for shop and scan texts, GlbModel and MiniJson reading JSON in the
/// forms exporters write, and Sticker's text format under a comma-decimal culture. They also cover
/// PhotoCompose stacking a drawing and stickers onto a card, and Lang falling back for an unknown
/// language or key. The composite test loads StickerLib from the test output folder and samples
/// exact pixels to check order, scale and rotation.
/// </summary>
public class PartsTests
{
    [Fact]
    public void EnglishConfigShowsTheShopAndThePhotoScanInEnglish()
    {
        // Only the language entry is given, so shop and scan texts both switch to English from
        // this one setting.
        var game = new TestGame(config: "[1. 일반 (General)]\n언어 (Language) = English\n");
        Assert.Contains("* Polaroid Camera", GameHost.Terminal("store"));
        game.HoldCamera();
        TestGame.Shoot(3f);
        var scan = GameHost.Play(p => UnityEngine.Object.FindObjectOfType<PolaroidPhotoItem>().GetComponentInChildren<ScanNodeProperties>());
        Assert.Equal("Polaroid Photo", scan.headerText);
        Assert.Equal("A photo you took (worth nothing)", scan.subText);
    }

    [Fact]
    public void ModelJsonWithEscapesExponentsAndSpacesLoads()
    {
        byte[] glb = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "polaroid_camera.glb"));
        var shipped = GlbModel.Load(glb);
        Assert.Equal("카메라_몸체", shipped.mats[0].name);
        Assert.Equal(0.0011f, shipped.nodes[0].t.y);
        Assert.Equal(9, shipped.nodes.Count);

        // The same model, its JSON rewritten with the escapes, exponents and spacing a glTF exporter may write.
        int len = BitConverter.ToInt32(glb, 12);
        string json = Encoding.UTF8.GetString(glb, 20, len)
            .Replace("\"name\":\"렌즈\"", "\"name\" : \"\\uB80C\\uc988 \\\"\\/\\\\\\n\\ud83d\\ude00\"")
            .Replace("[0.8,0.8,0.78,1.0],\"metallicFactor\":0.0,\"roughnessFactor\":0.6",
                     "[ 8E-1 ,\n0.8, 78e-2, 1 ],\t\"metallicFactor\": 2.5e+1, \"roughnessFactor\": -0.6E0");
        // Pads with spaces to a multiple of 4 bytes, as GLB chunks need: a 1001-byte JSON gets (4
        // - 1) % 4 = 3 spaces, and a 1000-byte one gets (4 - 0) % 4 = 0.
        byte[] js = Encoding.UTF8.GetBytes(json + new string(' ', (4 - Encoding.UTF8.GetByteCount(json) % 4) % 4));
        var data = new List<byte>(glb[..12]);
        data.AddRange(BitConverter.GetBytes(js.Length));
        data.AddRange(glb[16..20]);
        data.AddRange(js);
        // Reassembles header, new chunk length, chunk type, padded JSON and the untouched binary
        // chunk after it.
        data.AddRange(glb[(20 + len)..]);
        var model = GlbModel.Load(data.ToArray());
        Assert.Equal("렌즈 \"/\\\n😀", model.mats[1].name);
        Assert.Equal(new Color(0.8f, 0.8f, 0.78f, 1f), model.mats[0].baseLinear);
        Assert.Equal(25f, model.mats[0].metallic);
        Assert.Equal(-0.6f, model.mats[0].roughness);
        // Matching vertices show the binary chunk is still found after the JSON's length changed.
        Assert.Equal(shipped.meshes[7].vertices, model.meshes[7].vertices);

        var nested = MiniJson.O(MiniJson.Parse("{\"a\":[[],{},[{\"b\":[null,true,false,-1.5e-3]}]]}"));
        var inner = MiniJson.L(MiniJson.Get(MiniJson.O(MiniJson.L(MiniJson.L(MiniJson.Get(nested, "a"))[2])[0]), "b"));
        // The object array holds the double -0.0015, and object equality also checks the type, so
        // parsed numbers must come back as double.
        Assert.Equal(new object[] { null, true, false, -0.0015 }, inner);
        Assert.Null(MiniJson.Get(null, "a"));
        Assert.Equal(0, MiniJson.I(MiniJson.Get(nested, "missing")));
        foreach (string bad in new[] { "{\"a\":[1,2}", "{\"a\" 1}", "[\"open", "[\"\\u12\"]", "" })
            Assert.Throws<FormatException>(() => MiniJson.Parse(bad));
    }

    [Fact]
    public void StickerTextRoundTripsInAnyCultureAndSkipsBadRecords()
    {
        var list = new List<Sticker>
        {
            new Sticker { idx = 2, x = 263.7f, y = 0.1f, scale = 1.37f, rot = 345f },
            new Sticker { idx = 0, x = -12.5f, y = 641.999f, scale = 0.3f, rot = 1e-7f },
        };
        var culture = CultureInfo.CurrentCulture;
        // German formatting writes decimals with a comma, which would clash with the comma between
        // fields, so a round trip here shows the encoding does not depend on the current culture.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            string text = Sticker.Encode(list);
            Assert.Equal(list, Sticker.Decode(text));
            // "x" has one field, "1,2,3" three, "1,a,2,3,4" a bad number, "" none and the last
            // six; all are skipped, leaving only the valid records.
            var mixed = Sticker.Decode("x;" + text + ";1,2,3;1,a,2,3,4;;1,2,3,4,5,6");
            // The tiny rotation 1e-7 must also survive the round trip exactly.
            Assert.Equal(list, mixed);
        }
        finally { CultureInfo.CurrentCulture = culture; }
        Assert.Empty(Sticker.Decode(null));
        Assert.Empty(Sticker.Decode(Sticker.Encode(new List<Sticker>())));
    }

    [Fact]
    public void CompositeLaysDrawingThenTurnedScaledStickersInListOrder()
    {
        // Gives StickerLib a log source without starting a game; ??= keeps one that is already
        // set.
        Plugin.Log ??= new BepInEx.Logging.ManualLogSource("test");
        StickerLib.Load(Path.Combine(AppContext.BaseDirectory, "stickers"));
        Assert.Equal(new[] { "01_circle", "02_heart", "03_star" }, Array.ConvertAll(StickerLib.Tex, t => t.name));
        // Index 64 * 128 + 64 is row 64, column 64, the centre of a 128-pixel-wide sticker
        // texture.
        Color32 blue = new Color32(0, 0, 255, 255), heart = StickerLib.Tex[1].GetPixels32()[64 * 128 + 64], sun = StickerLib.Tex[0].GetPixels32()[64 * 128 + 64];
        var basePx = new Color32[528 * 642];
        Array.Fill(basePx, blue);
        var overlay = new Color32[basePx.Length];
        // Half-transparent red over blue gives 255*128/255 = 128 red and 255*127/255 = 127 blue,
        // the value checked below.
        overlay[0] = new Color32(255, 0, 0, 128);
        // The heart at twice its size, turned a quarter counter-clockwise: its tip points right, its notch left.
        var card = PhotoCompose.Composite(basePx, overlay, new List<Sticker>
        {
            new Sticker { idx = 1, x = 264, y = 321, scale = 2f, rot = 90f },
            new Sticker { idx = 99, x = 264, y = 321, scale = 1f, rot = 0f },
            new Sticker { idx = 0, x = 264, y = 321, scale = 0.5f, rot = 0f },
        });
        // The card is stored row by row, 528 pixels wide.
        Color32 At(int x, int y) => card[y * 528 + x];
        Assert.Equal(new Color32(128, 0, 127, 255), card[0]);
        // The half-size sticker listed last covers the centre, so stickers are drawn in list
        // order.
        Assert.Equal(sun, At(264, 321));
        Assert.Equal(heart, At(264 + 70, 321));
        Assert.Equal(blue, At(264 - 70, 321));
        Assert.Equal(heart, At(264, 321 + 70));
        Assert.Equal(heart, At(264, 321 - 70));
        Assert.Equal(blue, At(264, 321 + 120));
        // The base array is unchanged, so Composite writes its result into a new array.
        Assert.Equal(blue, basePx[0]);
    }

    [Fact]
    public void LanguageWithoutATextFallsBackToEnglishAndAnUnknownKeyToItself()
    {
        // A language number this version has no texts for, as a newer version's config file may hold.
        new TestGame(config: "[1. 일반 (General)]\n언어 (Language) = 4\n");
        // The placeholder is filled with "F" from the English texts.
        Assert.Equal("Hang on wall : [F]", Lang.Get("tip_wall", "F"));
        // An unknown key comes back as itself, and the extra argument is ignored.
        Assert.Equal("no_such_key", Lang.Get("no_such_key", 1));
    }
}
