/*
 * Installs MonoMod On and IL hooks that turn the "bp_ai" arena into an iterator fight and give
 * shadow cats their rules. In a Challenge arena session that room gets a hand-built Oracle driven
 * by BPOracleBehavior. Its spears become LaserSpear, and the graphics patches below bend the
 * vanilla iterator code around that behaviour. Players can grab the iterator and maul it through a
 * check patched into Player.GrabUpdate, which hands control to PlayerMaulIterator and
 * IteratorMaulingUpdate. Shadow cats are found through ShadowCat.GLOBALSHADOWCATS and are drawn
 * with a hologram tint whose phase comes from the shared counter. Apply must run once before any
 * of this takes effect.
 */
using MonoMod.Cil;
using MonoMod.RuntimeDetour;
using static ChallengeRequestsVol1.Enums;
using System.Linq;
using System.Reflection;
using Mono.Cecil.Cil;
using UnityEngine;
using System.Collections.Generic;
using System;
using On;

namespace ChallengeRequestsVol1.Scripts
{
    /// <summary>
    /// Holds only static members: Apply registers the handlers, and the other methods are called
    /// from those handlers.
    /// </summary>
    class Hooks
    {
        /// <summary>
        /// Phase input for both SlugColor overloads, which use Sin(counter / 20f), so one full
        /// colour swing spans about 125.7 units of counter; this file only reads it.
        /// </summary>
        public static float counter = 0;
        /// <summary>
        /// Key "4" state from the previous RawUpdate, so the debug viewer toggles once per press
        /// instead of on every frame the key is held.
        /// </summary>
        public static bool fourdown = false;
        /// <summary>
        /// Each call adds one more copy of every handler, because each hook is attached with +=.
        /// </summary>
        public static void Apply()
        {
            //Add Iterator to Arenas
            On.ArenaGameSession.SpawnPlayers += (orig, self, room, suggestedDens) =>
            {
                // The vanilla spawn runs first so that Players is filled before a shadow spawner
                // is attached to each player.
                orig(self, room, suggestedDens);
                // The comparison ignores case, so "BP_AI" matches too.
                if (self.room.abstractRoom.name.Equals("bp_ai", StringComparison.OrdinalIgnoreCase))
                {
                    if (self.GameTypeSetup.gameType == MoreSlugcats.MoreSlugcatsEnums.GameTypeID.Challenge)
                    {
                        // Creating the Oracle goes through the Oracle constructor hook below,
                        // which builds the custom body for this room and game type. The abstract
                        // object sits at tile (15, 15) of the spawn room.
                        Oracle oracle = new Oracle(new AbstractPhysicalObject(self.game.world, AbstractPhysicalObject.AbstractObjectType.Oracle, null, new WorldCoordinate(room.abstractRoom.index, 15, 15, -1), self.game.GetNewID()), room);
                        oracle.ID = Oracle.OracleID.SS;
                        room.AddObject(oracle);
                    }
                }
                // GetEffect returns null when the room settings lack the effect, so the spawners
                // are added only in rooms that list SpawnShadowCats.
                if (self.room.roomSettings.GetEffect(Enums.RoomEffect.SpawnShadowCats) != null)
                {

                    foreach (AbstractCreature absplayer in self.Players)
                    {
                        // Adds one spawner for every abstract player in the session.
                        room.AddObject(new ShadowCat.ShadowCatSpawner(absplayer, 3, 40, 200));
                    }
                }
            };

            // For the Challenge "bp_ai" case orig is never called, so every field the object needs
            // is assigned here by hand; every other room or game type falls through to the vanilla
            // constructor.
            On.Oracle.ctor += (orig, self, abstractPhysicalObject, room) =>
            {
                if (room.abstractRoom.name.Equals("bp_ai", StringComparison.OrdinalIgnoreCase))
                {
                    // IsArenaSession is tested first, so GetArenaGameSession is read only during
                    // an arena session.
                    if (room.game.IsArenaSession && room.game.GetArenaGameSession.GameTypeSetup.gameType == MoreSlugcats.MoreSlugcatsEnums.GameTypeID.Challenge)
                    {
                        #region past moon
                        // The abstract object and this Oracle are linked in both directions, so
                        // each can reach the other.
                        self.abstractPhysicalObject = abstractPhysicalObject;
                        if (abstractPhysicalObject != null)
                        {
                            abstractPhysicalObject.realizedObject = self;
                        }
                        // An empty list rather than null, so code that adds or walks grasps on
                        // this object has a list to use.
                        self.grabbedBy = new List<Creature.Grasp>();
                        self.collisionRange = 50f;
                        self.room = room;
                        self.bodyChunks = new BodyChunk[2];
                        self.ID = Oracle.OracleID.SS;
                        for (int i = 0; i < self.bodyChunks.Length; i++)
                        {
                            // Both chunks start at the same point, (350, 350); the single
                            // connection of length 9 pushes them apart.
                            self.bodyChunks[i] = new BodyChunk(self, i, new Vector2(350f, 350f), 6f, 0.5f);
                        }
                        self.bodyChunkConnections = new PhysicalObject.BodyChunkConnection[1];
                        self.bodyChunkConnections[0] = new PhysicalObject.BodyChunkConnection(self.bodyChunks[0], self.bodyChunks[1], 9f, PhysicalObject.BodyChunkConnection.Type.Normal, 1f, 0.5f);
                        self.mySwarmers = new List<OracleSwarmer>();
                        self.airFriction = 0.99f;
                        // Gravity is zero for the body and, further down, for the whole room, so
                        // the iterator floats.
                        self.gravity = 0f;
                        self.bounce = 0.1f;
                        self.surfaceFriction = 0.17f;
                        self.collisionLayer = 1;
                        self.waterFriction = 0.92f;
                        self.buoyancy = 0.95f;
                        // Other hooks in this file recognise the custom iterator by testing for
                        // BPOracleBehavior.
                        self.oracleBehavior = new BPOracleBehavior(self);
                        self.marbles = new List<PebblesPearl>();
                        room.gravity = 0f;
                        self.arm = new Oracle.OracleArm(self);
                        #endregion
                    }
                    else
                    {
                        orig(self, abstractPhysicalObject, room);
                    }
                }
                else
                {
                    orig(self, abstractPhysicalObject, room);
                }
            };

            //Iterator Grabability
            On.Player.Grabability += (orig, self, obj) =>
            {
                // Shadow cats can never grab anything. This is checked before the iterator case,
                // so it wins over it.
                if (GetShadowCatCreature(self) != null)
                {
                    return Player.ObjectGrabability.CantGrab;
                }

                // The iterator needs two hands only while its behaviour sets grabbable; otherwise
                // the vanilla rules decide.
                if (obj is Oracle oracle && oracle.oracleBehavior is BPOracleBehavior behavior)
                {
                    if (behavior.grabbable)
                    {
                        return Player.ObjectGrabability.TwoHands;
                    }
                }
                return orig(self, obj);
            };
            On.Player.ClassMechanicsArtificer += (orig, self) =>
            {
                // Shadow cats skip the Artificer class mechanics entirely; normal players run them
                // as usual.
                if (GetShadowCatCreature(self) == null)
                {
                    orig(self);
                }
            };
            On.Player.ClassMechanicsSpearmaster += (orig, self) =>
            {
                // The same exclusion applies to the Spearmaster mechanics.
                if (GetShadowCatCreature(self) == null)
                {
                    orig(self);
                }
            };
            On.Player.Collide += (orig, self, otherObject, myChunk, otherChunk) =>
            {
                // After the vanilla collision, a living shadow cat that touches its own owner
                // kills the owner and removes itself. The flash and shockwave appear at the
                // owner's chunk that was touched.
                orig(self, otherObject, myChunk, otherChunk);
                ShadowCat shadowCreature = GetShadowCatCreature(self);
                if (shadowCreature != null && otherObject is Player owner && shadowCreature.owner == owner && shadowCreature.creature != null && !shadowCreature.creature.dead)
                {
                    self.room.AddObject(new ShockWave(otherObject.bodyChunks[otherChunk].pos, 100f, 0.07f, 9, false));
                    self.room.AddObject(new ZapCoil.ZapFlash(otherObject.bodyChunks[otherChunk].pos, UnityEngine.Mathf.InverseLerp(-0.05f, 15f, 7f)));
                    self.room.PlaySound(SoundID.Zapper_Zap, 0f, 1f, 1f);
                    owner.Die();
                    shadowCreature.Destroy();
                }
            };
            On.RoomCamera.SpriteLeaser.Update += (orig, self, timeStacker, rCam, camPos) =>
            {
                // The vanilla draw runs first, so the colours and shaders set below replace what
                // it just wrote.
                orig(self, timeStacker, rCam, camPos);

                if (self.drawableObject is PlayerGraphics pgraphics)
                {
                    ShadowCat shadowcat = GetShadowCatCreature(pgraphics.player);
                    if (shadowcat != null && shadowcat.creature != null)
                    {
                        Color color = SlugColor(shadowcat, rCam);

                        // By the end of the loop all sprites use the Hologram shader and all
                        // except index 9 have the tint; index 11 ends 30% lighter, toward white.
                        // Indices 8 to 11 are written directly, so the sprite array must hold at
                        // least 12 entries.
                        for (int i = 0; i < self.sprites.Length; i++)
                        {
                            if (i != 9)
                            {
                                self.sprites[i].color = color;
                            }

                            self.sprites[11].color = UnityEngine.Color.Lerp(color, UnityEngine.Color.white, 0.3f);
                            self.sprites[10].color = color;

                            if (i != 8)
                            {

                                self.sprites[i].shader = rCam.game.rainWorld.Shaders["Hologram"];

                            }
                            self.sprites[8].shader = rCam.game.rainWorld.Shaders["Hologram"];
                        }
                        // trailStep rises on every draw update, but it is reset only once the
                        // shadow cat has a room. After time without a room, the first update
                        // inside one emits a trail at once.
                        shadowcat.trailStep++;
                        if (shadowcat.room != null)
                        {

                            if (shadowcat.trailStep >= 10)
                            {
                                // The trail receives its own array of the current sprites,
                                // separate from self.sprites.
                                FSprite[] sprites = new FSprite[self.sprites.Length];
                                self.sprites.CopyTo(sprites, 0);

                                shadowcat.room.AddObject(new NewGraphicsTrail(sprites, 20, shadowcat));
                                shadowcat.trailStep = 0;
                            }
                        }
                    }
                }
            };
            On.RainWorldGame.RawUpdate += (orig, self, eu) =>
            {
                orig(self, eu);
                // Acts only on the frame "4" goes from up to down while dev tools are active.
                if (self.devToolsActive && Input.GetKey("4") && !fourdown)
                {
                    
                    if (self.FirstRealizedPlayer != null && self.FirstRealizedPlayer.room != null)
                    {
                        Room room = self.FirstRealizedPlayer.room;
                        var shaderviewers = room.drawableObjects.OfType<DebugShaderViewer>();
                        // Works as a toggle: if viewers exist, every one is destroyed and removed;
                        // if none exist, a single one is added.
                        if (shaderviewers.Any())
                        {
                            // Walks backwards so that removing an entry does not skip the entry
                            // after it.
                            for (int i = room.drawableObjects.Count - 1; i >= 0; i--)
                            {
                                if (room.drawableObjects[i] is DebugShaderViewer viewer)
                                {
                                    viewer.Destroy();
                                    room.RemoveObject(viewer);
                                }
                            }
                        }
                        else
                        {
                            room.AddObject(new DebugShaderViewer());
                        }

                    }
                }
                // Recorded on every frame, even with dev tools off, so the edge test stays
                // correct.
                fourdown = Input.GetKey("4");
            };

            On.AbstractPhysicalObject.Realize += (orig, self) =>
            {
                // An object that is already realized is left alone, and the vanilla realize is not
                // called.
                if (self.realizedObject != null) return;
                // Unlike the oracle, this spear swap applies in "bp_ai" under any game mode.
                if (self.type == AbstractPhysicalObject.AbstractObjectType.Spear && self.Room.name.Equals("bp_ai", StringComparison.OrdinalIgnoreCase))
                {
                    self.realizedObject = new LaserSpear(self, self.world);
                }
                else
                {
                    orig(self);
                }
            };



            // Inserts a check right after the SlugcatCanMaul false branch. If the player holds an
            // oracle, the custom maul runs, and when it takes the tick the jump to the method's last
            // label skips the vanilla maul. The match throws if the vanilla pattern is absent.
            IL.Player.GrabUpdate += il =>
            {
                ILCursor c = new ILCursor(il);
                // The method's last label is the target used to skip the rest of GrabUpdate when
                // the delegate returns true.
                ILLabel ret = il.Labels.LastOrDefault();
                ILLabel firstreturn = null;
                c.GotoNext(MoveType.After,
                    x => x.MatchLdarg(0),
                    x => x.MatchLdfld(typeof(Player).GetField("SlugCatClass")),
                    x => x.MatchCall(typeof(SlugcatStats).GetMethod("SlugcatCanMaul")),
                    x => x.MatchBrfalse(out firstreturn)
                    );
                // Moves past the labels at the insert point, so branches that targeted the old
                // next instruction now land on the new check.
                c.MoveAfterLabels();
                // Pushes the player and the eu argument for the delegate; the bool it returns is
                // consumed by the branch emitted after it.
                c.Emit(OpCodes.Ldarg_0);
                c.Emit(OpCodes.Ldarg_1);
                c.EmitDelegate<Func<Player, bool, bool>>((Player player, bool eu) =>
                {
                    // The flag is set if any non-null grasp holds an Oracle; null grasps are
                    // skipped.
                    bool isgrabbingiterator = false;
                    // The maul path runs for any grabbed Oracle, not only the boss; when
                    // PlayerMaulIterator declines, the vanilla grab update goes on.
                    foreach (var grasp in player.grasps)
                    {
                        if (grasp == null)
                        {
                            continue;
                        }
                        if (grasp.grabbed is Oracle)
                        {
                            isgrabbingiterator = true;
                        }
                    }
                    if (isgrabbingiterator)
                    {
                        return PlayerMaulIterator(player, eu);
                    }
                    else
                    {
                        return false;
                    }
                });
                c.Emit(OpCodes.Brtrue, ret);
                // Writes the patched method body to the Unity log.
                UnityEngine.Debug.Log(il);
            };

            #region iteratorgraphics
            // Each TryGotoNext that finds no match leaves its part of the method unpatched. The
            // second search starts where the first left the cursor.
            IL.OracleGraphics.DrawSprites += (il) =>
            {
                ILCursor c = new ILCursor(il);
                ILLabel brla = null;
                ILLabel brlb = null;
                if (c.TryGotoNext(MoveType.Before,
                    x => x.MatchLdarg(0),
                    x => x.MatchCall(typeof(OracleGraphics).GetMethod("get_IsPebbles")),
                    x => x.MatchBrtrue(out _),
                    x => x.MatchLdarg(0),
                    x => x.MatchCall(typeof(OracleGraphics).GetMethod("get_IsPastMoon")),
                    x => x.MatchBrtrue(out _),
                    x => x.MatchLdarg(0),
                    x => x.MatchCall(typeof(OracleGraphics).GetMethod("get_IsSaintPebbles")),
                    x => x.MatchBrfalse(out brla)
                    ))
                {
                    // Runs before the IsPebbles / IsPastMoon / IsSaintPebbles chain. For a
                    // BPOracleBehavior the delegate returns false and the code jumps to brla, the
                    // target the chain uses when none of the three are true. Any other behaviour
                    // goes on into the vanilla chain.
                    c.MoveAfterLabels();
                    c.Emit(OpCodes.Ldarg_0);
                    c.EmitDelegate<Func<OracleGraphics, bool>>((graphics) =>
                    {
                        if (graphics.oracle.oracleBehavior is BPOracleBehavior)
                        {
                            return false;
                        }
                        else
                        {
                            return true;
                        }
                    });
                    c.Emit(OpCodes.Brfalse, brla);
                }
                if (c.TryGotoNext(MoveType.After,
                    x => x.MatchCallvirt(typeof(FNode).GetMethod("set_scaleY", new Type[] { typeof(float) })),
                    x => x.MatchLdarg(0),
                    x => x.MatchCall(typeof(OracleGraphics).GetMethod("get_IsPastMoon")),
                    x => x.MatchBrfalse(out brlb)))
                {
                    // The cursor is now past the IsPastMoon test, so this runs only when it is
                    // true. Past-moon drawing continues only for SSOracleBehavior; any other
                    // behaviour jumps to brlb, the path vanilla takes when IsPastMoon is false.
                    c.MoveAfterLabels();
                    c.Emit(OpCodes.Ldarg_0);
                    c.EmitDelegate<Func<OracleGraphics, bool>>((graphics) =>
                    {
                        if (graphics.oracle.oracleBehavior is SSOracleBehavior)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    });
                    c.Emit(OpCodes.Brfalse, brlb);
                }

            };
            IL.OracleGraphics.Update += (il) =>
            {
                ILCursor c = new ILCursor(il);
                ILLabel res = null;
                if (c.TryGotoNext(MoveType.Before,
                    x => x.MatchLdarg(0),
                    x => x.MatchCall(typeof(OracleGraphics).GetMethod("get_oracle")),
                    x => x.MatchLdfld(typeof(Oracle).GetField("oracleBehavior")),
                    x => x.MatchLdfld(typeof(OracleBehavior).GetField("player")),
                    x => x.MatchBrfalse(out _),
                    x => x.MatchLdloc(1),
                    x => x.MatchBrtrue(out _)
                    ))
                {
                    // Runs before the vanilla player check, with local 1 read as the hand index.
                    // For a BPOracleBehavior it adds three times the behaviour's direction to that
                    // hand's velocity; for example, a direction of (1, 0) adds (3, 0) per update.
                    // The Action leaves nothing on the stack, so the vanilla code continues
                    // unchanged.
                    c.MoveAfterLabels();
                    c.Emit(OpCodes.Ldarg_0);
                    c.Emit(OpCodes.Ldloc_1);
                    c.EmitDelegate<Action<OracleGraphics, int>>((graphics, i) =>
                    {
                        if (i == 0 && graphics.hands[0] != null && graphics.oracle.oracleBehavior is BPOracleBehavior behavior)
                        {
                            Vector2? direction = behavior.RightHandDirection();
                            if (direction != null)
                            {
                                graphics.hands[0].vel += direction.Value * 3f;
                            }
                        }
                        if (i == 1 && graphics.hands[1] != null && graphics.oracle.oracleBehavior is BPOracleBehavior behavior2)
                        {
                            Vector2? direction2 = behavior2.LeftHandDirection();
                            if (direction2 != null)
                            {
                                graphics.hands[1].vel += direction2.Value * 3f;
                            }
                        }
                    });
                }
                if (c.TryGotoNext(MoveType.Before,
                    x => x.MatchBr(out res),
                    x => x.MatchLdarg(0),
                    x => x.MatchLdfld(typeof(OracleGraphics).GetField("lightsource")),
                    x => x.MatchLdarg(0),
                    x => x.MatchCall(typeof(OracleGraphics).GetMethod("get_oracle")),
                    x => x.MatchLdfld(typeof(Oracle).GetField("oracleBehavior")),
                    x => x.MatchIsinst(typeof(SSOracleBehavior)),
                    x => x.MatchLdfld(typeof(SSOracleBehavior).GetField("working"))))
                {
                    // Steps past the ldarg.0 that follows the branch to res and uses that
                    // OracleGraphics as the delegate argument. A BPOracleBehavior jumps to res and
                    // skips the lightsource code. There, isinst SSOracleBehavior would give null
                    // for it before working is read. Other behaviours get ldarg.0 pushed again, so
                    // the original ldfld still finds its object.
                    c.MoveAfterLabels();
                    c.GotoNext(MoveType.After,
                    x => x.MatchLdarg(0));
                    c.EmitDelegate<Func<OracleGraphics, bool>>((graphics) =>
                    {
                        if (graphics.oracle.oracleBehavior is BPOracleBehavior)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    });
                    c.Emit(OpCodes.Brtrue_S, res);
                    c.Emit(OpCodes.Ldarg_0);
                }
                if (c.TryGotoPrev(MoveType.Before,
                    x => x.MatchCall(typeof(OracleGraphics).GetMethod("get_IsRottedPebbles")),
                    x => x.MatchBrfalse(out _)
                    ))
                {
                }
            };
            #endregion
        }
        /// <summary>
        /// Returns null both for a null player and for a player outside any room, so such players
        /// are treated as normal players rather than shadow cats.
        /// </summary>
        public static ShadowCat GetShadowCatCreature(Player self)
        {
            if (self == null || self.room == null)
            {
                return null;
            }
            ShadowCat shadowCat;
            // The lookup is keyed by the Player instance itself.
            if (ShadowCat.GLOBALSHADOWCATS.TryGetValue(self, out shadowCat))
            {
                return shadowCat;
            }
            return null;
        }
        /// <summary>
        /// Returns true when it handles this tick, which makes the patched GrabUpdate skip the
        /// vanilla maul. Any exception is logged and gives false, so the vanilla update runs
        /// instead.
        /// </summary>
        public static bool PlayerMaulIterator(Player player, bool eu)
        {
            try
            {
                int grasp = 0;
                // Uses hand 0 unless hand 0 lacks an Oracle and hand 1 holds one.
                if ((player.grasps[0] == null || !(player.grasps[0].grabbed is Oracle)) && player.grasps[1] != null && player.grasps[1].grabbed is Oracle)
                {
                    grasp = 1;
                }
                // Needs pickup held plus an Oracle in that hand. A running maul, with maulTimer
                // above 0, continues even if CanMaulIterator would now refuse.
                if (player.input[0].pckp && player.grasps[grasp] != null && player.grasps[grasp].grabbed is Oracle && (CanMaulIterator(player, player.grasps[grasp].grabbed as Oracle) || player.maulTimer > 0))
                {
                    player.maulTimer++;
                    IteratorMaulingUpdate(player, grasp);
                    if (player.spearOnBack != null)
                    {
                        player.spearOnBack.increment = false;
                        player.spearOnBack.interactionLocked = true;
                    }
                    if (player.slugOnBack != null)
                    {
                        player.slugOnBack.increment = false;
                        player.slugOnBack.interactionLocked = true;
                    }
                    
                    // Strikes land when the timer reaches a multiple of 40. Counting from 0, the
                    // 40th held tick hits; the timer then resets to 0, so every later strike needs
                    // another 40 ticks.
                    if (player.grasps[grasp] != null && player.maulTimer % 40 == 0)
                    {
                        player.room.PlaySound(SoundID.Coral_Circuit_Jump_Explosion, player.mainBodyChunk);
                        player.room.PlaySound(SoundID.Drop_Bug_Grab_Creature, player.mainBodyChunk, false, 1f, 0.76f);
                        player.room.PlaySound(SoundID.Bomb_Explode, player.mainBodyChunk);
                        Oracle oracle = player.grasps[grasp].grabbed as Oracle;
                        if (oracle.oracleBehavior is BPOracleBehavior behavior)
                        {
                            
                            behavior.Violence(null);
                            oracle.stun = 5;
                            oracle.room.AddObject(new Explosion.ExplosionLight(oracle.firstChunk.pos, 300f, 1f, 4, Color.white));
                            oracle.room.AddObject(new ShockWave(oracle.firstChunk.pos, 380f, 0.75f, 12, false));
                            // The bound is drawn again on every check, so the loop always makes at
                            // least 8 sparks and at most 11.
                            for (int i = 0; i < UnityEngine.Random.Range(8, 12); i++)
                            {
                                Vector2 sparkDir = RWCustom.Custom.RNV();
                                oracle.room.AddObject(new Spark(UnityEngine.Vector2.Lerp(oracle.bodyChunks[0].pos, oracle.bodyChunks[1].pos, UnityEngine.Random.value), sparkDir * 6f * UnityEngine.Random.value, UnityEngine.Color.Lerp(RWCustom.Custom.Vec3ToColor(new UnityEngine.Vector3(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value)), Color.white, 0.7f), null, UnityEngine.Random.Range(2, 8), UnityEngine.Random.Range(5, 13)));
                            }
                        }
                        // After a strike the timer and queued pickup are cleared and the iterator
                        // is thrown and released. AllGraspsLetGoOfThisObject then frees it from
                        // every other grasp as well.
                        player.maulTimer = 0;
                        player.wantToPickUp = 0;
                        if (player.grasps[grasp] != null)
                        {
                            player.TossObject(grasp, eu);
                            player.ReleaseGrasp(grasp);
                        }
                        oracle.AllGraspsLetGoOfThisObject(true);
                        player.standing = true;

                    }
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                UnityEngine.Debug.Log("ERROR WHILE TRYING TO MAUL ITERATOR");
                UnityEngine.Debug.LogError(e.Message);
                return false;
            }
        }
        /// <summary>
        /// Builds the shadow cat tint from the owner's default colour. The hue shifts by 0.1 and
        /// wraps, then swings toward hue + 0.05; that result is blended 35 to 45% over a dark base
        /// that is the palette black pushed 13% toward (1, 0, 1). Example: hue 0.95 becomes 0.05
        /// and swings toward 0.1. Mathf.Lerp clamps t, so during the negative half of the sine the
        /// colour stays at the lower end.
        /// </summary>
        public static Color SlugColor(ShadowCat shadowcat, RoomCamera rCam)
        {
            Color color = PlayerGraphics.DefaultSlugcatColor(shadowcat.owner.SlugCatClass);
            float h, s, v;
            Color.RGBToHSV(color, out h, out s, out v);
            float hue = (h + 0.1f) % 1f;
            color = Color.HSVToRGB(Mathf.Lerp(hue, ((hue + 0.05f) % 1f), Mathf.Sin(counter / 20f)), s, v);
            return Color.Lerp(Color.Lerp(rCam.currentPalette.blackColor, new Color(1f, 0f, 1f), 0.13f), color, Mathf.Lerp(0.35f, 0.45f, Mathf.Sin(counter / 20f)));
        }
        /// <summary>
        /// Same formula, but the palette comes from the game's first camera, so owner.room must be
        /// set.
        /// </summary>
        public static Color SlugColor(Player owner)
        {          
            Color color = PlayerGraphics.DefaultSlugcatColor(owner.SlugCatClass);
            float h, s, v;
            Color.RGBToHSV(color, out h, out s, out v);
            float hue = (h + 0.1f) % 1f;
            color = Color.HSVToRGB(Mathf.Lerp(hue, ((hue + 0.05f) % 1f), Mathf.Sin(counter / 20f)), s, v);
            return Color.Lerp(Color.Lerp(owner.room.game.cameras[0].currentPalette.blackColor, new Color(1f, 0f, 1f), 0.13f), color, Mathf.Lerp(0.35f, 0.45f, Mathf.Sin(counter / 20f)));

        }


        /// <summary>
        /// Requires both the custom iterator behaviour and a slugcat class that SlugcatStats allows
        /// to maul.
        /// </summary>
        public static bool CanMaulIterator(Player player, Oracle oracle)
        {
            return (oracle.oracleBehavior is BPOracleBehavior && SlugcatStats.SlugcatCanMaul(player.SlugCatClass));
        }
        /// <summary>
        /// Adds the physical and visual effects of a running maul. Nothing happens until maulTimer
        /// passes 15, and an empty or non-Oracle grasp returns at once.
        /// </summary>
        public static void IteratorMaulingUpdate(Player player, int graspIndex)
        {
            if (player.grasps[graspIndex] == null || !(player.grasps[graspIndex].grabbed is Oracle))
            {
                return;
            }
            if (player.maulTimer > 15)
            {
                player.standing = false;
                player.Blink(5);
                // The body jolts by 3 units on every third tick.
                if (player.maulTimer % 3 == 0)
                {
                    Vector2 shake = RWCustom.Custom.RNV() * 3f;
                    player.mainBodyChunk.pos += shake;
                    player.mainBodyChunk.vel += shake;
                }
                // The mass-weighted centre of the grabbed chunk and every chunk joined to it. The
                // player is pulled toward it and its rear chunk pushed away.
                Vector2 centerOfMass = player.grasps[graspIndex].grabbedChunk.pos * player.grasps[graspIndex].grabbedChunk.mass;
                // Example: a 0.5-mass chunk at (0, 0) joined to a 0.5-mass chunk at (9, 0) gives
                // (4.5, 0), as in the iterator body built above.
                float totalMass = player.grasps[graspIndex].grabbedChunk.mass;
                for (int j = 0; j < player.grasps[graspIndex].grabbed.bodyChunkConnections.Length; j++)
                {
                    if (player.grasps[graspIndex].grabbed.bodyChunkConnections[j].chunk1 == player.grasps[graspIndex].grabbedChunk)
                    {
                        centerOfMass += player.grasps[graspIndex].grabbed.bodyChunkConnections[j].chunk2.pos * player.grasps[graspIndex].grabbed.bodyChunkConnections[j].chunk2.mass;
                        totalMass += player.grasps[graspIndex].grabbed.bodyChunkConnections[j].chunk2.mass;
                    }
                    else if (player.grasps[graspIndex].grabbed.bodyChunkConnections[j].chunk2 == player.grasps[graspIndex].grabbedChunk)
                    {
                        centerOfMass += player.grasps[graspIndex].grabbed.bodyChunkConnections[j].chunk1.pos * player.grasps[graspIndex].grabbed.bodyChunkConnections[j].chunk1.mass;
                        totalMass += player.grasps[graspIndex].grabbed.bodyChunkConnections[j].chunk1.mass;
                    }
                }
                centerOfMass /= totalMass;
                // The main chunk gets 0.5 toward the centre and body chunk 1 gets 0.6 away from
                // it, both measured from the main chunk's position.
                player.mainBodyChunk.vel += RWCustom.Custom.DirVec(player.mainBodyChunk.pos, centerOfMass) * 0.5f;
                player.bodyChunks[1].vel -= RWCustom.Custom.DirVec(player.mainBodyChunk.pos, centerOfMass) * 0.6f;

                if (player.graphicsModule != null)
                {
                    // Keeps the head inside the grabbed chunk's radius. The factor (rad −
                    // distance) is negative when the head is outside, so it pulls the head back
                    // in; with rad 6 and distance 10 that is 4 units toward the chunk. While the
                    // head is inside, it jitters by 4 whenever maulTimer % 5 is 3.
                    if (!RWCustom.Custom.DistLess(player.grasps[graspIndex].grabbedChunk.pos, (player.graphicsModule as PlayerGraphics).head.pos, player.grasps[graspIndex].grabbedChunk.rad))
                    {
                        (player.graphicsModule as PlayerGraphics).head.vel += RWCustom.Custom.DirVec(player.grasps[graspIndex].grabbedChunk.pos, (player.graphicsModule as PlayerGraphics).head.pos) * (player.grasps[graspIndex].grabbedChunk.rad - Vector2.Distance(player.grasps[graspIndex].grabbedChunk.pos, (player.graphicsModule as PlayerGraphics).head.pos));
                    }
                    else if (player.maulTimer % 5 == 3)
                    {
                        (player.graphicsModule as PlayerGraphics).head.vel += RWCustom.Custom.RNV() * 4f;
                    }
                    // maulTimer is already above 15 here, so the first test always passes; this
                    // runs on ticks where maulTimer % 8 is 3. The push on the grabbed chunk is
                    // scaled by 1 / mass, giving 1.8 for a 0.5-mass chunk.
                    if (player.maulTimer > 10 && player.maulTimer % 8 == 3)
                    {
                        player.mainBodyChunk.pos += RWCustom.Custom.DegToVec(UnityEngine.Mathf.Lerp(-90f, 90f, UnityEngine.Random.value)) * 4f;
                        player.grasps[graspIndex].grabbedChunk.vel += RWCustom.Custom.DirVec(centerOfMass, player.mainBodyChunk.pos) * 0.9f / player.grasps[graspIndex].grabbedChunk.mass;
                        // Random.Range(0, 3) gives 0 to 2 and the loop counts down to 0 inclusive,
                        // so 1 to 3 drips appear.
                        for (int l = UnityEngine.Random.Range(0, 3); l >= 0; l--)
                        {
                            player.room.AddObject(new WaterDrip(UnityEngine.Vector2.Lerp(player.grasps[graspIndex].grabbedChunk.pos, player.mainBodyChunk.pos, UnityEngine.Random.value) + player.grasps[graspIndex].grabbedChunk.rad * RWCustom.Custom.RNV() * UnityEngine.Random.value, RWCustom.Custom.RNV() * 6f * UnityEngine.Random.value + RWCustom.Custom.DirVec(centerOfMass, (player.mainBodyChunk.pos + (player.graphicsModule as PlayerGraphics).head.pos) / 2f) * 7f * UnityEngine.Random.value + RWCustom.Custom.DegToVec(UnityEngine.Mathf.Lerp(-90f, 90f, UnityEngine.Random.value)) * UnityEngine.Random.value * player.EffectiveRoomGravity * 7f, false));
                        }
                    }

                }
            }
        }
    }
}
