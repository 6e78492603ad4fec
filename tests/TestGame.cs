// Starts the plug-in and a round in a game folder the way the example does, one game at a time.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using BepInEx;
using HarmonyLib;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PolaroidCompany.Tests;

internal sealed class TestGame
{
    public readonly string Folder;
    public readonly StringWriter Log = new();

    /// <summary>Loads the plug-in into a fresh engine; the same folder again is a restart of the game.</summary>
    public TestGame(string folder = null, string pluginDir = null, string config = null)
    {
        Folder = folder ?? Path.Combine(Path.GetTempPath(), "polaroid-test-" + Guid.NewGuid().ToString("N"));
        Engine.Reset();
        new Harmony(Plugin.GUID).UnpatchAll(Plugin.GUID);
        // A new process would start with the plug-in's statics empty and the store's caches cleared.
        foreach (var f in typeof(Plugin).GetFields(BindingFlags.NonPublic | BindingFlags.Static))
            if (!f.IsLiteral) f.SetValue(null, null);
        foreach (var f in typeof(PhotoStore).GetFields(BindingFlags.NonPublic | BindingFlags.Static))
            if (f.FieldType == typeof(bool)) f.SetValue(null, false);
            else if (f.FieldType == typeof(string)) f.SetValue(null, null);
            else (f.GetValue(null) as System.Collections.IDictionary)?.Clear();
        Console.SetOut(Log);
        Paths.ConfigPath = Path.Combine(Folder, "BepInEx", "config");
        Application.persistentDataPath = Path.Combine(Folder, "data");
        if (config != null)
        {
            Directory.CreateDirectory(Paths.ConfigPath);
            File.WriteAllText(ConfigFile, config);
        }
        var go = new GameObject("BepInEx_Manager");
        go.SetActive(false);
        var plugin = go.AddComponent<Plugin>();
        if (pluginDir != null) typeof(PluginInfo).GetProperty("Location").SetValue(plugin.Info, Path.Combine(pluginDir, "PolaroidCompany.dll"));
        go.SetActive(true);
        GameHost.StartHost(Folder);
    }

    public string ConfigFile => Path.Combine(Paths.ConfigPath, Plugin.GUID + ".cfg");

    /// <summary>Buys the camera at the terminal and takes it in hand.</summary>
    public PolaroidCameraItem HoldCamera()
    {
        GameHost.Terminal("buy polaroid");
        GameHost.Terminal("confirm");
        GameHost.Frames(2);
        GameHost.Grab("");
        GameHost.Frames(2);
        return GameHost.Play(p => p.currentlyHeldObjectServer as PolaroidCameraItem);
    }

    /// <summary>Raises the held camera, shoots, and runs the game on for <paramref name="after"/> seconds.</summary>
    public static void Shoot(float after)
    {
        GameHost.Click(0);
        Engine.Run(0.6f);
        GameHost.Click(0);
        Engine.Run(after);
    }

    /// <summary>What a print's face shows.</summary>
    public static Texture2D Face(PolaroidPhotoItem photo) =>
        (Texture2D)photo.GetComponentsInChildren<MeshRenderer>().First(r => r.name == "CardFace").sharedMaterial.mainTexture;

    /// <summary>The screen rectangle of the nth thing that `screen` lists with <paramref name="what"/> in its line.</summary>
    public static Rect Box(string what, int nth = 0)
    {
        var m = Regex.Match(GameHost.Screen().Where(l => l.Contains(what)).ElementAt(nth), @"\((-?\d+), (-?\d+), (\d+)x(\d+)\)");
        float F(int i) => float.Parse(m.Groups[i].Value);
        return new Rect(F(1), F(2), F(3), F(4));
    }

    /// <summary>A left click at a screen point.</summary>
    public static void Click(Vector2 at)
    {
        GameHost.Mouse(m => m.SetPosition(at));
        GameHost.Click(0);
    }
}
