/*
 * Turns gameplay notifications from the static TrackingMessageBus into Steam achievements and
 * stats through the Steamworks SteamUserStats API. Awake checks Steam and requests the current
 * stats, then subscribes a fixed achievement-unlock lambda to each simple bus event and handler
 * methods to the events that carry data. The handlers all funnel into UnlockAchievement and
 * IncrementIntStat, which do nothing until initialization succeeded, write through SteamUserStats
 * and set the shared isDirty flag. FlushStats stores only when that flag is set: new unlocks store
 * at once, counters store now and then, and OnDestroy unsubscribes and then stores whatever is
 * still pending.
 */
using Core.Loading;
using Steamworks;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Tracking.Steam
{
    public class SteamTrackingHandler : MonoBehaviour
    {
        /// <summary>
        /// Set to true only by Initialize, and only when Steam is running and the stats request was
        /// sent. It is never reset. While it is false, every unlock and increment returns before
        /// touching Steam.
        /// </summary>
        private bool initialized;
        /// <summary>
        /// Marks local stat or achievement changes that have not yet been sent with StoreStats.
        /// Only UnlockAchievement and IncrementIntStat set it, and only after their initialized
        /// check, so it stays false for a handler that never initialized.
        /// </summary>
        private bool isDirty;

        /// <summary>
        /// Awake is the only call to Initialize, so a failed check is not retried later.
        /// Subscriptions happen even when initialization fails, and the handlers then return early
        /// through the guards in UnlockAchievement and IncrementIntStat.
        /// </summary>
        private void Awake()
        {
            Initialize();
            SubscribeEvents();
        }

        /// <summary>
        /// Unsubscribing comes first so that no bus event can change stats after the final store.
        /// FlushStats then sends any counter changes that did not reach a periodic flush, and does
        /// nothing if nothing changed.
        /// </summary>
        private void OnDestroy()
        {
            UnsubscribeEvents();
            FlushStats();
        }

        private void SubscribeEvents()
        {
            // These listeners are anonymous lambdas, so writing the same lambda again with -=
            // would not remove them. UnsubscribeEvents therefore finds them by their target
            // through OwnListeners. Each simple event gets exactly one lambda from this handler.
            TrackingMessageBus.PlayWithAgentSoldier += () => UnlockAchievement("AGENT_SOLDIER_START");

            TrackingMessageBus.UnlockAgentMechanic += () => UnlockAchievement("AGENT_MECHANIC");
            TrackingMessageBus.UnlockAgentGunner += () => UnlockAchievement("AGENT_GUNNER");
            TrackingMessageBus.UnlockAgentTechnician += () => UnlockAchievement("AGENT_TECHNICIAN");
            TrackingMessageBus.UnlockAgentSniper += () => UnlockAchievement("AGENT_SNIPER");
            TrackingMessageBus.UnlockAgentEngineer += () => UnlockAchievement("AGENT_ENGINEER");
            TrackingMessageBus.UnlockAgentGunfighter += () => UnlockAchievement("AGENT_GUNFIGHTER");
            TrackingMessageBus.UnlockAgentCommander += () => UnlockAchievement("AGENT_COMMANDER");
            TrackingMessageBus.UnlockAgentArtillery += () => UnlockAchievement("AGENT_ARTILLERIST");
            TrackingMessageBus.UnlockAgentGuard += () => UnlockAchievement("AGENT_GUARD");

            TrackingMessageBus.UpgradeSkillsGear_1 += () => UnlockAchievement("SKILLS_GEAR_1");
            TrackingMessageBus.UpgradeSkillsGear_2 += () => UnlockAchievement("SKILLS_GEAR_2");
            TrackingMessageBus.UnlockUltimateOverdrive += () => UnlockAchievement("ULTIMATE_OVERDRIVE");
            TrackingMessageBus.UnlockUltimateBarrage += () => UnlockAchievement("ULTIMATE_BARRAGE");
            TrackingMessageBus.UnlockUltimateFlameGrenade += () => UnlockAchievement("ULTIMATE_FLAMEGRENADE");

            TrackingMessageBus.UnlockAugGatlingGun += () => UnlockAchievement("AUG_GATLINGGUN");
            TrackingMessageBus.UnlockAugRazorBlade += () => UnlockAchievement("AUG_RAZORBLADE");
            TrackingMessageBus.UnlockAugPlasmaCannon += () => UnlockAchievement("AUG_PLASMACANNON");
            TrackingMessageBus.UnlockAugSatelliteBomb += () => UnlockAchievement("AUG_SATELLITEBOMB");
            TrackingMessageBus.UnlockAugIonBarrier += () => UnlockAchievement("AUG_IONBARRIER");
            TrackingMessageBus.UnlockAugCyberBurst += () => UnlockAchievement("AUG_CYBERBURST");
            TrackingMessageBus.UnlockAugPhotonBlaster += () => UnlockAchievement("AUG_PHOTONBLASTER");
            TrackingMessageBus.UnlockAugLaserOrb += () => UnlockAchievement("AUG_LASERORB");
            TrackingMessageBus.UnlockAugLightningGauntlet += () => UnlockAchievement("AUG_LIGHTNINGGAUNTLET");
            TrackingMessageBus.UnlockAugMissileRain += () => UnlockAchievement("AUG_MISSILERAIN");

            TrackingMessageBus.UnlockAugProjectileSpeed += () => UnlockAchievement("AUG_PROJECTILESPEED");
            TrackingMessageBus.UnlockAugRegeneration += () => UnlockAchievement("AUG_REGENERATION");
            TrackingMessageBus.UnlockAugPickupRange += () => UnlockAchievement("AUG_PICKUPRANGE");
            TrackingMessageBus.UnlockAugXpMultiplier += () => UnlockAchievement("AUG_XPVALUE");
            TrackingMessageBus.UnlockAugKnockback += () => UnlockAchievement("AUG_KNOCKBACK");
            TrackingMessageBus.UnlockAugCooldown += () => UnlockAchievement("AUG_COOLDOWN");
            TrackingMessageBus.UnlockAugMoveSpeed += () => UnlockAchievement("AUG_MOVEMENTSPEED");
            TrackingMessageBus.UnlockAugCurrencyMultiplier += () => UnlockAchievement("AUG_CURRENCYMULTIPLIER");
            TrackingMessageBus.UnlockAugMaxHealth += () => UnlockAchievement("AUG_MAXHEALTH");
            TrackingMessageBus.UnlockAugDamage += () => UnlockAchievement("AUG_DAMAGE");
            TrackingMessageBus.UnlockAugDmgReduction += () => UnlockAchievement("AUG_DMGREDUCTION");
            TrackingMessageBus.UnlockAugDuration += () => UnlockAchievement("AUG_DURATION");
            TrackingMessageBus.UnlockAugGetHitChance += () => UnlockAchievement("AUG_GETHITCHANCE");
            TrackingMessageBus.UnlockAugCritChance += () => UnlockAchievement("AUG_CRITCHANCE");
            TrackingMessageBus.UnlockAugAOE += () => UnlockAchievement("AUG_AOE");

            // Events that carry data use method groups. A method-group delegate compares equal by
            // target and method, so the matching -= lines in UnsubscribeEvents remove these
            // directly.
            TrackingMessageBus.EnemyKilled += HandleEnemyKill;
            TrackingMessageBus.LevelUp += HandleLevelUp;
            TrackingMessageBus.MissionCleared += HandleMissionCleared;
            TrackingMessageBus.SideMissionCleared += HandleSideMissionCleared;
            TrackingMessageBus.ResourceCollected += HandleResourceCollected;
            TrackingMessageBus.FollowupCurrency += HandleFollowupCurrency;

            // A bus request to reset wipes the Steam data through ResetSteamStatsAndAchievements
            // rather than through the guarded helpers.
            TrackingMessageBus.ResetStats += ResetSteamStatsAndAchievements;
        }

        private void UnsubscribeEvents()
        {
            // The event is read here as a value and not only added to or removed from, so on the
            // bus it must be a plain delegate field. From outside its declaring class, a C# event
            // could only appear on the left of += or -=. OwnListeners returns just this instance's
            // lambda, so listeners added by other objects stay attached.
            TrackingMessageBus.PlayWithAgentSoldier -= OwnListeners(TrackingMessageBus.PlayWithAgentSoldier);

            TrackingMessageBus.UnlockAgentMechanic -= OwnListeners(TrackingMessageBus.UnlockAgentMechanic);
            TrackingMessageBus.UnlockAgentGunner -= OwnListeners(TrackingMessageBus.UnlockAgentGunner);
            TrackingMessageBus.UnlockAgentTechnician -= OwnListeners(TrackingMessageBus.UnlockAgentTechnician);
            TrackingMessageBus.UnlockAgentSniper -= OwnListeners(TrackingMessageBus.UnlockAgentSniper);
            TrackingMessageBus.UnlockAgentEngineer -= OwnListeners(TrackingMessageBus.UnlockAgentEngineer);
            TrackingMessageBus.UnlockAgentGunfighter -= OwnListeners(TrackingMessageBus.UnlockAgentGunfighter);
            TrackingMessageBus.UnlockAgentCommander -= OwnListeners(TrackingMessageBus.UnlockAgentCommander);
            TrackingMessageBus.UnlockAgentArtillery -= OwnListeners(TrackingMessageBus.UnlockAgentArtillery);
            TrackingMessageBus.UnlockAgentGuard -= OwnListeners(TrackingMessageBus.UnlockAgentGuard);

            TrackingMessageBus.UpgradeSkillsGear_1 -= OwnListeners(TrackingMessageBus.UpgradeSkillsGear_1);
            TrackingMessageBus.UpgradeSkillsGear_2 -= OwnListeners(TrackingMessageBus.UpgradeSkillsGear_2);
            TrackingMessageBus.UnlockUltimateOverdrive -= OwnListeners(TrackingMessageBus.UnlockUltimateOverdrive);
            TrackingMessageBus.UnlockUltimateBarrage -= OwnListeners(TrackingMessageBus.UnlockUltimateBarrage);
            TrackingMessageBus.UnlockUltimateFlameGrenade -= OwnListeners(TrackingMessageBus.UnlockUltimateFlameGrenade);

            TrackingMessageBus.UnlockAugGatlingGun -= OwnListeners(TrackingMessageBus.UnlockAugGatlingGun);
            TrackingMessageBus.UnlockAugRazorBlade -= OwnListeners(TrackingMessageBus.UnlockAugRazorBlade);
            TrackingMessageBus.UnlockAugPlasmaCannon -= OwnListeners(TrackingMessageBus.UnlockAugPlasmaCannon);
            TrackingMessageBus.UnlockAugSatelliteBomb -= OwnListeners(TrackingMessageBus.UnlockAugSatelliteBomb);
            TrackingMessageBus.UnlockAugIonBarrier -= OwnListeners(TrackingMessageBus.UnlockAugIonBarrier);
            TrackingMessageBus.UnlockAugCyberBurst -= OwnListeners(TrackingMessageBus.UnlockAugCyberBurst);
            TrackingMessageBus.UnlockAugPhotonBlaster -= OwnListeners(TrackingMessageBus.UnlockAugPhotonBlaster);
            TrackingMessageBus.UnlockAugLaserOrb -= OwnListeners(TrackingMessageBus.UnlockAugLaserOrb);
            TrackingMessageBus.UnlockAugLightningGauntlet -= OwnListeners(TrackingMessageBus.UnlockAugLightningGauntlet);
            TrackingMessageBus.UnlockAugMissileRain -= OwnListeners(TrackingMessageBus.UnlockAugMissileRain);

            TrackingMessageBus.UnlockAugProjectileSpeed -= OwnListeners(TrackingMessageBus.UnlockAugProjectileSpeed);
            TrackingMessageBus.UnlockAugRegeneration -= OwnListeners(TrackingMessageBus.UnlockAugRegeneration);
            TrackingMessageBus.UnlockAugPickupRange -= OwnListeners(TrackingMessageBus.UnlockAugPickupRange);
            TrackingMessageBus.UnlockAugXpMultiplier -= OwnListeners(TrackingMessageBus.UnlockAugXpMultiplier);
            TrackingMessageBus.UnlockAugKnockback -= OwnListeners(TrackingMessageBus.UnlockAugKnockback);
            TrackingMessageBus.UnlockAugCooldown -= OwnListeners(TrackingMessageBus.UnlockAugCooldown);
            TrackingMessageBus.UnlockAugMoveSpeed -= OwnListeners(TrackingMessageBus.UnlockAugMoveSpeed);
            TrackingMessageBus.UnlockAugCurrencyMultiplier -= OwnListeners(TrackingMessageBus.UnlockAugCurrencyMultiplier);
            TrackingMessageBus.UnlockAugMaxHealth -= OwnListeners(TrackingMessageBus.UnlockAugMaxHealth);
            TrackingMessageBus.UnlockAugDamage -= OwnListeners(TrackingMessageBus.UnlockAugDamage);
            TrackingMessageBus.UnlockAugDmgReduction -= OwnListeners(TrackingMessageBus.UnlockAugDmgReduction);
            TrackingMessageBus.UnlockAugDuration -= OwnListeners(TrackingMessageBus.UnlockAugDuration);
            TrackingMessageBus.UnlockAugGetHitChance -= OwnListeners(TrackingMessageBus.UnlockAugGetHitChance);
            TrackingMessageBus.UnlockAugCritChance -= OwnListeners(TrackingMessageBus.UnlockAugCritChance);
            TrackingMessageBus.UnlockAugAOE -= OwnListeners(TrackingMessageBus.UnlockAugAOE);

            // Removing the method groups needs no lookup, because a new delegate for the same
            // method on this instance equals the one that was added.
            TrackingMessageBus.EnemyKilled -= HandleEnemyKill;
            TrackingMessageBus.LevelUp -= HandleLevelUp;
            TrackingMessageBus.MissionCleared -= HandleMissionCleared;
            TrackingMessageBus.SideMissionCleared -= HandleSideMissionCleared;
            TrackingMessageBus.ResourceCollected -= HandleResourceCollected;
            TrackingMessageBus.FollowupCurrency -= HandleFollowupCurrency;

            TrackingMessageBus.ResetStats -= ResetSteamStatsAndAchievements;
        }

        /// <summary>
        /// Picks this handler's own listeners out of a bus event, so that the lambdas added in
        /// SubscribeEvents are the ones removed.
        /// </summary>
        private Action OwnListeners(Action listeners)
        {
            // The invocation list is filtered to delegates whose Target is this handler. The
            // SubscribeEvents lambdas call the instance method UnlockAchievement, so their Target
            // is this handler, while a second handler instance's lambdas are left alone. When the
            // event has no listeners, the ?. yields null, Delegate.Combine of a null array returns
            // null, and the -= then changes nothing.
            return (Action)Delegate.Combine(listeners?.GetInvocationList().Where(listener => listener.Target == this).ToArray());
        }

        /// <summary>
        /// KILLS always goes up by one. Each tag is then checked on its own, so an enemy tagged
        /// with both 100 and 101 increments KILLS_BEAST and KILLS_BEASTSUB as well. enemyTags must
        /// not be null, since Contains throws on null, and it is enumerated once per check, up to
        /// ten times.
        /// </summary>
        private void HandleEnemyKill(IEnumerable<int> enemyTags)
        {
            // Each stat keeps its own flush schedule in IncrementIntStat, so one kill can trigger
            // several store calls when several counters sit on a multiple of 100.
            IncrementIntStat("KILLS");

            if (enemyTags.Contains(100))
                IncrementIntStat("KILLS_BEAST");

            if (enemyTags.Contains(101))
                IncrementIntStat("KILLS_BEASTSUB");

            if (enemyTags.Contains(110))
                IncrementIntStat("KILLS_SHOOTER");

            if (enemyTags.Contains(111))
                IncrementIntStat("KILLS_SHOOTERSUB");

            if (enemyTags.Contains(120))
                IncrementIntStat("KILLS_LANCER");

            if (enemyTags.Contains(121))
                IncrementIntStat("KILLS_LANCERSUB");

            if (enemyTags.Contains(130))
                IncrementIntStat("KILLS_KAMIKAZE");

            if (enemyTags.Contains(140))
                IncrementIntStat("KILLS_WARRIOR");

            if (enemyTags.Contains(150))
                IncrementIntStat("KILLS_TURRET");

            if (enemyTags.Contains(160))
                IncrementIntStat("KILLS_SLINGER");
        }

        /// <summary>
        /// Only the exact levels 10, 20, 40, 60 and 80 match, and any other level does nothing. The
        /// level-40, level-60 and level-80 achievements also depend on
        /// PlayerPreferences.currentAgent. For example, level 60 with agent index 5 unlocks
        /// nothing, because index 5 is checked only at level 80.
        /// </summary>
        private void HandleLevelUp(int newLevel)
        {
            if (newLevel == 10)
            {
                UnlockAchievement("REACHLEVEL_10");
            }
            else if (newLevel == 20)
            {
                UnlockAchievement("REACHLEVEL_20");
            }
            else if (newLevel == 40)
            {
                // Agent indices 0 to 2 are rewarded at level 40, indices 3, 4, 7 and 9 at level
                // 60, and indices 5, 6 and 8 at level 80.
                if (PlayerPreferences.currentAgent == 0)
                    UnlockAchievement("REACHLEVEL_40_SOLDIER");
                else if (PlayerPreferences.currentAgent == 1)
                    UnlockAchievement("REACHLEVEL_40_MECHANIC");
                else if (PlayerPreferences.currentAgent == 2)
                    UnlockAchievement("REACHLEVEL_40_GUNNER");
            }
            else if (newLevel == 60)
            {
                if (PlayerPreferences.currentAgent == 3)
                    UnlockAchievement("REACHLEVEL_60_TECHNICIAN");
                else if (PlayerPreferences.currentAgent == 4)
                    UnlockAchievement("REACHLEVEL_60_SNIPER");
                else if (PlayerPreferences.currentAgent == 7)
                    UnlockAchievement("REACHLEVEL_60_COMMANDER");
                else if (PlayerPreferences.currentAgent == 9)
                    UnlockAchievement("REACHLEVEL_60_GUARD");
            }
            else if (newLevel == 80)
            {
                if (PlayerPreferences.currentAgent == 5)
                    UnlockAchievement("REACHLEVEL_80_ENGINEER");
                else if (PlayerPreferences.currentAgent == 6)
                    UnlockAchievement("REACHLEVEL_80_GUNFIGHTER");
                else if (PlayerPreferences.currentAgent == 8)
                    UnlockAchievement("REACHLEVEL_80_ARTILLERIST");
            }
        }

        /// <summary>
        /// The calls run in a fixed order, and each new unlock stores immediately. Example: level 2
        /// cleared with horde and night but not elite unlocks ENEMY_BOSS_TYRANT, MISSION_HORDE,
        /// MISSION_NIGHT, COMPLETEMISSION and the achievement for the current agent, but neither of
        /// the ALLMODES achievements.
        /// </summary>
        private void HandleMissionCleared(int level, bool hordeMode, bool nightMode, bool eliteMode)
        {
            // Only levels 0 to 3 have a boss achievement. Other levels skip it, and the per-level
            // ALLMODES check below, without error.
            if (level == 0)
            {
                UnlockAchievement("ENEMY_BOSS_BERSERKER");
            }
            else if (level == 1)
            {
                UnlockAchievement("ENEMY_BOSS_DEMOLITIONIST");
            }
            else if (level == 2)
            {
                UnlockAchievement("ENEMY_BOSS_TYRANT");
            }
            else if (level == 3)
            {
                UnlockAchievement("ENEMY_BOSS_DEADEYE");
            }

            if (hordeMode)
                UnlockAchievement("MISSION_HORDE");

            if (nightMode)
                UnlockAchievement("MISSION_NIGHT");

            if (eliteMode)
                UnlockAchievement("MISSION_ELITE");

            // MISSION_ALLMODES needs all three flags on one clear. Clearing each mode separately
            // unlocks only the three single-mode achievements.
            if (hordeMode && nightMode && eliteMode)
            {
                UnlockAchievement("MISSION_ALLMODES");
                if (level == 0)
                    UnlockAchievement("MISSION_ALLMODES_PARIS");
                else if (level == 1)
                    UnlockAchievement("MISSION_ALLMODES_BERLIN");
                else if (level == 2)
                    UnlockAchievement("MISSION_ALLMODES_ATLANTIS");
                else if (level == 3)
                    UnlockAchievement("MISSION_ALLMODES_AREA51");
            }

            // COMPLETEMISSION is requested on every clear. Repeat requests return early in
            // UnlockAchievement once Steam reports it achieved.
            UnlockAchievement("COMPLETEMISSION");

            // An agent index outside 0 to 9 throws NotImplementedException. The throw comes after
            // every achievement above has already been set and stored, and it happens even when
            // Steam is not initialized, because the switch itself has no guard.
            switch (PlayerPreferences.currentAgent)
            {
                case 0:
                    UnlockAchievement("COMPLETEMISSION_SOLDIER");
                    break;

                case 1:
                    UnlockAchievement("COMPLETEMISSION_MECHANIC");
                    break;

                case 2:
                    UnlockAchievement("COMPLETEMISSION_GUNNER");
                    break;

                case 3:
                    UnlockAchievement("COMPLETEMISSION_TECHNICIAN");
                    break;

                case 4:
                    UnlockAchievement("COMPLETEMISSION_SNIPER");
                    break;

                case 5:
                    UnlockAchievement("COMPLETEMISSION_ENGINEER");
                    break;

                case 6:
                    UnlockAchievement("COMPLETEMISSION_GUNFIGHTER");
                    break;

                case 7:
                    UnlockAchievement("COMPLETEMISSION_COMMANDER");
                    break;

                case 8:
                    UnlockAchievement("COMPLETEMISSION_ARTILLERY");
                    break;

                case 9:
                    UnlockAchievement("COMPLETEMISSION_GUARD");
                    break;

                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// The counter and COMPLETESIDEMISSION are updated on every call. The setup and location
        /// switches then add at most one achievement each.
        /// </summary>
        private void HandleSideMissionCleared(int setup, int location, int locationType, bool nightMode, bool eliteMode)
        {
            IncrementIntStat("COMPLETEDSIDEMISSIONS");

            UnlockAchievement("COMPLETESIDEMISSION");

            // The tens digit of setup picks the tier from 1 to 4 and the units digit picks the
            // kind: 0 is melee, 1 ranged, 2 miniboss and 3 endboss. For example, 32 unlocks
            // COMPLETESIDEMISSION_MINIBOSS_3. Any other value, such as 14 or 50, matches no case
            // and is ignored.
            switch (setup)
            {
                case 10:
                    UnlockAchievement("COMPLETESIDEMISSION_MELEE_1");
                    break;

                case 11:
                    UnlockAchievement("COMPLETESIDEMISSION_RANGED_1");
                    break;

                case 12:
                    UnlockAchievement("COMPLETESIDEMISSION_MINIBOSS_1");
                    break;

                case 13:
                    UnlockAchievement("COMPLETESIDEMISSION_ENDBOSS_1");
                    break;

                case 20:
                    UnlockAchievement("COMPLETESIDEMISSION_MELEE_2");
                    break;

                case 21:
                    UnlockAchievement("COMPLETESIDEMISSION_RANGED_2");
                    break;

                case 22:
                    UnlockAchievement("COMPLETESIDEMISSION_MINIBOSS_2");
                    break;

                case 23:
                    UnlockAchievement("COMPLETESIDEMISSION_ENDBOSS_2");
                    break;

                case 30:
                    UnlockAchievement("COMPLETESIDEMISSION_MELEE_3");
                    break;

                case 31:
                    UnlockAchievement("COMPLETESIDEMISSION_RANGED_3");
                    break;

                case 32:
                    UnlockAchievement("COMPLETESIDEMISSION_MINIBOSS_3");
                    break;

                case 33:
                    UnlockAchievement("COMPLETESIDEMISSION_ENDBOSS_3");
                    break;

                case 40:
                    UnlockAchievement("COMPLETESIDEMISSION_MELEE_4");
                    break;

                case 41:
                    UnlockAchievement("COMPLETESIDEMISSION_RANGED_4");
                    break;

                case 42:
                    UnlockAchievement("COMPLETESIDEMISSION_MINIBOSS_4");
                    break;

                case 43:
                    UnlockAchievement("COMPLETESIDEMISSION_ENDBOSS_4");
                    break;
            }

            // Locations 0 to 5 each have an achievement. Other values are ignored, because this
            // switch has no default.
            switch (location)
            {
                case 0:
                    UnlockAchievement("COMPLETESIDEMISSION_OTTAWA");
                    break;

                case 1:
                    UnlockAchievement("COMPLETESIDEMISSION_BOGOTA");
                    break;

                case 2:
                    UnlockAchievement("COMPLETESIDEMISSION_REYKJAVIK");
                    break;

                case 3:
                    UnlockAchievement("COMPLETESIDEMISSION_PALERMO");
                    break;

                case 4:
                    UnlockAchievement("COMPLETESIDEMISSION_PORTARTHUR");
                    break;

                case 5:
                    UnlockAchievement("COMPLETESIDEMISSION_ABADAN");
                    break;
            }

            if (nightMode)
                UnlockAchievement("COMPLETESIDEMISSION_NIGHT");

            if (eliteMode)
                UnlockAchievement("COMPLETESIDEMISSION_ELITE");
        }

        /// <summary>
        /// The float amount is cast to int, which truncates toward zero, so a pickup of 2.9 adds 2.
        /// Fractions are lost on each call rather than summed. Any pickup type other than currency
        /// or health throws NotImplementedException.
        /// </summary>
        private void HandleResourceCollected(ResourcePickupType resourceType, float amount)
        {
            switch (resourceType)
            {
                case ResourcePickupType.currency:
                    IncrementIntStat("CURRENCY_COLLECTED", (int)amount);
                    break;

                case ResourcePickupType.health:
                    IncrementIntStat("HP_RESTORED", (int)amount);
                    break;

                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// This feeds the same CURRENCY_COLLECTED counter as currency pickups, with the same
        /// truncation of the amount.
        /// </summary>
        private void HandleFollowupCurrency(float amount)
        {
            IncrementIntStat("CURRENCY_COLLECTED", (int)amount);
        }

        /// <summary>
        /// Adds to a Steam int stat, then writes to Steam only now and then so that frequent events
        /// such as kills do not each cause a store call. The check uses the value read before the
        /// increment, so with the default interval of 100 a flush happens when the old value is 0,
        /// 100, 200 and so on. For example, kills going 99 to 100 do not flush, but 100 to 101
        /// does. Large additions can skip every multiple: currency going from 63 to 163 reads 63,
        /// so it does not flush. A maxFlushInterval of 0 flushes on every call. Unflushed changes
        /// stay pending until a later flush, at the latest in OnDestroy.
        /// </summary>
        private void IncrementIntStat(string statName, int addedAmount = 1, int maxFlushInterval = 100)
        {
            if (!initialized)
                return;

            // When GetStat reports failure, the method logs a warning and returns, so no change is
            // made or queued and isDirty is left as it was.
            if (!SteamUserStats.GetStat(statName, out int value))
            {
                Debug.LogWarning("Steam int stat " + statName + " doesn't exist!");
                return;
            }

            SteamUserStats.SetStat(statName, value + addedAmount);
            isDirty = true;

            // The modulo uses the value read before adding. With the default interval, a stat read
            // as 300 flushes, while one read as 299 does not, even though it becomes 300.
            if (maxFlushInterval == 0 || value % maxFlushInterval == 0)
                FlushStats();
        }

        /// <summary>
        /// Each achievement is set at most once. A repeat call costs only the GetAchievement read,
        /// with no set and no store. Every caller in this class uses the default flush of true, so
        /// each new unlock is stored immediately and also carries any pending counter changes.
        /// </summary>
        private void UnlockAchievement(string achievementName, bool flush = true)
        {
            if (!initialized)
                return;

            if (!SteamUserStats.GetAchievement(achievementName, out bool achieved))
            {
                Debug.LogWarning("Steam achievement " + achievementName + " doesn't exist!");
                return;
            }

            // Returning here keeps isDirty unchanged, so events that fire often, such as mission
            // clears, do not cause store calls for achievements already earned.
            if (achieved)
                return;

            SteamUserStats.SetAchievement(achievementName);
            isDirty = true;

            // print is MonoBehaviour's wrapper around Debug.Log.
            print("Handling achievement " + achievementName + ".");
            if (flush)
                FlushStats();
        }

        /// <summary>
        /// Both failures return silently and leave initialized false, which makes the whole handler
        /// inert for this instance. RequestCurrentStats only sends the request, so initialized
        /// becomes true before the stats themselves have arrived.
        /// </summary>
        private void Initialize()
        {
            if (!SteamManager.Initialized)
            {
                return;
            }

            if (!SteamUserStats.RequestCurrentStats())
            {
                return;
            }

            initialized = true;

            print("Steam Stats & Achievements brought to you by [YOUR AD HERE].");
        }

        /// <summary>
        /// This is the single point of contact for StoreStats, shared by increments, unlocks and
        /// OnDestroy. The isDirty check keeps repeated calls from sending anything when nothing has
        /// changed since the last store.
        /// </summary>
        private void FlushStats()
        {
            if (!isDirty)
                return;

            SteamUserStats.StoreStats();
            isDirty = false;
        }

        /// <summary>
        /// Passing true asks Steam to clear achievements as well as stats. This method does not use
        /// the initialized check or the isDirty flag that the other writers go through.
        /// </summary>
        private void ResetSteamStatsAndAchievements()
        {
            SteamUserStats.ResetAllStats(true);

            print("Resetting all Steam Stats & Achievements.");
        }
    }
}
