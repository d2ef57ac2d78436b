namespace Tracking
{
    /// <summary>
    /// The kinds of resource that a pickup gives.
    /// </summary>
    public enum ResourcePickupType
    {
        currency,
        health
    }
}
