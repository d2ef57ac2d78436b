// Stand-in for the Unity engine, which is not rebuilt here: only the members that the game code
// calls, writing their messages to the console.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Stand-in for Unity's base class of components.
    /// </summary>
    public class MonoBehaviour
    {
        public static void print(object message)
        {
            Console.WriteLine(message);
        }
    }

    /// <summary>
    /// Stand-in for Unity's log.
    /// </summary>
    public static class Debug
    {
        public static void LogWarning(object message)
        {
            Console.WriteLine(message);
        }
    }
}
