using System;
using System.Collections.Generic;

namespace Tracking
{
    /// <summary>
    /// The game's static event bus. The game raises each event with ?.Invoke, and listeners such
    /// as SteamTrackingHandler add and remove their handlers.
    /// </summary>
    public static class TrackingMessageBus
    {
        public static Action PlayWithAgentSoldier;

        public static Action UnlockAgentMechanic;
        public static Action UnlockAgentGunner;
        public static Action UnlockAgentTechnician;
        public static Action UnlockAgentSniper;
        public static Action UnlockAgentEngineer;
        public static Action UnlockAgentGunfighter;
        public static Action UnlockAgentCommander;
        public static Action UnlockAgentArtillery;
        public static Action UnlockAgentGuard;

        public static Action UpgradeSkillsGear_1;
        public static Action UpgradeSkillsGear_2;
        public static Action UnlockUltimateOverdrive;
        public static Action UnlockUltimateBarrage;
        public static Action UnlockUltimateFlameGrenade;

        public static Action UnlockAugGatlingGun;
        public static Action UnlockAugRazorBlade;
        public static Action UnlockAugPlasmaCannon;
        public static Action UnlockAugSatelliteBomb;
        public static Action UnlockAugIonBarrier;
        public static Action UnlockAugCyberBurst;
        public static Action UnlockAugPhotonBlaster;
        public static Action UnlockAugLaserOrb;
        public static Action UnlockAugLightningGauntlet;
        public static Action UnlockAugMissileRain;

        public static Action UnlockAugProjectileSpeed;
        public static Action UnlockAugRegeneration;
        public static Action UnlockAugPickupRange;
        public static Action UnlockAugXpMultiplier;
        public static Action UnlockAugKnockback;
        public static Action UnlockAugCooldown;
        public static Action UnlockAugMoveSpeed;
        public static Action UnlockAugCurrencyMultiplier;
        public static Action UnlockAugMaxHealth;
        public static Action UnlockAugDamage;
        public static Action UnlockAugDmgReduction;
        public static Action UnlockAugDuration;
        public static Action UnlockAugGetHitChance;
        public static Action UnlockAugCritChance;
        public static Action UnlockAugAOE;

        /// <summary>The tags of the enemy that was killed.</summary>
        public static Action<IEnumerable<int>> EnemyKilled;
        /// <summary>The level that was reached.</summary>
        public static Action<int> LevelUp;
        /// <summary>Level, horde mode, night mode and elite mode.</summary>
        public static Action<int, bool, bool, bool> MissionCleared;
        /// <summary>Setup code, location, location type, night mode and elite mode.</summary>
        public static Action<int, int, int, bool, bool> SideMissionCleared;
        /// <summary>The type of pickup and its amount.</summary>
        public static Action<ResourcePickupType, float> ResourceCollected;
        /// <summary>Currency collected other than by a direct pickup.</summary>
        public static Action<float> FollowupCurrency;

        public static Action ResetStats;
    }
}
