// Stand-in for LethalLib's plug-in (the library can't be had here): only its GUID, which the project names as a dependency.
namespace LethalLib;

public static class Plugin
{
    public const string ModGUID = "evaisa.lethallib";
}
