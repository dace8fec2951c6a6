// The short host example: loads the mod the way BepInEx does, starts an arena Challenge in bp_ai
// with one player, runs frames, then runs each line typed on standard input as a DevConsole
// command followed by 60 frames, and shuts the game down.
// Usage: dotnet run --project example -- [modFolder] [frames]
using System;
using System.IO;

string modFolder = args.Length > 0 ? Path.GetFullPath(args[0]) : Directory.GetCurrentDirectory();
int frames = args.Length > 1 ? int.Parse(args[1]) : 2400;

ModManager.ActiveMods.Add(new ModManager.Mod { id = "crqv1", path = modFolder });
ModManager.ActiveMods.Add(new ModManager.Mod { id = "slime-cubed.devconsole", path = Path.Combine(modFolder, "devconsole") });
BepInEx.Bootstrap.Chainloader.LoadPlugins(typeof(Plugin).Assembly);

var rainWorld = new RainWorld();
rainWorld.OnModsInit();

var game = new RainWorldGame(rainWorld, "bp_ai", MoreSlugcats.MoreSlugcatsEnums.GameTypeID.Challenge, new[] { SlugcatStats.Name.Red });
for (int i = 0; i < frames; i++) game.RawUpdate(1f / 40f);

string line;
while ((line = Console.ReadLine()) != null)
{
    if (line.Trim().Length == 0) continue;
    DevConsole.GameConsole.RunCommand(line.Trim());
    for (int i = 0; i < 60; i++) game.RawUpdate(1f / 40f);
}
game.ShutDownProcess();
