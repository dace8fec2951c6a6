/*
 * Checks mod start-up through Host and IsolatedHost: that a repeated OnModsInit adds no second
 * hook, log listener, boss or command, that sprite files become atlases, and that console commands
 * depend on the console mod. IsolatedHost.OnModsInit returns the thrown exception or null, so a
 * failed start can be checked and then retried with other mods on the same RainWorld.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void SecondOnModsInitAddsNothingAgain()
    {
        // The second call must not print the load message again.
        var output = Host.Output(() => Host.RainWorld.OnModsInit());
        Assert.DoesNotContain("crqv1 Hooks loaded", output);

        // One log listener: one echo per message.
        var echo = Host.Output(() => Debug.Log("probe message"));
        Assert.Equal(1, echo.Split('\n').Count(l => l.Trim() == "[Log] probe message"));

        // One SpawnPlayers hook: one boss.
        var game = Host.NewGame();
        Assert.Single(game.Room().physicalObjects.SelectMany(l => l).OfType<Oracle>());
        Assert.True(DevConsole.GameConsole.HasCommand("bp_advance"));
        Assert.True(DevConsole.GameConsole.HasCommand("test_deadlywall"));
        Assert.Contains("Pebbles_Boss_Intro", Conversation.ID.values);
    }

    [Fact]
    public void SpritesBecomeAtlasesNamedAfterTheirFiles()
    {
        // Atlas names keep the file's case, and some files in the folder yield no atlas.
        Assert.True(Futile.atlasManager.DoesContainAtlas("tile_a"));
        Assert.True(Futile.atlasManager.DoesContainAtlas("TILE_B"));
        Assert.Equal(1, Futile.atlasManager.GetAtlasWithName("tile_a").texture.width);
        Assert.False(Futile.atlasManager.DoesContainAtlas("readme"));
        Assert.False(Futile.atlasManager.DoesContainAtlas("broken"));
    }

    [Fact]
    public void CommandsAreRegisteredOnlyWithTheConsoleModActive()
    {
        var host = new IsolatedHost();
        host.AddMod("crqv1", Host.ModDir);
        var rainWorld = host.Start();
        string output = Host.Output(() => Assert.Null(host.OnModsInit(rainWorld)));
        Assert.Contains("crqv1 Hooks loaded", output);
        // Without the console mod the hooks still load but no command is registered.
        Assert.DoesNotContain("DevConsole found", output);
        Assert.False(host.HasCommand("bp_advance"));
    }

    [Fact]
    public void FailedInitIsLoggedRethrownAndRetried()
    {
        var host = new IsolatedHost();
        host.AddMod("broken", null);
        var rainWorld = host.Start();
        Exception error = null;
        string output = Host.Output(() => error = host.OnModsInit(rainWorld));
        Assert.IsType<ArgumentNullException>(error);
        Assert.Contains("[Error  :Shadow Challenges]", output);

        // The same RainWorld is reused, so success here shows a failed init does not block a later
        // one.
        host.ClearMods();
        host.AddMod("crqv1", Host.ModDir);
        host.AddMod("slime-cubed.devconsole", Host.ModDir);
        output = Host.Output(() => Assert.Null(host.OnModsInit(rainWorld)));
        Assert.Contains("crqv1 Menu loaded", output);
        Assert.True(host.HasCommand("bp_advance"));
    }
}
