// Stand-in for UnityEngine's Camera and Light (the engine and its renderer are not rebuilt here): a camera
// keeps its settings, and Render fills its target texture with the background colour; no scene is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine;

public class Camera : Behaviour
{
    public float fieldOfView = 60f, nearClipPlane = 0.3f, farClipPlane = 1000f;
    public int cullingMask = -1;
    public Color backgroundColor = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
    public RenderTexture targetTexture;

    public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
    public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
    public float aspect => pixelWidth / (float)pixelHeight;

    /// <summary>Every enabled camera on an active object in the current world's scene.</summary>
    public static Camera[] allCameras
    {
        get
        {
            var r = new List<Camera>();
            foreach (var go in World.Current.objects)
                if (go.InScene && go.activeInHierarchy)
                    foreach (var c in go.components) if (c is Camera cam && !cam.destroyed && cam.enabled) r.Add(cam);
            return r.ToArray();
        }
    }
    public static Camera main => Array.Find(allCameras, c => c.CompareTag("MainCamera"));

    /// <summary>Draws into the target texture (the screen is not drawn): only the background colour, as the scene is not rendered.</summary>
    public void Render()
    {
        if (targetTexture != null) Array.Fill(targetTexture.Pixels, (Color32)backgroundColor);
    }
}

public enum LightType { Spot, Directional, Point }

public class Light : Behaviour
{
    public LightType type = LightType.Point;
    public float range = 10f, spotAngle = 30f, intensity = 1f;
    public Color color = Color.white;
}
