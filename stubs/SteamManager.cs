// Stand-in for Steamworks.NET's start-up script, which needs the Steam client: the host sets
// Initialized once Steam is up.

/// <summary>
/// Stand-in for the script that starts Steam.
/// </summary>
public class SteamManager
{
    public static bool Initialized;
}
