// Test host: starts the mod once per process the way the host does (BepInEx stand-in, then
// RainWorld.OnModsInit), with a mod folder of test sprites and the DevConsole mod active, and
// offers the few host actions the tests need.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using ChallengeRequestsVol1.Scripts;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Host
{
    public const string Png1x1 = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg==";
    public static readonly string ModDir = Path.Combine(Path.GetTempPath(), "crqv1-tests-" + Environment.ProcessId);
    public static readonly RainWorld RainWorld;

    static Host()
    {
        MakeModFolder(ModDir);
        ModManager.ActiveMods.Add(new ModManager.Mod { id = "crqv1", path = ModDir });
        ModManager.ActiveMods.Add(new ModManager.Mod { id = "slime-cubed.devconsole", path = Path.Combine(ModDir, "devconsole") });
        BepInEx.Bootstrap.Chainloader.LoadPlugins(typeof(Plugin).Assembly);
        RainWorld = new RainWorld();
        RainWorld.OnModsInit();
    }

    /// <summary>A mod folder whose mrv_sprites holds two images (.png, .PNG), a text file and a text file named .png.</summary>
    public static void MakeModFolder(string dir)
    {
        string sprites = Path.Combine(dir, "mrv_sprites");
        Directory.CreateDirectory(sprites);
        File.WriteAllBytes(Path.Combine(sprites, "tile_a.png"), Convert.FromBase64String(Png1x1));
        File.WriteAllBytes(Path.Combine(sprites, "TILE_B.PNG"), Convert.FromBase64String(Png1x1));
        File.WriteAllText(Path.Combine(sprites, "readme.txt"), "not a sprite");
        File.WriteAllText(Path.Combine(sprites, "broken.png"), "not an image either");
    }

    public static RainWorldGame NewGame(string room = "bp_ai", ArenaSetup.GameTypeID type = null, bool devTools = false, bool shadowCats = false, params SlugcatStats.Name[] players) =>
        new RainWorldGame(RainWorld, room, type ?? MoreSlugcats.MoreSlugcatsEnums.GameTypeID.Challenge, players.Length > 0 ? players : new[] { SlugcatStats.Name.Red },
            shadowCats ? new[] { ChallengeRequestsVol1.Enums.RoomEffect.SpawnShadowCats } : null, devTools);

    public static void Run(this RainWorldGame game, int frames)
    {
        for (int i = 0; i < frames; i++) game.RawUpdate(1f / 40f);
    }

    /// <summary>Runs frames until the condition holds; fails after the limit.</summary>
    public static void RunUntil(this RainWorldGame game, Func<bool> condition, int limit = 6000)
    {
        for (int i = 0; i < limit && !condition(); i++) game.RawUpdate(1f / 40f);
        Assert.True(condition(), "condition not reached within " + limit + " frames");
    }

    public static Player Player(this RainWorldGame game, int i = 0) => (Player)game.Players[i].realizedCreature;
    public static Room Room(this RainWorldGame game) => game.world.abstractRooms[0].realizedRoom;

    public static T[] All<T>(this RainWorldGame game) => game.Room().updateList.OfType<T>().ToArray();

    /// <summary>A spear realized in the room the way the game realizes one.</summary>
    public static Spear NewSpear(this RainWorldGame game, Vector2 pos)
    {
        var room = game.Room();
        var spear = new AbstractSpear(game.world, null, room.GetWorldCoordinate(pos), game.GetNewID(), false);
        room.abstractRoom.AddEntity(spear);
        spear.RealizeInRoom();
        return (Spear)spear.realizedObject;
    }

    /// <summary>From the intro's end to the given phase, through the console.</summary>
    public static void AdvanceTo(this RainWorldGame game, BPOracleBehavior.Phase phase)
    {
        game.SkipIntro();
        DevConsole.GameConsole.RunCommand("bp_advance");
        game.RunUntil(() => Boss.phase == BPOracleBehavior.Phase.PhaseOneLasers);
        while (Boss.phase != phase) DevConsole.GameConsole.RunCommand("bp_advance");
    }

    public static BPOracleBehavior Boss => BPOracleBehavior.BEHAVIORREF != null && BPOracleBehavior.BEHAVIORREF.TryGetTarget(out var b) ? b : null;

    public static void SetInput(this Player player, int x = 0, int y = 0, bool pckp = false, bool thrw = false, bool jmp = false) =>
        player.input[0] = new Player.InputPackage(false, Options.ControlSetup.Preset.None, x, y, jmp, thrw, pckp, false, false);

    /// <summary>Holds the player still at a point, as if it stood there.</summary>
    public static void Place(this Player player, Vector2 pos)
    {
        player.bodyChunks[0].HardSetPosition(pos);
        player.bodyChunks[1].HardSetPosition(pos - new Vector2(0f, 17f));
    }

    /// <summary>Runs the intro to its end: the boss is then grabbable.</summary>
    public static void SkipIntro(this RainWorldGame game) => game.RunUntil(() => Boss != null && Boss.grabbable);

    /// <summary>Captures what is printed while the action runs.</summary>
    public static string Output(Action action)
    {
        var old = Console.Out;
        var writer = new StringWriter();
        Console.SetOut(writer);
        try { action(); }
        finally { Console.SetOut(old); }
        return writer.ToString();
    }
}

/// <summary>
/// A second, separate copy of the stand-in and the mod in a load context of their own, for the
/// start cases that need an init of their own (their hooks don't reach the shared copy).
/// </summary>
class IsolatedHost : AssemblyLoadContext
{
    public readonly Assembly Stubs, Mod;

    public IsolatedHost() : base("isolated-" + Guid.NewGuid())
    {
        Stubs = LoadFromAssemblyName(new AssemblyName("HostStandIn"));
        Mod = LoadFromAssemblyName(new AssemblyName("ChallengeRequestsVol1"));
    }

    protected override Assembly Load(AssemblyName name) =>
        name.Name == "HostStandIn" || name.Name == "ChallengeRequestsVol1" ? LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll")) : null;

    public void AddMod(string id, string path)
    {
        var type = Stubs.GetType("ModManager+Mod");
        var mod = Activator.CreateInstance(type);
        type.GetField("id").SetValue(mod, id);
        type.GetField("path").SetValue(mod, path);
        ((IList)Stubs.GetType("ModManager").GetField("ActiveMods").GetValue(null)).Add(mod);
    }

    public void ClearMods() => ((IList)Stubs.GetType("ModManager").GetField("ActiveMods").GetValue(null)).Clear();

    public object Start()
    {
        Stubs.GetType("BepInEx.Bootstrap.Chainloader").GetMethod("LoadPlugins").Invoke(null, new object[] { Mod });
        return Activator.CreateInstance(Stubs.GetType("RainWorld"));
    }

    /// <summary>Runs OnModsInit; an exception it throws is returned.</summary>
    public Exception OnModsInit(object rainWorld)
    {
        try { rainWorld.GetType().GetMethod("OnModsInit").Invoke(rainWorld, null); return null; }
        catch (TargetInvocationException e) { return e.InnerException; }
    }

    public bool HasCommand(string name) => (bool)Stubs.GetType("DevConsole.GameConsole").GetMethod("HasCommand").Invoke(null, new object[] { name });
}
