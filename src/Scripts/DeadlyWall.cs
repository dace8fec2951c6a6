/*
 * Draws a moving wall with a horizontal opening and kills any living player whose main body chunk
 * touches it outside that opening. The constructor bakes the wall into a texture loaded into the
 * Futile atlas, and InitiateSprites later shows it as one sprite. Each Update moves pos from
 * firstPos toward x = -500, or outward from the owner's midPoint once recede is set, then tests
 * every player against the wall rectangle. DrawSprites interpolates between lastPos and pos.
 */
using System;
using RWCustom;
using UnityEngine;

namespace ChallengeRequestsVol1.Scripts
{
    internal class DeadlyWall : UpdatableAndDeletable, IDrawable
    {
        /// <summary>
        /// Last value handed out by NextIndex, shared by all walls; it picks the atlas name slot.
        /// </summary>
        public static int nextIndex = 0;

        public OracleBehavior owner;
        public Vector2 pos;
        public Vector2 firstPos;
        public Vector2 lastPos;
        public Vector2 min, max;
        public int gap;
        public int index;
        public float speed;
        public int activeTimer;

        public float pathProgress;
        public float yOffset;
        public string atlasedName;
        public bool recede;

        public DeadlyWall(OracleBehavior owner, Vector2 min, Vector2 max, Vector2 pos, int gap, float speed, int index, int activeTimer)
        {
            this.owner = owner;
            this.min = min;
            this.max = max;
            this.pos = pos;
            this.firstPos = pos;
            this.lastPos = pos;
            this.gap = gap;
            this.index = index;
            this.speed = speed;
            this.activeTimer = activeTimer;

            CreateImages();
        }

        private void CreateImages()
        {
            // Names repeat because NextIndex cycles through 0..20, so an older image under this
            // name is unloaded before the new one is loaded.
            string name = "bp_wall_" + index;

            if (Futile.atlasManager.DoesContainAtlas(name))
                Futile.atlasManager.UnloadImage(name);

            Texture2D texture = new Texture2D((int)Math.Abs(min.x - max.x), (int)Math.Abs(min.y - max.y), TextureFormat.ARGB32, false);
            texture.wrapMode = TextureWrapMode.Clamp;
            texture.anisoLevel = 0;
            texture.filterMode = FilterMode.Point;

            Color[] pixels = new Color[texture.width * texture.height];
            for (int i = 0; i < pixels.Length; i++)
            {
                // Pixels are stored row by row, width per row, so this index range clears rows
                // around the middle. Example: width 100, height 200, gap 10 clears indices
                // 9000..11000, which covers rows 90..109 and the first pixel of row 110.
                if (i >= (texture.width * ((texture.height/2) - gap)) && (i <= texture.width * ((texture.height/2) + gap)))
                {
                    pixels[i] = Color.clear;
                }
                else
                {
                    pixels[i] = Color.white;
                }
            }
            texture.SetPixels(pixels);
            texture.Apply();

            Futile.atlasManager.LoadAtlasFromTexture(name, texture, false);
            atlasedName = name;
        }

        public override void Update(bool eu)
        {
            base.Update(eu);

            // Destroy only marks the object, so the rest of this tick still runs; the
            // slatedForDeletetion check below then skips the kill test.
            if (pos.x < -400 || pos.x > 1400)
                Destroy();

            lastPos = pos;

            if (recede)
            {
                // A receding wall moves 5 units per tick away from the oracle's midPoint, on
                // whichever side it already is.
                if (pos.x >= (this.owner as BPOracleBehavior).midPoint.x) pos.x += 5f;
                else pos.x -= 5f;
            }
            else
            {
                pos = Vector2.Lerp(firstPos, new Vector2(-500, firstPos.y), pathProgress);
                // The step grows from 0.001 at speed 0 to 0.006 at speed 1, with speed clamped by
                // Mathf.Lerp.
                pathProgress = Custom.LerpAndTick(0f, 1f, pathProgress, Mathf.Lerp(0.001f, 0.006f, speed));
            }

            //Check for kill
            if (slatedForDeletetion) return;
            foreach (Player player in room.PlayersInRoom)
            {
                if (player.dead) continue;
                Vector2 mbc = player.mainBodyChunk.pos;
                

                // The hit box is the rectangle from pos+min to pos+max, with corners listed
                // counterclockwise.
                Vector2 a = new Vector2(pos.x + min.x, pos.y + min.y);
                Vector2 b = new Vector2(pos.x + max.x, pos.y + min.y);
                Vector2 c = new Vector2(pos.x + max.x, pos.y + max.y);
                Vector2 d = new Vector2(pos.x + min.x, pos.y + max.y);
                if (Custom.PointInPoly4(player.mainBodyChunk.pos, a, b, c, d))
                {
                    // A body chunk within gap units above or below pos.y is in the opening and
                    // survives.
                    if (mbc.y >= pos.y - gap && mbc.y <= pos.y + gap)
                        continue;

                    player.Die();
                    player.room.AddObject(new ShockWave(mbc, 100f, 0.07f, 6, false));
                    player.room.AddObject(new ZapCoil.ZapFlash(mbc, Mathf.InverseLerp(-0.05f, 15f, 2f)));
                    player.room.PlaySound(SoundID.Zapper_Zap, mbc, 0.5f, 1f);
                    player.mainBodyChunk.vel += Custom.RNV() * 23f;
                    Debug.Log("DeadlyWall Kill!");
                }
            }
        }

        public void AddToContainer(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, FContainer newContatiner)
        {
            // The container argument is ignored; the sprite always goes to the Midground layer.
            rCam.ReturnFContainer("Midground").AddChild(sLeaser.sprites[0]);
        }

        public void ApplyPalette(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, RoomPalette palette)
        {
        }

        public void DrawSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos)
        {
            Vector2 vector = Vector2.Lerp(this.lastPos, this.pos, timeStacker);
            sLeaser.sprites[0].x = vector.x - camPos.x;
            sLeaser.sprites[0].y = vector.y - camPos.y;
            // Sprites are released when the wall is deleted or the camera is in another room.
            if (this.slatedForDeletetion || this.room != rCam.room)
            {
                sLeaser.CleanSpritesAndRemove();
            }
        }

        public void InitiateSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam)
        {
            // Without an image the wall removes itself and leaves sLeaser.sprites unset.
            if (atlasedName == null || atlasedName.Length == 0)
            {
                Debug.Log("Atlased name was null. Destroying " + index);
                Destroy();
            }
            else
            {

                sLeaser.sprites = new FSprite[1];
                sLeaser.sprites[0] = new FSprite(atlasedName, true);
                this.AddToContainer(sLeaser, rCam, null);
            }
        }

        internal static int NextIndex()
        {
            // Increments before returning and wraps past 20 to 0, so calls yield 1, 2, ..., 20, 0,
            // 1, ...: 21 names in all.
            nextIndex++;
            if (nextIndex > 20)
                nextIndex = 0;
            return nextIndex;
        }
    }
}
