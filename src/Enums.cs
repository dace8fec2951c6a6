/*
 * Declares the mod's extensible enum values for an oracle, three conversations, a room effect and
 * a smoke type; each value is registered by name when its nested class is first touched.
 */
using RWCustom;
using System;


namespace ChallengeRequestsVol1;


internal class Enums
{
    public static class OracleID
    {
        public static Oracle.OracleID BP = new("BP", true);
    }
    public static class ConversationID
    {
        /// <summary>
        /// Each nested class has its own static initializer, so reading one of these fields
        /// registers only these three IDs.
        /// </summary>
        public static Conversation.ID Pebbles_Boss_Intro = new Conversation.ID("Pebbles_Boss_Intro", true);
        public static Conversation.ID Pebbles_Boss_Advice = new Conversation.ID("Pebbles_Boss_Advice", true);
        public static Conversation.ID Pebbles_Boss_Outro = new Conversation.ID("Pebbles_Boss_Outro", true);
    }
    public static class RoomEffect
    {
        public static RoomSettings.RoomEffect.Type SpawnShadowCats = new ("SpawnShadowCats", true);
    }
    public static class SmokeType
    {
        public static Smoke.SmokeSystem.SmokeType ShadowSmoke = new Smoke.SmokeSystem.SmokeType(nameof(ShadowSmoke), true);
    }
}
