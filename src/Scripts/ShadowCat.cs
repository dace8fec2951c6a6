/*
 * Makes delayed copies of a player that replay its movement. A ShadowCat snapshots its owner into
 * records every tick. Once its frame delay runs out it spawns a glowing slugcat that ignores
 * terrain. Each tick after that, the copy is driven by the oldest snapshot, through both
 * ApplyRecord and RecordController, so it retraces the owner's path a fixed number of ticks
 * behind. ShadowCatSpawner waits a set number of ticks, then creates several ShadowCats with
 * staggered delays, and only the first one shows the spawn effect. GLOBALSHADOWCATS maps each
 * spawned copy back to the ShadowCat that drives it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using RWCustom;
using UnityEngine;

namespace ChallengeRequestsVol1.Scripts;

internal class ShadowCat : UpdatableAndDeletable
{
	public Player owner;

	public int frameDelay;

	public int lastFrameDelay;

	public int startFrameDelay;

	public bool vesselMode;

	public Player creature;

	/// <summary>
	/// Spawn point for the copy. It is taken from the owner's main body chunk, either at
	/// construction or on the first tick after the owner leaves a shortcut.
	/// </summary>
	public WorldCoordinate pos;

	public ShadowSpawnEffect spawnEffect;

	public GraphicsTrail trail;

	public static ConditionalWeakTable<Player, ShadowCat> GLOBALSHADOWCATS = new();

	/// <summary>
	/// Queue of snapshots, oldest first. Each tick appends one, and once the copy exists each tick
	/// also consumes one, so the backlog stays constant.
	/// </summary>
	public List<PlayerRecord> records = new();

	public int trailStep;

	public ShadowCat(Player owner, int frameDelay, bool firstOne)
	{
		this.owner = owner;
		room = owner.abstractCreature.Room.realizedRoom;
		this.frameDelay = frameDelay;
		lastFrameDelay = frameDelay;
		startFrameDelay = frameDelay;
		owner.abstractCreature.Room.realizedRoom.PlaySound(SoundID.SANDBOX_Overseer_Switch_To_Menu_Mode, 0f, 1f, 1f);
		// Inside a shortcut the owner has no usable room position, so vesselMode defers taking pos
		// until Update sees the owner out of the shortcut.
		if (!owner.inShortcut && owner.mainBodyChunk != null)
		{
			pos = owner.room.GetWorldCoordinate(owner.mainBodyChunk.pos);
		}
		else
		{
			Debug.Log("SHORTCUT MODE");
			vesselMode = true;
		}
		// Only the first copy from a spawner gets the spawn effect, which avoids stacking several
		// identical effects on the same spot.
		if (!firstOne)
		{
			return;
		}
		spawnEffect = new ShadowSpawnEffect(room, this);
		room.AddObject(spawnEffect);
	}

	public override void Update(bool eu)
	{
		base.Update(eu);
		// On deletion or with no owner, the backlog is dropped and any existing copy is killed and
		// removed.
		if (slatedForDeletetion || owner == null)
		{
			records.Clear();
			if (creature != null)
			{
				creature.Die();
				creature.Destroy();
			}
			return;
		}
		if (owner.dead)
		{
			if (creature != null)
			{
				Pop();
				slatedForDeletetion = true;
			}
			return;
		}
		if (vesselMode && !owner.inShortcut)
		{
			pos = owner.room.GetWorldCoordinate(owner.mainBodyChunk.pos);
			vesselMode = false;
		}
		// Snapshots are recorded during the delay too, which builds up the backlog. With
		// frameDelay 40, ticks 1 to 40 count down, tick 41 spawns the copy holding 41 records, and
		// from tick 42 one record is added and one consumed, so the copy lags by 41 ticks.
		records.Add(new PlayerRecord(owner));
		if (frameDelay > 0)
		{
			lastFrameDelay = frameDelay;
			frameDelay--;
			return;
		}
		if (spawnEffect != null && spawnEffect.slatedForDeletetion)
		{
			spawnEffect = null;
		}
		if (slatedForDeletetion)
		{
			spawnEffect = null;
		}
		if (creature == null)
		{
			if (!LegalToSpawn(owner))
			{
				return;
			}
			// The copy is a new slugcat with a fresh ID at pos, and its state reuses the owner's
			// player number and slugcat character.
			AbstractCreature abstractCreature = new AbstractCreature(owner.room.world, StaticWorld.GetCreatureTemplate(CreatureTemplate.Type.Slugcat), null, pos, owner.room.game.GetNewID());
			abstractCreature.state = new PlayerState(abstractCreature, owner.playerState.playerNumber, owner.playerState.slugcatCharacter, true);
			owner.room.abstractRoom.AddEntity(abstractCreature);
			abstractCreature.RealizeInRoom();
			abstractCreature.realizedCreature.CollideWithTerrain = false;
			creature = abstractCreature.realizedCreature as Player;
			creature.glowing = true;
			creature.controller = new RecordController(this);
			// The input history is pre-filled with neutral packages, so the player code finds no
			// null entries before replayed input arrives.
			creature.input = new Player.InputPackage[10];
			for (int i = 0; i < creature.input.Length; i++)
			{
				creature.input[i] = new Player.InputPackage(false, Options.ControlSetup.Preset.None, 0, 0, false, false, false, false, false);
			}
			// ConditionalWeakTable.Add throws on a key that already exists; the creature was
			// created just above, so it is new here.
			GLOBALSHADOWCATS.Add(creature, this);
			room.PlaySound(SoundID.SS_AI_Give_The_Mark_Boom, 0f, 1f, 1f);
			creature.room.AddObject(new ShockWave(creature.mainBodyChunk.pos, 100f, 0.07f, 6, false));
			creature.room.AddObject(new Explosion.ExplosionLight(creature.mainBodyChunk.pos, 230f, 1f, 3, new Color(1f, 1f, 1f)));
			creature.room.AddObject(new ExplosionSpikes(room, creature.mainBodyChunk.pos, 14, 30f, 9f, 7f, 170f, new Color(1f, 1f, 1f)));
			return;
		}
		else
		{
			// The graphics module may not exist on the tick the copy is realized, so the trail is
			// created on the first later tick that has it.
			if (trail == null && creature.graphicsModule != null)
			{
				trail = new GraphicsTrail(creature, creature.graphicsModule as PlayerGraphics);
				room.AddObject(trail);
			}
			if (creature.dead)
			{
				Pop();
				slatedForDeletetion = true;
				return;
			}
			if (records.Count > 0)
			{
				// The oldest snapshot is applied and then dropped, which advances the replay by
				// exactly one recorded tick.
				ApplyRecord(records.First());
				records.Remove(records.First());
			}
			// Anything grabbing the copy is forced to let go, with a shock effect, so the copy
			// can't be carried off its recorded path. The flash intensity is InverseLerp(-0.05,
			// 15, 2) = 2.05 / 15.05, about 0.136.
			if (creature.grabbedBy.Count > 0)
			{
				creature.AllGraspsLetGoOfThisObject(true);
				creature.room.AddObject(new ShockWave(creature.mainBodyChunk.pos, 100f, 0.07f, 6, false));
				creature.room.AddObject(new ZapCoil.ZapFlash(creature.bodyChunks[0].pos, Mathf.InverseLerp(-0.05f, 15f, 2f)));
				creature.room.PlaySound(SoundID.Zapper_Zap, creature.bodyChunks[0].pos, 0.5f, 1f);
			}
			return;
		}
	}

	/// <summary>
	/// Tears down everything this object added to the room, then clears the references so nothing
	/// is destroyed twice.
	/// </summary>
	public override void Destroy()
	{
		base.Destroy();
		if (spawnEffect != null)
		{
			spawnEffect.Destroy();
			spawnEffect = null;
		}
		if (trail != null)
		{
			trail.Destroy();
			trail = null;
		}
		if (creature == null)
		{
			return;
		}
		creature.Destroy();
		creature = null;
	}

	/// <summary>
	/// Takes the owner as an argument; every call passes the ShadowCat's own owner.
	/// </summary>
	public bool LegalToSpawn(Player owner)
	{
		return owner != null && owner.room != null && !owner.dead && !slatedForDeletetion;
	}

	/// <summary>
	/// Plays the burst effects at the copy's position, then kills the copy if it is not yet dead
	/// and removes it. Callers set slatedForDeletetion afterwards.
	/// </summary>
	public void Pop()
	{
		creature.room.AddObject(new ShockWave(creature.mainBodyChunk.pos, 100f, 0.07f, 6, false));
		creature.room.AddObject(new Explosion.ExplosionLight(creature.mainBodyChunk.pos, 230f, 1f, 3, new Color(1f, 1f, 1f)));
		creature.room.AddObject(new ExplosionSpikes(room, creature.mainBodyChunk.pos, 14, 30f, 9f, 7f, 170f, new Color(1f, 1f, 1f)));
		creature.room.PlaySound(SoundID.Snail_Pop, creature.bodyChunks[0].pos, 0.75f, 1.2f);
		if (!creature.dead)
		{
			creature.Die();
		}
		creature.Destroy();
	}

	/// <summary>
	/// Overwrites the copy's physical state with a past snapshot, including lastPos, so
	/// interpolated drawing matches the owner's motion at that tick.
	/// </summary>
	private void ApplyRecord(PlayerRecord playerRecord)
	{
		creature.animation = playerRecord.animationIndex;
		creature.animationFrame = playerRecord.animationFrame;
		creature.bodyMode = playerRecord.bodyModeIndex;
		creature.bodyChunks[0].pos = playerRecord.MainChunkPos;
		creature.bodyChunks[1].pos = playerRecord.OtherChunkPos;
		creature.bodyChunks[0].lastPos = playerRecord.LastMainChunkPos;
		creature.bodyChunks[1].lastPos = playerRecord.LastOtherChunkPos;
		creature.bodyChunks[0].vel = playerRecord.MainChunkVel;
		creature.bodyChunks[1].vel = playerRecord.OtherChunkVel;
		creature.bodyChunkConnections[0].distance = playerRecord.ConnectionDistance;
		creature.airInLungs = playerRecord.airInLungs;
		creature.standing = playerRecord.standing;
		creature.feetStuckPos = playerRecord.feetStuckPos;
		creature.superLaunchJump = playerRecord.superLaunchJump;
		creature.directionBoosts = playerRecord.directionBoosts;
	}

	public class RecordController : Player.PlayerController
	{
		private ShadowCat shadowCat;

		public RecordController(ShadowCat shadowCat)
		{
			this.shadowCat = shadowCat;
		}

		/// <summary>
		/// Replays the newest input stored in the head record, which is the same record ApplyRecord
		/// consumes. Gamepad and preset fields are neutralised.
		/// </summary>
		public override Player.InputPackage GetInput()
		{
			if (shadowCat == null)
			{
				return new Player.InputPackage(false, Options.ControlSetup.Preset.None, 0, 0, false, false, false, false, false);
			}
			Player.InputPackage inputPackage = shadowCat.records.First().inputPackage[0];
			inputPackage.gamePad = false;
			inputPackage.controllerType = Options.ControlSetup.Preset.None;
			return inputPackage;
		}
	}

	/// <summary>
	/// Snapshot of one tick of the owner's state, holding the fields that ApplyRecord writes back.
	/// </summary>
	public struct PlayerRecord
	{
		public PlayerRecord(Player player)
		{
			// The input history is copied, so a record keeps the input of the tick it was taken on.
			inputPackage = (Player.InputPackage[])player.input.Clone();
			animationIndex = player.animation;
			animationFrame = player.animationFrame;
			bodyModeIndex = player.bodyMode;
			MainChunkPos = player.bodyChunks[0].pos;
			OtherChunkPos = player.bodyChunks[1].pos;
			LastMainChunkPos = player.bodyChunks[0].lastPos;
			LastOtherChunkPos = player.bodyChunks[1].lastPos;
			MainChunkVel = player.bodyChunks[0].vel;
			OtherChunkVel = player.bodyChunks[1].vel;
			ConnectionDistance = player.bodyChunkConnections[0].distance;
			airInLungs = player.airInLungs;
			standing = player.standing;
			feetStuckPos = player.feetStuckPos;
			superLaunchJump = player.superLaunchJump;
			directionBoosts = player.directionBoosts;
		}

		public Player.InputPackage[] inputPackage;

		public Player.AnimationIndex animationIndex;

		public int animationFrame;

		public Player.BodyModeIndex bodyModeIndex;

		public Vector2 MainChunkPos;

		public Vector2 OtherChunkPos;

		public Vector2 LastMainChunkPos;

		public Vector2 LastOtherChunkPos;

		public Vector2 MainChunkVel;

		public Vector2 OtherChunkVel;

		public float ConnectionDistance;

		public float airInLungs;

		public bool standing;

		public Vector2? feetStuckPos;

		public int superLaunchJump;

		public float[] directionBoosts;
	}

	public class ShadowSpawnEffect : CosmeticSprite
	{
		public ShadowCat shadowCat;

		public float lastRot;

		public float rot;

		public float rotDir;

		public float lastFade;

		public float fade;

		/// <summary>
		/// The spin direction is picked at random, and fade starts at 0.65 and then eases toward
		/// zero each tick.
		/// </summary>
		public ShadowSpawnEffect(Room room, ShadowCat shadowCat)
		{
			this.room = room;
			this.shadowCat = shadowCat;
			rotDir = (Random.value < 0.5f) ? -1f : 1f;
			fade = 0.65f;
		}

		public override void Update(bool eu)
		{
			base.Update(eu);
			if (room == null)
			{
				return;
			}
			lastFade = fade;
			lastRot = rot;
			fade = Custom.LerpBackEaseIn(0f, fade, 0.95f);
			// Rotation speed scales with fade, so the spin slows as the effect fades out.
			rot += rotDir * fade;
			// The effect ends as soon as the owner is in a different room.
			if (shadowCat.owner.room != room)
			{
				Destroy();
				return;
			}
			pos = new Vector2(shadowCat.pos.x, shadowCat.pos.y);
		}

		public override void InitiateSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam)
		{
			base.InitiateSprites(sLeaser, rCam);
			sLeaser.sprites = new FSprite[1];
			sLeaser.sprites[0] = new FSprite("Futile_White", true);
			sLeaser.sprites[0].shader = rCam.game.rainWorld.Shaders["RedsIllness"];
			// The sprite is placed in the GrabShaders container and uses the RedsIllness shader.
			AddToContainer(sLeaser, rCam, rCam.ReturnFContainer("GrabShaders"));
		}

		public override void DrawSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos)
		{
			base.DrawSprites(sLeaser, rCam, timeStacker, camPos);
			float currentFade = Mathf.Lerp(lastFade, fade, timeStacker);
			if (currentFade <= 0f)
			{
				sLeaser.sprites[0].isVisible = false;
				return;
			}
			sLeaser.sprites[0].isVisible = true;
			// Position is interpolated between ticks, shifted by the camera, and clamped to the
			// screen.
			sLeaser.sprites[0].x = Mathf.Clamp(Mathf.Lerp(lastPos.x, pos.x, timeStacker) - camPos.x, 0f, rCam.sSize.x);
			sLeaser.sprites[0].y = Mathf.Clamp(Mathf.Lerp(lastPos.y, pos.y, timeStacker) - camPos.y, 0f, rCam.sSize.y);
			sLeaser.sprites[0].rotation = Mathf.Lerp(lastRot, rot, timeStacker);
			// Scale grows as fade falls. For a screen 1366 wide, fade 0.65 gives (1366 × 4.05 + 2)
			// / 16, about 346.
			sLeaser.sprites[0].scaleX = (rCam.sSize.x * (6f - 3f * currentFade) + 2f) / 16f;
			sLeaser.sprites[0].scaleY = (rCam.sSize.x * (6f - 3f * currentFade) + 2f) / 16f;
			// Red and green both carry the fade value, and alpha is zero.
			sLeaser.sprites[0].color = new Color(currentFade, currentFade, 0f, 0f);
		}
	}

	public class ShadowCatSpawner : UpdatableAndDeletable
	{
		public AbstractCreature abstractCreature;

		public int amount;

		public int frameDelay;

		public int startingOffset;

		public int life;

		public ShadowCatSpawner(AbstractCreature abstractCreature, int amount, int frameDelay, int startingOffset)
		{
			this.abstractCreature = abstractCreature;
			this.amount = amount;
			this.frameDelay = frameDelay;
			this.startingOffset = startingOffset;
			Debug.Log("ShadowCat spawner created");
		}

		public override void Update(bool eu)
		{
			base.Update(eu);
			// While the creature is not realized, the spawner waits without advancing its offset
			// counter.
			if (slatedForDeletetion || abstractCreature.realizedCreature == null)
			{
				return;
			}
			// life counts ticks until startingOffset is reached, and spawning happens on the first
			// tick after that.
			if (life < startingOffset)
			{
				life++;
				return;
			}
			if (!(abstractCreature.realizedCreature is Player) || (abstractCreature.realizedCreature as Player).dead)
			{
				Debug.Log("Shadowcat owner dead or missing, aborting spawn");
				Destroy();
				return;
			}
			// Delays are staggered as frameDelay × (i + 1). For frameDelay 20 and amount 3 they
			// are 20, 40 and 60, so the copies trail the owner in a line.
			for (int i = 0; i < amount; i++)
			{
				ShadowCat shadowCat = new ShadowCat(abstractCreature.realizedCreature as Player, frameDelay * i + frameDelay, i == 0);
				abstractCreature.Room.realizedRoom.AddObject(shadowCat);
			}
			// The spawner fires once and then removes itself.
			Destroy();
			life++;
		}

		/// <summary>
		/// Placed-object data type that declares no fields of its own.
		/// </summary>
		public class SpawnerData : PlacedObject.Data
		{
			public SpawnerData(PlacedObject owner) : base(owner)
			{
			}
		}
	}
}
