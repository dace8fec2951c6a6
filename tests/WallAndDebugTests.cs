/*
 * Checks the boss's deadly walls and the two dev-tools displays: walls that kill players outside
 * their gap and recede when their phase ends, the console command that builds a wall and its
 * generated texture, the shader viewer toggled by key 4, and the phase label on the HUD.
 */
using System.Linq;
using ChallengeRequestsVol1.Scripts;
using UnityEngine;
using Xunit;
using Phase = ChallengeRequestsVol1.Scripts.BPOracleBehavior.Phase;

public class WallAndDebugTests
{
    [Fact]
    public void AWallKillsAPlayerOutsideItsGapAndSparesOneInIt()
    {
        var game = Host.NewGame(players: new[] { SlugcatStats.Name.Red, SlugcatStats.Name.Red });
        Player inGap = game.Player(0), outside = game.Player(1);
        game.AdvanceTo(Phase.PhaseFiveWalls);
        game.RunUntil(() => game.All<DeadlyWall>().Any(), 1000);
        var wall = game.All<DeadlyWall>().Single();
        Assert.True(Futile.atlasManager.DoesContainAtlas(wall.atlasedName));
        for (int i = 0; i < 5; i++)
        {
            // Measured from wall.pos, a player 20 px below the gap's edge lives and one 30 px
            // above it dies.
            inGap.Place(wall.pos + new Vector2(0f, wall.gap - 20f));
            outside.Place(wall.pos + new Vector2(0f, wall.gap + 30f));
            game.Run(1);
        }
        Assert.False(inGap.dead);
        Assert.True(outside.dead);

        // The phase's end sends the walls back, away from the middle.
        DevConsole.GameConsole.RunCommand("bp_advance");
        Assert.True(wall.recede);
        float x = wall.pos.x;
        game.Run(5);
        // Receding moves the wall 5 px per tick to the right: 5 ticks add 25 px.
        Assert.Equal(x + 25f, wall.pos.x, 0.01);
        game.RunUntil(() => wall.slatedForDeletetion, 400);
    }

    [Fact]
    public void TheConsoleCommandAddsAWallWithItsAtlas()
    {
        var game = Host.NewGame();
        game.Run(1);
        DevConsole.GameConsole.RunCommand("test_deadlywall");
        var wall = game.All<DeadlyWall>().Single();
        var texture = (Texture2D)Futile.atlasManager.GetAtlasWithName("bp_wall_" + wall.index).texture;
        Assert.Equal(50, texture.width);
        Assert.Equal(1800, texture.height);
        var pixels = texture.GetPixels();
        // GetPixels is row-major from the bottom row: width * height / 2 = 45000 is column 0 of
        // row 900, the middle, which is see-through; row 900 + gap + 1, the first past the gap, is
        // opaque again.
        Assert.Equal(Color.clear, pixels[texture.width * texture.height / 2]);
        Assert.Equal(Color.white, pixels[0]);
        Assert.Equal(Color.white, pixels[texture.width * (texture.height / 2 + wall.gap + 1)]);
    }

    private static void Press(RainWorldGame game, bool down)
    {
        // One tick passes with the new key state so the game sees each press or release.
        Input.SetKey("4", down);
        game.Run(1);
    }

    [Fact]
    public void KeyFourTogglesTheShaderViewerWithDevToolsOn()
    {
        try
        {
            var off = Host.NewGame(devTools: false);
            Press(off, true);
            Press(off, false);
            Assert.Empty(off.All<DebugShaderViewer>());

            var game = Host.NewGame(devTools: true);
            var foreground = game.cameras[0].ReturnFContainer("Foreground");
            Press(game, true);
            var viewer = Assert.Single(game.All<DebugShaderViewer>());
            game.Run(3);                                   // held: no second toggle
            Assert.Single(game.All<DebugShaderViewer>());
            var leaser = game.cameras[0].spriteLeasers.Single(l => l.drawableObject == viewer);
            // The viewer draws one sprite per loaded shader and labels each with its name, in the
            // Shaders key order.
            Assert.Equal(game.rainWorld.Shaders.Keys, leaser.sprites.Select(s => s.shader.name));
            Assert.Equal(game.rainWorld.Shaders.Keys, foreground.children.OfType<FLabel>().Select(l => l.text));

            Input.SetAxis("Horizontal", 1f);
            game.Run(2);
            Input.SetAxis("Horizontal", 0f);
            Assert.Equal(110f, leaser.sprites[0].x);

            Press(game, false);
            Press(game, true);
            Assert.Empty(game.All<DebugShaderViewer>());
            Assert.True(viewer.slatedForDeletetion);
            game.Run(1);
            // Removing the viewer also clears its shader-name labels from the foreground
            // container.
            Assert.Empty(foreground.children);
        }
        finally
        {
            // Input is shared between tests, so the key is released even when an assertion fails.
            Input.SetKey("4", false);
        }
    }

    [Fact]
    public void TheBossDebugLabelFollowsThePhaseWithDevToolsOn()
    {
        Assert.Empty(Host.NewGame().All<BPOracleBehavior.DebugDisplay>());

        var game = Host.NewGame(devTools: true);
        game.SkipIntro();
        game.Run(1);
        var hud = game.cameras[0].ReturnFContainer("HUD");
        FLabel Label() => hud.children.OfType<FLabel>().Single();
        Assert.Contains("Phase: Convo", Label().text);
        Assert.Contains("Grabbable: True", Label().text);
        DevConsole.GameConsole.RunCommand("bp_advance");
        game.Run(1);
        Assert.Contains("Phase: Activate", Label().text);
        Assert.Contains("Health: 5", Label().text);
    }
}
