// Stand-in for BepInEx's plug-in base and its attributes (BepInEx can't be had here): the host creates the
// plug-in with AddComponent, and the base reads its own [BepInPlugin] to set up Logger, Config and Info.
using System;
using System.IO;
using System.Reflection;

namespace BepInEx;

[AttributeUsage(AttributeTargets.Class)]
public class BepInPlugin : Attribute
{
    public string GUID { get; }
    public string Name { get; }
    public string Version { get; }

    public BepInPlugin(string GUID, string Name, string Version)
    {
        this.GUID = GUID;
        this.Name = Name;
        this.Version = Version;
    }
}

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public class BepInDependency : Attribute
{
    public string DependencyGUID { get; }

    public BepInDependency(string DependencyGUID) { this.DependencyGUID = DependencyGUID; }
}

public static class Paths
{
    // The host points this at its game folder before it loads a plug-in.
    public static string ConfigPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "config");
}

public class PluginInfo
{
    public string Location { get; internal set; }
    public BepInPlugin Metadata { get; internal set; }
}

public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
{
    protected Logging.ManualLogSource Logger { get; }
    public Configuration.ConfigFile Config { get; }
    public PluginInfo Info { get; }

    protected BaseUnityPlugin()
    {
        var meta = GetType().GetCustomAttribute<BepInPlugin>()
            ?? throw new InvalidOperationException(GetType().FullName + " has no [BepInPlugin] attribute");
        Logger = new Logging.ManualLogSource(meta.Name);
        Config = new Configuration.ConfigFile(Path.Combine(Paths.ConfigPath, meta.GUID + ".cfg"), true);
        Info = new PluginInfo { Metadata = meta, Location = GetType().Assembly.Location };
    }
}
