// Stand-in for enums of UnityEngine.Rendering (the engine and its renderer are not rebuilt here).
namespace UnityEngine.Rendering;

public enum IndexFormat { UInt32 }
public enum ShadowCastingMode { On }
