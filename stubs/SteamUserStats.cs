// Stand-in for Steamworks.NET's SteamUserStats, which needs the Steam client and its stats
// server: a small in-memory Steam holding the int stats and achievements configured for the app.
using System.Collections.Generic;
using System.Linq;

namespace Steamworks
{
    /// <summary>
    /// Stats and Achievements hold the configured names with their current values; StoredStats
    /// and StoredAchievements hold what Steam has stored.
    /// </summary>
    public static class SteamUserStats
    {
        public static Dictionary<string, int> Stats = new Dictionary<string, int>();
        public static Dictionary<string, bool> Achievements = new Dictionary<string, bool>();
        public static Dictionary<string, int> StoredStats = new Dictionary<string, int>();
        public static Dictionary<string, bool> StoredAchievements = new Dictionary<string, bool>();

        public static bool RequestCurrentStats()
        {
            return true;
        }

        public static bool GetStat(string name, out int data)
        {
            return Stats.TryGetValue(name, out data);
        }

        public static bool GetAchievement(string name, out bool achieved)
        {
            return Achievements.TryGetValue(name, out achieved);
        }

        public static bool SetStat(string name, int data)
        {
            if (!Stats.ContainsKey(name))
                return false;

            Stats[name] = data;
            return true;
        }

        public static bool SetAchievement(string name)
        {
            if (!Achievements.ContainsKey(name))
                return false;

            Achievements[name] = true;
            return true;
        }

        public static bool StoreStats()
        {
            foreach (KeyValuePair<string, int> stat in Stats)
                StoredStats[stat.Key] = stat.Value;

            foreach (KeyValuePair<string, bool> achievement in Achievements)
                StoredAchievements[achievement.Key] = achievement.Value;

            return true;
        }

        public static bool ResetAllStats(bool achievementsToo)
        {
            foreach (string name in Stats.Keys.ToList())
                Stats[name] = StoredStats[name] = 0;

            if (achievementsToo)
            {
                foreach (string name in Achievements.Keys.ToList())
                    Achievements[name] = StoredAchievements[name] = false;
            }

            return true;
        }
    }
}
