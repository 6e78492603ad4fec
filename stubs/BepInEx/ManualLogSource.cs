// Stand-in for BepInEx's log source (BepInEx can't be had here): each line goes to standard output
// in BepInEx's console layout, "[Level  :    Source] text", and is flushed at once.
using System;

namespace BepInEx.Logging;

public class ManualLogSource
{
    public string SourceName { get; }

    public ManualLogSource(string sourceName) { SourceName = sourceName; }

    public void LogInfo(object data) => Log("Info", data);
    public void LogWarning(object data) => Log("Warning", data);
    public void LogError(object data) => Log("Error", data);

    void Log(string level, object data)
    {
        Console.Out.WriteLine($"[{level,-7}:{SourceName,10}] {data}");
        Console.Out.Flush();
    }
}
