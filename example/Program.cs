using Steamworks;
using System;
using System.Collections.Generic;
using System.Reflection;
using Tracking;
using Tracking.Steam;

namespace Example
{
    /// <summary>
    /// Does Unity's part for SteamTrackingHandler: starts it with Steam up, raises a few of the
    /// game's events, destroys it and prints what Steam has stored.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            SteamManager.Initialized = true;
            foreach (string stat in new[] { "KILLS", "KILLS_BEAST", "KILLS_SHOOTER", "CURRENCY_COLLECTED" })
                SteamUserStats.Stats[stat] = 0;
            foreach (string achievement in new[] { "AGENT_MECHANIC", "REACHLEVEL_10", "ENEMY_BOSS_BERSERKER", "COMPLETEMISSION", "COMPLETEMISSION_SOLDIER" })
                SteamUserStats.Achievements[achievement] = false;

            // Unity creates the component and calls its private Awake and OnDestroy.
            SteamTrackingHandler handler = new SteamTrackingHandler();
            Call(handler, "Awake");

            TrackingMessageBus.UnlockAgentMechanic?.Invoke();
            TrackingMessageBus.EnemyKilled?.Invoke(new[] { 100, 110 });
            TrackingMessageBus.LevelUp?.Invoke(10);
            TrackingMessageBus.MissionCleared?.Invoke(0, false, false, false);
            TrackingMessageBus.ResourceCollected?.Invoke(ResourcePickupType.currency, 25.5f);

            Call(handler, "OnDestroy");

            foreach (KeyValuePair<string, int> stat in SteamUserStats.StoredStats)
                Console.WriteLine("Stored stat " + stat.Key + " = " + stat.Value);
            foreach (KeyValuePair<string, bool> achievement in SteamUserStats.StoredAchievements)
                Console.WriteLine("Stored achievement " + achievement.Key + " = " + achievement.Value);
        }

        private static void Call(SteamTrackingHandler handler, string method)
        {
            typeof(SteamTrackingHandler).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(handler, null);
        }
    }
}
