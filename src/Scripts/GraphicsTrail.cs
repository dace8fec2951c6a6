/*
 * Draws a fading colored ribbon trailing behind a player. Update records the player's body center
 * and a tinted color at the front of two lists capped at segments entries. DrawSprites turns those
 * samples into a chain of quads in one long triangle mesh, interpolated with timeStacker. The
 * trail removes itself when the player is null or marked for deletion.
 */
using System.Collections.Generic;
using RWCustom;
using UnityEngine;

namespace ChallengeRequestsVol1.Scripts
{
    internal class GraphicsTrail : CosmeticSprite
    {
        public Player player;
        public PlayerGraphics graphics;

        public List<Vector2> positions;
        public List<Color> colors;
        public int segments;

        private float counter;

        public GraphicsTrail(Player player, PlayerGraphics graphics)
        {
            this.player = player;
            this.graphics = graphics;

            this.segments = 10;
            this.Reset();
        }

        public void Reset()
        {
            // Each list starts with one sample. Lookups clamp indices, so the mesh collapses onto
            // that point until more samples arrive.
            positions = new List<Vector2>() { CenterPosition() };
            colors = new List<Color>() { NextColor() };
        }

        private Vector2 CenterPosition(float timeStacker = 1f)
        {
            if (graphics == null)
                return Vector2.zero;

            Vector2 lerpedHead = Vector2.Lerp(this.graphics.head.lastPos, this.graphics.head.pos, timeStacker);
            Vector2 lerpedLegs = Vector2.Lerp(this.graphics.legs.lastPos, this.graphics.legs.pos, timeStacker);
            Vector2 mid = Vector2.Lerp(lerpedHead, lerpedLegs, 0.5f);
            // The center is the midpoint of head and legs, moved one unit sideways, perpendicular
            // to the direction from the first tail segment to the head.
            Vector2 tilt = Custom.PerpendicularVector(Custom.DirVec(Vector2.Lerp(this.graphics.tail[0].lastPos, this.graphics.tail[0].pos, timeStacker), lerpedHead));
            return mid + tilt;
        }

        public override void Update(bool eu)
        {
            base.Update(eu);

            // Newest sample goes to index 0 and the list is capped at segments.
            positions.Insert(0, CenterPosition());
            // With segments = 10, the eleventh insert drops the oldest sample at index 10.
            if (positions.Count > segments)
                positions.RemoveAt(segments);

            colors.Insert(0, NextColor());
            if (colors.Count > segments)
                colors.RemoveAt(segments);
            
            if (player == null || player.slatedForDeletetion)
                this.Destroy();
            
            // counter feeds Mathf.Sin in NextColor, so the hue cycles slowly over time.
            counter += 0.01f;
        }

        private Color NextColor()
        {
            if (player == null || player.room == null)
                return new Color(0.4f, 0.2f, 0.4f);

            float darknessLevel = this.player.room.Darkness(this.player.mainBodyChunk.pos);

            // The shortcut color is mixed 67% toward a gray equal to the local darkness, then 60%
            // toward the cycling hue. The result is blended into the slug color by a random 5 to
            // 30%, so consecutive samples flicker.
            Color lerpedColor = Color.Lerp(Color.Lerp(player.ShortCutColor(), new Color(darknessLevel, darknessLevel, darknessLevel), 0.67f), Custom.HSL2RGB(Mathf.Sin(counter), 0.75f, 0.75f), 0.6f);
            return Color.Lerp(Hooks.SlugColor(player), lerpedColor, Random.Range(0.05f, 0.3f));
        }

        public override void InitiateSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam)
        {
            base.InitiateSprites(sLeaser, rCam);
            sLeaser.sprites = new FSprite[1];
            // segments - 1 = 9 quads of four vertices each, with per-vertex colors enabled.
            sLeaser.sprites[0] = TriangleMesh.MakeLongMesh(segments - 1, false, true);
            AddToContainer(sLeaser, rCam, rCam.ReturnFContainer("GrabShaders"));
        }

        public override void AddToContainer(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, FContainer newContatiner)
        {
            base.AddToContainer(sLeaser, rCam, newContatiner);
            foreach (FSprite sprite in sLeaser.sprites)
                sprite.MoveToBack();
        }

        public override void DrawSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos)
        {
            base.DrawSprites(sLeaser, rCam, timeStacker, camPos);

            Vector2 center = CenterPosition(timeStacker);
            float size = 2.4f;

            for (int i = 0; i < segments - 1; i++)
            {
                Vector2 currentPos = GetSmoothPos(i, timeStacker);
                Vector2 nextPos = GetSmoothPos(i + 1, timeStacker);
                // posDiff is the unit direction from this sample toward the previous point. For
                // every quad after the first, it is scaled by a fifth of the distance to the next
                // sample and pushes both ends outward, so neighboring quads overlap.
                Vector2 posDiff = (center - currentPos).normalized;
                Vector2 perpendicularPos = Custom.PerpendicularVector(posDiff);

                if (i != 0) posDiff *= Vector2.Distance(center, nextPos) / 5f;

                (sLeaser.sprites[0] as TriangleMesh).MoveVertice(i * 4, center - perpendicularPos * size - posDiff - camPos);
                (sLeaser.sprites[0] as TriangleMesh).MoveVertice(i * 4 + 1, center + perpendicularPos * size - posDiff - camPos);
                (sLeaser.sprites[0] as TriangleMesh).MoveVertice(i * 4 + 2, currentPos - perpendicularPos * size + posDiff - camPos);
                (sLeaser.sprites[0] as TriangleMesh).MoveVertice(i * 4 + 3, currentPos + perpendicularPos * size + posDiff - camPos);

                center = currentPos;
                // The half-width starts at 2.4 and moves 10% toward 3.1 per quad: 2.4, 2.47, 2.533
                // and so on.
                size = Mathf.Lerp(3.1f, size, 0.9f);
            }

            for (int i = 0; i < (sLeaser.sprites[0] as TriangleMesh).verticeColors.Length; i++)
            {
                // Alpha falls from 1 at the first vertex to 0 at the last as (1 - a)^1.5, which
                // gives about 0.35 at the midpoint.
                float a = (float)i / ((sLeaser.sprites[0] as TriangleMesh).verticeColors.Length - 1);
                (sLeaser.sprites[0] as TriangleMesh).verticeColors[i] = new Color(GetCol(i).r, GetCol(i).g, GetCol(i).b, Mathf.Min(1f, Mathf.Pow(1f - a, 1.5f)));
            }
        }

        private Vector2 GetSmoothPos(int i, float timeStacker)
        {
            // Each Update shifts samples up one index, so blending from i+1 to i by timeStacker
            // moves smoothly between ticks.
            return Vector2.Lerp(GetPos(i + 1), GetPos(i), timeStacker);
        }

        private Vector2 GetPos(int i)
        {
            return positions[Custom.IntClamp(i, 0, positions.Count - 1)];
        }

        private Color GetCol(int i)
        {
            // Indices past the end clamp to the oldest stored color.
            return colors[Custom.IntClamp(i, 0, colors.Count - 1)];
        }
    }
}
