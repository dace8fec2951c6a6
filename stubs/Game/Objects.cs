// Stand-in for the game's objects: abstract and realized objects, body chunks with plain motion
// (velocity, gravity, air friction, stops at solid tiles), creatures, the player (input, grabbing,
// throwing, the maul test) and its graphics, weapons and spears, and the terrain ray trace.
using System;
using System.Collections.Generic;
using System.Linq;
using RWCustom;
using UnityEngine;

public class AbstractPhysicalObject
{
    public class AbstractObjectType : ExtEnum<AbstractObjectType>
    {
        public AbstractObjectType(string value, bool register = false) : base(value, register) { }
        public static readonly AbstractObjectType Creature = new AbstractObjectType("Creature", true);
        public static readonly AbstractObjectType Spear = new AbstractObjectType("Spear", true);
        public static readonly AbstractObjectType Oracle = new AbstractObjectType("Oracle", true);
    }

    public World world;
    public AbstractObjectType type;
    public PhysicalObject realizedObject;
    public WorldCoordinate pos;
    public EntityID ID;

    public AbstractPhysicalObject(World world, AbstractObjectType type, PhysicalObject realizedObject, WorldCoordinate pos, EntityID ID)
    {
        this.world = world;
        this.type = type;
        this.realizedObject = realizedObject;
        this.pos = pos;
        this.ID = ID;
    }

    public AbstractRoom Room => world.GetAbstractRoom(pos);

    public void Realize() => On.HookChain.Build<On.AbstractPhysicalObject.orig_Realize, On.AbstractPhysicalObject.hook_Realize>(
        On.AbstractPhysicalObject.realize, self => self.RealizeBody(), (h, o) => self => h(o, self))(this);

    private void RealizeBody()
    {
        if (realizedObject != null) return;
        // Only spears, oracles and slugcat creatures get a body in this stub; the game's Realize
        // builds bodies for many more object and creature types.
        if (type == AbstractObjectType.Spear) realizedObject = new Spear(this, world);
        else if (type == AbstractObjectType.Oracle) new Oracle(this, Room.realizedRoom);
        else if (this is AbstractCreature creature && creature.creatureTemplate.type == CreatureTemplate.Type.Slugcat) realizedObject = new Player(creature, world);
    }

    public void RealizeInRoom()
    {
        Realize();
        realizedObject?.PlaceInRoom(Room.realizedRoom);
    }
}

public class AbstractSpear : AbstractPhysicalObject
{
    public bool explosive;
    public AbstractSpear(World world, Spear realizedObject, WorldCoordinate pos, EntityID ID, bool explosive)
        : base(world, AbstractObjectType.Spear, realizedObject, pos, ID) { this.explosive = explosive; }
}

public class CreatureTemplate
{
    public class Type : ExtEnum<Type>
    {
        public Type(string value, bool register = false) : base(value, register) { }
        public static readonly Type Slugcat = new Type("Slugcat", true);
    }

    public Type type;
    public CreatureTemplate(Type type) { this.type = type; }
}

public static class StaticWorld
{
    private static readonly Dictionary<string, CreatureTemplate> templates = new Dictionary<string, CreatureTemplate>();
    public static CreatureTemplate GetCreatureTemplate(CreatureTemplate.Type type)
    {
        // A template here is built on first request and holds only its type, while the game sets
        // up each creature template ahead of time with its full stats.
        if (!templates.TryGetValue(type.value, out var t)) templates[type.value] = t = new CreatureTemplate(type);
        return t;
    }
}

public class AbstractCreature : AbstractPhysicalObject
{
    public CreatureTemplate creatureTemplate;
    public CreatureState state;

    public AbstractCreature(World world, CreatureTemplate creatureTemplate, Creature realizedCreature, WorldCoordinate pos, EntityID ID)
        : base(world, AbstractObjectType.Creature, realizedCreature, pos, ID) { this.creatureTemplate = creatureTemplate; }

    public Creature realizedCreature => realizedObject as Creature;
}

public class CreatureState
{
    public AbstractCreature creature;
    public CreatureState(AbstractCreature creature) { this.creature = creature; }
}

public class PlayerState : CreatureState
{
    public int playerNumber;
    public SlugcatStats.Name slugcatCharacter;
    public bool isGhost;

    public PlayerState(AbstractCreature crit, int playerNumber, SlugcatStats.Name slugcatCharacter, bool isGhost) : base(crit)
    {
        this.playerNumber = playerNumber;
        this.slugcatCharacter = slugcatCharacter;
        this.isGhost = isGhost;
    }
}

public class BodyChunk
{
    public PhysicalObject owner;
    public int index;
    public Vector2 pos, lastPos, vel;
    public float rad, mass;
    public IntVector2 contactPoint;

    public BodyChunk(PhysicalObject owner, int index, Vector2 pos, float rad, float mass)
    {
        this.owner = owner;
        this.index = index;
        this.pos = pos;
        lastPos = pos;
        this.rad = rad;
        this.mass = mass;
    }

    public void HardSetPosition(Vector2 newPos)
    {
        pos = newPos;
        lastPos = newPos;
        vel = Vector2.zero;
    }

    /// <summary>Moves by velocity one axis at a time, stopping at the face of a solid tile.</summary>
    internal void Move(Room room, bool collideWithTerrain)
    {
        lastPos = pos;
        contactPoint = new IntVector2(0, 0);
        Vector2 next = pos + vel;
        if (collideWithTerrain)
        {
            int sx = Math.Sign(vel.x), sy = Math.Sign(vel.y);
            if (sx != 0 && room.GetTile(new Vector2(next.x + sx * rad, pos.y)).Solid)
            {
                int tile = (int)Math.Floor((next.x + sx * rad) / 20f);
                next.x = sx > 0 ? tile * 20f - rad : (tile + 1) * 20f + rad;
                if (sx > 0 ? next.x < pos.x : next.x > pos.x) next.x = pos.x;
                vel.x = 0f;
                contactPoint.x = sx;
            }
            if (sy != 0 && room.GetTile(new Vector2(next.x, next.y + sy * rad)).Solid)
            {
                int tile = (int)Math.Floor((next.y + sy * rad) / 20f);
                next.y = sy > 0 ? tile * 20f - rad : (tile + 1) * 20f + rad;
                if (sy > 0 ? next.y < pos.y : next.y > pos.y) next.y = pos.y;
                vel.y = 0f;
                contactPoint.y = sy;
            }
        }
        pos = next;
    }
}

public class PhysicalObject : UpdatableAndDeletable
{
    public class BodyChunkConnection
    {
        public enum Type { Normal }

        public BodyChunk chunk1, chunk2;
        public float distance, elasticity, weightSymmetry;
        public Type type;

        public BodyChunkConnection(BodyChunk chunk1, BodyChunk chunk2, float distance, Type type, float elasticity, float weightSymmetry)
        {
            this.chunk1 = chunk1;
            this.chunk2 = chunk2;
            this.distance = distance;
            this.type = type;
            this.elasticity = elasticity;
            this.weightSymmetry = weightSymmetry;
        }

        internal void Update()
        {
            float dist = Vector2.Distance(chunk1.pos, chunk2.pos);
            if (dist < 0.001f) return;
            Vector2 dir = (chunk2.pos - chunk1.pos) / dist;
            float fix = (dist - distance) * elasticity;
            float w = chunk1.mass / (chunk1.mass + chunk2.mass);
            chunk1.pos += dir * fix * (1f - w);
            chunk2.pos -= dir * fix * w;
        }
    }

    public AbstractPhysicalObject abstractPhysicalObject;
    public BodyChunk[] bodyChunks = new BodyChunk[0];
    public BodyChunkConnection[] bodyChunkConnections = new BodyChunkConnection[0];
    public List<Creature.Grasp> grabbedBy = new List<Creature.Grasp>();
    public float collisionRange = 50f, airFriction = 0.999f, gravity = 0.9f, bounce, surfaceFriction, waterFriction, buoyancy;
    public int collisionLayer;
    public bool CollideWithTerrain = true;
    public GraphicsModule graphicsModule;

    protected PhysicalObject() { }
    public PhysicalObject(AbstractPhysicalObject abstractPhysicalObject) { this.abstractPhysicalObject = abstractPhysicalObject; }

    public BodyChunk firstChunk => bodyChunks[0];

    public virtual void InitiateGraphicsModule() { }

    public virtual void PlaceInRoom(Room placeRoom)
    {
        Vector2 p = placeRoom.MiddleOfTile(abstractPhysicalObject.pos.Tile);
        for (int i = 0; i < bodyChunks.Length; i++) bodyChunks[i].HardSetPosition(p + new Vector2(0f, i * 5f));
        placeRoom.AddObject(this);
    }

    public virtual void Collide(PhysicalObject otherObject, int myChunk, int otherChunk) { }

    public void AllGraspsLetGoOfThisObject(bool evenMeOneHand)
    {
        foreach (var grasp in grabbedBy.ToArray()) grasp.Release();
    }

    public override void Update(bool eu)
    {
        base.Update(eu);
        if (room == null) return;
        // Bounce, surfaceFriction, waterFriction and buoyancy play no part in this stub's motion,
        // which is only gravity, air friction and stopping at solid tiles, whereas the game's
        // physics uses these values for bouncing, sliding and water.
        foreach (var chunk in bodyChunks)
        {
            chunk.vel.y -= gravity * room.gravity;
            chunk.vel *= airFriction;
            chunk.Move(room, CollideWithTerrain);
        }
        foreach (var connection in bodyChunkConnections) connection.Update();
        graphicsModule?.Update();
    }
}

public class Creature : PhysicalObject
{
    public class Grasp
    {
        public Creature grabber;
        public PhysicalObject grabbed;
        public int graspUsed;
        public BodyChunk grabbedChunk;

        public Grasp(Creature grabber, PhysicalObject grabbed, int graspUsed, int chunkGrabbed)
        {
            this.grabber = grabber;
            this.grabbed = grabbed;
            this.graspUsed = graspUsed;
            grabbedChunk = grabbed.bodyChunks[chunkGrabbed];
        }

        public void Release()
        {
            if (grabber.grasps[graspUsed] == this) grabber.grasps[graspUsed] = null;
            grabbed.grabbedBy.Remove(this);
        }
    }

    public Grasp[] grasps = new Grasp[2];
    public bool dead;
    public bool inShortcut;

    public Creature(AbstractCreature abstractCreature, World world) : base(abstractCreature) { }

    public AbstractCreature abstractCreature => abstractPhysicalObject as AbstractCreature;
    public BodyChunk mainBodyChunk => bodyChunks[0];

    public virtual void Die() => dead = true;

    /// <summary>Takes hold of obj's chunk with the given hand.</summary>
    public void Grab(PhysicalObject obj, int graspUsed, int chunkGrabbed)
    {
        grasps[graspUsed] = new Grasp(this, obj, graspUsed, chunkGrabbed);
        obj.grabbedBy.Add(grasps[graspUsed]);
    }

    public void ReleaseGrasp(int grasp) => grasps[grasp]?.Release();
}

public class Player : Creature
{
    public enum ObjectGrabability { CantGrab, OneHand, BigOneHand, TwoHands, Drag }

    public class AnimationIndex : ExtEnum<AnimationIndex>
    {
        public AnimationIndex(string value, bool register = false) : base(value, register) { }
        public static readonly AnimationIndex None = new AnimationIndex("None", true);
    }

    public class BodyModeIndex : ExtEnum<BodyModeIndex>
    {
        public BodyModeIndex(string value, bool register = false) : base(value, register) { }
        public static readonly BodyModeIndex Default = new BodyModeIndex("Default", true);
    }

    public struct InputPackage
    {
        public bool gamePad;
        public Options.ControlSetup.Preset controllerType;
        public int x, y;
        public bool jmp, thrw, pckp, mp, crouchToggle;

        public InputPackage(bool gamePad, Options.ControlSetup.Preset controllerType, int x, int y, bool jmp, bool thrw, bool pckp, bool mp, bool crouchToggle)
        {
            this.gamePad = gamePad;
            this.controllerType = controllerType;
            this.x = x;
            this.y = y;
            this.jmp = jmp;
            this.thrw = thrw;
            this.pckp = pckp;
            this.mp = mp;
            this.crouchToggle = crouchToggle;
        }
    }

    public class PlayerController
    {
        public virtual InputPackage GetInput() => default;
    }

    public class SpearOnBack { public bool increment, interactionLocked; }
    public class SlugOnBack { public bool increment, interactionLocked; }

    public SlugcatStats.Name SlugCatClass;
    public InputPackage[] input = new InputPackage[10];
    public PlayerController controller;
    public int maulTimer, wantToPickUp, animationFrame, superLaunchJump, blink, flipDirection = 1;
    public SpearOnBack spearOnBack;
    public SlugOnBack slugOnBack;
    public bool standing = true, glowing;
    public AnimationIndex animation = AnimationIndex.None;
    public BodyModeIndex bodyMode = BodyModeIndex.Default;
    public float airInLungs = 1f;
    public Vector2? feetStuckPos;
    public float[] directionBoosts = new float[4];
    /// <summary>Ticks on which the stand-in's own Artificer or Spearmaster mechanics ran.</summary>
    public int classMechanicsTicks;

    public Player(AbstractCreature abstractCreature, World world) : base(abstractCreature, world)
    {
        bodyChunks = new[] { new BodyChunk(this, 0, Vector2.zero, 9f, 0.35f), new BodyChunk(this, 1, Vector2.zero, 8f, 0.3f) };
        bodyChunkConnections = new[] { new BodyChunkConnection(bodyChunks[0], bodyChunks[1], 17f, BodyChunkConnection.Type.Normal, 1f, 0.5f) };
        SlugCatClass = (abstractCreature.state as PlayerState)?.slugcatCharacter ?? SlugcatStats.Name.White;
        collisionLayer = 1;
    }

    public PlayerState playerState => abstractCreature.state as PlayerState;
    public float EffectiveRoomGravity => room == null ? 0f : room.gravity;
    public Vector2 DangerPos => mainBodyChunk.pos;
    public Color ShortCutColor() => PlayerGraphics.DefaultSlugcatColor(SlugCatClass);
    public void Blink(int frames) => blink = Math.Max(blink, frames);

    public override void InitiateGraphicsModule() => graphicsModule = new PlayerGraphics(this);

    public override void PlaceInRoom(Room placeRoom)
    {
        base.PlaceInRoom(placeRoom);
        bodyChunks[1].HardSetPosition(bodyChunks[0].pos - new Vector2(0f, 17f));
    }

    /// <summary>
    /// One tick: a controller gives the newest input (else the host has set input[0]), then
    /// movement, class mechanics, grabbing and physics; then the input history shifts.
    /// </summary>
    public override void Update(bool eu)
    {
        if (controller != null) input[0] = controller.GetInput();
        if (!dead)
        {
            // Movement here is a plain sideways push and a fixed jump, and the animation and
            // bodyMode fields are never changed, unlike the game's player update, which drives
            // movement through body modes and animations.
            if (input[0].x != 0)
            {
                flipDirection = input[0].x;
                mainBodyChunk.vel.x = Mathf.Clamp(mainBodyChunk.vel.x + input[0].x * 1.5f, -4.5f, 4.5f);
            }
            else mainBodyChunk.vel.x *= 0.7f;
            if (input[0].jmp && !input[1].jmp && bodyChunks[1].contactPoint.y < 0) mainBodyChunk.vel.y = 9f;
            if (blink > 0) blink--;
            if (SlugCatClass == MoreSlugcats.MoreSlugcatsEnums.SlugcatStatsName.Artificer) ClassMechanicsArtificer();
            if (SlugCatClass == MoreSlugcats.MoreSlugcatsEnums.SlugcatStatsName.Spear) ClassMechanicsSpearmaster();
            GrabUpdate(eu);
        }
        base.Update(eu);
        for (int i = input.Length - 1; i > 0; i--) input[i] = input[i - 1];
    }

    /// <summary>
    /// Unless a hook replaces it, this body only counts ticks in classMechanicsTicks, while the
    /// game's method runs the Artificer's own abilities.
    /// </summary>
    public void ClassMechanicsArtificer() => On.HookChain.Build<On.Player.orig_ClassMechanicsArtificer, On.Player.hook_ClassMechanicsArtificer>(
        On.Player.artificer, self => self.classMechanicsTicks++, (h, o) => self => h(o, self))(this);

    /// <summary>
    /// Unless a hook replaces it, this body only counts ticks as well, while the game's method runs
    /// the Spearmaster's own abilities.
    /// </summary>
    public void ClassMechanicsSpearmaster() => On.HookChain.Build<On.Player.orig_ClassMechanicsSpearmaster, On.Player.hook_ClassMechanicsSpearmaster>(
        On.Player.spearmaster, self => self.classMechanicsTicks++, (h, o) => self => h(o, self))(this);

    /// <summary>
    /// Unless a hook replaces it, only weapons can be grabbed here, one-handed, whereas the game
    /// rates many kinds of objects, creatures among them, as grabbable in various ways.
    /// </summary>
    public ObjectGrabability Grabability(PhysicalObject obj) => On.HookChain.Build<On.Player.orig_Grabability, On.Player.hook_Grabability>(
        On.Player.grabability, (self, o) => o is Weapon ? ObjectGrabability.OneHand : ObjectGrabability.CantGrab, (h, o) => (self, ob) => h(o, self, ob))(this, obj);

    public override void Collide(PhysicalObject otherObject, int myChunk, int otherChunk) => On.HookChain.Build<On.Player.orig_Collide, On.Player.hook_Collide>(
        On.Player.collide, (self, o, m, c) => { }, (h, o) => (self, ob, m, c) => h(o, self, ob, m, c))(this, otherObject, myChunk, otherChunk);

    /// <summary>
    /// A new press of pickup grabs the nearest grabbable object in reach with a free hand (both for
    /// TwoHands); a new press of throw throws a held weapon; then the maul test, kept last.
    /// </summary>
    public virtual void GrabUpdate(bool eu)
    {
        if (input[0].pckp && !input[1].pckp) wantToPickUp = 5;
        else if (wantToPickUp > 0) wantToPickUp--;
        if (wantToPickUp > 0) PickUpNearest();
        if (input[0].thrw && !input[1].thrw)
        {
            for (int i = 0; i < grasps.Length; i++)
                if (grasps[i]?.grabbed is Weapon) { ThrowObject(i, eu); break; }
        }
        if (SlugcatStats.SlugcatCanMaul(SlugCatClass))
        {
            MaulCreature();
        }
    }

    private void PickUpNearest()
    {
        PhysicalObject best = null;
        int bestChunk = 0;
        float bestDist = float.MaxValue;
        ObjectGrabability bestGrab = ObjectGrabability.CantGrab;
        foreach (var obj in room.physicalObjects.SelectMany(l => l).ToArray())
        {
            if (obj == this || obj.grabbedBy.Any(g => g.grabber == this)) continue;
            for (int c = 0; c < obj.bodyChunks.Length; c++)
            {
                float dist = Vector2.Distance(mainBodyChunk.pos, obj.bodyChunks[c].pos) - obj.bodyChunks[c].rad;
                if (dist > 40f || dist >= bestDist) continue;
                var grab = Grabability(obj);
                if (grab == ObjectGrabability.CantGrab) continue;
                best = obj; bestChunk = c; bestDist = dist; bestGrab = grab;
            }
        }
        if (best == null) return;
        bool twoHands = bestGrab == ObjectGrabability.TwoHands;
        if (twoHands ? grasps[0] != null || grasps[1] != null : grasps[0] != null && grasps[1] != null) return;
        int hand = grasps[0] == null ? 0 : 1;
        Grab(best, hand, bestChunk);
        if (twoHands) Grab(best, 1, bestChunk);
        wantToPickUp = 0;
    }

    /// <summary>The plain creature maul: holding pickup on a held living creature bites it every 40 ticks; anything else resets the timer.</summary>
    private void MaulCreature()
    {
        if (input[0].pckp && grasps[0]?.grabbed is Creature prey && !prey.dead)
        {
            maulTimer++;
            if (maulTimer % 40 == 0) prey.Die();
        }
        else maulTimer = 0;
    }

    public void ThrowObject(int grasp, bool eu)
    {
        var weapon = (Weapon)grasps[grasp].grabbed;
        var dir = input[0].x != 0 ? new IntVector2(input[0].x, 0) : (input[0].y != 0 ? new IntVector2(0, input[0].y) : new IntVector2(flipDirection, 0));
        ReleaseGrasp(grasp);
        weapon.Thrown(this, mainBodyChunk.pos + dir.ToVector2() * 10f, mainBodyChunk.lastPos, dir, 1f, eu);
    }

    public void TossObject(int grasp, bool eu)
    {
        var tossed = grasps[grasp]?.grabbed;
        if (tossed == null) return;
        foreach (var chunk in tossed.bodyChunks) chunk.vel += new Vector2(flipDirection * 4f, 3f);
    }
}

public class GenericBodyPart
{
    public Vector2 pos, lastPos, vel;

    internal void Follow(Vector2 target)
    {
        lastPos = pos;
        pos += vel;
        vel *= 0.8f;
        vel += (target - pos) * 0.3f;
    }
}

public class GraphicsModule : IDrawable
{
    public PhysicalObject owner;
    public GraphicsModule(PhysicalObject owner) { this.owner = owner; }

    public virtual void Update() { }
    public virtual void InitiateSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam) { }
    public virtual void DrawSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos) { }
    public virtual void ApplyPalette(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, RoomPalette palette) { }

    public virtual void AddToContainer(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, FContainer newContatiner)
    {
        newContatiner = newContatiner ?? rCam.ReturnFContainer("Midground");
        foreach (var sprite in sLeaser.sprites) newContatiner.AddChild(sprite);
    }
}

public class PlayerGraphics : GraphicsModule
{
    public GenericBodyPart head = new GenericBodyPart(), legs = new GenericBodyPart();
    public GenericBodyPart[] tail = { new GenericBodyPart(), new GenericBodyPart(), new GenericBodyPart(), new GenericBodyPart() };

    public PlayerGraphics(PhysicalObject ow) : base(ow)
    {
        head.pos = head.lastPos = player.bodyChunks[0].pos;
        legs.pos = legs.lastPos = player.bodyChunks[1].pos;
        foreach (var t in tail) t.pos = t.lastPos = player.bodyChunks[1].pos;
    }

    public Player player => owner as Player;

    public static Color DefaultSlugcatColor(SlugcatStats.Name i)
    {
        // Every class not tested here, Yellow among them, falls through to white, while the game
        // gives Yellow its own colour.
        if (i == SlugcatStats.Name.Red) return new Color(1f, 0.45f, 0.45f);
        if (i == MoreSlugcats.MoreSlugcatsEnums.SlugcatStatsName.Artificer) return new Color(0.44f, 0.8f, 0.3f);
        if (i == MoreSlugcats.MoreSlugcatsEnums.SlugcatStatsName.Spear) return new Color(0.31f, 0.18f, 0.41f);
        return new Color(1f, 1f, 1f);
    }

    public override void Update()
    {
        head.Follow(player.bodyChunks[0].pos + new Vector2(0f, 4f));
        legs.Follow(player.bodyChunks[1].pos - new Vector2(0f, 4f));
        Vector2 prev = player.bodyChunks[1].pos;
        foreach (var t in tail) { t.Follow(prev - new Vector2(player.flipDirection * 6f, 0f)); prev = t.pos; }
    }

    /// <summary>Twelve sprites: body, hips, the tail mesh (2), head, legs, arms, face and marks.</summary>
    public override void InitiateSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam)
    {
        sLeaser.sprites = new FSprite[12];
        for (int i = 0; i < sLeaser.sprites.Length; i++)
            sLeaser.sprites[i] = i == 2 ? TriangleMesh.MakeLongMesh(tail.Length, true, false) : new FSprite("Futile_White");
        AddToContainer(sLeaser, rCam, null);
    }

    public override void DrawSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos)
    {
        Vector2 body = Vector2.Lerp(player.bodyChunks[0].lastPos, player.bodyChunks[0].pos, timeStacker) - camPos;
        Vector2 h = Vector2.Lerp(head.lastPos, head.pos, timeStacker) - camPos;
        Vector2 l = Vector2.Lerp(legs.lastPos, legs.pos, timeStacker) - camPos;
        for (int i = 0; i < sLeaser.sprites.Length; i++)
        {
            Vector2 p = i == 3 || i >= 9 ? h : (i == 4 || i == 1 ? l : body);
            sLeaser.sprites[i].x = p.x;
            sLeaser.sprites[i].y = p.y;
        }
        var mesh = (TriangleMesh)sLeaser.sprites[2];
        for (int i = 0; i < mesh.vertices.Length; i++) mesh.MoveVertice(i, tail[Math.Min(i / 4, tail.Length - 1)].pos - camPos);
        if (player.slatedForDeletetion || player.room != rCam.room) sLeaser.CleanSpritesAndRemove();
    }

    public override void ApplyPalette(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, RoomPalette palette)
    {
        foreach (var sprite in sLeaser.sprites) sprite.color = DefaultSlugcatColor(player.SlugCatClass);
    }
}

public class Weapon : PhysicalObject, IDrawable
{
    public class Mode : ExtEnum<Mode>
    {
        public Mode(string value, bool register = false) : base(value, register) { }
        public static readonly Mode Free = new Mode("Free", true);
        public static readonly Mode Thrown = new Mode("Thrown", true);
        public static readonly Mode Carried = new Mode("Carried", true);
    }

    public Mode mode = Mode.Free;
    public Creature thrownBy;
    public Vector2 rotation = Vector2.up, lastRotation = Vector2.up;
    public bool pivotAtTip, lastPivotAtTip;
    public int vibrate;
    public Color color = Color.white;

    public Weapon(AbstractPhysicalObject abstractPhysicalObject, World world) : base(abstractPhysicalObject)
    {
        bodyChunks = new[] { new BodyChunk(this, 0, Vector2.zero, 5f, 0.07f) };
        collisionLayer = 2;
    }

    public virtual float ThrowPowerFactor => 1f;

    public virtual void ChangeMode(Mode newMode) => mode = newMode;

    /// <summary>Sets the thrown mode and a velocity along throwDir scaled by ThrowPowerFactor.</summary>
    public virtual void Thrown(Creature thrownBy, Vector2 thrownPos, Vector2? firstFrameTraceFromPos, IntVector2 throwDir, float frc, bool eu)
    {
        this.thrownBy = thrownBy;
        ChangeMode(Mode.Thrown);
        firstChunk.HardSetPosition(thrownPos);
        firstChunk.vel = throwDir.ToVector2() * 20f * ThrowPowerFactor * frc;
        rotation = throwDir.ToVector2();
    }

    public virtual bool HitSomething(SharedPhysics.CollisionResult result, bool eu) => false;

    /// <summary>Held: stays at the holder. Thrown: the first creature chunk along this tick's path is hit; flies straight until terrain stops it.</summary>
    public override void Update(bool eu)
    {
        lastRotation = rotation;
        lastPivotAtTip = pivotAtTip;
        if (vibrate > 0) vibrate--;
        if (grabbedBy.Count > 0)
        {
            ChangeMode(Mode.Carried);
            firstChunk.lastPos = firstChunk.pos;
            firstChunk.pos = grabbedBy[0].grabber.mainBodyChunk.pos;
            firstChunk.vel = Vector2.zero;
            return;
        }
        if (mode == Mode.Carried) ChangeMode(Mode.Free);
        if (mode == Mode.Thrown)
        {
            foreach (var hit in CreaturesAlong(firstChunk.pos, firstChunk.pos + firstChunk.vel))
                if (HitSomething(hit, eu)) return;
            gravity = 0f;
        }
        else gravity = 0.9f;
        base.Update(eu);
        if (mode == Mode.Thrown && firstChunk.vel.magnitude < 1f) ChangeMode(Mode.Free);
    }

    private IEnumerable<SharedPhysics.CollisionResult> CreaturesAlong(Vector2 from, Vector2 to)
    {
        var hits = new List<(float along, SharedPhysics.CollisionResult result)>();
        Vector2 seg = to - from;
        float len2 = Math.Max(seg.x * seg.x + seg.y * seg.y, 1E-06f);
        foreach (var creature in room.physicalObjects.SelectMany(l => l).OfType<Creature>().ToArray())
        {
            if (creature == thrownBy || creature.slatedForDeletetion) continue;
            foreach (var chunk in creature.bodyChunks)
            {
                float t = Mathf.Clamp01(((chunk.pos.x - from.x) * seg.x + (chunk.pos.y - from.y) * seg.y) / len2);
                Vector2 closest = from + seg * t;
                if (Vector2.Distance(closest, chunk.pos) >= chunk.rad + firstChunk.rad) continue;
                hits.Add((t, new SharedPhysics.CollisionResult(creature, chunk, true, closest)));
                break;
            }
        }
        return hits.OrderBy(h => h.along).Select(h => h.result).ToList();
    }

    public virtual void InitiateSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam)
    {
        sLeaser.sprites = new[] { new FSprite("SmallSpear", true) };
        AddToContainer(sLeaser, rCam, null);
    }

    public virtual void DrawSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos)
    {
        Vector2 p = Vector2.Lerp(firstChunk.lastPos, firstChunk.pos, timeStacker) - camPos;
        foreach (var sprite in sLeaser.sprites)
        {
            sprite.x = p.x;
            sprite.y = p.y;
            sprite.rotation = Custom.VecToDeg(rotation);
        }
        if (slatedForDeletetion || room != rCam.room) sLeaser.CleanSpritesAndRemove();
    }

    public virtual void ApplyPalette(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, RoomPalette palette) => sLeaser.sprites[0].color = color;

    public virtual void AddToContainer(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, FContainer newContatiner)
    {
        newContatiner = newContatiner ?? rCam.ReturnFContainer("Items");
        foreach (var sprite in sLeaser.sprites) newContatiner.AddChild(sprite);
    }
}

public class Spear : Weapon
{
    public class StuckIns
    {
        public FLabel label;
    }

    public StuckIns stuckIns;
    public bool hasHorizontalBeamState;
    public Vector2? stuckInWall;

    public Spear(AbstractPhysicalObject abstractPhysicalObject, World world) : base(abstractPhysicalObject, world) { }

    public void resetHorizontalBeamState() => hasHorizontalBeamState = false;

    /// <summary>A creature hit dies; the spear stops there.</summary>
    public override bool HitSomething(SharedPhysics.CollisionResult result, bool eu)
    {
        (result.obj as Creature)?.Die();
        // The creature struck has already died on the line above; in the game a spear deals damage
        // instead, so sturdier creatures can survive a hit.
        firstChunk.pos = result.collisionPoint;
        firstChunk.vel = Vector2.zero;
        ChangeMode(Mode.Free);
        return true;
    }
}

public static class SharedPhysics
{
    public struct CollisionResult
    {
        public PhysicalObject obj;
        public BodyChunk chunk;
        public bool hitSomething;
        public Vector2 collisionPoint;

        public CollisionResult(PhysicalObject obj, BodyChunk chunk, bool hitSomething, Vector2 collisionPoint)
        {
            this.obj = obj;
            this.chunk = chunk;
            this.hitSomething = hitSomething;
            this.collisionPoint = collisionPoint;
        }
    }

    /// <summary>Walks the tiles the line from a to b passes through, in order, and returns the first solid one, or null.</summary>
    public static IntVector2? RayTraceTilesForTerrainReturnFirstSolid(Room room, Vector2 a, Vector2 b)
    {
        IntVector2 tile = room.GetTilePosition(a), end = room.GetTilePosition(b);
        Vector2 d = b - a;
        int stepX = Math.Sign(d.x), stepY = Math.Sign(d.y);
        float tDeltaX = stepX == 0 ? float.MaxValue : 20f / Math.Abs(d.x);
        float tDeltaY = stepY == 0 ? float.MaxValue : 20f / Math.Abs(d.y);
        float tMaxX = stepX == 0 ? float.MaxValue : ((stepX > 0 ? (tile.x + 1) * 20f : tile.x * 20f) - a.x) / d.x;
        float tMaxY = stepY == 0 ? float.MaxValue : ((stepY > 0 ? (tile.y + 1) * 20f : tile.y * 20f) - a.y) / d.y;
        for (int n = 0; n < 10000; n++)
        {
            if (room.GetTile(tile).Solid) return tile;
            if (tile.x == end.x && tile.y == end.y) return null;
            if (tMaxX < tMaxY) { tMaxX += tDeltaX; tile.x += stepX; }
            else { tMaxY += tDeltaY; tile.y += stepY; }
        }
        return null;
    }
}

public class CosmeticSprite : UpdatableAndDeletable, IDrawable
{
    public Vector2 pos, lastPos, vel;

    public override void Update(bool eu)
    {
        lastPos = pos;
        pos += vel;
        base.Update(eu);
    }

    public virtual void InitiateSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam) { }

    public virtual void DrawSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos)
    {
        if (slatedForDeletetion || room != rCam.room) sLeaser.CleanSpritesAndRemove();
    }

    public virtual void ApplyPalette(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, RoomPalette palette) { }

    public virtual void AddToContainer(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, FContainer newContatiner)
    {
        newContatiner = newContatiner ?? rCam.ReturnFContainer("Foreground");
        foreach (var sprite in sLeaser.sprites)
        {
            sprite.RemoveFromContainer();
            newContatiner.AddChild(sprite);
        }
    }
}
