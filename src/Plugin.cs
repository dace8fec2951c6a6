/*
 * Sets up the mod after the game initializes its mods: installs hooks, loads sprites, registers
 * conversation IDs and adds debugging aids. Those aids echo every Unity log line with its type,
 * clear the stored oracle-behavior reference when a game session starts or a game shuts down, and,
 * with DevConsole active, add two console commands that act on that behavior.
 */
using System;
using System.Security;
using System.Security.Permissions;
using BepInEx;
using ChallengeRequestsVol1.Scripts;
using DevConsole;
using DevConsole.Commands;
using RWCustom;
using UnityEngine;
using Debug = UnityEngine.Debug;
using HUD;
using ChallengeRequestsVol1;


[BepInPlugin("crqv1", "Shadow Challenges", "1.0.0")]
public class Plugin : BaseUnityPlugin
{
    /// <summary>
    /// Set only after every setup step succeeds, so later OnModsInit calls skip setup; a failed
    /// attempt leaves it false.
    /// </summary>
    private bool IsInit;
    private bool echoing;

    private void OnEnable()
    {
        On.RainWorld.OnModsInit += RainWorldOnOnModsInit;
    }

    // Add hooks
    private void RainWorldOnOnModsInit(On.RainWorld.orig_OnModsInit orig, RainWorld self)
    {
        // The original runs first, so the game's own mod initialization completes before this
        // setup.
        orig(self);

        try
        {
            if (IsInit) return;
            
            // Scripts and stuff
            ChallengeRequestsVol1.Scripts.Hooks.Apply();
            Debug.Log("crqv1 Hooks loaded");
            
            // Content
            AssetLoader.LoadAssets();
            
            // Enums init
            _ = Enums.ConversationID.Pebbles_Boss_Intro;
            
            Debug.Log("crqv1 Menu loaded");
            
            // Debugging
            On.RainWorldGame.ShutDownProcess += RainWorldGameOnShutDownProcess;
            On.GameSession.ctor += GameSessionOnctor;
            Application.logMessageReceived += EchoLog;

            foreach (ModManager.Mod mod in ModManager.ActiveMods)
            {
                // Commands are registered only when DevConsole is among the active mods, since
                // they are built with its API.
                if (mod.id == "slime-cubed.devconsole")
                {
                    RegisterDebugCommands();
                    break;
                }
            }

            IsInit = true;
        }
        catch (Exception ex)
        {
            Logger.LogError(ex);
            // The error is logged through the plugin logger, then rethrown so the caller still
            // sees the failure.
            throw;
        }
    }

    private void RegisterDebugCommands()
    {
        // bp_advance calls Violence with a null argument on the stored behavior; the command only
        // reports failure when no reference is stored or its target is gone.
        new CommandBuilder("bp_advance").Run(delegate (string[] args)
        {
            // 尝试获取行为引用
            if (BPOracleBehavior.BEHAVIORREF == null ||
                !BPOracleBehavior.BEHAVIORREF.TryGetTarget(out var behavior))
            {
                GameConsole.WriteLine("BPOracleBehavior not found!", Color.red);
                return;
            }

            GameConsole.WriteLine("Trying to advance phase!", Color.green);
            behavior.Violence(null);
        }).Register();
    
        new CommandBuilder("test_deadlywall").Run(delegate (string[] args)
        {
            if (BPOracleBehavior.BEHAVIORREF == null ||
                !BPOracleBehavior.BEHAVIORREF.TryGetTarget(out var behavior))
            {
                GameConsole.WriteLine("BPOracleBehavior not found!", Color.red);
                return;
            }

            GameConsole.WriteLine("Trying to spawn DeadlyWall!", Color.green);
            // The wall is placed at x 1200, with y within 350 of the behavior's midpoint. Both
            // Lerp values follow activeTimer and clamp at 2300; at 1150, for example, the integer
            // is 90 and the fraction is 0.5.
            behavior.oracle.room.AddObject(new DeadlyWall(
                behavior, new Vector2(-25f, -900f), new Vector2(25f, 900f),
                new Vector2(1200f, behavior.midPoint.y - 350f + UnityEngine.Random.value * 700f), (int)Mathf.Lerp(120f, 60f, behavior.activeTimer / 2300f),
                Mathf.Lerp(0f, 1f, behavior.activeTimer / 2300f), DeadlyWall.NextIndex(), behavior.activeTimer));
        }).Register();
        Logger.LogMessage("DevConsole found and commands registered.");
    }

// Debug MES
    private void EchoLog(string condition, string stackTrace, LogType type)
    {
        // Every Unity log message is echoed back through Debug.Log with its type prefixed; the
        // echo itself is not echoed again.
        if (echoing) return;
        echoing = true;
        try { Debug.Log($"[{type}] {condition}"); }
        finally { echoing = false; }
    }

    // Reset Memory
    private void RainWorldGameOnShutDownProcess(On.RainWorldGame.orig_ShutDownProcess orig, RainWorldGame self)
    {
        orig(self);
        ClearMemory();
    }

    private void GameSessionOnctor(On.GameSession.orig_ctor orig, GameSession self, RainWorldGame game)
    {
        orig(self, game);
        ClearMemory();
    }

    private void ClearMemory()
    {
        // Cleared on shutdown and on each new session, so the console commands cannot reach a
        // behavior from an earlier game.
        BPOracleBehavior.BEHAVIORREF = null;
    }
}
