/*
 * Runs a telegraphed beam attack for an OracleBehavior. While life counts down, two hologram guide
 * lines close in on the beam path and the core grows. At zero the beam fires: postLife counts up,
 * the player inside the hit quad is shoved and then killed, and on the fifth firing tick Impact
 * adds lightning at the first solid tile and may spawn a spear. Update owns all state changes, and
 * DrawSprites only reads them. DrawSprites depends on the three sprites that InitiateSprites
 * creates.
 */
using MoreSlugcats;
using RWCustom;
using System;
using UnityEngine;

namespace ChallengeRequestsVol1.Scripts
{
    internal class Laser : UpdatableAndDeletable, IDrawable
    {
        /// <summary>
        /// life counts down from lifeTime and is then held at zero. postLife counts updates after
        /// that: the player dies from tick 5, and the laser is deleted once it passes 10. lifeTime
        /// is the divisor for draw progress.
        /// </summary>
        public int life,lifeTime,postLife;
        public float dir,width;
        /// <summary>
        /// Previous base position, interpolated with startPos when drawing. It only differs from
        /// startPos when trackStartPos is set.
        /// </summary>
        public Vector2 lastPos;
        public Vector2 startPos;
        /// <summary>
        /// When set, guideOffset eases to zero from both ends, so the guides sit on the core line
        /// instead of beside it.
        /// </summary>
        public bool hideGuides;
        public bool trackStartPos;
        public OracleBehavior owner;

        /// <summary>
        /// Static, so one count is shared by every Laser and persists between them. Impact resets
        /// it to zero each time it spawns a spear.
        /// </summary>
        public static int laserCounter = 0;

        private float dirTick;

        public Laser(OracleBehavior owner,Vector2 startPos,float dir, float width, int lifetime) 
        {
            this.owner = owner;
            this.startPos = startPos;
            this.lastPos = this.startPos;
            this.dir = dir;
            this.width = width;
            this.lifeTime = lifetime;
            this.life = lifetime;
        }
        /// <summary>
        /// Same as the first constructor, but also sets trackStartPos; the first leaves it false,
        /// so the beam stays where it was created.
        /// </summary>
        public Laser(OracleBehavior owner, Vector2 startPos, float dir, float width, int lifetime,bool trackStartPos)
        {
            this.owner = owner;
            this.startPos = startPos;
            this.lastPos = this.startPos;
            this.dir = dir;
            this.width = width;
            this.lifeTime = lifetime;
            this.life = lifetime;
            this.trackStartPos = trackStartPos;
        }

        public override void Update(bool eu)
        {
            base.Update(eu);
            this.life--;
            // Tracking moves the base to the oracle's first body chunk each tick and keeps the old
            // base in lastPos.
            if(trackStartPos)
            {
                this.lastPos = this.startPos;
                this.startPos = this.owner.oracle.firstChunk.pos;
            }
            this.dir += this.dirTick;
            // Firing phase. For example, lifetime 40 telegraphs for 40 updates; postLife then runs
            // 1 to 11, killing from tick 5 and deleting on tick 11.
            if (this.life <= 0)
            {
                this.life = 0;
                this.postLife++;
                // The hit area starts at startPos, runs 400 units along dir and is width*2.5
                // across, so width 20 gives 25 units either side. The drawn sprite is 600 long, so
                // the far end of the visible beam does no harm.
                Vector2 perpendicular = Custom.PerpendicularVector(Custom.DegToVec(this.dir)).normalized;
                Vector2 v1 = this.startPos + perpendicular * this.width * 1.25f;
                Vector2 v2 = this.startPos - perpendicular * this.width * 1.25f;
                Vector2 v3 = this.startPos + Custom.DegToVec(this.dir) * 400f - perpendicular * this.width * 1.25f;
                Vector2 v4 = this.startPos + Custom.DegToVec(this.dir) * 400f + perpendicular * this.width * 1.25f;
                if(Custom.PointInPoly4(this.owner.player.firstChunk.pos,v1,v2,v3,v4)) //Kill player if in path
                {
                    // Before tick 5 the player is only pushed along the beam at speed 16. From
                    // tick 5 they die on every tick they stay inside.
                    this.owner.player.firstChunk.vel = Custom.DegToVec(this.dir) * 16f;
                    if(this.postLife >= 5)
                    {
                        this.owner.player.Die();
                    }
                }
                // Equality makes Impact run exactly once per laser.
                if(this.postLife == 5)
                {
                    Impact();
                }
                if(this.postLife > 10)
                {
                    this.slatedForDeletetion = true;
                }
            }
        }
        public void AddToContainer(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, FContainer newContatiner)
        {
            // The container argument is ignored, so the sprites always go to Midground.
            for (int i = 0; i < sLeaser.sprites.Length; i++)
            {
                rCam.ReturnFContainer("Midground").AddChild(sLeaser.sprites[i]);
            }
        }

        public void ApplyPalette(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, RoomPalette palette)
        {
        }

        public void DrawSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos)
        {
            Vector2 v = Vector2.Lerp(this.lastPos, this.startPos, timeStacker) - camPos;
            // p falls from 1 at creation to 0 at firing, and LerpBackEaseOut gives its first value
            // at p 0. So the guides start width*1.5 off the axis and close in, the core grows from
            // 0 to width*0.75, and the guides thicken from 0 to 2.
            float p = (float)this.life / this.lifeTime;
            float guideOffset = Custom.LerpBackEaseOut(0f, this.hideGuides ? 0f : this.width * 1.5f, p);
            float coreWidth = Custom.LerpBackEaseOut(this.width * 0.75f, 0f, p);
            if(this.postLife > 0)
            {
                // After firing, the core eases from width*0.75 to 0 over postLife 0 to 10 with an
                // elastic wobble.
                coreWidth = Custom.LerpElasticEaseOut(this.width * 0.75f, 0f, this.postLife / 10f);
            }
            float guideWidth = Custom.LerpBackEaseOut(2f, 0f, p);
            Vector2 perpendicular = Custom.PerpendicularVector(Custom.DegToVec(this.dir)).normalized;
            sLeaser.sprites[0].x = v.x;
            sLeaser.sprites[0].y = v.y;
            // Dividing by the texture width makes the on-screen width equal coreWidth.
            sLeaser.sprites[0].scaleX = coreWidth / sLeaser.sprites[0].element.sourceRect.width;
            sLeaser.sprites[1].x = Mathf.Floor(v.x + perpendicular.x * guideOffset);
            sLeaser.sprites[1].y = v.y + perpendicular.y * guideOffset;
            sLeaser.sprites[1].scaleX = guideWidth / sLeaser.sprites[1].element.sourceRect.width;
            sLeaser.sprites[2].x = Mathf.Floor(v.x - perpendicular.x * guideOffset);
            sLeaser.sprites[2].y = v.y - perpendicular.y * guideOffset;
            sLeaser.sprites[2].scaleX = guideWidth / sLeaser.sprites[2].element.sourceRect.width;
            sLeaser.sprites[0].rotation = this.dir;
            sLeaser.sprites[1].rotation = this.dir;
            sLeaser.sprites[2].rotation = this.dir;
            if (this.slatedForDeletetion || this.room != rCam.room)
            {
                sLeaser.CleanSpritesAndRemove();
            }
        }

        public void InitiateSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam)
        {
            sLeaser.sprites = new FSprite[3];
            for (int i = 0; i < 3; i++)
            {
                sLeaser.sprites[i] = new FSprite("Futile_White", true);
                sLeaser.sprites[i].rotation = this.dir;
                // anchorY 0 pivots the sprite at its base, so rotating by dir swings the beam
                // around startPos, and scaleY stretches it to 600 units.
                sLeaser.sprites[i].anchorY = 0f;
                sLeaser.sprites[i].scaleX = 0f;
                sLeaser.sprites[i].scaleY = 600f / sLeaser.sprites[i].height;
                if (i > 0)
                {
                    sLeaser.sprites[i].shader = rCam.room.game.rainWorld.Shaders["Hologram"];
                }
            }
            this.AddToContainer(sLeaser, rCam, null);
        }

        public void Impact()
        {
            Vector2 traceEnd = this.startPos + Custom.DegToVec(this.dir) * 1200f;    // Spawn visual effect where its gonna hit terrain.
            // The impact point is the centre of the first solid tile within 1200 units, backed off
            // 7 units toward the source. With no solid tile there are no effects and the counter
            // does not step.
            Vector2 direction = Custom.DegToVec(Custom.AimFromOneVectorToAnother(this.startPos, traceEnd));
            var hitTile = SharedPhysics.RayTraceTilesForTerrainReturnFirstSolid(this.room, startPos, traceEnd);
            if(hitTile != null)
            {
                Vector2 impactPos = this.room.MiddleOfTile(hitTile.Value) - direction * 7f;
                LightningBolt lightningBolt = new LightningBolt(startPos, impactPos, 0, this.width / 60f, 2f, 0f, 0.969f, false);
                lightningBolt.intensity = 1f;
                this.room.AddObject(lightningBolt);
                this.room.PlaySound(SoundID.Death_Lightning_Spark_Spontaneous, impactPos, 0.4f, 1.4f - UnityEngine.Random.value * 0.4f);
                this.room.AddObject(new LightningMachine.Impact(impactPos, 16f, Color.white, true));

                // Only impacts in these two phases count. Every third one spawns a spear 95% of
                // the way from the base to the impact point.
                if(this.owner is BPOracleBehavior behavior && (behavior.phase == BPOracleBehavior.Phase.PhaseThreeFlappy || behavior.phase == BPOracleBehavior.Phase.PhaseFourAllIn))
                {
                    laserCounter++;
                    if(laserCounter >= 3)
                    {
                        laserCounter = 0;
                        AbstractSpear abstractSpear = new AbstractSpear(this.owner.oracle.room.world, null, this.owner.oracle.room.GetWorldCoordinate(Vector2.Lerp(startPos,impactPos,0.95f)), this.owner.oracle.room.game.GetNewID(), true);
                        this.owner.oracle.room.abstractRoom.AddEntity(abstractSpear);
                        abstractSpear.RealizeInRoom();
                    }
                }
            }
        }
    }
}
