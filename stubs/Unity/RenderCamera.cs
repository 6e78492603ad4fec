// Stand-in for UnityEngine's Camera and Light (the engine and its renderer are not rebuilt here): a camera
// keeps its settings, and Render fills its target texture with the background colour; no scene is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine;

public class Camera : Behaviour
{
    public float fieldOfView = 60f;
    public Color backgroundColor = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
    public RenderTexture targetTexture;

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

    /// <summary>Draws into the target texture (the screen is not drawn): only the background colour, as the scene is not rendered.</summary>
    public void Render()
    {
        if (targetTexture != null) Array.Fill(targetTexture.Pixels, (Color32)backgroundColor);
    }
}

public enum LightType { Spot, Point }

public class Light : Behaviour
{
    public LightType type = LightType.Point;
    public float range = 10f, spotAngle = 30f, intensity = 1f;
}
