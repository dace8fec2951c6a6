/*
 * Covers the directed lasers, the laser spears and the shield through whole games stepped by the
 * host. Player placement and throw input are set each frame, and state is read back from the boss
 * behavior and the room's update list, bolts and sounds. The helpers keep the player clear of
 * beams, throw fresh spears, and count beams that reach five firing ticks once each across calls,
 * so impact counts go on from one phase to the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ChallengeRequestsVol1.Scripts;
using RWCustom;
using UnityEngine;
using Xunit;
using Phase = ChallengeRequestsVol1.Scripts.BPOracleBehavior.Phase;

public class LaserTests
{
    /// <summary>
    /// Unit vector at right angles to the beam, whose direction is held in degrees.
    /// </summary>
    private static Vector2 Side(Laser beam) => Custom.PerpendicularVector(Custom.DegToVec(beam.dir));

    /// <summary>Keeps the player 150 px to the side of any beam (and of the boss when there is none), so no beam touches it.</summary>
    private static void KeepClear(Player player)
    {
        var beam = Host.Boss.activeDirectedLaser;
        // With no beam active, the player is held 150 px to the boss's right instead.
        player.Place(beam != null ? beam.startPos + Side(beam) * 150f : Host.Boss.oracle.firstChunk.pos + new Vector2(150f, 0f));
    }

    [Fact]
    public void ABeamKillsAfterFiveFiringTicksOnlyInsideItsBoxAndStrikesTheWallOnItsLine()
    {
        var game = Host.NewGame();
        var player = game.Player();
        game.AdvanceTo(Phase.PhaseOneLasers);

        // Two passes: 40 px off the beam's line the player must live through the whole beam, and
        // on the line it must die.
        foreach (float side in new[] { 40f, 0f })
        {
            Laser beam = null;
            // The player is held 120 px below the boss until a beam is active.
            while (beam == null)
            {
                player.Place(Host.Boss.oracle.firstChunk.pos + new Vector2(0f, -120f));
                game.Run(1);
                beam = Host.Boss.activeDirectedLaser;
            }
            while (!beam.slatedForDeletetion && !player.dead)
            {
                player.Place(beam.startPos + Custom.DegToVec(beam.dir) * 100f + Side(beam) * side);
                // The firing count is read before the tick, so after it the count is firing + 1;
                // death is expected only on the line once that count reaches 5. For example,
                // firing 3 gives 4 and the player lives, while firing 4 gives 5 and it dies.
                int firing = beam.postLife;
                game.Run(1);
                Assert.Equal(side == 0f && firing + 1 >= 5, player.dead);
            }
            Assert.Equal(side == 0f, player.dead);
        }

        // The impact: the first border tile on the beam's line, marched in half-pixel steps.
        var last = game.All<LightningBolt>().Last();
        // The bolt's direction is turned into an angle and back into a unit vector before
        // marching.
        Vector2 start = last.from, dir = Custom.DegToVec(Custom.AimFromOneVectorToAnother(start, start + (last.target - start).normalized));
        var room = game.Room();
        IntVector2 tile = default;
        // Marches out up to 1200 px in 0.5 px steps and stops at the first tile on the room's
        // outer ring, meaning index 0 or the last row or column.
        for (float d = 0f; d < 1200f; d += 0.5f)
        {
            tile = room.GetTilePosition(start + dir * d);
            if (tile.x <= 0 || tile.y <= 0 || tile.x >= room.TileWidth - 1 || tile.y >= room.TileHeight - 1) break;
        }
        Assert.Equal(0, tile.y);
        // The impact is expected 7 px back along the beam from the middle of that edge tile.
        Assert.True(Vector2.Distance(room.MiddleOfTile(tile) - dir * 7f, last.target) < 0.01f);
        Assert.Contains(SoundID.Death_Lightning_Spark_Spontaneous, room.soundsPlayed);
    }

    /// <summary>The player, held at a point, picks up a new spear there and throws it along x.</summary>
    private static Spear ThrowNewSpear(RainWorldGame game, Func<Vector2> at, int x)
    {
        var player = game.Player();
        player.Place(at());
        var spear = game.NewSpear(player.mainBodyChunk.pos);
        player.SetInput(pckp: true);
        game.Run(1);
        player.Place(at());
        player.SetInput(x: x, thrw: true);
        game.Run(1);
        player.SetInput();
        Assert.Equal(Weapon.Mode.Thrown, spear.mode);
        return spear;
    }

    private static int SpearsAfterImpacts(RainWorldGame game, int impacts, HashSet<Laser> counted)
    {
        var player = game.Player();
        int seen = 0;
        // Stops after 3000 frames or once the wanted number of new impacts has been seen; beams
        // already in the shared set are not counted again.
        for (int frame = 0; frame < 3000 && seen < impacts; frame++)
        {
            KeepClear(player);
            game.Run(1);
            var beam = Host.Boss.activeDirectedLaser;
            if (beam != null && beam.postLife >= 5 && counted.Add(beam)) seen++;
        }
        Assert.Equal(impacts, seen);
        Assert.False(player.dead);
        // Returns every laser spear in the room, not only those dropped during this call.
        return game.All<LaserSpear>().Length;
    }

    [Fact]
    public void EveryThirdImpactDropsASpearInPhaseThreeAndNoneInPhaseOne()
    {
        var game = Host.NewGame();
        var counted = new HashSet<Laser>();
        game.AdvanceTo(Phase.PhaseOneLasers);
        Assert.Equal(0, SpearsAfterImpacts(game, 3, counted));

        DevConsole.GameConsole.RunCommand("bp_advance");
        DevConsole.GameConsole.RunCommand("bp_advance");
        Assert.Equal(Phase.PhaseThreeFlappy, Host.Boss.phase);
        // The beam alive across the phase change is marked as counted, so it isn't credited to
        // phase three.
        game.Run(1);
        counted.Add(Host.Boss.activeDirectedLaser);
        Assert.Equal(0, SpearsAfterImpacts(game, 2, counted));
        // Two impacts drop nothing and the third drops one spear, which matches one spear per
        // three impacts.
        Assert.Equal(1, SpearsAfterImpacts(game, 1, counted));
    }

    [Fact]
    public void ALaserSpearPopsAtTheEndOfItsLifeButNotWhileHeld()
    {
        var game = Host.NewGame();
        var player = game.Player();
        var room = game.Room();
        var loose = game.NewSpear(new Vector2(800f, 100f));
        // A loose laser spear is still in the room after 359 frames and is gone on the 360th, with
        // the pop sound.
        game.Run(359);
        Assert.Contains(loose, room.updateList);
        game.Run(1);
        Assert.DoesNotContain(loose, room.updateList);
        Assert.Contains(SoundID.Snail_Pop, room.soundsPlayed);

        var held = game.NewSpear(player.mainBodyChunk.pos);
        player.SetInput(pckp: true);
        game.Run(1);
        player.SetInput();
        Assert.Same(held, player.grasps[0]?.grabbed);
        // 500 frames held is past that life, yet the spear stays; once released, it is gone within
        // 6 frames.
        game.Run(500);
        Assert.Contains(held, room.updateList);
        player.ReleaseGrasp(0);
        game.Run(6);
        Assert.DoesNotContain(held, room.updateList);
    }

    [Fact]
    public void ThrowsAtTheBossLowerItsShieldAndTheThirdLeavesItGrabbable()
    {
        var game = Host.NewGame();
        game.AdvanceTo(Phase.PhaseThreeFlappy);
        // The shield is built up to level 3 before the throws start.
        game.RunUntil(() => Host.Boss.shieldLevel == 3);
        for (int throws = 1; throws <= 3; throws++)
        {
            Assert.True(Host.Boss.protection);
            // Each spear is thrown rightward from 100 px left of the boss, and each hit lowers the
            // shield by one: 3, 2, 1, then 0.
            ThrowNewSpear(game, () => Host.Boss.oracle.firstChunk.pos - new Vector2(100f, 0f), 1);
            Assert.Equal(3 - throws, Host.Boss.shieldLevel);
        }
        Assert.False(Host.Boss.protection);
        Assert.True(Host.Boss.grabbable);

        // A throw beside the box doesn't reach the boss (a hit on a bare shield would stun it).
        ThrowNewSpear(game, () => Host.Boss.oracle.firstChunk.pos - new Vector2(100f, 60f), 1);
        Assert.Equal(0, Host.Boss.oracle.stun);
    }

    [Fact]
    public void ALaserSpearPassesThroughAShadowCopyWhereAPlainSpearHitsIt()
    {
        foreach (var (roomName, laser) in new[] { ("bp_ai", true), ("arena", false) })
        {
            var game = Host.NewGame(roomName, shadowCats: true);
            var player = game.Player();
            Vector2 a = new Vector2(300f, 200f), b = new Vector2(400f, 200f);
            // The player stands at a for 230 frames, then at b until a shadow copy with a start
            // delay of 40 exists.
            for (int t = 0; t < 230; t++) { player.Place(a); game.Run(1); }
            Player copy = null;
            while (copy == null)
            {
                player.Place(b);
                game.Run(1);
                copy = game.All<ShadowCat>().FirstOrDefault(c => c.startFrameDelay == 40)?.creature;
            }
            // The spear is thrown leftward from b; in bp_ai it is a laser spear and leaves the
            // copy alive, while a plain spear in another room kills it.
            Assert.Equal(laser, ThrowNewSpear(game, () => b, -1) is LaserSpear);
            for (int t = 0; t < 8; t++) { player.Place(b); game.Run(1); }
            Assert.Equal(!laser, copy.dead);
            Assert.False(player.dead);
        }
    }

    [Fact]
    public void APhaseChangePopsTheLaserSpears()
    {
        var game = Host.NewGame();
        game.AdvanceTo(Phase.PhaseThreeFlappy);
        // Two spears are made in phase three; after one phase command, both are gone from the room
        // within two frames.
        var spears = new[] { game.NewSpear(new Vector2(200f, 100f)), game.NewSpear(new Vector2(700f, 100f)) };
        game.Run(1);
        DevConsole.GameConsole.RunCommand("bp_advance");
        game.Run(2);
        Assert.All(spears, s => Assert.DoesNotContain(s, game.Room().updateList));
    }
}
