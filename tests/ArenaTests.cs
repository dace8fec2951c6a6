/*
 * Runs whole games started by the shared host and checks four things: where the boss appears, with
 * which behavior and zero gravity; that spears realized in the boss room become laser spears and
 * still join the room's update list; which intro is shown on a first and a later meeting; and that
 * the console's phase command no longer finds the boss once the game process shuts down.
 */
using System.Linq;
using ChallengeRequestsVol1.Scripts;
using Xunit;

public class ArenaTests
{
    /// <summary>
    /// Physical objects are kept in layers, so all layers are flattened before the oracles are
    /// picked out.
    /// </summary>
    private static Oracle[] Oracles(RainWorldGame game) => game.Room().physicalObjects.SelectMany(l => l).OfType<Oracle>().ToArray();

    [Fact]
    public void BossSpawnsOnlyInAChallengeInBpAi()
    {
        var oracle = Assert.Single(Oracles(Host.NewGame("BP_AI")));
        Assert.IsType<BPOracleBehavior>(oracle.oracleBehavior);
        Assert.Equal(0f, oracle.room.gravity);

        // Upper-case BP_AI above still gets the boss, so case is ignored in the match, while
        // another bp_ room or a competitive game gets none.
        Assert.Empty(Oracles(Host.NewGame("bp_other")));
        Assert.Empty(Oracles(Host.NewGame("bp_ai", ArenaSetup.GameTypeID.Competitive)));
    }

    [Fact]
    public void SpearsRealizedInBpAiAreLaserSpears()
    {
        foreach (var (roomName, laser) in new[] { ("bp_ai", true), ("elsewhere", false) })
        {
            var game = Host.NewGame(roomName);
            var spear = game.NewSpear(new UnityEngine.Vector2(300f, 100f));
            Assert.Equal(laser, spear is LaserSpear);
            Assert.Contains(spear, game.Room().updateList);
        }
    }

    [Fact]
    public void FirstMeetingGetsTheLongIntroAndLaterOnesTheShortOne()
    {
        // The flag is static and shared by every game in the process, so it is reset here; the
        // second game below gets the short intro without a reset, which shows the first meeting
        // changed it.
        BPOracleBehavior.FirstConvo = false;
        var game = Host.NewGame();
        Assert.False(Host.Boss.grabbable);
        Assert.True(Host.Boss.protection);
        game.SkipIntro();
        var shown = game.cameras[0].hud.dialogBox.shown;
        // The long intro is 16 lines, and the boss keeps its protection until all of them have
        // run.
        Assert.Equal(16, shown.Count);
        Assert.Equal(".  .  .", shown[0]);
        Assert.StartsWith("Little ruffian", shown[1]);
        Assert.Equal("Make your decision now or forever wear your chains...", shown[15]);
        Assert.False(Host.Boss.protection);

        game = Host.NewGame();
        game.SkipIntro();
        Assert.Equal(new[] { ".  .  .", "Ready?" }, game.cameras[0].hud.dialogBox.shown);
    }

    [Fact]
    public void ShutDownLeavesNoBossForTheConsole()
    {
        var game = Host.NewGame();
        game.Run(5);
        // Output captures what the command prints, and a live behavior answers with the advance
        // message.
        Assert.Contains("Trying to advance phase!", Host.Output(() => DevConsole.GameConsole.RunCommand("bp_advance")));
        game.ShutDownProcess();
        Assert.Contains("BPOracleBehavior not found!", Host.Output(() => DevConsole.GameConsole.RunCommand("bp_advance")));
    }
}
