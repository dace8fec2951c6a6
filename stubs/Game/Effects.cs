// Stand-in for the game's visual effect objects (lightning, shock waves, flashes, explosions,
// sparks, drips) and the ancient bot: plain room objects that keep what the mod sets and remove
// themselves when their life runs out.
using RWCustom;
using UnityEngine;

/// <summary>Stand-in base: an effect that lives for a number of ticks at a position.</summary>
public class TimedEffect : UpdatableAndDeletable
{
    public Vector2 pos;
    public int life;
    public TimedEffect(Vector2 pos, int life) { this.pos = pos; this.life = life; }

    public override void Update(bool eu)
    {
        base.Update(eu);
        if (--life <= 0) Destroy();
    }
}

public class LightningBolt : TimedEffect
{
    public Vector2 from, target;
    public float width, intensity;

    /// <summary>
    /// This stub ignores lifeTime, type and the shape arguments, and every bolt lasts a fixed 10
    /// ticks. In the game, lifeTime sets how long the bolt lasts.
    /// </summary>
    public LightningBolt(Vector2 from, Vector2 target, int type, float width, float lifeTime, float lightningParam, float lightningType, bool light)
        : base(from, 10)
    {
        this.from = from;
        this.target = target;
        this.width = width;
    }
}

/// <summary>
/// This stub defines no Update, so the machine never fires bolts or impacts. The game's
/// LightningMachine spawns them by chance each tick.
/// </summary>
public class LightningMachine : UpdatableAndDeletable
{
    public class Impact : TimedEffect
    {
        public float size;
        public Color color;
        public Impact(Vector2 pos, float size, Color color, bool big) : base(pos, 10) { this.size = size; this.color = color; }
    }

    public Vector2 pos, startPoint, endPoint;
    public float chance, volume;
    public int impactType;

    public LightningMachine(Vector2 pos, Vector2 startPoint, Vector2 endPoint, float startAngle, bool permanent, bool radial, float chance, float width, float intensity)
    {
        this.pos = pos;
        this.startPoint = startPoint;
        this.endPoint = endPoint;
        this.chance = chance;
    }
}

public class ShockWave : TimedEffect
{
    public float size, intensity;
    public ShockWave(Vector2 pos, float size, float intensity, int lifeTime, bool highLayer) : base(pos, lifeTime) { this.size = size; this.intensity = intensity; }
}

public class ZapCoil
{
    public class ZapFlash : TimedEffect
    {
        public float size;
        public ZapFlash(Vector2 pos, float size) : base(pos, 5) { this.size = size; }
    }
}

public class Explosion : TimedEffect
{
    public class ExplosionLight : TimedEffect
    {
        public float rad, alpha;
        public Color color;
        public ExplosionLight(Vector2 pos, float rad, float alpha, int lifeTime, Color lightColor) : base(pos, lifeTime) { this.rad = rad; this.alpha = alpha; color = lightColor; }
    }

    public PhysicalObject sourceObject;
    public float rad, force;

    /// <summary>
    /// This stub keeps only the source, radius and force. Nothing nearby is pushed, damaged,
    /// stunned or deafened, as the game's Explosion does to objects in range.
    /// </summary>
    public Explosion(Room room, PhysicalObject sourceObject, Vector2 pos, int lifeTime, float rad, float force, float damage, float stun, float deafen,
        Creature killTagHolder, float killTagHolderDmgFactor, float minStun, float backgroundNoise) : base(pos, lifeTime)
    {
        this.sourceObject = sourceObject;
        this.rad = rad;
        this.force = force;
    }
}

public class ExplosionSpikes : TimedEffect
{
    public Color color;
    public ExplosionSpikes(Room room, Vector2 pos, int spikes, float innerRad, float lifeTime, float width, float length, Color color) : base(pos, (int)lifeTime) { this.color = color; }
}

public class Spark : TimedEffect
{
    public Vector2 vel;
    public Color color;
    public Spark(Vector2 pos, Vector2 vel, Color color, GraphicsModule lizard, int standardLife, int exceptionalLife) : base(pos, standardLife) { this.vel = vel; this.color = color; }
}

public class WaterDrip : TimedEffect
{
    public Vector2 vel;
    public WaterDrip(Vector2 pos, Vector2 vel, bool waterColor) : base(pos, 20) { this.vel = vel; }
}

public class AncientBot : UpdatableAndDeletable
{
    public enum Animation { IdleOffline, Vanish }
    public enum FollowMode { None }

    public Vector2 pos;
    public Vector2? lockTarget;
    public Color color;
    public Creature tiedToObject;
    public bool lightOn;
    public float offlineFactor, gXScaleFactor = 1f, gYScaleFactor = 1f;
    public Animation myAnimation = Animation.IdleOffline;
    public FollowMode myMovement = FollowMode.None;

    public AncientBot(Vector2 pos, Color color, Creature tiedToObject, bool online)
    {
        this.pos = pos;
        this.color = color;
        this.tiedToObject = tiedToObject;
        lightOn = online;
    }

    public override void Update(bool eu)
    {
        base.Update(eu);
        if (tiedToObject != null) pos = tiedToObject.mainBodyChunk.pos;
        else if (lockTarget.HasValue) pos = Vector2.Lerp(pos, lockTarget.Value, 0.2f);
    }
}
