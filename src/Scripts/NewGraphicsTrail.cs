/*
 * Leaves a fading afterimage behind a ShadowCat. It copies eight sprites from a snapshot array,
 * keeps each at the x and y it had, and tints them each frame with Hooks.SlugColor, using the
 * remaining fraction of life as alpha. It removes itself when the countdown ends or the ShadowCat
 * is gone or being deleted.
 */
using RWCustom;
using UnityEngine;

namespace ChallengeRequestsVol1.Scripts
{
    internal class NewGraphicsTrail : CosmeticSprite
    {
        public FSprite[] clonedSprites;
        /// <summary>
        /// lifeTime is the counter that falls, and life keeps the starting value as the divisor for
        /// alpha.
        /// </summary>
        public int lifeTime;
        public int life;
        public ShadowCat shadowCat;
        public Vector2[] drawPositions;
        public NewGraphicsTrail(FSprite[] clonedSprites,int lifeTime,ShadowCat shadowCat)
        {
            this.clonedSprites = clonedSprites;
            this.lifeTime = lifeTime;
            this.life = lifeTime;
            this.shadowCat = shadowCat;
        }

        public override void Update(bool eu)
        {
            base.Update(eu);
            this.lifeTime--;
            if(this.lifeTime <= 0 || this.shadowCat == null || this.shadowCat.slatedForDeletetion)
            {
                this.Destroy();
            }
        }
        public override void DrawSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos)
        {
            base.DrawSprites(sLeaser, rCam, timeStacker, camPos);
            for(int i = 0; i < sLeaser.sprites.Length; i++)
            {
                if(this.shadowCat != null)
                {
                    // Alpha falls linearly. For example, with a starting value of 10, after 4
                    // updates it is 6/10 = 0.6.
                    float alpha = (float)this.lifeTime / this.life;
                    Color slugColor = Hooks.SlugColor(this.shadowCat, rCam);
                    sLeaser.sprites[i].color = new Color(slugColor.r, slugColor.g, slugColor.b, alpha);
                    sLeaser.sprites[i].alpha = alpha;
                }
                // camPos is not applied, so the sprites stay at the positions copied from the
                // snapshot.
                sLeaser.sprites[i].x = this.drawPositions[i].x;
                sLeaser.sprites[i].y = this.drawPositions[i].y;
            }
            if (this.slatedForDeletetion || this.room != rCam.room)
            {
                sLeaser.CleanSpritesAndRemove();
            }
        }

        public override void InitiateSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam)
        {
            base.InitiateSprites(sLeaser, rCam);
            // Exactly eight sprites are copied, so clonedSprites needs at least eight entries.
            sLeaser.sprites = new FSprite[8];
            this.drawPositions = new Vector2[8];
            for (int i = 0; i < sLeaser.sprites.Length; i++)
            {
                TriangleMesh mesh = clonedSprites[i] as TriangleMesh;
                if(mesh != null)
                {
                    // A mesh is rebuilt from the source's triangles and customColor flag on the
                    // plain white texture.
                    sLeaser.sprites[i] = new TriangleMesh("Futile_White", mesh.triangles, mesh.customColor, false);
                }
                else
                {
                    sLeaser.sprites[i] = new FSprite(clonedSprites[i].element, true);
                }
                sLeaser.sprites[i].anchorX = clonedSprites[i].anchorX;
                sLeaser.sprites[i].anchorY = clonedSprites[i].anchorY;
                sLeaser.sprites[i].scale = clonedSprites[i].scale;
                sLeaser.sprites[i].scaleX = clonedSprites[i].scaleX;
                sLeaser.sprites[i].scaleY = clonedSprites[i].scaleY;
                // The default shader replaces whatever the source used, so the copy shows as a
                // flat tinted silhouette.
                sLeaser.sprites[i].shader = FShader.defaultShader;
                sLeaser.sprites[i].x = clonedSprites[i].x;
                sLeaser.sprites[i].y = clonedSprites[i].y;
                sLeaser.sprites[i].rotation = clonedSprites[i].rotation;
                sLeaser.sprites[i].isVisible = clonedSprites[i].isVisible;
                this.drawPositions[i] = new Vector2(sLeaser.sprites[i].x, sLeaser.sprites[i].y);
            }
            // The snapshot is dropped after copying, so InitiateSprites only works the first time
            // it runs.
            this.clonedSprites = null;
            AddToContainer(sLeaser, rCam, rCam.ReturnFContainer("BackgroundShortcuts"));
        }
        public override void AddToContainer(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, FContainer newContatiner)
        {
            // Sprites leave any current container before being added. A null container falls back
            // to Midground.
            sLeaser.RemoveAllSpritesFromContainer();
            if (newContatiner == null)
            {
                newContatiner = rCam.ReturnFContainer("Midground");
            }
            for (int i = 0; i < sLeaser.sprites.Length; i++)
            {
                newContatiner.AddChild(sLeaser.sprites[i]);
            }
        }
    }
}
