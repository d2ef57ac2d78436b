/*
 * Tests SteamTrackingHandler by starting it through its private Awake, raising TrackingMessageBus
 * events, and reading back the SteamUserStats dictionaries and the captured console text. Each
 * test declares the stat and achievement names it needs, starts one or more handlers, and asserts
 * on current values, stored values or counts of printed messages. The constructor resets all
 * shared static state and Dispose destroys every started handler, so no handler stays subscribed
 * to the bus into the next test.
 */
using Core.Loading;
using Steamworks;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace Tracking.Steam.Tests
{
    /// <summary>
    /// Joins SteamTrackingHandler as Unity does and reads what the Steam stand-in holds. The bus
    /// and the stand-in are static, so all the tests stand in this one class and run one at a time.
    /// </summary>
    public class SteamTrackingHandlerTests : IDisposable
    {
        /// <summary>
        /// Receives everything printed during a test, so that Count can find messages and warnings.
        /// </summary>
        private readonly StringWriter output = new StringWriter();
        /// <summary>
        /// Kept so Dispose can give the console back its writer.
        /// </summary>
        private readonly TextWriter console = Console.Out;
        /// <summary>
        /// Every handler that Start creates, so Dispose can call OnDestroy on each of them.
        /// </summary>
        private readonly List<SteamTrackingHandler> handlers = new List<SteamTrackingHandler>();

        /// <summary>
        /// The dictionaries, Initialized and currentAgent are static and outlive a test, so each is
        /// reset here before anything runs; Initialized starts true and a test sets it false when
        /// it needs that case.
        /// </summary>
        public SteamTrackingHandlerTests()
        {
            SteamUserStats.Stats.Clear();
            SteamUserStats.Achievements.Clear();
            SteamUserStats.StoredStats.Clear();
            SteamUserStats.StoredAchievements.Clear();
            SteamManager.Initialized = true;
            PlayerPreferences.currentAgent = 0;
            Console.SetOut(output);
        }

        public void Dispose()
        {
            // Destroying before the console is restored keeps anything OnDestroy prints inside the
            // captured output.
            handlers.ForEach(Destroy);
            Console.SetOut(console);
        }

        /// <summary>
        /// Puts each name in both the current and the stored dictionary at 0. ResetAllStats indexes
        /// StoredStats with every name in Stats, so a name missing there would throw
        /// KeyNotFoundException.
        /// </summary>
        private static void Stats(params string[] names)
        {
            foreach (string name in names)
                SteamUserStats.Stats[name] = SteamUserStats.StoredStats[name] = 0;
        }

        /// <summary>
        /// Same as Stats for achievements, with both values false, which ResetAllStats with
        /// achievementsToo needs.
        /// </summary>
        private static void Achievements(params string[] names)
        {
            foreach (string name in names)
                SteamUserStats.Achievements[name] = SteamUserStats.StoredAchievements[name] = false;
        }

        /// <summary>
        /// Awake and OnDestroy are private instance methods, so they are found and called by
        /// reflection as Unity would call them.
        /// </summary>
        private static void Call(SteamTrackingHandler handler, string method)
        {
            typeof(SteamTrackingHandler).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(handler, null);
        }

        /// <summary>
        /// Registers the handler before Awake runs, so it is destroyed in Dispose even when an
        /// assertion fails later.
        /// </summary>
        private SteamTrackingHandler Start()
        {
            SteamTrackingHandler handler = new SteamTrackingHandler();
            handlers.Add(handler);
            Call(handler, "Awake");
            return handler;
        }

        private static void Destroy(SteamTrackingHandler handler)
        {
            Call(handler, "OnDestroy");
        }

        /// <summary>
        /// Counts non-overlapping occurrences of the text: output "a X b X" split on "X" gives
        /// three parts, so the count is 2.
        /// </summary>
        private int Count(string text)
        {
            return output.ToString().Split(text).Length - 1;
        }

        [Fact]
        public void AwakeTracksOnlyWhenSteamIsUp()
        {
            Stats("KILLS");
            Achievements("AGENT_MECHANIC");
            // With Initialized false, events must change no value and print nothing.
            SteamManager.Initialized = false;
            Start();
            TrackingMessageBus.UnlockAgentMechanic?.Invoke();
            TrackingMessageBus.EnemyKilled?.Invoke(new int[0]);
            Assert.False(SteamUserStats.Achievements["AGENT_MECHANIC"]);
            Assert.Equal(0, SteamUserStats.Stats["KILLS"]);
            Assert.Equal("", output.ToString());

            SteamManager.Initialized = true;
            Start();
            TrackingMessageBus.UnlockAgentMechanic?.Invoke();
            // A single banner shows that only the handler started after Initialized became true
            // printed it.
            Assert.Equal(1, Count("Steam Stats & Achievements brought to you by"));
            Assert.True(SteamUserStats.StoredAchievements["AGENT_MECHANIC"]);
        }

        [Fact]
        public void AchievementUnlocksOnceAndUnknownIdOnlyWarns()
        {
            Achievements("AGENT_MECHANIC");
            Start();
            TrackingMessageBus.UnlockAgentMechanic?.Invoke();
            // The second unlock must not print the handling message again, and the unknown
            // AGENT_GUNNER id must print one warning without adding a key.
            TrackingMessageBus.UnlockAgentMechanic?.Invoke();
            TrackingMessageBus.UnlockAgentGunner?.Invoke();
            Assert.True(SteamUserStats.StoredAchievements["AGENT_MECHANIC"]);
            Assert.Equal(1, Count("Handling achievement AGENT_MECHANIC."));
            Assert.Equal(1, Count("Steam achievement AGENT_GUNNER doesn't exist!"));
            Assert.False(SteamUserStats.Achievements.ContainsKey("AGENT_GUNNER"));
        }

        [Fact]
        public void KillCountsTotalAndEachMatchingTag()
        {
            Stats("KILLS", "KILLS_BEAST", "KILLS_SHOOTER", "KILLS_SLINGER");
            Start();
            TrackingMessageBus.EnemyKilled?.Invoke(new[] { 100, 110 });
            // An empty tag list still adds one to KILLS, so two kills give KILLS 2, while
            // KILLS_SLINGER matches no tag and stays 0.
            TrackingMessageBus.EnemyKilled?.Invoke(new int[0]);
            Assert.Equal(2, SteamUserStats.Stats["KILLS"]);
            Assert.Equal(1, SteamUserStats.Stats["KILLS_BEAST"]);
            Assert.Equal(1, SteamUserStats.Stats["KILLS_SHOOTER"]);
            Assert.Equal(0, SteamUserStats.Stats["KILLS_SLINGER"]);
        }

        [Fact]
        public void HigherLevelMilestonesUnlockOnlyForTheirAgents()
        {
            Achievements("REACHLEVEL_10", "REACHLEVEL_20", "REACHLEVEL_40_SOLDIER", "REACHLEVEL_60_TECHNICIAN", "REACHLEVEL_80_ENGINEER");
            Start();
            // With agent 0, levels 10, 20 and 40 unlock their milestones; 60 and 80 belong to
            // other agents and must stay locked without any warning.
            foreach (int level in new[] { 10, 20, 40, 60, 80 })
                TrackingMessageBus.LevelUp?.Invoke(level);
            Assert.True(SteamUserStats.Achievements["REACHLEVEL_10"]);
            Assert.True(SteamUserStats.Achievements["REACHLEVEL_20"]);
            Assert.True(SteamUserStats.Achievements["REACHLEVEL_40_SOLDIER"]);
            Assert.False(SteamUserStats.Achievements["REACHLEVEL_60_TECHNICIAN"]);
            Assert.False(SteamUserStats.Achievements["REACHLEVEL_80_ENGINEER"]);
            Assert.Equal(0, Count("doesn't exist"));

            // After switching to agent 5, reaching 80 again unlocks the 80 milestone.
            PlayerPreferences.currentAgent = 5;
            TrackingMessageBus.LevelUp?.Invoke(80);
            Assert.True(SteamUserStats.Achievements["REACHLEVEL_80_ENGINEER"]);
        }

        [Fact]
        public void MissionClearedUnlocksBossModesAndAgent()
        {
            Achievements("ENEMY_BOSS_BERSERKER", "ENEMY_BOSS_TYRANT", "MISSION_HORDE", "MISSION_NIGHT", "MISSION_ELITE",
                "MISSION_ALLMODES", "MISSION_ALLMODES_ATLANTIS", "COMPLETEMISSION", "COMPLETEMISSION_GUARD", "ENEMY_BOSS_DEADEYE");
            PlayerPreferences.currentAgent = 9;
            Start();
            // Level 2 with all three modes as agent 9 must store 8 of the 10 listed achievements,
            // leaving the berserker and deadeye bosses locked.
            TrackingMessageBus.MissionCleared?.Invoke(2, true, true, true);
            Assert.False(SteamUserStats.Achievements["ENEMY_BOSS_BERSERKER"]);
            Assert.False(SteamUserStats.Achievements["ENEMY_BOSS_DEADEYE"]);
            Assert.Equal(8, SteamUserStats.StoredAchievements.Values.Count(achieved => achieved));
            Assert.Equal(0, Count("doesn't exist"));

            // Agent 10 is outside the 0 to 9 range and makes the handler throw, yet the level 3
            // boss achievement is already stored when it does.
            PlayerPreferences.currentAgent = 10;
            Assert.Throws<NotImplementedException>(() => TrackingMessageBus.MissionCleared?.Invoke(3, false, false, false));
            Assert.True(SteamUserStats.StoredAchievements["ENEMY_BOSS_DEADEYE"]);
        }

        [Fact]
        public void SideMissionClearedCountsAndUnlocksSetupLocationAndModes()
        {
            Stats("COMPLETEDSIDEMISSIONS");
            Achievements("COMPLETESIDEMISSION", "COMPLETESIDEMISSION_MINIBOSS_3", "COMPLETESIDEMISSION_PALERMO",
                "COMPLETESIDEMISSION_NIGHT", "COMPLETESIDEMISSION_ELITE");
            Start();
            // Every listed achievement must be stored true after one side mission with night and
            // elite set, and the counter must be stored at 1.
            TrackingMessageBus.SideMissionCleared?.Invoke(32, 3, 0, true, true);
            Assert.Equal(1, SteamUserStats.StoredStats["COMPLETEDSIDEMISSIONS"]);
            Assert.DoesNotContain(false, SteamUserStats.StoredAchievements.Values);

            // Unrecognised setup and location codes still count the side mission and print no
            // warning.
            TrackingMessageBus.SideMissionCleared?.Invoke(99, 9, 0, false, false);
            Assert.Equal(2, SteamUserStats.Stats["COMPLETEDSIDEMISSIONS"]);
            Assert.Equal(0, Count("doesn't exist"));
        }

        [Fact]
        public void ResourcesAddTheirAmountCutToAnInt()
        {
            Stats("CURRENCY_COLLECTED", "HP_RESTORED");
            Start();
            // Amounts are cut toward zero before adding: currency 2.9 gives 2 and followup 3.9
            // gives 3, total 5; health 5.5 gives 5.
            TrackingMessageBus.ResourceCollected?.Invoke(ResourcePickupType.currency, 2.9f);
            TrackingMessageBus.ResourceCollected?.Invoke(ResourcePickupType.health, 5.5f);
            TrackingMessageBus.FollowupCurrency?.Invoke(3.9f);
            Assert.Equal(5, SteamUserStats.Stats["CURRENCY_COLLECTED"]);
            Assert.Equal(5, SteamUserStats.Stats["HP_RESTORED"]);
            Assert.Throws<NotImplementedException>(() => TrackingMessageBus.ResourceCollected?.Invoke((ResourcePickupType)2, 1f));
        }

        [Fact]
        public void StatIsStoredWhenItsOldValueIsAMultipleOfTheInterval()
        {
            Stats("KILLS");
            // Starting at 99 stored, the first kill leaves the store at 99, since 99 is not a
            // multiple; the second kill has old value 100, so 101 is stored; OnDestroy stores the
            // final 102.
            SteamUserStats.Stats["KILLS"] = SteamUserStats.StoredStats["KILLS"] = 99;
            SteamTrackingHandler handler = Start();
            TrackingMessageBus.EnemyKilled?.Invoke(new int[0]);
            Assert.Equal(99, SteamUserStats.StoredStats["KILLS"]);
            TrackingMessageBus.EnemyKilled?.Invoke(new int[0]);
            Assert.Equal(101, SteamUserStats.StoredStats["KILLS"]);
            TrackingMessageBus.EnemyKilled?.Invoke(new int[0]);
            Destroy(handler);
            Assert.Equal(102, SteamUserStats.StoredStats["KILLS"]);
        }

        [Fact]
        public void ResetStatsClearsEvenWhenStatsNeverInitialized()
        {
            // Values are written straight into both dictionaries so that ResetStats must clear
            // stored data even though the handler never set up stats.
            SteamUserStats.Stats["KILLS"] = SteamUserStats.StoredStats["KILLS"] = 5;
            SteamUserStats.Achievements["AGENT_MECHANIC"] = SteamUserStats.StoredAchievements["AGENT_MECHANIC"] = true;
            SteamManager.Initialized = false;
            Start();
            TrackingMessageBus.ResetStats?.Invoke();
            Assert.Equal(0, SteamUserStats.StoredStats["KILLS"]);
            Assert.False(SteamUserStats.StoredAchievements["AGENT_MECHANIC"]);
        }

        [Fact]
        public void DestroyedHandlerWritesNothingAndANewOneTracks()
        {
            Stats("KILLS");
            Achievements("AGENT_MECHANIC");
            SteamUserStats.Stats["KILLS"] = 5;
            // After OnDestroy the bus delegate must be null again, so later events write nothing
            // and KILLS keeps its 5.
            Destroy(Start());
            Assert.Null(TrackingMessageBus.UnlockAgentMechanic);
            TrackingMessageBus.UnlockAgentMechanic?.Invoke();
            TrackingMessageBus.EnemyKilled?.Invoke(new int[0]);
            TrackingMessageBus.ResetStats?.Invoke();
            Assert.False(SteamUserStats.Achievements["AGENT_MECHANIC"]);
            Assert.Equal(5, SteamUserStats.Stats["KILLS"]);

            // A new handler started after the old one was destroyed must subscribe and track
            // again.
            Start();
            TrackingMessageBus.UnlockAgentMechanic?.Invoke();
            Assert.True(SteamUserStats.StoredAchievements["AGENT_MECHANIC"]);
        }
    }
}
