/*
 * Checks the shadow copies: each ShadowCat waits its startFrameDelay, then spawns a Player that
 * replays the owner's recorded positions and input that many frames late. Walk moves the owner
 * along a frame-indexed path and can extend an earlier path, so a copy's position can be compared
 * with the owner's at a known frame. Copies orders the copies by delay. The tests cover spawning,
 * contact kills, cleanup and how copies are drawn.
 */
using System.Collections.Generic;
using System.Linq;
using ChallengeRequestsVol1.Scripts;
using UnityEngine;
using Xunit;

public class ShadowCatTests
{
    /// <summary>The owner walks right 2 px a tick from x = 100; returns its position after each frame (index = frame).</summary>
    private static List<Vector2> Walk(RainWorldGame game, int frames, List<Vector2> path = null)
    {
        path = path ?? new List<Vector2>();
        var owner = game.Player();
        for (int i = 0; i < frames; i++)
        {
            // Placing from path.Count keeps x rising 2 px per frame across calls: after a
            // 280-frame walk the next placement is at x = 100 + 2 * 280 = 660.
            owner.Place(new Vector2(100f + 2f * path.Count, 200f));
            game.Run(1);
            // Read after the tick, so path[i] is where the owner ended frame i, not where it was
            // placed.
            path.Add(owner.mainBodyChunk.pos);
        }
        return path;
    }

    private static Player[] Copies(RainWorldGame game) =>
        game.All<ShadowCat>().OrderBy(c => c.startFrameDelay).Select(c => c.creature).ToArray();

    [Fact]
    public void TheSpawnersCopiesAppearOnScheduleAndReplayTheOwnersPathAndInput()
    {
        var game = Host.NewGame("arena", shadowCats: true);
        var owner = game.Player();
        var appeared = new Dictionary<int, int>();
        var path = new List<Vector2>();
        var inputs = new List<int>();
        var random = new System.Random(1);
        while (path.Count < 400)
        {
            inputs.Add(random.Next(3) - 1);
            owner.SetInput(x: inputs[^1]);
            Walk(game, 1, path);
            var cats = game.All<ShadowCat>();
            foreach (var cat in cats)
                if (cat.creature != null && !appeared.ContainsKey(cat.startFrameDelay)) appeared[cat.startFrameDelay] = path.Count;
            foreach (var cat in cats.Where(c => c.creature != null && appeared[c.startFrameDelay] < path.Count))
            {
                // lastPos is the copy's position before this tick, so with n frames recorded it
                // must match the owner's at frame n - 2 - delay; at n = 300 the 40-frame copy
                // matches path[258].
                Assert.True(Vector2.Distance(cat.creature.mainBodyChunk.lastPos, path[path.Count - 1 - cat.startFrameDelay - 1]) < 0.01f);
                // The copy's current input is the owner's from delay frames ago: at n = 300,
                // inputs[259] for the 40-frame copy.
                Assert.Equal(inputs[inputs.Count - 1 - cat.startFrameDelay], cat.creature.input[0].x);
            }
        }
        // Copies appear 40 frames apart, each at frame 202 plus its delay.
        Assert.Equal(new Dictionary<int, int> { [40] = 242, [80] = 282, [120] = 322 }, appeared);
        Assert.False(owner.dead);
        Assert.NotEmpty(game.All<GraphicsTrail>());
    }

    [Fact]
    public void AStandingOwnerIsKilledByItsFirstCopy()
    {
        var game = Host.NewGame("arena", shadowCats: true);
        var owner = game.Player();
        // The owner is never moved, so the 40-frame copy replays the spot it stands on.
        game.RunUntil(() => owner.dead, 400);
        var cats = game.All<ShadowCat>();
        Assert.True(cats.Single(c => c.startFrameDelay == 40).slatedForDeletetion);
        Assert.Contains(SoundID.Zapper_Zap, game.Room().soundsPlayed);

        // The later copies never come for a dead owner.
        game.Run(150);
        Assert.All(cats.Where(c => c.startFrameDelay > 40), c => Assert.Null(c.creature));
    }

    [Fact]
    public void TheOwnersDeathPopsItsCopies()
    {
        var game = Host.NewGame("arena", shadowCats: true);
        // 330 frames passes 322, the last spawn frame, so all three copies exist.
        Walk(game, 330);
        var copies = Copies(game);
        Assert.Equal(3, copies.Length);
        Assert.All(copies, c => Assert.False(c.dead));
        game.Player().Die();
        game.Run(2);
        Assert.All(copies, c => Assert.True(c.dead && c.slatedForDeletetion));
        Assert.Empty(game.All<ShadowCat>());
    }

    [Fact]
    public void ACopyCantGrabAndSkipsTheClassMechanics()
    {
        var game = Host.NewGame("arena", shadowCats: true, players: MoreSlugcats.MoreSlugcatsEnums.SlugcatStatsName.Artificer);
        var owner = game.Player();
        // 250 frames is past the first spawn at 242 but before 282, so only index 0 holds a copy.
        Walk(game, 250);
        var copy = Copies(game)[0];
        Assert.NotNull(copy);
        var spear = game.NewSpear(new Vector2(500f, 100f));
        Assert.Equal(Player.ObjectGrabability.OneHand, owner.Grabability(spear));
        Assert.Equal(Player.ObjectGrabability.CantGrab, copy.Grabability(spear));

        int ownerTicks = owner.classMechanicsTicks;
        Walk(game, 10);
        Assert.Equal(ownerTicks + 10, owner.classMechanicsTicks);
        Assert.Equal(0, copy.classMechanicsTicks);
    }

    [Fact]
    public void ACopyIsDrawnTintedWithTheHologramShaderAndLeavesAfterimages()
    {
        var game = Host.NewGame("arena", shadowCats: true);
        // At 280 frames the 40-frame copy exists (from 242) and the 80-frame one does not yet
        // (282).
        var path = Walk(game, 280);
        var cat = game.All<ShadowCat>().Single(c => c.startFrameDelay == 40);
        var leaser = game.cameras[0].spriteLeasers.Single(l => l.drawableObject == cat.creature.graphicsModule);
        Color tint = Hooks.SlugColor(cat, game.cameras[0]);
        Assert.All(leaser.sprites, s => Assert.Equal("Hologram", s.shader.name));
        Assert.Equal(tint, leaser.sprites[0].color);
        Assert.NotEqual(tint, leaser.sprites[9].color);
        Assert.Equal(Color.Lerp(tint, Color.white, 0.3f), leaser.sprites[11].color);

        var owners = game.cameras[0].spriteLeasers.Single(l => l.drawableObject == game.Player().graphicsModule);
        Assert.Equal("Basic", owners.sprites[0].shader.name);

        var trails = game.All<NewGraphicsTrail>();
        // One or two trails are live now; 21 frames later the first has left the room's update
        // list.
        Assert.InRange(trails.Length, 1, 2);
        Walk(game, 21, path);
        Assert.DoesNotContain(trails[0], game.Room().updateList);
    }

    [Fact]
    public void TheGravityPhaseMakesThreeCopiesAndItsEndKillsThem()
    {
        var game = Host.NewGame();
        game.AdvanceTo(ChallengeRequestsVol1.Scripts.BPOracleBehavior.Phase.PhaseTwoGravity);
        Walk(game, 280);
        var cats = Host.Boss.shadowCats.ToArray();
        Assert.Equal(new[] { 40, 80, 120 }, cats.Select(c => c.startFrameDelay));
        var copy = cats[0].creature;
        Assert.False(copy.dead);
        // The phase's end kills the copies without a further tick and empties the boss's list,
        // while the player lives.
        DevConsole.GameConsole.RunCommand("bp_advance");
        Assert.True(copy.dead);
        Assert.Empty(Host.Boss.shadowCats);
        Assert.False(game.Player().dead);
    }
}
