// Stand-in for enums of UnityEngine.Rendering (the engine and its renderer are not rebuilt here).
namespace UnityEngine.Rendering;

public enum IndexFormat { UInt16, UInt32 }
public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
