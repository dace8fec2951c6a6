/*
 * Runs a scripted boss fight for an oracle in a zero-gravity room, moving through the Phase values
 * from a dormant state, through an intro conversation and five attack phases, to an ending. Update
 * is the per-frame driver. It eases the position along a Bezier path, the palette blend, the room
 * gravity and the shield alpha toward targets set by SetNewDestination, ChangePalettes,
 * ChangeGravity and the protection flag, then runs the branch for the current phase. Violence
 * takes hits from outside: a null weapon counts as a melee blow that starts the fight or calls
 * AdvancePhase, while a real weapon wears down shieldLevel. Nested types supply the conversation
 * scripts, a timed pause event, the shield sprite and a debug label.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using RWCustom;
using MoreSlugcats;
using Random = UnityEngine.Random;
using System.Runtime.Remoting.Messaging;
using System.Runtime.CompilerServices;

namespace ChallengeRequestsVol1.Scripts
{
	/// <summary>
	/// State is per instance except FirstConvo and BEHAVIORREF, which are static and outlive one
	/// encounter; the constructor points BEHAVIORREF at the newest instance.
	/// </summary>
	internal class BPOracleBehavior : OracleBehavior, Conversation.IOwnAConversation
	{

		/// <summary>
		/// Order of play: Inactive until the player enters, Convo during dialogue, Activate after
		/// the first melee hit, then PhaseOneLasers through PhaseFiveWalls as AdvancePhase is
		/// called, and PhaseEnding last. PlayerDead is a transit state that plays advice and
		/// returns to Convo once inactiveFrames has run out.
		/// </summary>
		public enum Phase
		{
			Inactive,
			Convo,
			Activate,
			PlayerDead,
			PhaseOneLasers,
			PhaseTwoGravity,
            PhaseThreeFlappy,
            PhaseFourAllIn,
            PhaseFiveWalls,
            PhaseEnding
        }

        //static
        public static WeakReference<BPOracleBehavior> BEHAVIORREF;

		//Movement
		public Vector2 currentGetTo;
		/// <summary>
		/// lastPos and nextPos are the ends of the current Bezier path, the handles are its control
		/// offsets, and pathProgression is its 0..1 parameter; currentGetTo is the point sampled
		/// from them each frame.
		/// </summary>
		public Vector2 lastPos;
		public Vector2 nextPos;
		private Vector2 lastPosHandle;
		private Vector2 nextPosHandle;
		public float pathProgression;
		public Vector2 midPoint;

        //Text
        public BPConversation conversation;

		//Assets
		public OracleField oracleField;
        /// <summary>
        /// Saved when the player dies so the Pebbles_Boss_Advice script can choose its lines.
        /// </summary>
        private Phase phasePlayerDiedOn;
		public Phase phase;
		/// <summary>
		/// Kept so the right hand can follow the beam; Update drops it once the laser is slated for
		/// deletion.
		/// </summary>
		public Laser activeDirectedLaser;
		public List<ShadowCat> shadowCats;
		public List<LaserSpear> laserSpears;
		public LightningMachine lightningMachine;
		public AncientBot ancientBot;

		//Refs
		public WeakReference<Player> playerRef;
		public WeakReference<Spear> trackedSpear;
		public Rect boxBounds;

		//Flags
		public Vector2? activeHandDirections = default;

		//Stats
		public int shieldLevel;
		/// <summary>
		/// Countdown of frames during which the phase switch is skipped; when it reaches zero some
		/// phases run one-time setup.
		/// </summary>
		private int inactiveFrames;
		public int activeTimer;
		private int secondaryTimer;
		/// <summary>
		/// Above 1 it drives lightning, halo firing and the laser's last argument, and it decays
		/// back to 1 each frame.
		/// </summary>
		private float stressMultiplier = 1f;

		//Interaction
		private float gravity;
		/// <summary>
		/// Interpolation factor for room gravity, reset to 0 by ChangeGravity and raised by 0.02 a
		/// frame, so a change settles in 50 frames.
		/// </summary>
		private float gravityTime;
		/// <summary>
		/// The two palette indices passed to ChangeBothPalettes; paletteBlend eases toward
		/// nextPaletteBlend between them.
		/// </summary>
		private int[] palettes;
		private float paletteBlend;
		private float nextPaletteBlend;
		/// <summary>
		/// While false, Update forces every grasp on the oracle to let go each frame.
		/// </summary>
		public bool grabbable = false;
		/// <summary>
		/// protection drives the shield sprite's fade. lastProtection holds the previous frame's
		/// value so Core_On or Core_Off plays once per switch; both start true, so no sound plays
		/// on the first frame.
		/// </summary>
		public bool protection = false;
		public bool lastProtection = true;


		//Dialog
		public static bool FirstConvo = false;

		/// <summary>
		/// Target returned by BaseGetToPos; Move either copies nextPos into it or, in
		/// PhaseThreeFlappy, searches for a better spot.
		/// </summary>
		private Vector2 baseIdeal;

		public override HUD.DialogBox dialogBox
		{
			// Creates the camera-0 HUD dialog box on first use, with its default Y offset at -10,
			// so a conversation always has a box to write into.
			get
			{
				if (oracle.room.game.cameras[0].hud.dialogBox == null)
				{
					oracle.room.game.cameras[0].hud.InitDialogBox();
					oracle.room.game.cameras[0].hud.dialogBox.defaultYPos = -10f;
				}
				return oracle.room.game.cameras[0].hud.dialogBox;
			}
		}

		/// <summary>
		/// Starts dormant with 6 health in zero gravity, with palettes 26 and 25 at the camera's
		/// current blend so the colours do not jump. pathProgression is set to 1 before
		/// SetNewDestination(midPoint) so that GetToDir returns straight up for the new end handle.
		/// </summary>
		public BPOracleBehavior(Oracle oracle) : base(oracle)
		{
			BEHAVIORREF = new WeakReference<BPOracleBehavior>(this);
			// Shared frame counter, restarted here and incremented once per Update; the offline
			// bot's orbit angle is read from it.
			Hooks.counter = 0;
			this.oracle.health = 6f;
			phase = Phase.Inactive;
			palettes = new int[2];
			palettes[0] = 26;
			palettes[1] = 25;
			paletteBlend = oracle.room.game.cameras[0].paletteBlend;
			nextPaletteBlend = paletteBlend;
			oracleField = new OracleField(this);
			oracle.room.AddObject(oracleField);
			currentGetTo = oracle.firstChunk.pos;
			lastPos = oracle.firstChunk.pos;
			nextPos = oracle.firstChunk.pos;
			pathProgression = 1;
			midPoint = new Vector2(490, 370);
			SetNewDestination(midPoint);
			// Room gravity and the eased target both start at 0, so no gravity transition runs at
			// spawn.
			oracle.room.gravity = 0f;
			gravity = 0f;
			// The first 80 frames skip the phase switch, so the oracle does not react right away.
			inactiveFrames = 80;
			stressMultiplier = 1f;
			grabbable = false;
			protection = true;
			lastProtection = true;
			shadowCats = new List<ShadowCat>();
			laserSpears = new List<LaserSpear>();
			playerRef = new WeakReference<Player>(player);
			boxBounds = new Rect(180, 40, 620, 620);
			// A red bot created at the player and tied to the player; AncientBotState later
			// switches it off and back on.
			ancientBot = new AncientBot(player.mainBodyChunk.pos, new Color(1f, 0f, 0f), player, true);
			oracle.room.AddObject(ancientBot);
			if (oracle.room.game.devToolsActive) oracle.room.AddObject(new DebugDisplay(this));
		}

		/// <summary>
		/// Sounds and volume run even while the oracle is unconscious, but everything after the
		/// consciousness check, including the phase logic, runs only while it is conscious. The
		/// phase switch runs only when inactiveFrames is zero. On the Inactive-to-Convo frame the
		/// early return skips the gravity and shield easing at the end.
		/// </summary>
		public override void Update(bool eu)
		{
			//Core Sounds
			if(protection != lastProtection)
			{
				// Plays the switch sound once per change, because lastProtection is refreshed
				// right after.
				oracle.room.PlaySound(protection ? MoreSlugcatsEnums.MSCSoundID.Core_On : MoreSlugcatsEnums.MSCSoundID.Core_Off, oracle.firstChunk.pos, 1f, 1f);
			}
			lastProtection = protection;
			base.Update(eu);
			Hooks.counter++;

            //Voice Attenuation
			for (int i = 0; i < oracle.room.game.cameras.Length; i++)
			{
				// Cameras in this room set volume group 2 to 1 minus room gravity: 1 at gravity 0,
				// 0.5 at gravity 0.5, and silent at gravity 1. Cameras elsewhere reset it to 1.
				if(oracle.room.game.cameras[i].room == oracle.room)
                {
					oracle.room.game.cameras[i].virtualMicrophone.volumeGroups[2] = 1 - oracle.room.gravity;
				}
				else
				{
					oracle.room.game.cameras[i].virtualMicrophone.volumeGroups[2] = 1f;
				}
            }

			//Grabbability
			if (!grabbable && oracle.grabbedBy.Count > 0) oracle.AllGraspsLetGoOfThisObject(true);

			//Unactive Section
			if (!oracle.Consious)
			{
				// While unconscious the arm is switched off and nothing below runs, so the phase
				// timers freeze.
				oracle.arm.isActive = false;
				return;
			}
			oracle.arm.isActive = true;
			// Keeps the body weightless whatever the room gravity is; UnconciousUpdate copies room
			// gravity back so the body falls when knocked out.
			oracle.gravity = 0f;


			//Laser Cleanup
			if(activeDirectedLaser != null)
            {
				// Forgets the laser once it is slated for deletion, so RightHandDirection falls
				// back to aiming at the player.
				if (activeDirectedLaser.slatedForDeletetion) activeDirectedLaser = null;
			}


            //Conversation
            if (conversation != null) conversation.Update();

			//Eye Tracking
			lookPoint = player.firstChunk.pos;

			//Movement
			pathProgression = Mathf.Min(1f, pathProgression + 1f / Mathf.Lerp(40f + pathProgression * 80f, Vector2.Distance(lastPos, nextPos) / 5f, 0.5f));
			// The progression step above slows along the path. On a 300 px path Distance/5 is 60,
			// so at progression 0 the divisor is Lerp(40, 60, 0.5)=50, a step of 0.02; at 0.5 it
			// is Lerp(80, 60, 0.5)=70, about 0.014. The handles are clamped into the room so the
			// curve stays inside it.
			currentGetTo = Custom.Bezier(lastPos, ClampVectorInRoom(lastPos + lastPosHandle), nextPos, ClampVectorInRoom(nextPos + nextPosHandle), pathProgression);

			// Move only updates baseIdeal, which BaseGetToPos returns; currentGetTo is what
			// OracleGetToPos returns.
			Move();

            //Palette Handling
            if (paletteBlend != nextPaletteBlend) paletteBlend = Mathf.Lerp(paletteBlend, nextPaletteBlend, 0.05f);
			// The blend closes 5% of the remaining gap per frame. Each camera in this room that is
			// not about to switch rooms gets both palettes reapplied whenever its blend differs.
			for (int i = 0; i < oracle.room.game.cameras.Length; i++)
			{
				if(oracle.room.game.cameras[i].room == oracle.room && !oracle.room.game.cameras[i].AboutToSwitchRoom && oracle.room.game.cameras[i].paletteBlend != paletteBlend)
                {
					oracle.room.game.cameras[i].ChangeBothPalettes(palettes[0], palettes[1], paletteBlend);
				}
			}

            //Stress Lightning
            if(stressMultiplier > 1f)
            {
                // LerpAndTick pulls stress back toward 1, so a value such as 12 fades over time
                // and this branch ends once it reaches 1.
                stressMultiplier = Custom.LerpAndTick(stressMultiplier, 1f, 0.05f, 0.02f);
                // The machine is created only while the phase is Activate; high stress later
                // reuses it only if it has not been destroyed yet.
                if (lightningMachine == null && phase == Phase.Activate)
                {
                    lightningMachine = new LightningMachine(oracle.firstChunk.pos, oracle.firstChunk.pos, new Vector2(oracle.firstChunk.pos.x, oracle.firstChunk.pos.y + 10), 0, false, true, 0.3f, 1, 1);
                    lightningMachine.volume = 0.8f;
                    lightningMachine.impactType = 3;
                    oracle.room.AddObject(lightningMachine);
                    lightningMachine.pos = oracle.firstChunk.pos;
                }
                if (lightningMachine != null)
                {
                    // rawStress is 0 at stress 12 and 1 once stress has decayed to 1. Spark chance
                    // therefore runs from 0.70 down to 0 and screen shake from 2 down to 0 as the
                    // stress fades.
                    float rawStress = Mathf.InverseLerp(12, 1, stressMultiplier);
                    lightningMachine.startPoint = new Vector2(Mathf.Lerp(oracle.firstChunk.pos.x, 150f, rawStress * 2 - 2), oracle.firstChunk.pos.y);
                    lightningMachine.endPoint = new Vector2(Mathf.Lerp(oracle.firstChunk.pos.x, 150f, rawStress * 2 - 2), oracle.firstChunk.pos.y + 10);
                    // Worked example: at stress 6.5, rawStress is 0.5, which gives a spark chance
                    // of 0.35 and a shake of 1.
                    lightningMachine.chance = Mathf.Lerp(0f, 0.70f, Mathf.Lerp(1f, 0f, rawStress));
                    oracle.room.game.cameras[0].ScreenMovement(null, Vector2.zero, Mathf.Lerp(2f, 0f, rawStress));
                }
            }
            else
            {
                if (lightningMachine != null)
                {
                    // Destroyed once stress is back at 1 so no sparks remain.
                    lightningMachine.Destroy();
                    lightningMachine = null;
                }
            }
            (oracle.graphicsModule as OracleGraphics).halo.connectionsFireChance = stressMultiplier;

			//Ancient Bot Control
			if (ancientBot != null && ancientBot.myAnimation == AncientBot.Animation.IdleOffline)
			{
				// While offline, the bot circles the oracle at radius 45.5, moving one degree per
				// frame with Hooks.counter as the angle.
				ancientBot.lockTarget = oracle.bodyChunks[0].pos + Custom.DegToVec(Hooks.counter % 360) * 45.5f;
			}

            //Rescue the useless apprentice
            if (player != null && player.dead && phase != Phase.PlayerDead && phase != Phase.Convo)
            {
				// Convo is excluded so that a death during dialogue does not restart the advice,
				// and PlayerDead is excluded so the phase the player died on is not overwritten.
				phasePlayerDiedOn = phase;
                phase = Phase.PlayerDead;
            }

			//Light Handling
            if (phase == Phase.Inactive)
            {
                // Adds zero-strength DarkenLights, Darkness and Contrast effects while dormant.
                // Later phases set their amount without null checks, so these must exist before
                // the fight starts.
                if (oracle.room.roomSettings.GetEffect(RoomSettings.RoomEffect.Type.DarkenLights) == null)
                {
                    oracle.room.roomSettings.effects.Add(new RoomSettings.RoomEffect(RoomSettings.RoomEffect.Type.DarkenLights, 0f, false));
                }
                if (oracle.room.roomSettings.GetEffect(RoomSettings.RoomEffect.Type.Darkness) == null)
                {
                    oracle.room.roomSettings.effects.Add(new RoomSettings.RoomEffect(RoomSettings.RoomEffect.Type.Darkness, 0f, false));
                }
                if (oracle.room.roomSettings.GetEffect(RoomSettings.RoomEffect.Type.Contrast) == null)
                {
                    oracle.room.roomSettings.effects.Add(new RoomSettings.RoomEffect(RoomSettings.RoomEffect.Type.Contrast, 0f, false));
                }
            }

			//Check for proper attack behavior
			if (inactiveFrames > 0)
			{
				// The countdown gives a setup pause after each phase change. At zero, Activate
				// hands over to PhaseOneLasers, and PhaseTwoGravity cuts gravity, snaps to
				// palettes 31/26 fading in, and raises both hands.
				inactiveFrames--;
				if (inactiveFrames <= 0)
				{
                    if (phase == Phase.Activate) phase = Phase.PhaseOneLasers;
					if (phase == Phase.PhaseTwoGravity)
					{
						ChangeGravity(0f);
						ChangePalettes(31, 26, 1f, 0f);
						activeHandDirections = Vector2.up;
					}
				}
			}
			else
			{
				switch (phase)
				{
                    case Phase.Inactive:
                        // Waits until the player is in the oracle's room, then starts the intro,
                        // lifts the darkness effects, sets half gravity and fades the palette
                        // blend to 1.
                        if(player != null && player.room == oracle.room)
                        {
                            phase = Phase.Convo;
                            oracle.room.PlaySound(SoundID.SS_AI_Exit_Work_Mode, 0f, 1f, 1f);
                            InitateConversation(Enums.ConversationID.Pebbles_Boss_Intro);
                            if (oracle.graphicsModule != null)
                            {
                                (oracle.graphicsModule as OracleGraphics).halo.ChangeAllRadi();
                                (oracle.graphicsModule as OracleGraphics).halo.connectionsFireChance = 1f;

                            }
                            // These lookups rely on the effects added by the dormant branch above
                            // on this same frame.
                            oracle.room.roomSettings.GetEffect(RoomSettings.RoomEffect.Type.DarkenLights).amount = 0;
                            oracle.room.roomSettings.GetEffect(RoomSettings.RoomEffect.Type.Darkness).amount = 0;
                            oracle.room.roomSettings.GetEffect(RoomSettings.RoomEffect.Type.Contrast).amount = 0;
                            FirstConvo = true;
							ChangeGravity(0.5f);
							ChangePalettes(26, 25, 1f);
							// Returns to skip the rest of this frame, including the gravity
							// easing.
							return;
						}
                        break;
					case Phase.Convo:
						break;
                    case Phase.PlayerDead:
						// If palettes were swapped (PhaseTwoGravity sets 31), the blend snaps to 1
						// before fading to 0; otherwise it just fades to 0.
						if (palettes[0] != 26) ChangePalettes(26, 25, 0f, 1f);
						else ChangePalettes(26, 25, 0f);
						InitateConversation(Enums.ConversationID.Pebbles_Boss_Advice);
						phase = Phase.Convo;
                        break;
					case Phase.Activate:
						// Sets the stress that drives the lightning, then schedules 120 frames of
						// inactivity, after which the countdown moves to PhaseOneLasers.
						stressMultiplier = 6;
						if (oracle.graphicsModule != null)
						{
							(oracle.graphicsModule as OracleGraphics).halo.ChangeAllRadi();
							(oracle.graphicsModule as OracleGraphics).halo.connectionsFireChance = stressMultiplier;

						}
						ChangeGravity(1f);
						inactiveFrames = 120;
						break;
					case Phase.PhaseOneLasers:
                        if (activeTimer == 5)
                        {
							AncientBotState(false);
                        }
						if (activeTimer % 60 == 0)
						{
							// Fires a laser from the oracle toward the player every 60 frames,
							// starting at frame 0. The last argument is Lerp(10, 15, 1/stress) cut
							// to an int: stress 6 gives 10 and stress 1 gives 15.
							activeDirectedLaser = new Laser(this, oracle.firstChunk.pos, Custom.VecToDeg(Custom.DirVec(oracle.firstChunk.pos, player.firstChunk.pos)), 8f, (int)Mathf.Lerp(10, 15, 1/stressMultiplier));
							oracle.room.AddObject(activeDirectedLaser);
						}
						// Opens grabbing at frames 0, 240, 480 and so on; only the melee branch of
						// Violence closes it again.
						if (activeTimer % 240 == 0) grabbable = true;
						activeTimer++;
						// Darkness grows over 150 frames and then holds at 0.5, 0.4 and 0.3,
						// because Mathf.Lerp clamps its factor at 1.
						float lerp = activeTimer / 150f;
						oracle.room.roomSettings.GetEffect(RoomSettings.RoomEffect.Type.DarkenLights).amount = Mathf.Lerp(0, 0.5f, lerp);
						oracle.room.roomSettings.GetEffect(RoomSettings.RoomEffect.Type.Darkness).amount = Mathf.Lerp(0, 0.4f, lerp);
						oracle.room.roomSettings.GetEffect(RoomSettings.RoomEffect.Type.Contrast).amount = Mathf.Lerp(0, 0.3f, lerp);
						break;
					case Phase.PhaseTwoGravity:
						if (oracle.graphicsModule != null)
						{
							(oracle.graphicsModule as OracleGraphics).halo.ChangeAllRadi();
							(oracle.graphicsModule as OracleGraphics).halo.connectionsFireChance = stressMultiplier;
						}
                        // At frame 50 the shield returns at level 5 and the oracle moves to (490,
                        // 310).
                        if(activeTimer == 50)
                        {
							protection = true;
							shieldLevel = 5;
							secondaryTimer = 0;
							SetNewDestination(new Vector2(490, 310));
						}
						// From frame 91 the hands are released. Gravity toggles between 0 and 1
						// every 600 frames with a matching palette change, and after 3000 frames
						// the shield drops on its own.
						if (activeTimer > 90)
						{
							activeHandDirections = null;
							if (activeTimer % 600 == 0)
							{
								if (gravity != 1f)
								{
									ChangeGravity(1f);
									ChangePalettes(26, 25, 1f, 0f);
								}
								else
								{
									ChangeGravity(0f);
									ChangePalettes(26, 25, 0f);
								}
							}
							if (activeTimer > 3000)
							{
								protection = false;
								grabbable = true;
							}
						}
                        if (activeTimer == 100)
                        {

							// At frame 100 three shadow cats spawn with values 40, 80 and 120, and
							// only the first is flagged true. They are kept in the list so
							// AdvancePhase can kill their creatures.
							for(int i = 0; i < 3; i++)
                            {
								ShadowCat newCat = new ShadowCat(player, (i * 40) + 40, i == 0);
                                oracle.room.AddObject(newCat);
								shadowCats.Add(newCat);
							}
                        }
						activeTimer++;
						break;
                    case Phase.PhaseThreeFlappy:
						if (activeTimer == 50)
                        {
							protection = true;
							shieldLevel = 3;
							secondaryTimer = 0;
						}
						if (activeTimer > 70)
                        {
							// The intervals scale with the shield: at shieldLevel 3 a laser comes
							// every 180 frames and a move every 225, and at 1 or 0 every 60 and
							// 75. Nothing fires or moves while the oracle is stunned.
							if (activeTimer % (60 * Math.Max(1, shieldLevel)) == 0 && oracle.stun == 0)
                            {
								activeDirectedLaser = new Laser(this, oracle.firstChunk.pos, Custom.VecToDeg(Custom.DirVec(oracle.firstChunk.pos, player.firstChunk.pos)), 8f, (int)Mathf.Lerp(10, 15, 1 / stressMultiplier), true);
								oracle.room.AddObject(activeDirectedLaser);
							}
							if (activeTimer % (75 * Math.Max(1, shieldLevel)) == 0 && oracle.stun == 0)
							{
								// A random point inside the arm corners; Move keeps searching for
								// a base position throughout this phase.
								SetNewDestination(RandomPosInRoom());
							}
                        }
						activeTimer++;
						break;
                    case Phase.PhaseFourAllIn:
						// Timeline: voice at frame 5, shield 3 at 60, gravity back on at 140,
						// attacks after 240, and one more shadow cat at 245.
						if (activeTimer == 5)
						{
							oracle.room.PlaySound(SoundID.SS_AI_Talk_3, 0f, 1f, 1f);
						}
						if (activeTimer == 60)
						{
							protection = true;
							shieldLevel = 3;
							secondaryTimer = 0;
						}
						if (activeTimer == 140)
						{
							ChangeGravity(1f);
							ChangePalettes(26, 25, 1f, 0f);
						}
						if (activeTimer > 240)
						{
							// Same scaling as the flappy phase but slower: at shieldLevel 3 a
							// laser every 240 frames and a move every 375.
							if (activeTimer % (80 * Math.Max(1, shieldLevel)) == 0 && oracle.stun == 0)
							{
								activeDirectedLaser = new Laser(this, oracle.firstChunk.pos, Custom.VecToDeg(Custom.DirVec(oracle.firstChunk.pos, player.firstChunk.pos)), 8f, (int)Mathf.Lerp(10, 15, 1 / stressMultiplier), true);
								oracle.room.AddObject(activeDirectedLaser);
							}
							if (activeTimer % (125 * Math.Max(1, shieldLevel)) == 0 && oracle.stun == 0)
							{
								// The destination is within 200 px left or right and 100 px up or
								// down of midPoint and is not clamped here; OracleGetToPos clamps
								// the sampled point.
								SetNewDestination(new Vector2(midPoint.x - 200f + (Random.value * 400), midPoint.y - 100f + (Random.value * 200)));
							}
							if(activeTimer == 245)
                            {
								ShadowCat lastCat = new ShadowCat(player, 50, true);
								oracle.room.AddObject(lastCat);
								shadowCats.Add(lastCat);
							}
						}
						activeTimer++;
						break;
                    case Phase.PhaseFiveWalls:
                        // Unlike the other phases, the timer is raised before the checks here, so
                        // the first value checked is 1.
                        activeTimer++;
                        if (activeTimer == 30)
						{
							protection = true;
							shieldLevel = 3;
							secondaryTimer = 0;
						}
						if (activeTimer == 45)
						{
							ChangeGravity(0f);
							ChangePalettes(26, 25, 0f);
						}
						if(activeTimer > 100)
                        {
							// The spawn interval shrinks over time as Lerp(220, 140, t/2300) cut
							// to an int: 216 at frame 101, 180 at 1150 and 140 from 2300 on. A
							// wall spawns when activeTimer is a multiple of the current interval.
							if (activeTimer % (int)Mathf.Lerp(220f, 140f, (activeTimer / 2300f)) == 0)
							{
								// Each wall starts at x 1200, at a height up to 350 above or below
								// midPoint.y; the next two arguments go from 120 to 60 and from 0
								// to 1 over the same 2300 frames.
								oracle.room.AddObject(new DeadlyWall(this, new Vector2(-25, -900), new Vector2(25, 900), new Vector2(1200, midPoint.y - 350 + (Random.value * 700)),
									(int)Mathf.Lerp(120f, 60f, (activeTimer / 2300f)), Mathf.Lerp(0f, 1f, (activeTimer / 2300f)), DeadlyWall.NextIndex() , activeTimer));
							}
                            // After 2400 frames the shield drops and the oracle can be grabbed.
                            if(activeTimer > 2400)
                            {
								protection = false;
								grabbable = true;
							}
						}
						break;
                    case Phase.PhaseEnding:
						// UnconciousUpdate resets activeTimer to 0 before this branch counts
						// again. The full darkness set there fades to 0 over 50 frames, the
						// palette fades to 1 at frame 5, and at frame 50 the bot comes online and
						// the outro begins.
						float lerpV = activeTimer / 50f;
						oracle.room.roomSettings.GetEffect(RoomSettings.RoomEffect.Type.DarkenLights).amount = Mathf.Lerp(1, 0, lerpV);
						oracle.room.roomSettings.GetEffect(RoomSettings.RoomEffect.Type.Darkness).amount = Mathf.Lerp(1, 0, lerpV);
						oracle.room.roomSettings.GetEffect(RoomSettings.RoomEffect.Type.Contrast).amount = Mathf.Lerp(1, 0, lerpV);
						if (activeTimer == 5)
                        {
							ChangePalettes(26, 25, 1f);
						}
						if (activeTimer == 50)
						{
							AncientBotState(true);
							InitateConversation(Enums.ConversationID.Pebbles_Boss_Outro);
						}
						activeTimer++;
						break;
				}

            }

            //Smooth Gravity Override
            if (oracle.room.gravity != gravity)
            {
                // Lerp uses t = gravityTime, so early frames move little, and by frame 50 t
                // reaches 1 and gravity lands on the target. The shake is
                // gravity*0.5*sin(gravityTime*π), which peaks mid-change and is zero at both ends.
                oracle.room.gravity = Mathf.Lerp(oracle.room.gravity, gravity, gravityTime);
                oracle.room.game.cameras[0].room.ScreenMovement(null, Vector2.zero, oracle.room.gravity * 0.5f * Mathf.Sin(gravityTime * Mathf.PI));
            }
            if (gravityTime < 1f) gravityTime += 0.02f;

            if (oracleField != null)
            {
                if (protection)
                {
                    // The shield fades toward alpha 0.5 while protected and toward 0 otherwise,
                    // closing 20% of the gap each frame.
                    oracleField.alpha = Mathf.Lerp(oracleField.alpha, 0.5f, 0.2f);
                }
                else
                {
                    oracleField.alpha = Mathf.Lerp(oracleField.alpha, 0, 0.2f);
                }
            }
        }

		/// <summary>
		/// Only PhaseEnding does work here. It keeps the shield down, snaps room gravity to 1 on
		/// the first frame and holds the room fully dark. At frame 120 it restores health to 6,
		/// sends the oracle back to midPoint and restarts activeTimer for the conscious ending
		/// steps.
		/// </summary>
		public override void UnconciousUpdate()
		{
			base.UnconciousUpdate();

            if (phase == Phase.PhaseEnding)
            {
				protection = false;
				grabbable = false;
				if(activeTimer == 0)
                {
					ChangeGravity(1f);
					oracle.room.gravity = 1f;
                }
				oracle.room.roomSettings.GetEffect(RoomSettings.RoomEffect.Type.DarkenLights).amount = 1f;
				oracle.room.roomSettings.GetEffect(RoomSettings.RoomEffect.Type.Darkness).amount = 1f;
				oracle.room.roomSettings.GetEffect(RoomSettings.RoomEffect.Type.Contrast).amount = 1f;
				if (activeTimer == 120)
				{
					oracle.health = 6;
					SetNewDestination(midPoint);
					activeTimer = 0;
				}
				activeTimer++;
            }
			// In every phase the body takes the room's gravity, so it falls while gravity is on.
			oracle.gravity = oracle.room.gravity;

		}

		/// <summary>
		/// Each case resets activeTimer, sets a 120-frame setup pause and moves to the next phase,
		/// and most also clear what the previous phase left behind. Every case except
		/// PhaseFiveWalls also raises stress. For PhaseEnding, Activate, PlayerDead, Inactive and
		/// Convo no case matches, and only the laser counter is reset.
		/// </summary>
		private void AdvancePhase()
        {
			switch (phase)
			{
				case Phase.PhaseOneLasers:
					inactiveFrames = 120;
					activeTimer = 0;
					// Destroys the in-flight laser so it does not outlast the phase.
					if (activeDirectedLaser != null) activeDirectedLaser.Destroy();
					phase = Phase.PhaseTwoGravity;
					stressMultiplier = 12;
					break;
				case Phase.PhaseTwoGravity:
					inactiveFrames = 120;
					activeTimer = 0;
					// Kills each shadow cat's creature before the list is cleared, so none carry
					// into the next phase.
					foreach (ShadowCat cat in shadowCats)
					{
						if(cat.creature != null)
                        {
							cat.creature.Die();
                        }
					}
					shadowCats.Clear();
					// The next phase starts 200 px above midPoint in zero gravity, with the
					// palette snapped to blend 0.
					SetNewDestination(midPoint + new Vector2(0, 200));
					ChangeGravity(0f);
					ChangePalettes(26, 25, 0f, 0f);
					stressMultiplier = 8;
					phase = Phase.PhaseThreeFlappy;
					break;
				case Phase.PhaseThreeFlappy:
					inactiveFrames = 120;
					activeTimer = 0;
					// Scans every physical object in the room and flags each LaserSpear to pop on
					// its next frame.
					foreach (List<PhysicalObject> list in oracle.room.physicalObjects)
					{
						foreach (PhysicalObject obj in list)
						{
							if (obj is LaserSpear spear) spear.popNextFrame = true;
						}
					}
					SetNewDestination(midPoint);
					stressMultiplier = 9f;
					phase = Phase.PhaseFourAllIn;
					break;
				case Phase.PhaseFourAllIn:
					inactiveFrames = 120;
					activeTimer = 0;
					foreach(ShadowCat cat in shadowCats)
                    {
						if (cat.creature != null)
						{
							cat.creature.Die();
						}
					}
					shadowCats.Clear();
					foreach (List<PhysicalObject> list in oracle.room.physicalObjects)
					{
						foreach (PhysicalObject obj in list)
						{
							if (obj is LaserSpear spear) spear.popNextFrame = true;
						}
					}
					SetNewDestination(midPoint);
					stressMultiplier = 9f;
					phase = Phase.PhaseFiveWalls;
					break;
				case Phase.PhaseFiveWalls:
					inactiveFrames = 120;
					activeTimer = 0;
					// Walls are told to recede rather than being removed at once.
					foreach (IDrawable obj in oracle.room.drawableObjects)
					{
						if (obj is DeadlyWall wall) wall.recede = true;
					}
					phase = Phase.PhaseEnding;
					break;
			}

            // Static counter reset on every call, whichever case ran.
            Laser.laserCounter = 0;
		}

		private void Move()
		{
			// consistentBasePosCounter is raised every frame and reset to 0 whenever a new base
			// position is chosen.
			consistentBasePosCounter++;
            
			// In PhaseThreeFlappy, each frame tries one random room point and keeps it only if it
			// is not a solid tile and scores more than 40 below the current baseIdeal. Other
			// phases simply use the path end.
			if(oracle.room.readyForAI && phase == Phase.PhaseThreeFlappy)
            {
				Vector2 candidate = new Vector2(Random.value * oracle.room.PixelWidth, Random.value * oracle.room.PixelHeight);
				if (!oracle.room.GetTile(candidate).Solid && BasePosScore(candidate) + 40f < BasePosScore(this.baseIdeal))
				{
					this.baseIdeal = candidate;
					this.consistentBasePosCounter = 0;
				}
			}
			else
            {
				baseIdeal = nextPos;
			}
		}

		/// <summary>
		/// Starts the new path from where the oracle is currently aiming rather than from nextPos,
		/// so a redirect mid-path does not jump. Both handles are 30–65% of the path length: the
		/// start handle points in a random direction, and the end handle points opposite GetToDir,
		/// still computed from the old path. For example, a 200 px move gets handles of 60–130 px.
		/// </summary>
		private void SetNewDestination(Vector2 dst)
		{
			lastPos = currentGetTo;
			nextPos = dst;
			lastPosHandle = Custom.RNV() * Mathf.Lerp(0.3f, 0.65f, Random.value) * Vector2.Distance(lastPos, nextPos);
			nextPosHandle = -GetToDir * Mathf.Lerp(0.3f, 0.65f, Random.value) * Vector2.Distance(lastPos, nextPos);
			pathProgression = 0f;
		}

		private void InitateConversation(Conversation.ID convoId)
		{
            // Any running conversation is interrupted and destroyed first, so only one writes to
            // the dialog box.
            if (conversation != null)
            {
				conversation.Interrupt("...", 0);
				conversation.Destroy();
			}
                conversation = new BPConversation(this, convoId, dialogBox);
                conversation.colorMode = true;
		}


		public override Vector2 GetToDir
		{
			get
			{
				// Near the end of a path (progression above 0.8) this reports straight up;
				// otherwise it gives the direction from the body to the clamped target.
				if (pathProgression > 0.8f)
				{
					return new Vector2(0f, 1f);
				}
				return Custom.DirVec(oracle.firstChunk.pos, OracleGetToPos);
			}
		}

		public override bool EyesClosed
		{
			get
			{
				// The eyes close when health is 0 or below, or while the oracle is stunned.
				return oracle.health <= 0f || oracle.stun > 0;
			}
		}

		public override Vector2 OracleGetToPos => ClampVectorInRoom(currentGetTo);
		/// <summary>
		/// Clamps inside the rectangle given by the arm's corner positions, inset by 10 px: corner
		/// 0 gives the left edge, corner 1 the right and top, and corner 2 the bottom.
		/// </summary>
		public Vector2 ClampVectorInRoom(Vector2 v)
		{
			Vector2 ret = v;
			ret.x = Mathf.Clamp(ret.x, oracle.arm.cornerPositions[0].x + 10, oracle.arm.cornerPositions[1].x - 10);
			ret.y = Mathf.Clamp(ret.y, oracle.arm.cornerPositions[2].y + 10, oracle.arm.cornerPositions[1].y - 10);
			return ret;
		}

		public Vector2 RandomPosInRoom()
		{
			// Picks a point between the same corners as ClampVectorInRoom, then applies the same
			// 10 px inset.
			Vector2 ret = new Vector2(Mathf.Lerp(oracle.arm.cornerPositions[0].x, oracle.arm.cornerPositions[1].x, Random.value), Mathf.Lerp(oracle.arm.cornerPositions[2].y, oracle.arm.cornerPositions[1].y, Random.value));
			ret.x = Mathf.Clamp(ret.x, oracle.arm.cornerPositions[0].x + 10, oracle.arm.cornerPositions[1].x - 10);
			ret.y = Mathf.Clamp(ret.y, oracle.arm.cornerPositions[2].y + 10, oracle.arm.cornerPositions[1].y - 10);
			return ret;
		}

		public override Vector2 BaseGetToPos
		{
			get
			{
				return baseIdeal;
			}
		}

		/// <summary>
		/// Null means no forced direction. In the two laser phases the right hand aims at the
		/// player, or along the live laser's angle once one exists; in PhaseTwoGravity it follows
		/// activeHandDirections bent 35% toward the left.
		/// </summary>
		public Vector2? RightHandDirection()
		{
			switch (phase)
			{
				default:
					return default;
                case Phase.PhaseOneLasers:
				case Phase.PhaseThreeFlappy:
					if(activeDirectedLaser == null) return Custom.DirVec(oracle.firstChunk.pos, player.firstChunk.pos);
					else return Custom.DegToVec(activeDirectedLaser.dir);
				case Phase.PhaseTwoGravity:
					if (activeHandDirections != null) return Vector2.Lerp(activeHandDirections.Value, Vector2.left, 0.35f);
					else return default;
			}
			
		}
		/// <summary>
		/// Mirror of RightHandDirection, used only in PhaseTwoGravity and bent 35% toward the
		/// right.
		/// </summary>
		public Vector2? LeftHandDirection()
        {
			switch (phase)
            {
				case Phase.PhaseTwoGravity:
					if (activeHandDirections != null) return Vector2.Lerp(activeHandDirections.Value, Vector2.right, 0.35f);
					else return default;
				default:
					return default;
			}
		}

		/// <summary>
		/// Sets the target and restarts the 50-frame ease in Update. Targets below 0.5 play the
		/// anti-gravity switch-on sound, and all others play the switch-off sound.
		/// </summary>
		private void ChangeGravity(float gravity)
        {
			this.gravity = gravity;
			gravityTime = 0f;
			if(gravity < 0.5f)
            {
				oracle.room.PlaySound(SoundID.Broken_Anti_Gravity_Switch_On, 0f, 1f, 1f);
            }
            else
            {
				oracle.room.PlaySound(SoundID.Broken_Anti_Gravity_Switch_Off, 0f, 1f, 1f);
			}
		}

		/// <summary>
		/// Swaps both palette indices at once and sets only the target blend, so the current blend
		/// eases from wherever it is.
		/// </summary>
		private void ChangePalettes(int p1, int p2, float blend)
        {
			palettes[0] = p1;
			palettes[1] = p2;
			nextPaletteBlend = blend;
		}

		/// <summary>
		/// Also snaps the current blend to snap before easing; for example, snap 0 with blend 1
		/// jumps to blend 0 and then fades to 1.
		/// </summary>
		private void ChangePalettes(int p1, int p2, float blend, float snap)
        {
			palettes[0] = p1;
			palettes[1] = p2;
			nextPaletteBlend = blend;
			paletteBlend = snap;
		}

		/// <summary>
		/// Does nothing without a bot. Online lights it, clears the offline and scale factors,
		/// plays Vanish and ties it to the player. Offline darkens it, drops the tie and sets
		/// IdleOffline, which Update uses to orbit it around the oracle.
		/// </summary>
		internal void AncientBotState(bool online)
		{
			if (ancientBot == null)
			{
				return;
			}
			if (online)
			{
				ancientBot.lightOn = true;
				ancientBot.offlineFactor = 0;
				ancientBot.gXScaleFactor = 0;
				ancientBot.gYScaleFactor = 0f;
				ancientBot.myAnimation = AncientBot.Animation.Vanish;
				ancientBot.myMovement = AncientBot.FollowMode.None;
				ancientBot.tiedToObject = player;
			}
			else
			{
				ancientBot.lightOn = false;
				ancientBot.offlineFactor = 1;
				ancientBot.myAnimation = AncientBot.Animation.IdleOffline;
				ancientBot.myMovement = AncientBot.FollowMode.None;
				ancientBot.tiedToObject = null;
			}
			return;
		}

		/// <summary>
		/// This function is a bit wrongly named but it standards for "Telling my body how much it enjoyed it's
		/// next interaction with weapons"
		/// </summary>
		/// <param name="weapon"></param>
		internal void Violence(Weapon weapon)
        {
			// A null weapon takes the melee path: each hit costs one health, stuns for 14 frames
			// and closes grabbing. Six hits take health from 6 to 0. The first turns Inactive or
			// Convo into Activate, and the next five advance PhaseOneLasers through to
			// PhaseEnding. A voice line plays on each melee hit except in PhaseFiveWalls.
			if(weapon == null)
            {
				Debug.Log("Violence Maul");
				//Melee Weapon- Only affects one phase
				this.oracle.health--;
				grabbable = false;
				oracle.bodyChunks[0].vel *= Custom.RNV() * 3f;
				oracle.stun = 14;

                if (phase != Phase.PhaseFiveWalls)
                {
					if (Random.value > 0.5f) oracle.room.PlaySound(SoundID.SS_AI_Talk_1, 0f, 1f, 1f);
					else oracle.room.PlaySound(SoundID.SS_AI_Talk_4, 0f, 1f, 1f);
				}

				if (phase == Phase.Inactive || phase == Phase.Convo)
                {
					phase = Phase.Activate;
                }
                else
                {
					// Each phase-advancing hit also pushes the player 2.5 away from the oracle.
					if (player != null) player.mainBodyChunk.vel += Custom.DirVec(oracle.bodyChunks[0].pos, player.mainBodyChunk.pos) * 2.50f;
					Debug.Log("NEW HEALTH: " + this.oracle.health);
					AdvancePhase();
				}
			}
            else
            {
				Debug.Log("Violence Weapon");
                // A weapon hit lowers the shield by one. At zero or below, the shield drops,
                // grabbing opens and the level is clamped back to 0. A hit while the level is
                // already 0 also stuns for 60 frames.
                if(shieldLevel == 0) oracle.stun = 60;
				shieldLevel--;
                if (shieldLevel <= 0)
                {
					protection = false;
					grabbable = true;
					shieldLevel = 0;
				}
				// Pitch rises with the remaining shield as Lerp(0.54, 0.78, shieldLevel/6), so
				// level 3 gives 0.66 and level 0 gives 0.54.
				player.room.PlaySound(SoundID.Coral_Circuit_Jump_Explosion, player.mainBodyChunk, false, 0.8f, Mathf.Lerp(0.54f, 0.78f, shieldLevel / 6f));
				player.room.PlaySound(SoundID.Player_Coral_Circuit_Swim, player.mainBodyChunk, false, 0.8f, 1f);
				oracle.room.AddObject(new Explosion.ExplosionLight(oracle.firstChunk.pos, 260f, 1f, 4, Color.white));
				oracle.room.AddObject(new ShockWave(oracle.firstChunk.pos, 260f, 0.75f, 12, false));
			}
		}


		float BasePosScore(Vector2 pos)
		{
			// Lower is better. The first term is 0 for a point 200 px from nextPos and grows the
			// further the distance is from 200. The second adds 800 at 40 px from the player's
			// danger position and falls to 0 at 300 px, so a point 200 px from nextPos and 300 px
			// from the player scores 0.
			return Mathf.Abs(Vector2.Distance(this.nextPos, pos) - 200f) + Custom.LerpMap(Vector2.Distance(this.player.DangerPos, pos), 40f, 300f, 800f, 0f);
		}

		public bool DoFirstTimeConvo()
		{
			// True until the first intro has started.
			return !FirstConvo;
		}

        public void SpecialEvent(string eventname)
        {
            UnityEngine.Debug.Log("SPECIAL EVENT: " + eventname);
            // Handles the named events queued by BPConversation. "grabbable" ends protection.
            // "winchallenge" marks both arena challenge flags complete, cuts gravity and fades the
            // palette blend to 0. Any other name is only logged.
            if (eventname == "grabbable")
            {
                grabbable = true;
                protection = false;
            }
			if (eventname == "winchallenge")
			{
				oracle.room.game.GetArenaGameSession.exitManager.challengeCompletedA = true;
				oracle.room.game.GetArenaGameSession.exitManager.challengeCompletedB = true;
				ChangeGravity(0f);
				ChangePalettes(26, 25, 0f);
			}
        }

		/// <summary>
		/// Conversation whose script is chosen by id in AddEvents; its Update adds a frame-counted
		/// pause on top of the base event flow.
		/// </summary>
		public class BPConversation : Conversation
		{
			public BPOracleBehavior owner;
			private int age;
			internal int communicationPause;
			internal bool waitForStill;
            internal bool grabbable;

			public BPConversation(BPOracleBehavior owner, Conversation.ID id, HUD.DialogBox dialogBox) : base(owner, id, dialogBox)
			{
				this.owner = owner;
				AddEvents();
			}

			public override void Update()
			{
				this.age++;
				// While waiting, base Update is not called, so queued events stop. A pause of 4
				// holds for five frames: four countdown frames and one that clears the flag.
				if (this.waitForStill)
				{
					if (this.communicationPause > 0)
					{
						this.communicationPause--;
					}
					else
					{
						this.communicationPause = 0;
						this.waitForStill = false;
					}
				}
                else
                {
                    // When set, the owner's grabbing and protection are overridden on every frame
                    // that is not paused.
                    if (this.grabbable)
                    {
                        this.owner.grabbable = true;
                        this.owner.protection = false;
                    }
                    base.Update();
                }
			}

			public override void AddEvents()
			{
				//Intro
				if (id == Enums.ConversationID.Pebbles_Boss_Intro)
				{
                    // The static FirstConvo chooses the script: the long one on the first
                    // encounter and the short one afterwards. Both end by making the oracle
                    // grabbable.
                    if (BPOracleBehavior.FirstConvo)
                    {
						events.Add(new TextEvent(this, 0, ".  .  .", 0));
						events.Add(new TextEvent(this, 0, "Ready?", 0));
						events.Add(new SpecialEvent(this, 0, "grabbable"));
					}
					else
					{
						events.Add(new Conversation.TextEvent(this, 0, ".  .  .", 0));
						events.Add(new Conversation.TextEvent(this, 0, "Little ruffian, your lust for bloodshed has brought you to the ends of the earth in search of<LINE>something you'll never find. It not be a way out you seek but something closer to your kind.", 0));
						events.Add(new PauseAndWaitForStillEvent(this, 4));
						events.Add(new Conversation.TextEvent(this, 0, "I see that you've carried out your job as a citizen to much satisfaction.", 0));
						events.Add(new Conversation.TextEvent(this, 0, "Your display of devotation and commitment to my city has been impressive to say the least.<LINE>The scavenger population in the city has had a sharp drop since you paid them a visit.", 0));
						events.Add(new Conversation.TextEvent(this, 0, "As one of my own I can make an offer to you...", 0));
						events.Add(new PauseAndWaitForStillEvent(this, 4));
						events.Add(new Conversation.TextEvent(this, 0, "It has been brought to my attention that at some point in your journey you lost something that chains you here.<LINE>Amongst the deepest depths of my waste department lays one of your own kin.", 0));
						events.Add(new Conversation.TextEvent(this, 0, "In a cycle of birth and death nothing is truly laid to rest forever.", 0));
						events.Add(new Conversation.TextEvent(this, 0, "Our cycles may cross paths again at somepoint. I will give your kin the guidance to find its own way out. It will remember you and your warpath.", 0));
						events.Add(new Conversation.TextEvent(this, 0, "Your cycles will likely never meet again, you can at least get a rare chance at closure.", 0));
						events.Add(new Conversation.TextEvent(this, 0, "In return I ask two things of you...", 0));
						events.Add(new PauseAndWaitForStillEvent(this, 4));
						events.Add(new Conversation.TextEvent(this, 0, "You will tend to your city and my facility till your last breath.<LINE>The more time my equipment has the better chance there is of an escape for all of us.", 0));
						events.Add(new Conversation.TextEvent(this, 0, "Secondly, you will prove you are capable of disarming me, and thus able to survive my ever increasing state of decay as well as your own distructive nature.<LINE>Once you forfeit your citizenship and strike me you will need to fight for it back.", 0));
						events.Add(new Conversation.TextEvent(this, 0, "Also you'll need to come face to face with the primal beast that holds you to this world.<LINE>You cannot outrun it or escape it, you can only work around it.", 0));
						events.Add(new Conversation.TextEvent(this, 0, ".  .  .", 0));
						events.Add(new Conversation.TextEvent(this, 0, "In the end I guess none of this will really matter. At our most basic we were built to guide lesser beings like yourself.<LINE>We only get so many critters like our departed creators these days so might as well make them useful.", 0));
						events.Add(new Conversation.TextEvent(this, 0, "Make your decision now or forever wear your chains...", 0));
						events.Add(new SpecialEvent(this, 0, "grabbable"));
					}

				}
                else if(id == Enums.ConversationID.Pebbles_Boss_Outro)
                {
					events.Add(new Conversation.TextEvent(this, 0, "...impressive...", 0));
					events.Add(new Conversation.TextEvent(this, 0, "You have done very well ruffian.", 0));
					events.Add(new Conversation.TextEvent(this, 0, "It is now time for you to go home and excercise your duties as one of my own.", 0));
					events.Add(new Conversation.TextEvent(this, 0, "You look like you could use a rest, my access shaft has a resting spot towards the enterance.", 0));
					events.Add(new Conversation.TextEvent(this, 0, "Best of luck to you, I must now resume my work.", 0));
					events.Add(new Conversation.SpecialEvent(this, 0, "winchallenge"));
				}
                else if(id == Enums.ConversationID.Pebbles_Boss_Advice)
                {
					// Only a death in PhaseOneLasers has its own lines; every other phase gets the
					// default lines.
					switch (owner.phasePlayerDiedOn)
					{
						default:
							events.Add(new Conversation.TextEvent(this, 0, "Somehow my systems produced corrupted data when assessing your results.", 0));
							events.Add(new Conversation.TextEvent(this, 0, "That is definitely not supposed to happen.", 0));
							break;
						case Phase.PhaseOneLasers:
							events.Add(new Conversation.TextEvent(this, 0, "This one shouldn't be too hard for you considering how much you clashed with the Scavenger population.", 0));
							events.Add(new Conversation.TextEvent(this, 0, "Try to put that explosive stuff of yours to good use.", 0));
							break;
					}
				}
			}
		}


		/// <summary>
		/// Dialogue event that pauses a BPConversation; its owner must be a BPConversation.
		/// </summary>
		public class PauseAndWaitForStillEvent : DialogueEvent
		{
			public PauseAndWaitForStillEvent(Conversation owner, int initialWait)
				: base(owner, initialWait)
			{
				this.initialWait = initialWait;
			}

			public override void Activate()
			{
				// On activation, copies the wait into the conversation's pause counter and sets
				// waitForStill.
				base.Activate();
				(this.owner as BPConversation).communicationPause = this.initialWait;
				(this.owner as BPConversation).waitForStill = true;
			}
		}


		/// <summary>
		/// Shield sprite drawn in the HUD container at the oracle's first chunk, with its alpha set
		/// by Update from protection.
		/// </summary>
		public class OracleField : UpdatableAndDeletable, IDrawable
		{
			public OracleBehavior owner;
			public float alpha;
			public OracleField(OracleBehavior owner)
            {
				this.owner = owner;
            }

			public void AddToContainer(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, FContainer newContatiner)
			{
				rCam.ReturnFContainer("HUD").AddChild(sLeaser.sprites[0]);
			}

			public void ApplyPalette(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, RoomPalette palette)
			{
			}

			public void DrawSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos)
			{
                // Position and alpha refresh every frame; scale does not.
                Vector2 drawPos = owner.oracle.firstChunk.pos - camPos;
                sLeaser.sprites[0].x = drawPos.x;
                sLeaser.sprites[0].y = drawPos.y;
				sLeaser.sprites[0].alpha = alpha;
			}

			public void InitiateSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam)
			{
				sLeaser.sprites = new FSprite[1];
				sLeaser.sprites[0] = new FSprite("Futile_White", true);
				sLeaser.sprites[0].shader = rCam.room.game.rainWorld.Shaders["GravityDisruptor"];
				// The scale is fixed at sprite creation from shieldLevel as Lerp(8, 15,
				// shieldLevel/5), so level 5 gives 15, level 3 gives 12.2 and level 0 gives 8.
				// Other owners get 15.
				if (owner is BPOracleBehavior behavior) sLeaser.sprites[0].scale = Mathf.Lerp(8f, 15f, behavior.shieldLevel / 5f);
				else sLeaser.sprites[0].scale = 15;
				sLeaser.sprites[0].alpha = alpha;
				AddToContainer(sLeaser, rCam, null);
			}
		}

		/// <summary>
		/// Dev-tools overlay that shows health, grab state, phase, and current and target gravity
		/// next to the oracle.
		/// </summary>
		public class DebugDisplay : UpdatableAndDeletable, IDrawable
		{
			public DebugDisplay(BPOracleBehavior owner)
			{
				this.owner = owner;
				this.DEBUGLABELS = new DebugLabel[] { new DebugLabel(owner.oracle, new Vector2(40f, 50f)) };
			}

			public void AddToContainer(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, FContainer newContatiner)
			{
				rCam.ReturnFContainer("HUD").AddChild(sLeaser.sprites[0]);
				rCam.ReturnFContainer("HUD").AddChild(this.DEBUGLABELS[0].label);
			}

			public void ApplyPalette(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, RoomPalette palette)
			{
			}

			public override void Update(bool eu)
			{
				base.Update(eu);
				// The text is rebuilt on every update from the owner's live fields.
				this.DEBUGLABELS[0].label.text = "Five Pebbles\nHealth: " + this.owner.oracle.health + "\nGrabbable: " + this.owner.grabbable + "\nPhase: " + this.owner.phase + "\nGravity: " + owner.oracle.room.gravity + "\nTarget Gravity: " + this.owner.gravity;
			}

			public void DrawSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos)
			{
				foreach (DebugLabel debugLabel in this.DEBUGLABELS)
				{
					debugLabel.label.isVisible = true;
					// The label sits 40 px right of and 50 px above the oracle's first chunk, in
					// screen space.
					debugLabel.label.x = owner.oracle.firstChunk.pos.x + debugLabel.pos.x - camPos.x;
					debugLabel.label.y = owner.oracle.firstChunk.pos.y + debugLabel.pos.y - camPos.y;
				}
			}

			public void InitiateSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam)
			{
				sLeaser.sprites = new FSprite[1];
				sLeaser.sprites[0] = new FSprite("SmallSpear", true);
				this.AddToContainer(sLeaser, rCam, null);
			}

			private BPOracleBehavior owner;

			/// <summary>
			/// One label, positioned in DrawSprites and filled in Update.
			/// </summary>
			private DebugLabel[] DEBUGLABELS;
		}
	}
}
