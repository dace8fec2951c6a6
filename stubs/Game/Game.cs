// Stand-in for the game's process, session, world, room and camera: an arena session in one
// rectangular room of 20-pixel tiles, ticked and drawn once per RawUpdate. Written from the
// mod's calls; nothing here comes from the game's own code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RWCustom;
using UnityEngine;

public class RainWorld
{
    public Dictionary<string, FShader> Shaders = new Dictionary<string, FShader>();

    public RainWorld()
    {
        // Only these five shaders exist, so looking up any other name in Shaders throws
        // KeyNotFoundException. The game registers its full shader set when it starts.
        foreach (string name in new[] { "Basic", "Hologram", "GravityDisruptor", "LightningBolt", "RedsIllness" })
            Shaders[name] = new FShader(name);
    }

    public void OnModsInit() => On.HookChain.Build<On.RainWorld.orig_OnModsInit, On.RainWorld.hook_OnModsInit>(
        On.RainWorld.onModsInit, self => { }, (h, o) => self => h(o, self))(this);
}

public static class ModManager
{
    public class Mod
    {
        public string id;
        public string path;
    }

    public static List<Mod> ActiveMods = new List<Mod>();
}

public static class AssetManager
{
    /// <summary>The files (or folders) under path in every active mod's folder.</summary>
    public static string[] ListDirectory(string path, bool directories = false, bool includeAll = false, bool moddedOnly = false)
    {
        // This stub searches only the active mods' folders and ignores includeAll and moddedOnly.
        // The game's AssetManager also lists the base game's own asset folders.
        var found = new List<string>();
        foreach (var mod in ModManager.ActiveMods)
        {
            string dir = Path.Combine(mod.path, path);
            if (!Directory.Exists(dir)) continue;
            found.AddRange(directories ? Directory.GetDirectories(dir) : Directory.GetFiles(dir));
        }
        return found.ToArray();
    }
}

public class Options
{
    public class ControlSetup
    {
        public class Preset : ExtEnum<Preset>
        {
            public Preset(string value, bool register = false) : base(value, register) { }
            public static readonly Preset None = new Preset("None", true);
        }
    }
}

public class SlugcatStats
{
    public class Name : ExtEnum<Name>
    {
        public Name(string value, bool register = false) : base(value, register) { }
        public static readonly Name White = new Name("White", true);
        public static readonly Name Red = new Name("Red", true);
    }

    public static bool SlugcatCanMaul(Name slugcat) =>
        slugcat == Name.Red || slugcat == MoreSlugcats.MoreSlugcatsEnums.SlugcatStatsName.Artificer || slugcat == MoreSlugcats.MoreSlugcatsEnums.SlugcatStatsName.Spear;
}

public class ArenaSetup
{
    public class GameTypeID : ExtEnum<GameTypeID>
    {
        public GameTypeID(string value, bool register = false) : base(value, register) { }
        public static readonly GameTypeID Competitive = new GameTypeID("Competitive", true);
    }

    public class GameTypeSetup
    {
        public GameTypeID gameType;
    }
}

namespace MoreSlugcats
{
    public static class MoreSlugcatsEnums
    {
        public static class GameTypeID
        {
            public static readonly ArenaSetup.GameTypeID Challenge = new ArenaSetup.GameTypeID("Challenge", true);
        }

        public static class SlugcatStatsName
        {
            public static readonly SlugcatStats.Name Artificer = new SlugcatStats.Name("Artificer", true);
            public static readonly SlugcatStats.Name Spear = new SlugcatStats.Name("Spear", true);
        }

        public static class MSCSoundID
        {
            public static readonly SoundID Core_On = new SoundID("Core_On", true);
            public static readonly SoundID Core_Off = new SoundID("Core_Off", true);
        }
    }
}

public class SoundID : ExtEnum<SoundID>
{
    public SoundID(string value, bool register = false) : base(value, register) { }
    public static readonly SoundID Zapper_Zap = new SoundID("Zapper_Zap", true);
    public static readonly SoundID Coral_Circuit_Jump_Explosion = new SoundID("Coral_Circuit_Jump_Explosion", true);
    public static readonly SoundID Drop_Bug_Grab_Creature = new SoundID("Drop_Bug_Grab_Creature", true);
    public static readonly SoundID Bomb_Explode = new SoundID("Bomb_Explode", true);
    public static readonly SoundID SS_AI_Exit_Work_Mode = new SoundID("SS_AI_Exit_Work_Mode", true);
    public static readonly SoundID SS_AI_Talk_1 = new SoundID("SS_AI_Talk_1", true);
    public static readonly SoundID SS_AI_Talk_3 = new SoundID("SS_AI_Talk_3", true);
    public static readonly SoundID SS_AI_Talk_4 = new SoundID("SS_AI_Talk_4", true);
    public static readonly SoundID SS_AI_Give_The_Mark_Boom = new SoundID("SS_AI_Give_The_Mark_Boom", true);
    public static readonly SoundID Broken_Anti_Gravity_Switch_On = new SoundID("Broken_Anti_Gravity_Switch_On", true);
    public static readonly SoundID Broken_Anti_Gravity_Switch_Off = new SoundID("Broken_Anti_Gravity_Switch_Off", true);
    public static readonly SoundID Death_Lightning_Spark_Spontaneous = new SoundID("Death_Lightning_Spark_Spontaneous", true);
    public static readonly SoundID Snail_Pop = new SoundID("Snail_Pop", true);
    public static readonly SoundID Player_Coral_Circuit_Swim = new SoundID("Player_Coral_Circuit_Swim", true);
    public static readonly SoundID SANDBOX_Overseer_Switch_To_Menu_Mode = new SoundID("SANDBOX_Overseer_Switch_To_Menu_Mode", true);
}

public struct EntityID
{
    public int spawner, number;
    public EntityID(int spawner, int number) { this.spawner = spawner; this.number = number; }
}

public struct WorldCoordinate
{
    public int room, x, y, abstractNode;
    public WorldCoordinate(int room, int x, int y, int abstractNode) { this.room = room; this.x = x; this.y = y; this.abstractNode = abstractNode; }
    public IntVector2 Tile => new IntVector2(x, y);
}

public class World
{
    public RainWorldGame game;
    public List<AbstractRoom> abstractRooms = new List<AbstractRoom>();
    public World(RainWorldGame game) { this.game = game; }
    public AbstractRoom GetAbstractRoom(int index) => abstractRooms.FirstOrDefault(r => r.index == index);
    public AbstractRoom GetAbstractRoom(WorldCoordinate pos) => GetAbstractRoom(pos.room);
}

public class AbstractRoom
{
    public string name;
    public int index;
    public World world;
    public Room realizedRoom;
    public List<AbstractPhysicalObject> entities = new List<AbstractPhysicalObject>();
    public AbstractRoom(string name, int index, World world) { this.name = name; this.index = index; this.world = world; }
    public void AddEntity(AbstractPhysicalObject ent) { if (!entities.Contains(ent)) entities.Add(ent); }
}

public class RainWorldGame
{
    public RainWorld rainWorld;
    public World world;
    public RoomCamera[] cameras;
    public GameSession session;
    public bool devToolsActive;
    public bool processActive = true;
    private bool eu;
    private int nextID;

    /// <summary>Host side: an arena session of the given type in one room of the given name and effects, its players spawned.</summary>
    public RainWorldGame(RainWorld rainWorld, string roomName, ArenaSetup.GameTypeID gameType, SlugcatStats.Name[] players, RoomSettings.RoomEffect.Type[] effects = null, bool devToolsActive = false)
    {
        this.rainWorld = rainWorld;
        this.devToolsActive = devToolsActive;
        world = new World(this);
        var abstractRoom = new AbstractRoom(roomName, 0, world);
        world.abstractRooms.Add(abstractRoom);
        // The room is always 50 by 35 tiles, or 1000 by 700 pixels, with only a solid border,
        // whatever roomName says. The game reads a room's size and geometry from its level files.
        abstractRoom.realizedRoom = new Room(this, world, abstractRoom, 50, 35);
        foreach (var effect in effects ?? new RoomSettings.RoomEffect.Type[0]) abstractRoom.realizedRoom.roomSettings.effects.Add(new RoomSettings.RoomEffect(effect, 1f, false));
        cameras = new[] { new RoomCamera(this, abstractRoom.realizedRoom) };
        var arena = new ArenaGameSession(this, gameType, players);
        session = arena;
        arena.room = abstractRoom.realizedRoom;
        arena.SpawnPlayers(arena.room, new List<int>());
    }

    public bool IsArenaSession => session is ArenaGameSession;
    public ArenaGameSession GetArenaGameSession => session as ArenaGameSession;
    public List<AbstractCreature> Players => session.Players;
    public Player FirstRealizedPlayer => Players.Select(p => p.realizedCreature as Player).FirstOrDefault(p => p != null);
    public EntityID GetNewID() => new EntityID(-1, ++nextID);

    /// <summary>One frame: every room ticks once, then every camera draws.</summary>
    public void RawUpdate(float dt) => On.HookChain.Build<On.RainWorldGame.orig_RawUpdate, On.RainWorldGame.hook_RawUpdate>(
        On.RainWorldGame.rawUpdate, (self, d) => self.Tick(), (h, o) => (self, d) => h(o, self, d))(this, dt);

    /// <summary>
    /// dt is ignored: each RawUpdate is exactly one tick followed by one draw at timeStacker 1, so
    /// 40 calls make 40 ticks at any dt. The game's RawUpdate runs as many ticks as the elapsed
    /// time covers and draws between them with a fractional timeStacker.
    /// </summary>
    private void Tick()
    {
        eu = !eu;
        foreach (var abstractRoom in world.abstractRooms.ToArray()) abstractRoom.realizedRoom?.Update(eu);
        foreach (var camera in cameras) camera.DrawUpdate(1f);
    }

    public void ShutDownProcess() => On.HookChain.Build<On.RainWorldGame.orig_ShutDownProcess, On.RainWorldGame.hook_ShutDownProcess>(
        On.RainWorldGame.shutDownProcess, self => self.processActive = false, (h, o) => self => h(o, self))(this);
}

public class GameSession
{
    public RainWorldGame game;
    public List<AbstractCreature> Players = new List<AbstractCreature>();

    public GameSession(RainWorldGame game) => On.HookChain.Build<On.GameSession.orig_ctor, On.GameSession.hook_ctor>(
        On.GameSession.ctorHooks, (self, g) => self.game = g, (h, o) => (self, g) => h(o, self, g))(this, game);
}

public class ExitManager
{
    public bool challengeCompletedA, challengeCompletedB;
}

public class ArenaGameSession : GameSession
{
    public Room room;
    public ArenaSetup.GameTypeSetup GameTypeSetup = new ArenaSetup.GameTypeSetup();
    public ExitManager exitManager = new ExitManager();
    private readonly SlugcatStats.Name[] playerClasses;

    public ArenaGameSession(RainWorldGame game, ArenaSetup.GameTypeID gameType, SlugcatStats.Name[] playerClasses) : base(game)
    {
        GameTypeSetup.gameType = gameType;
        this.playerClasses = playerClasses;
    }

    public void SpawnPlayers(Room room, List<int> suggestedDens) => On.HookChain.Build<On.ArenaGameSession.orig_SpawnPlayers, On.ArenaGameSession.hook_SpawnPlayers>(
        On.ArenaGameSession.spawnPlayers, (self, r, d) => self.SpawnPlayersBody(r), (h, o) => (self, r, d) => h(o, self, r, d))(this, room, suggestedDens);

    /// <summary>
    /// suggestedDens is ignored, and each player is placed straight into the room on tile row 2,
    /// with player i at column 5 + 4i. So players 0, 1 and 2 stand at (5, 2), (9, 2) and (13, 2).
    /// The game brings players in through the room's dens.
    /// </summary>
    private void SpawnPlayersBody(Room room)
    {
        for (int i = 0; i < playerClasses.Length; i++)
        {
            var abstractPlayer = new AbstractCreature(game.world, StaticWorld.GetCreatureTemplate(CreatureTemplate.Type.Slugcat), null,
                new WorldCoordinate(room.abstractRoom.index, 5 + 4 * i, 2, -1), game.GetNewID());
            abstractPlayer.state = new PlayerState(abstractPlayer, i, playerClasses[i], false);
            room.abstractRoom.AddEntity(abstractPlayer);
            Players.Add(abstractPlayer);
            abstractPlayer.RealizeInRoom();
        }
    }
}

public class RoomSettings
{
    public class RoomEffect
    {
        public class Type : ExtEnum<Type>
        {
            public Type(string value, bool register = false) : base(value, register) { }
            public static readonly Type DarkenLights = new Type("DarkenLights", true);
            public static readonly Type Darkness = new Type("Darkness", true);
            public static readonly Type Contrast = new Type("Contrast", true);
        }

        public Type type;
        public float amount;
        public bool inherited;
        public RoomEffect(Type type, float amount, bool inherited) { this.type = type; this.amount = amount; this.inherited = inherited; }
    }

    public List<RoomEffect> effects = new List<RoomEffect>();
    public RoomEffect GetEffect(RoomEffect.Type type) => effects.FirstOrDefault(e => e.type == type);
}

public class PlacedObject
{
    public class Data
    {
        public PlacedObject owner;
        public Data(PlacedObject owner) { this.owner = owner; }
    }
}

public static class Smoke
{
    public class SmokeSystem
    {
        public class SmokeType : ExtEnum<SmokeType>
        {
            public SmokeType(string value, bool register = false) : base(value, register) { }
        }
    }
}

public interface IDrawable
{
    void InitiateSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam);
    void DrawSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos);
    void ApplyPalette(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, RoomPalette palette);
    void AddToContainer(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, FContainer newContatiner);
}

public class UpdatableAndDeletable
{
    public Room room;
    public bool slatedForDeletetion;
    public virtual void Update(bool eu) { }
    public virtual void Destroy() => slatedForDeletetion = true;
}

public class Room
{
    public class Tile
    {
        public bool Solid;
    }

    public RainWorldGame game;
    public World world;
    public AbstractRoom abstractRoom;
    public RoomSettings roomSettings = new RoomSettings();
    public float gravity = 1f;
    public bool readyForAI = true;
    public List<UpdatableAndDeletable> updateList = new List<UpdatableAndDeletable>();
    public List<IDrawable> drawableObjects = new List<IDrawable>();
    public List<PhysicalObject>[] physicalObjects = { new List<PhysicalObject>(), new List<PhysicalObject>(), new List<PhysicalObject>() };
    /// <summary>Every sound played, in order (the stand-in plays none).</summary>
    public List<SoundID> soundsPlayed = new List<SoundID>();
    public float screenShake;
    private readonly Tile[,] tiles;

    /// <summary>A plain rectangle of width x height tiles with a solid one-tile border.</summary>
    public Room(RainWorldGame game, World world, AbstractRoom abstractRoom, int width, int height)
    {
        this.game = game;
        this.world = world;
        this.abstractRoom = abstractRoom;
        tiles = new Tile[width, height];
        for (int x = 0; x < width; x++)
            for (int y = 0; y < height; y++)
                tiles[x, y] = new Tile { Solid = x == 0 || y == 0 || x == width - 1 || y == height - 1 };
    }

    public int TileWidth => tiles.GetLength(0);
    public int TileHeight => tiles.GetLength(1);
    public float PixelWidth => TileWidth * 20f;
    public float PixelHeight => TileHeight * 20f;

    public List<Player> PlayersInRoom => updateList.OfType<Player>().ToList();

    private static readonly Tile outside = new Tile { Solid = true };
    public Tile GetTile(int x, int y) => x < 0 || y < 0 || x >= TileWidth || y >= TileHeight ? outside : tiles[x, y];
    public Tile GetTile(IntVector2 pos) => GetTile(pos.x, pos.y);
    public Tile GetTile(Vector2 pos) => GetTile(GetTilePosition(pos));
    public IntVector2 GetTilePosition(Vector2 pos) => new IntVector2((int)Math.Floor(pos.x / 20f), (int)Math.Floor(pos.y / 20f));
    public Vector2 MiddleOfTile(IntVector2 pos) => new Vector2(pos.x * 20f + 10f, pos.y * 20f + 10f);
    public WorldCoordinate GetWorldCoordinate(Vector2 pos) { var t = GetTilePosition(pos); return new WorldCoordinate(abstractRoom.index, t.x, t.y, -1); }

    public float Darkness(Vector2 pos) => roomSettings.GetEffect(RoomSettings.RoomEffect.Type.Darkness)?.amount ?? 0f;

    public void AddObject(UpdatableAndDeletable obj)
    {
        if (updateList.Contains(obj)) return;
        obj.room = this;
        updateList.Add(obj);
        if (obj is IDrawable drawable) drawableObjects.Add(drawable);
        if (obj is PhysicalObject physical)
        {
            physicalObjects[physical.collisionLayer].Add(physical);
            if (physical.graphicsModule == null) physical.InitiateGraphicsModule();
            if (physical.graphicsModule != null) drawableObjects.Add(physical.graphicsModule);
        }
    }

    public void RemoveObject(UpdatableAndDeletable obj)
    {
        updateList.Remove(obj);
        if (obj is IDrawable drawable) drawableObjects.Remove(drawable);
        if (obj is PhysicalObject physical)
        {
            foreach (var layer in physicalObjects) layer.Remove(physical);
            if (physical.graphicsModule != null) drawableObjects.Remove(physical.graphicsModule);
        }
    }

    public void PlaySound(SoundID soundId, float pan, float vol, float pitch) => soundsPlayed.Add(soundId);
    public void PlaySound(SoundID soundId, Vector2 pos, float vol, float pitch) => soundsPlayed.Add(soundId);
    public void PlaySound(SoundID soundId, BodyChunk chunk) => soundsPlayed.Add(soundId);
    public void PlaySound(SoundID soundId, BodyChunk chunk, bool loop, float vol, float pitch) => soundsPlayed.Add(soundId);

    /// <summary>
    /// This stub keeps only the strongest shake ever asked for, on the room itself, and that shake
    /// never fades or reaches a camera. The game's Room passes each screen movement on to the
    /// cameras showing it.
    /// </summary>
    public void ScreenMovement(Vector2? pos, Vector2 bump, float shake) => screenShake = Math.Max(screenShake, shake);

    /// <summary>One tick: deleted objects are dropped, the rest update, then touching chunks collide.</summary>
    public void Update(bool eu)
    {
        foreach (var obj in updateList.ToArray())
        {
            if (obj.slatedForDeletetion || obj.room != this) { RemoveObject(obj); continue; }
            obj.Update(eu);
        }
        foreach (var obj in updateList.Where(o => o.slatedForDeletetion).ToArray()) RemoveObject(obj);
        foreach (var layer in physicalObjects)
        {
            var objects = layer.ToArray();
            for (int i = 0; i < objects.Length; i++)
                for (int j = i + 1; j < objects.Length; j++)
                    Collide(objects[i], objects[j]);
        }
    }

    /// <summary>
    /// This stub only reports overlap: each pair's Collide runs once, for the first touching chunks
    /// found, and no chunk is moved. The game also pushes overlapping chunks apart.
    /// </summary>
    private static void Collide(PhysicalObject a, PhysicalObject b)
    {
        if (a.slatedForDeletetion || b.slatedForDeletetion) return;
        for (int i = 0; i < a.bodyChunks.Length; i++)
            for (int j = 0; j < b.bodyChunks.Length; j++)
                if (Vector2.Distance(a.bodyChunks[i].pos, b.bodyChunks[j].pos) < a.bodyChunks[i].rad + b.bodyChunks[j].rad)
                {
                    a.Collide(b, i, j);
                    b.Collide(a, j, i);
                    return;
                }
    }
}

public struct RoomPalette
{
    public Color blackColor;
}

public class VirtualMicrophone
{
    public float[] volumeGroups = { 1f, 1f, 1f, 1f };
}

public class RoomCamera
{
    public class SpriteLeaser
    {
        public IDrawable drawableObject;
        public FSprite[] sprites;
        public bool deleteMeNextFrame;

        public SpriteLeaser(IDrawable obj, RoomCamera rCam)
        {
            drawableObject = obj;
            obj.InitiateSprites(this, rCam);
            obj.ApplyPalette(this, rCam, rCam.currentPalette);
        }

        public void Update(float timeStacker, RoomCamera rCam, Vector2 camPos) => On.HookChain.Build<On.RoomCamera.SpriteLeaser.orig_Update, On.RoomCamera.SpriteLeaser.hook_Update>(
            On.RoomCamera.SpriteLeaser.update, (self, t, c, p) => self.drawableObject.DrawSprites(self, c, t, p), (h, o) => (self, t, c, p) => h(o, self, t, c, p))(this, timeStacker, rCam, camPos);

        public void CleanSpritesAndRemove()
        {
            deleteMeNextFrame = true;
            RemoveAllSpritesFromContainer();
        }

        public void RemoveAllSpritesFromContainer()
        {
            if (sprites == null) return;
            foreach (var sprite in sprites) sprite?.RemoveFromContainer();
        }
    }

    public RainWorldGame game;
    public Room room;
    public HUD.HUD hud = new HUD.HUD();
    public float paletteBlend;
    public int paletteA, paletteB;
    public bool AboutToSwitchRoom;
    public VirtualMicrophone virtualMicrophone = new VirtualMicrophone();
    /// <summary>
    /// This stub's palette holds only this near-black colour. The game's RoomPalette carries many
    /// colours read from the room's palette image.
    /// </summary>
    public RoomPalette currentPalette = new RoomPalette { blackColor = new Color(0.01f, 0.01f, 0.01f) };
    public Vector2 sSize = new Vector2(1366f, 768f);
    public Vector2 pos;
    public float screenShake;
    public List<SpriteLeaser> spriteLeasers = new List<SpriteLeaser>();
    private readonly Dictionary<string, FContainer> containers = new Dictionary<string, FContainer>();

    public RoomCamera(RainWorldGame game, Room room) { this.game = game; this.room = room; }

    public FContainer ReturnFContainer(string layerName)
    {
        // Any layer name gets a new empty container on first use, and that container is attached
        // to no stage. The game's camera has a fixed set of named layers on the Futile stage.
        if (!containers.TryGetValue(layerName, out var container)) containers[layerName] = container = new FContainer();
        return container;
    }

    public void ChangeBothPalettes(int palA, int palB, float blend) { paletteA = palA; paletteB = palB; paletteBlend = blend; }

    public void ScreenMovement(Vector2? pos, Vector2 bump, float shake) => screenShake = Math.Max(screenShake, shake);

    /// <summary>Each drawable of the room gets a leaser once; every leaser draws; cleaned or orphaned ones are dropped.</summary>
    public void DrawUpdate(float timeStacker)
    {
        hud.Update();
        // This stub makes leasers here, at the next draw after an object joins the room. In the
        // game, Room.AddObject makes them straight away through each camera showing the room.
        foreach (var drawable in room.drawableObjects.ToArray())
            if (!spriteLeasers.Any(l => l.drawableObject == drawable)) spriteLeasers.Add(new SpriteLeaser(drawable, this));
        foreach (var leaser in spriteLeasers.ToArray())
        {
            leaser.Update(timeStacker, this, pos);
            if (leaser.deleteMeNextFrame || !room.drawableObjects.Contains(leaser.drawableObject)) spriteLeasers.Remove(leaser);
        }
    }
}

namespace HUD
{
    public class HUD
    {
        public DialogBox dialogBox;
        public void InitDialogBox() => dialogBox = new DialogBox();
        public void Update() => dialogBox?.Update();
    }

    /// <summary>Shows queued messages one at a time, each for 20 ticks plus its length plus its linger, and prints each as it shows it.</summary>
    public class DialogBox
    {
        public class Message
        {
            public string text;
            public int linger, age;
        }

        public float defaultYPos;
        public List<Message> messages = new List<Message>();
        /// <summary>Every text shown so far, in order.</summary>
        public List<string> shown = new List<string>();

        public Message NewMessage(string text, int extraLinger)
        {
            var message = new Message { text = text, linger = extraLinger };
            messages.Add(message);
            return message;
        }

        public void Interrupt(string text, int extraLinger)
        {
            messages.Clear();
            NewMessage(text, extraLinger);
        }

        public void Update()
        {
            if (messages.Count == 0) return;
            var current = messages[0];
            if (current.age == 0)
            {
                shown.Add(current.text);
                Console.WriteLine("[Dialog] " + current.text.Replace("<LINE>", " "));
            }
            // This stub prints each message whole on its first tick and holds it for 20 + length +
            // linger ticks, so "Hello" with linger 10 lasts 35 ticks. The game's dialog box
            // reveals its text gradually instead.
            if (++current.age >= 20 + current.text.Length + current.linger) messages.RemoveAt(0);
        }
    }
}
