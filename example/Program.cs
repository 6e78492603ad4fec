// The example: the host's part of the game. It loads the plug-in as BepInEx does, starts a round in the ship
// and plays it from commands typed one a line (README lists them). The game itself is the stand-in in stubs/Game.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using UnityEngine;

string game = Path.GetFullPath(args.Length > 0 ? args[0] : "game");
Paths.ConfigPath = Path.Combine(game, "BepInEx", "config");
Application.persistentDataPath = Path.Combine(game, "data");
var plugin = Assembly.Load("PolaroidCompany").GetTypes().First(t => t.GetCustomAttribute<BepInPlugin>() != null);
new GameObject("BepInEx_Manager").AddComponent(plugin);
GameHost.StartHost(game);

string line;
while ((line = Console.ReadLine()) != null)
{
    var a = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (a.Length == 0 || a[0].StartsWith("#")) continue;
    string rest = line.Trim().Substring(a[0].Length).Trim();
    float N(int i) => float.Parse(a[i], CultureInfo.InvariantCulture);
    int button = a.Length > 1 && a[1] == "right" ? 1 : 0;
    switch (a[0])
    {
        case "frames": GameHost.Frames((int)N(1)); break;
        case "wait": Engine.Run(N(1)); break;
        case "click": GameHost.Click(button); break;
        case "press": GameHost.Mouse(m => m.SetButton(button, true)); break;
        case "release": GameHost.Mouse(m => m.SetButton(button, false)); break;
        case "mouse": GameHost.Mouse(m => m.SetPosition(new Vector2(N(1), N(2)))); break;
        case "scroll": GameHost.Mouse(m => m.AddScroll(N(1))); break;
        case "key": GameHost.Keys(a.Skip(1)); break;
        case "look": GameHost.Play(p => p.Look(N(1), N(2))); break;
        case "move": GameHost.Play(p => p.Move(N(1), N(2), N(3))); break;
        case "terminal": Console.Write(GameHost.Terminal(rest)); break;
        case "grab": Console.WriteLine(GameHost.Grab(rest)); break;
        case "drop": GameHost.Play(p => p.DiscardHeldObject()); break;
        case "pocket": GameHost.Play(p => p.SwitchToSlot((p.currentItemSlot + 1) % p.ItemSlots.Length)); break;
        case "slot": GameHost.Play(p => p.SwitchToSlot((int)N(1))); break;
        case "menu": GameHost.Menu(a[1] == "on"); break;
        case "freecam": GameHost.Freecam(a[1] == "on"); break;
        case "join": Console.WriteLine("player " + GameHost.Join() + " joined"); break;
        case "as": Console.WriteLine(GameHost.As(ulong.Parse(a[1])) ? "playing player " + a[1] : "no player " + a[1]); break;
        case "save": GameHost.Save(); break;
        case "fired": GameHost.Fired(); break;
        case "status": GameHost.Status().ForEach(Console.WriteLine); break;
        case "screen": GameHost.Screen().ForEach(Console.WriteLine); break;
        case "texture": Console.WriteLine(GameHost.SaveTexture(a[1], a[2])); break;
        case "quit": return;
        default: Console.WriteLine("unknown command: " + a[0]); break;
    }
}
