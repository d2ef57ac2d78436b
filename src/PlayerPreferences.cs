namespace Core.Loading
{
    /// <summary>
    /// The player's choices that the game keeps while it runs.
    /// </summary>
    public static class PlayerPreferences
    {
        /// <summary>
        /// The index, 0 to 9, of the agent being played.
        /// </summary>
        public static int currentAgent;
    }
}
