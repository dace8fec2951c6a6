/*
 * Defines a short-lived thrown spear. Its count runs down from 360 and then pops it, and while it
 * is held the countdown stops at 6. Throwing triples its velocity and draws lightning to the first
 * solid tile. If the room's first Oracle lies in a 400-unit strip along the throw, the oracle is
 * knocked back and, for BPOracleBehavior, hit with Violence. Players with a shadow-cat creature
 * attached are passed through. The second sprite's hue follows the remaining fraction of life.
 */
using MoreSlugcats;
using RWCustom;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ChallengeRequestsVol1.Scripts
{
    internal class LaserSpear : Spear
    {
        /// <summary>
        /// lifetime is the counter that falls, and life keeps the starting 360 as the divisor for
        /// the hue.
        /// </summary>
        public int lifetime;
        public int life;
        public LaserSpear(AbstractPhysicalObject abstractPhysicalObject, World world) : base(abstractPhysicalObject, world)
        {
            this.lifetime = 360;
            this.life = this.lifetime;
            this.color = Color.white;
        }

        public override void Update(bool eu)
        {
            base.Update(eu);
            // Random.Range with ints excludes 5, so this raises vibrate to a value from 0 to 4.
            // That keeps DrawSprites jittering most frames.
            this.vibrate = Math.Max(this.vibrate,UnityEngine.Random.Range(0, 5));
            // A held spear only counts down while above 6, so holding it parks the count at 6
            // instead of letting it pop in hand.
            if(grabbedBy.Count == 0 || this.lifetime > 6)
            {
                this.lifetime--;
            }
            // popNextFrame lets outside code force the same pop-and-destroy path on the next
            // update.
            if (this.lifetime <= 0 || popNextFrame)
            {
                if (!popped)
                {
                    this.Pop(false);
                }
                if (hasHorizontalBeamState)
                {
                    resetHorizontalBeamState();
                    // Marks the spear as stuck at the zero vector after resetting the beam state.
                    stuckInWall = Vector2.zero;
                }
                // The spear is set to Free before Destroy.
                ChangeMode(Weapon.Mode.Free);
                Destroy();
            }
        }

        private bool popped;

        public bool popNextFrame;

        public void Pop(bool explode)
        {
            // popped makes repeat calls no-ops. It is set even when room is null, so a spear
            // popped outside a room never shows the effects later.
            if (popped)
            {
                return;
            }
            if (room != null)
            {
                this.room.AddObject(new ShockWave(bodyChunks[0].pos, 100f, 0.07f, 6, false));
                this.room.AddObject(new Explosion.ExplosionLight(bodyChunks[0].pos, 230f, 1f, 3, new Color(1f, 1f, 1f)));
                this.room.AddObject(new ExplosionSpikes(room, bodyChunks[0].pos, 14, 30f, 9f, 7f, 170f, new Color(1f, 1f, 1f)));
                // true adds a damaging Explosion and the bomb sound; false only plays the pop
                // sound over the light and spikes.
                if (explode)
                {
                    this.room.AddObject(new Explosion(room, this, bodyChunks[0].pos, 7, 100f, 4.2f, 2f, 120f, 0f, null, 0.3f, 160f, 1f));
                    this.room.AddObject(new Explosion.ExplosionLight(bodyChunks[0].pos, 280f, 1f, 7, Color.white));
                    this.room.AddObject(new Explosion.ExplosionLight(bodyChunks[0].pos, 230f, 1f, 3, new Color(1f, 1f, 1f)));
                    this.room.PlaySound(SoundID.Bomb_Explode, bodyChunks[0].pos, 0.8f, 0.75f + UnityEngine.Random.value * 0.5f);
                }
                else
                {
                    this.room.PlaySound(SoundID.Snail_Pop, bodyChunks[0].pos, 0.75f, 1.2f);
                }
            }
            popped = true;
        }

        public override void InitiateSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam)
        {
            // If stuckIns is set, its label goes to the HUD container.
            if (this.stuckIns != null)
            {
                rCam.ReturnFContainer("HUD").AddChild(stuckIns.label);
            }
            sLeaser.sprites = new FSprite[2];
            sLeaser.sprites[0] = new FSprite("SmallSpear", true);
            sLeaser.sprites[1] = new FSprite("SmallSpear", true);
            // The second copy of the sprite gets the LightningBolt shader, and its colour is set
            // every frame in DrawSprites.
            sLeaser.sprites[1].shader = rCam.game.rainWorld.Shaders["LightningBolt"];
            AddToContainer(sLeaser, rCam, null);
        }
        public override void DrawSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos)
        {
            // The base draw runs first; every sprite's position, anchor and rotation is then
            // overwritten here.
            base.DrawSprites(sLeaser, rCam, timeStacker, camPos);
            Vector2 drawPos = Vector2.Lerp(firstChunk.lastPos, firstChunk.pos, timeStacker);
            if(vibrate > 0)
            {
                // Jitters the drawn position by up to 2 units in a random direction whenever
                // vibrate is above 0.
                drawPos += Custom.DegToVec(UnityEngine.Random.value * 360f) * 2f * UnityEngine.Random.value;
            }
            Vector3 drawRotation = Vector3.Slerp(lastRotation, rotation, timeStacker);
            for (int i = 0; i < sLeaser.sprites.Length; i++)
            {
                sLeaser.sprites[i].x = drawPos.x - camPos.x;
                sLeaser.sprites[i].y = drawPos.y - camPos.y;
                // The pivot moves toward the tip (0.85) or the centre (0.5), interpolated between
                // last and current state.
                sLeaser.sprites[i].anchorY = Mathf.Lerp(lastPivotAtTip ? 0.85f : 0.5f, pivotAtTip ? 0.85f : 0.5f, timeStacker);
                sLeaser.sprites[i].rotation = Custom.AimFromOneVectorToAnother(new Vector2(0, 0), drawRotation);
            }
            sLeaser.sprites[0].color = Color.white;
            // Hue is lifetime/life, running from 1 down to 0 as the spear ages. For example,
            // 180/360 gives hue 0.5.
            sLeaser.sprites[1].color = Custom.HSL2RGB((float)this.lifetime/this.life, 0.64f, 0.64f);
        }
        public override void ApplyPalette(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, RoomPalette palette)
        {
            base.ApplyPalette(sLeaser, rCam, palette);
            sLeaser.sprites[0].color = Color.white;
            sLeaser.sprites[1].color = Custom.HSL2RGB((float)this.lifetime / this.life, 0.64f, 0.64f);
        }
        public override bool HitSomething(SharedPhysics.CollisionResult result, bool eu)
        {
            // Returning false means no hit is registered, so the spear passes through such
            // players.
            if (result.obj is Player player && Hooks.GetShadowCatCreature(player) != null)
            {
                return false;
            }
            return base.HitSomething(result, eu);
        }
        public override void Thrown(Creature thrownBy, Vector2 thrownPos, Vector2? firstFrameTraceFromPos, IntVector2 throwDir, float frc, bool eu)
        {
            base.Thrown(thrownBy, thrownPos, firstFrameTraceFromPos, throwDir, frc, eu);
            // Applied after the base throw, on top of the ThrowPowerFactor of 3.5.
            this.firstChunk.vel *= 3f;
            Vector2 traceEnd = thrownPos + throwDir.ToVector2() * 1200f;    // Spawn visual effect where its gonna hit terrain.
            Vector2 direction = Custom.DegToVec(Custom.AimFromOneVectorToAnother(thrownPos, traceEnd));
            var hitTile = SharedPhysics.RayTraceTilesForTerrainReturnFirstSolid(this.room, thrownPos, traceEnd);
            if (hitTile != null)
            {
                Vector2 impactPos = this.room.MiddleOfTile(hitTile.Value) - direction * 7f;
                // This lightning is purely visual, and the oracle check below runs whether or not
                // a solid tile was found.
                LightningBolt lightningBolt = new LightningBolt(thrownPos, impactPos, 0, 0.6f / 7.2f, 2f, 0f, 0.969f, false);
                lightningBolt.intensity = 1f;
                this.room.AddObject(lightningBolt);
                this.room.PlaySound(SoundID.Death_Lightning_Spark_Spontaneous, impactPos, 0.4f, 1.4f - UnityEngine.Random.value * 0.4f);
                this.room.AddObject(new LightningMachine.Impact(impactPos, 16f, Color.white, true));
            }
            var oracleinroom = GetOracleInRoom();
            if (oracleinroom == null)
            {
                return;
            }
            // The hit quad is 50 units wide and uses throwDir unnormalised. A diagonal throwDir
            // like (1,1) therefore stretches its length to about 566.
            Vector2 perpendicular = Custom.PerpendicularVector(direction).normalized;
            Vector2 v1 = thrownPos + perpendicular * 20 * 1.25f;
            Vector2 v2 = thrownPos - perpendicular * 20 * 1.25f;
            Vector2 v3 = thrownPos + throwDir.ToVector2() * 400f - perpendicular * 20 * 1.25f;
            Vector2 v4 = thrownPos + throwDir.ToVector2() * 400f + perpendicular * 20 * 1.25f;
            if (Custom.PointInPoly4(oracleinroom.bodyChunks[0].pos, v1, v2, v3, v4)) //Do damage to oracle if in path.
            {
                oracleinroom.bodyChunks[0].vel = direction * 16f;
                if (oracleinroom.oracleBehavior is BPOracleBehavior behavior)
                {
                    behavior.Violence(this);
                }
            }
        }

        public Oracle GetOracleInRoom()
        {
            // Returns the first Oracle across all object layers, or null. It reads room, so it
            // needs the spear to be in a room.
            foreach (List<PhysicalObject> list in room.physicalObjects)
            {
                foreach (PhysicalObject physicalObject in list)
                {
                    if (physicalObject is Oracle oracle)
                    {
                        return oracle;
                    }
                }
            }
            return null;
        }

        public override float ThrowPowerFactor
        {
            get
            {
                return 3.5f;
            }
        }
    }
}
