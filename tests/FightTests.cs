/*
 * Drives the fight frame by frame with simulated pickup input and the console's phase command, and
 * checks the bite rule, the grab release, the full run of phases to a won challenge, and the
 * advice given after a death. The boss state comes from Host.Boss, so each check reads the
 * behavior of the game just started. The pickup helpers place the player before every frame, and
 * each case's frame counts depend on that.
 */
using System.Linq;
using ChallengeRequestsVol1.Scripts;
using UnityEngine;
using Xunit;

public class FightTests
{
    /// <summary>Holds the player beside the boss with pickup held for the given frames.</summary>
    private static void HoldPickupOnBoss(RainWorldGame game, Player player, int frames)
    {
        // The player is placed again before every frame so that it stays within reach of the boss
        // however the last frame moved it.
        for (int i = 0; i < frames; i++)
        {
            // 12 px below the boss's first chunk.
            player.Place(Host.Boss.oracle.firstChunk.pos + new Vector2(0f, -12f));
            player.SetInput(pckp: true);
            game.Run(1);
        }
    }

    private static void Release(RainWorldGame game, Player player)
    {
        player.SetInput();
        game.Run(1);
    }

    [Fact]
    public void ABiteLandsAfterFortyTicksOfHeldPickupOnAGrabbableBoss()
    {
        var game = Host.NewGame();
        var player = game.Player();
        game.Run(3);
        HoldPickupOnBoss(game, player, 3);
        Assert.Empty(Host.Boss.oracle.grabbedBy);          // not grabbable during the intro
        Release(game, player);

        game.SkipIntro();
        // 20 frames, then a release: if the count carried over, the 39 frames below would make 59
        // and the bite would land early.
        HoldPickupOnBoss(game, player, 20);                 // a let-go of pickup starts the count anew
        Release(game, player);
        // With 39 held frames the grab has landed with both hands but health is still 6; the 40th
        // frame takes it to 5, moves to Activate and drops the boss.
        HoldPickupOnBoss(game, player, 39);
        Assert.Equal(2, Host.Boss.oracle.grabbedBy.Count);  // both hands
        Assert.Equal(6f, Host.Boss.oracle.health);
        HoldPickupOnBoss(game, player, 1);
        Assert.Equal(5f, Host.Boss.oracle.health);
        Assert.Equal(BPOracleBehavior.Phase.Activate, Host.Boss.phase);
        Assert.Empty(Host.Boss.oracle.grabbedBy);
        Assert.False(Host.Boss.grabbable);

        // Pickup held without a release gets no new grab, so health stays 5.
        HoldPickupOnBoss(game, player, 60);                 // still held: no new grab, no bite
        Assert.Equal(5f, Host.Boss.oracle.health);
    }

    [Fact]
    public void AClassThatCantMaulNeverBites()
    {
        // White is the class used here for one that cannot maul, so holding for 120 frames never
        // bites and the phase stays Convo.
        var game = Host.NewGame(players: SlugcatStats.Name.White);
        game.SkipIntro();
        HoldPickupOnBoss(game, game.Player(), 120);
        Assert.Equal(2, Host.Boss.oracle.grabbedBy.Count);
        Assert.Equal(6f, Host.Boss.oracle.health);
        Assert.Equal(BPOracleBehavior.Phase.Convo, Host.Boss.phase);

        // A boss that stops being grabbable is let go.
        DevConsole.GameConsole.RunCommand("bp_advance");
        Assert.NotEmpty(Host.Boss.oracle.grabbedBy);
        game.Run(1);
        Assert.Empty(Host.Boss.oracle.grabbedBy);
    }

    [Fact]
    public void TheFightDrivenToItsEndWinsTheChallenge()
    {
        var game = Host.NewGame();
        game.SkipIntro();
        DevConsole.GameConsole.RunCommand("bp_advance");
        // After the first command the lasers phase comes only after some frames, so the test waits
        // for it before stepping.
        game.RunUntil(() => Host.Boss.phase == BPOracleBehavior.Phase.PhaseOneLasers);
        var order = new[] { BPOracleBehavior.Phase.PhaseTwoGravity, BPOracleBehavior.Phase.PhaseThreeFlappy, BPOracleBehavior.Phase.PhaseFourAllIn, BPOracleBehavior.Phase.PhaseFiveWalls, BPOracleBehavior.Phase.PhaseEnding };
        // From the lasers phase, each command moves exactly one phase along this order, with two
        // frames run between steps.
        foreach (var next in order)
        {
            DevConsole.GameConsole.RunCommand("bp_advance");
            Assert.Equal(next, Host.Boss.phase);
            game.Run(2);
        }
        Assert.False(Host.Boss.oracle.Consious);
        var exit = game.GetArenaGameSession.exitManager;
        Assert.False(exit.challengeCompletedA);
        // Completion is not set the moment the boss falls unconscious; the game runs until flag A
        // is set, and B is set with it.
        game.RunUntil(() => exit.challengeCompletedA);
        Assert.True(exit.challengeCompletedB);
        // The line checked is the one right after "...impressive...".
        Assert.Equal("You have done very well ruffian.", game.cameras[0].hud.dialogBox.shown.SkipWhile(t => t != "...impressive...").ElementAt(1));
        Assert.False(game.Player().dead);
    }

    /// <summary>
    /// Records how many dialogue lines were shown before the death, waits until at least three more
    /// appear, and joins the new lines with "|".
    /// </summary>
    private static string AdviceAfterDeathIn(BPOracleBehavior.Phase phase)
    {
        var game = Host.NewGame();
        game.AdvanceTo(phase);
        int before = game.cameras[0].hud.dialogBox.shown.Count;
        game.Player().Die();
        game.RunUntil(() => game.cameras[0].hud.dialogBox.shown.Count > before + 2);
        return string.Join("|", game.cameras[0].hud.dialogBox.shown.Skip(before));
    }

    [Fact]
    public void TheAdviceFollowsThePhaseDiedOn()
    {
        Assert.Equal("...|This one shouldn't be too hard for you considering how much you clashed with the Scavenger population.|Try to put that explosive stuff of yours to good use.",
            AdviceAfterDeathIn(BPOracleBehavior.Phase.PhaseOneLasers));
        Assert.Equal("...|Somehow my systems produced corrupted data when assessing your results.|That is definitely not supposed to happen.",
            AdviceAfterDeathIn(BPOracleBehavior.Phase.PhaseThreeFlappy));
    }
}
