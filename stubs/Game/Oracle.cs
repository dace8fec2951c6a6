// Stand-in for the game's oracle (an iterator): its body, arm, behaviour base class and graphics,
// and the conversation system that drives the HUD dialog box.
using System.Collections.Generic;
using RWCustom;
using UnityEngine;

public class Oracle : PhysicalObject
{
    public class OracleID : ExtEnum<OracleID>
    {
        public OracleID(string value, bool register = false) : base(value, register) { }
        public static readonly OracleID SS = new OracleID("SS", true);
    }

    /// <summary>The arm's corner positions are the room's inner corners: 0 top-left, 1 top-right, 2 bottom-right, 3 bottom-left.</summary>
    public class OracleArm
    {
        public Oracle oracle;
        public bool isActive;
        public Vector2[] cornerPositions;

        public OracleArm(Oracle oracle)
        {
            this.oracle = oracle;
            float w = oracle.room.PixelWidth - 20f, h = oracle.room.PixelHeight - 20f;
            cornerPositions = new[] { new Vector2(20f, h), new Vector2(w, h), new Vector2(w, 20f), new Vector2(20f, 20f) };
        }
    }

    public OracleID ID;
    public OracleBehavior oracleBehavior;
    public List<OracleSwarmer> mySwarmers;
    public List<PebblesPearl> marbles;
    public OracleArm arm;
    public float health = 1f;
    public int stun;

    public Oracle(AbstractPhysicalObject abstractPhysicalObject, Room room) => On.HookChain.Build<On.Oracle.orig_ctor, On.Oracle.hook_ctor>(
        On.Oracle.ctorHooks, (self, abs, r) => self.PlainOracle(abs, r), (h, o) => (self, abs, r) => h(o, self, abs, r))(this, abstractPhysicalObject, room);

    private void PlainOracle(AbstractPhysicalObject abs, Room room)
    {
        abstractPhysicalObject = abs;
        abs.realizedObject = this;
        this.room = room;
        ID = OracleID.SS;
        bodyChunks = new[] { new BodyChunk(this, 0, new Vector2(350f, 350f), 6f, 0.5f), new BodyChunk(this, 1, new Vector2(350f, 350f), 6f, 0.5f) };
        bodyChunkConnections = new[] { new BodyChunkConnection(bodyChunks[0], bodyChunks[1], 9f, BodyChunkConnection.Type.Normal, 1f, 0.5f) };
        gravity = 0f;
        collisionLayer = 1;
        mySwarmers = new List<OracleSwarmer>();
        marbles = new List<PebblesPearl>();
        arm = new OracleArm(this);
        oracleBehavior = new SSOracleBehavior(this);
    }

    /// <summary>Conscious: health above 0 and not stunned.</summary>
    public bool Consious => health > 0f && stun <= 0;

    public override void InitiateGraphicsModule() => graphicsModule = new OracleGraphics(this);

    public override void PlaceInRoom(Room placeRoom) => placeRoom.AddObject(this);

    /// <summary>Stun counts down; a conscious body moves toward its behaviour's target; the behaviour updates (and its unconscious update while out).</summary>
    public override void Update(bool eu)
    {
        if (stun > 0) stun--;
        if (Consious && oracleBehavior != null)
        {
            Vector2 target = oracleBehavior.OracleGetToPos;
            firstChunk.vel *= 0.8f;
            firstChunk.vel += Custom.DirVec(firstChunk.pos, target) * Mathf.Min(2f, Vector2.Distance(firstChunk.pos, target) / 10f);
        }
        base.Update(eu);
        oracleBehavior?.Update(eu);
        if (!Consious) oracleBehavior?.UnconciousUpdate();
    }
}

public class OracleSwarmer { }
public class PebblesPearl { }

public class OracleBehavior
{
    public Oracle oracle;
    public Player player;
    public Vector2 lookPoint;
    public int consistentBasePosCounter;

    public OracleBehavior(Oracle oracle)
    {
        this.oracle = oracle;
        player = oracle.room.game.FirstRealizedPlayer;
    }

    public virtual void Update(bool eu) { }
    public virtual void UnconciousUpdate() { }
    public virtual bool EyesClosed => !oracle.Consious;
    public virtual Vector2 OracleGetToPos => oracle.firstChunk.pos;
    public virtual Vector2 BaseGetToPos => oracle.firstChunk.pos;
    public virtual Vector2 GetToDir => Vector2.up;
    public virtual HUD.DialogBox dialogBox => oracle.room.game.cameras[0].hud.dialogBox;
}

public class SSOracleBehavior : OracleBehavior
{
    public SSOracleBehavior(Oracle oracle) : base(oracle) { }
}

public class OracleGraphics : GraphicsModule
{
    public class Halo
    {
        public float connectionsFireChance;
        public float[] radii = { 1f, 1f, 1f };
        public void ChangeAllRadi()
        {
            for (int i = 0; i < radii.Length; i++) radii[i] = 0.5f + UnityEngine.Random.value;
        }
    }

    public Halo halo = new Halo();
    public GenericBodyPart[] hands = { new GenericBodyPart(), new GenericBodyPart() };

    public OracleGraphics(PhysicalObject ow) : base(ow)
    {
        foreach (var hand in hands) hand.pos = hand.lastPos = ow.firstChunk.pos;
    }

    public Oracle oracle => owner as Oracle;
    public bool IsPebbles => oracle.ID == Oracle.OracleID.SS;
    public bool IsPastMoon => false;
    public bool IsSaintPebbles => false;
    public bool IsRottedPebbles => false;

    public override void Update()
    {
        for (int i = 0; i < hands.Length; i++) hands[i].Follow(oracle.firstChunk.pos + new Vector2(i == 0 ? 15f : -15f, -10f));
    }

    /// <summary>Sprite 0 the halo, 1 and 2 the hands.</summary>
    public override void InitiateSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam)
    {
        sLeaser.sprites = new[] { new FSprite("Futile_White"), new FSprite("Futile_White"), new FSprite("Futile_White") };
        AddToContainer(sLeaser, rCam, null);
    }

    public override void DrawSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos)
    {
        Vector2 body = Vector2.Lerp(oracle.firstChunk.lastPos, oracle.firstChunk.pos, timeStacker) - camPos;
        sLeaser.sprites[0].x = body.x;
        sLeaser.sprites[0].y = body.y;
        for (int i = 0; i < hands.Length; i++)
        {
            Vector2 hand = Vector2.Lerp(hands[i].lastPos, hands[i].pos, timeStacker) - camPos;
            sLeaser.sprites[i + 1].x = hand.x;
            sLeaser.sprites[i + 1].y = hand.y;
        }
        if (oracle.slatedForDeletetion || oracle.room != rCam.room) sLeaser.CleanSpritesAndRemove();
    }
}

/// <summary>A line of events run in order; text goes to the dialog box.</summary>
public class Conversation
{
    public interface IOwnAConversation
    {
        void SpecialEvent(string eventName);
    }

    public class ID : ExtEnum<ID>
    {
        public ID(string value, bool register = false) : base(value, register) { }
    }

    public class TextEvent : DialogueEvent
    {
        public string text;
        public int textLinger;
        private HUD.DialogBox.Message message;

        public TextEvent(Conversation owner, int initialWait, string text, int textLinger) : base(owner, initialWait)
        {
            this.text = text;
            this.textLinger = textLinger;
        }

        public override void Activate()
        {
            base.Activate();
            message = owner.dialogBox.NewMessage(text, textLinger);
        }

        /// <summary>Over once the box has shown the text and let it go.</summary>
        public override bool IsOver => isActivated && !owner.dialogBox.messages.Contains(message);
    }

    public class SpecialEvent : DialogueEvent
    {
        public string eventName;
        public SpecialEvent(Conversation owner, int initialWait, string eventName) : base(owner, initialWait) { this.eventName = eventName; }

        public override void Activate()
        {
            base.Activate();
            owner.interfaceOwner.SpecialEvent(eventName);
        }
    }

    public IOwnAConversation interfaceOwner;
    public ID id;
    public HUD.DialogBox dialogBox;
    public List<DialogueEvent> events = new List<DialogueEvent>();
    public bool colorMode;
    public bool slatedForDeletion;

    public Conversation(IOwnAConversation interfaceOwner, ID id, HUD.DialogBox dialogBox)
    {
        this.interfaceOwner = interfaceOwner;
        this.id = id;
        this.dialogBox = dialogBox;
    }

    public virtual void AddEvents() { }

    public virtual void Update()
    {
        if (slatedForDeletion || events.Count == 0) return;
        events[0].Update();
        if (events.Count > 0 && events[0].IsOver) events.RemoveAt(0);
    }

    public void Interrupt(string text, int extraLinger)
    {
        events.Clear();
        dialogBox.Interrupt(text, extraLinger);
    }

    public void Destroy()
    {
        slatedForDeletion = true;
        events.Clear();
    }
}

/// <summary>One conversation event: it activates once it has waited initialWait ticks.</summary>
public class DialogueEvent
{
    public Conversation owner;
    public int initialWait, age;
    public bool isActivated;

    public DialogueEvent(Conversation owner, int initialWait)
    {
        this.owner = owner;
        this.initialWait = initialWait;
    }

    public virtual void Activate() => isActivated = true;
    public virtual bool IsOver => isActivated;

    public virtual void Update()
    {
        if (!isActivated && age >= initialWait) Activate();
        age++;
    }
}

public class DebugLabel
{
    public PhysicalObject obj;
    public Vector2 pos;
    public FLabel label;

    public DebugLabel(PhysicalObject obj, Vector2 pos)
    {
        this.obj = obj;
        this.pos = pos;
        label = new FLabel(Custom.GetFont(), "");
    }
}
