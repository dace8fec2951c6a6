/*
 * Lays out one square sprite per entry in the game's shader dictionary in a row on the Foreground
 * layer, each rendered with that shader and labeled with its key. Horizontal input scrolls the row
 * and vertical input sets the hue that tints every sprite. The labels live in DEBUGLABELS beside
 * the sprites because the sprite leaser does not manage them, so DrawSprites removes them itself
 * on deletion.
 */
using RWCustom;
using UnityEngine;
using System.Linq;

namespace ChallengeRequestsVol1.Scripts
{
    internal class DebugShaderViewer : UpdatableAndDeletable, IDrawable
    {
        FLabel[] DEBUGLABELS;
        float offsetX, colorY;

        public DebugShaderViewer() { }

        public override void Update(bool eu)
        {
            base.Update(eu);
            // offsetX gains 5 units per unit of horizontal axis each tick. colorY changes only
            // while the vertical axis is nonzero, so the last tint stays after input is released.
            if (Input.GetAxis("Horizontal") != 0) offsetX += Input.GetAxis("Horizontal") * 5f;
            if (Input.GetAxis("Vertical") != 0) colorY = Mathf.Clamp(Input.GetAxis("Vertical"), -1, 1);
        }

        public void ApplyPalette(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, RoomPalette palette)
        {
        }

        public void DrawSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos)
        {
            if (this.slatedForDeletetion)
            {
                sLeaser.CleanSpritesAndRemove();
                // Labels are not in sLeaser.sprites, so CleanSpritesAndRemove leaves them alone;
                // they are detached here and the array cleared.
                if (DEBUGLABELS != null)
                {
                    for (int i = 0; i < DEBUGLABELS.Length; i++)
                        DEBUGLABELS[i].RemoveFromContainer();
                    DEBUGLABELS = null;
                }
                return;
            }

            for (int i = 0; i < sLeaser.sprites.Length; i++)
            {
                // Sprite i sits 100 units right of sprite i-1, starting at x = 100 and shifted by
                // offsetX, and its label copies that position.
                sLeaser.sprites[i].x = (100 + 100 * i) + (offsetX);
                sLeaser.sprites[i].color = Custom.HSL2RGB(colorY, 0.8f, 0.8f);

                if (DEBUGLABELS != null)
                {
                    DEBUGLABELS[i].x = sLeaser.sprites[i].x;
                    DEBUGLABELS[i].y = sLeaser.sprites[i].y;
                    DEBUGLABELS[i].isVisible = true;
                }
            }
        }

        public void InitiateSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam)
        {
            sLeaser.sprites = new FSprite[rCam.game.rainWorld.Shaders.Count];
            DEBUGLABELS = new FLabel[rCam.game.rainWorld.Shaders.Count];
            for (int i = 0; i < sLeaser.sprites.Length; i++)
            {
                sLeaser.sprites[i] = new FSprite("Futile_White", returnNullsForSprites: true);
                // Sprites and labels both use ElementAt(i), so index i pairs a shader with its own
                // key.
                sLeaser.sprites[i].shader = rCam.game.rainWorld.Shaders.ElementAt(i).Value;
                sLeaser.sprites[i].scale = 8f;
                sLeaser.sprites[i].x = (100 + 100 * i) + (offsetX);
                sLeaser.sprites[i].y = 240f;

                DEBUGLABELS[i] = new FLabel(Custom.GetFont(), rCam.game.rainWorld.Shaders.ElementAt(i).Key);
                DEBUGLABELS[i].text = rCam.game.rainWorld.Shaders.ElementAt(i).Key;
            }
            AddToContainer(sLeaser, rCam, rCam.ReturnFContainer("Foreground"));
        }

        public void AddToContainer(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, FContainer newContatiner)
        {
            foreach (FSprite spr in sLeaser.sprites)
            {
                spr.RemoveFromContainer();
                newContatiner.AddChild(spr);
            }
            foreach (FLabel lbl in this.DEBUGLABELS)
            {
                lbl.RemoveFromContainer();
                newContatiner.AddChild(lbl);
            }
        }
    }
}
