/*
 * Keeps four configurable poses, first- and third-person hold and aim, each as ten vectors and two
 * floats saved in the BepInEx config. Bind must run first. It builds the poses with built-in
 * defaults, binds one config entry per value and loads the current values, falling back to the
 * default when a saved vector cannot be parsed. Code that edits V or F must call Store to write
 * them back; ResetDefaults restores the defaults and stores them. Vectors are kept as text of
 * three comma-separated numbers in invariant culture.
 */
using System.Globalization;
using System.Text;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace PolaroidCompany;

internal class Pose
{
    /// <summary>
    /// Indexes into V, VecNames and VecKinds, so those three arrays must stay in this order.
    /// </summary>
    public const int CamPos = 0, CamRot = 1, RHandPos = 2, RHandRot = 3, LHandPos = 4, LHandRot = 5,
        ElbowR = 6, ElbowL = 7, ShoulderR = 8, ShoulderL = 9;
    /// <summary>
    /// Indexes into F and FloatNames.
    /// </summary>
    public const int Spine = 0, Head = 1;
    public enum Kind { Pos, Grip, Rot, Hint }

    public static readonly string[] VecNames =
    {
        "카메라 위치 (Camera position)", "카메라 각도 (Camera angle)",
        "오른손 위치 (Right hand position)", "오른손 각도 (Right hand angle)",
        "왼손 위치 (Left hand position)", "왼손 각도 (Left hand angle)",
        "오른 팔꿈치 방향 (Right elbow)", "왼 팔꿈치 방향 (Left elbow)",
        "오른 어깨 각도 (Right shoulder)", "왼 어깨 각도 (Left shoulder)",
    };

    /// <summary>
    /// Kind of each vector slot, in the same order as VecNames.
    /// </summary>
    public static readonly Kind[] VecKinds =
    {
        Kind.Pos, Kind.Rot, Kind.Grip, Kind.Rot, Kind.Grip, Kind.Rot,
        Kind.Hint, Kind.Hint, Kind.Rot, Kind.Rot,
    };

    public static readonly string[] FloatNames = { "허리 숙이기 (Lean)", "고개 숙이기 (Head tilt)" };

    /// <summary>
    /// Null until Bind has run.
    /// </summary>
    public static Pose FpHold, FpEye, TpHold, TpEye;
    public static Pose[] All;

    public readonly string Title;
    private string section;
    /// <summary>
    /// Only third-person poses bind and store F; for first-person ones F is never read from config.
    /// </summary>
    public readonly bool ThirdPerson, Eye;

    /// <summary>
    /// Defaults serve as the config defaults, the fallback for unparsable text and the values
    /// ResetDefaults restores.
    /// </summary>
    private readonly Vector3[] defV;
    private readonly float[] defF;
    public readonly Vector3[] V = new Vector3[10];
    public readonly float[] F = new float[2];
    /// <summary>
    /// Config entries backing V and F; eF stays null for first-person poses.
    /// </summary>
    private readonly ConfigEntry<string>[] eV = new ConfigEntry<string>[10];
    private readonly ConfigEntry<float>[] eF = new ConfigEntry<float>[2];

    private Pose(string title, string sec, bool third, bool eye, Vector3[] dv, float[] df)
    {
        Title = title;
        section = sec;
        ThirdPerson = third;
        Eye = eye;
        defV = dv;
        defF = df;
    }

    public static void Bind(ConfigFile c)
    {
        // 순서: pos, rot, hand pos, hand rot, off pos, off rot, elbowR, elbowL, shR, shL, spine, head
        FpHold = new Pose("1인칭 들기", "6. 자세 · 1인칭 들기 (Pose · 1P hold)", false, false, new[]{
            new Vector3(-0.021f, -0.24f, 0.45f), new Vector3(16.8f, 0f, 0f),
            new Vector3(0.112f, 0.045f, -0.026f), new Vector3(4.8f, 67.2f, 19.2f),
            new Vector3(-0.089f, 0.049f, -0.054f), new Vector3(26.4f, -91.2f, -2.4f),
            new Vector3(0.30f, -0.50f, -0.12f), new Vector3(-0.28f, -0.48f, -0.10f),
            Vector3.zero, Vector3.zero}, new float[2]);

        FpEye = new Pose("1인칭 눈에 대기", "7. 자세 · 1인칭 눈에 대기 (Pose · 1P aim)", false, true, new[]{
            new Vector3(0.021f, -0.087f, 0.05f), new Vector3(0f, 0f, 0f),
            new Vector3(0.049f, 0.057f, 0.066f), new Vector3(4.8f, 0f, 0f),
            new Vector3(-0.085f, 0.045f, -0.010f), new Vector3(0f, 0f, 0f),
            new Vector3(0.45f, -0.35f, -0.10f), new Vector3(-0.45f, -0.35f, -0.10f),
            Vector3.zero, Vector3.zero}, new float[2]);

        TpHold = new Pose("3인칭 들기", "8. 자세 · 3인칭 들기 (Pose · 3P hold)", true, false, new[]{
            new Vector3(0f, -0.205f, 0.35f), new Vector3(8f, 0f, 0f),
            new Vector3(0.061f, 0.032f, -0.062f), new Vector3(7.2f, 24f, 88.8f),
            new Vector3(-0.085f, 0.016f, -0.018f), new Vector3(-28.8f, -81.6f, -31.2f),
            new Vector3(0.35f, -0.45f, -0.20f), new Vector3(-0.35f, -0.45f, -0.20f),
            Vector3.zero, Vector3.zero}, new float[2]);

        // This is the only pose with a non-zero default float: a lean of 4.8.
        TpEye = new Pose("3인칭 눈에 대기", "9. 자세 · 3인칭 눈에 대기 (Pose · 3P aim)", true, true, new[]{
            new Vector3(-0.011f, 0.009f, 0.288f), new Vector3(-19.2f, 0f, 0f),
            new Vector3(0.105f, 0.045f, 0.042f), new Vector3(-40.8f, 26.4f, 38.4f),
            new Vector3(-0.105f, 0.093f, -0.022f), new Vector3(16.8f, -67.2f, 28.8f),
            new Vector3(0.55f, -0.25f, 0.63f), new Vector3(-0.55f, -0.25f, 1.01f),
            Vector3.zero, Vector3.zero}, new float[]{ 4.8f, 0f });

        All = new[] { FpHold, FpEye, TpHold, TpEye };
        // Values are loaded during binding, so V and F reflect the config once Bind returns.
        foreach (Pose p in All) p.BindEntries(c);
    }

    private void BindEntries(ConfigFile c)
    {
        for (int i = 0; i < V.Length; i++)
        {
            // The default is stored as text through Fmt, and the saved text is parsed back into V.
            eV[i] = c.Bind(section, VecNames[i], Fmt(defV[i]), "End 키 편집기에서 바꿀 수 있어요 / Editable with the End-key editor");
            V[i] = Parse(eV[i].Value, defV[i]);
        }
        if (ThirdPerson)
        {
            for (int i = 0; i < F.Length; i++)
            {
                eF[i] = c.Bind(section, FloatNames[i], defF[i], "End 키 편집기에서 바꿀 수 있어요 / Editable with the End-key editor");
                F[i] = eF[i].Value;
            }
        }
    }

    public void Store()
    {
        for (int i = 0; i < V.Length; i++) eV[i].Value = Fmt(V[i]);
        // The guard is required because the float entries exist only for third-person poses.
        if (ThirdPerson) for (int i = 0; i < F.Length; i++) eF[i].Value = F[i];
    }

    public void ResetDefaults()
    {
        for (int i = 0; i < V.Length; i++) V[i] = defV[i];
        // F is reset for every pose, but only third-person poses write it out.
        for (int i = 0; i < F.Length; i++) F[i] = defF[i];
        Store();
    }

    public void Describe(StringBuilder sb)
    {
        sb.AppendLine("[" + Title + "]");
        for (int i = 0; i < V.Length; i++) sb.AppendLine(VecNames[i] + " = " + Fmt(V[i]));
        // Floats print with one decimal, so 4.8 shows as "4.8" and 0 as "0.0".
        if (ThirdPerson) for (int i = 0; i < F.Length; i++) sb.AppendLine(FloatNames[i] + " = " + F[i].ToString("0.0", CultureInfo.InvariantCulture));
    }

    private static string Fmt(Vector3 v)
    {
        // Up to three decimals in invariant culture, so the comma separator never clashes with a
        // decimal comma. Example: (-0.021, -0.24, 0.45) becomes "-0.021,-0.24,0.45", and values
        // with more digits are rounded.
        return v.x.ToString("0.###", CultureInfo.InvariantCulture) + "," +
               v.y.ToString("0.###", CultureInfo.InvariantCulture) + "," +
               v.z.ToString("0.###", CultureInfo.InvariantCulture);
    }

    private static Vector3 Parse(string s, Vector3 def)
    {
        // Anything but three parseable numbers yields the default, so "1,2" and "1,2,x" both
        // return def. " 1 , 2 , 3 " parses because each part is trimmed.
        string[] p = s.Split(',');
        if (p.Length != 3) return def;
        if (!float.TryParse(p[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out float a)) return def;
        if (!float.TryParse(p[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out float b)) return def;
        if (!float.TryParse(p[2].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out float cc)) return def;
        return new Vector3(a, b, cc);
    }
}
