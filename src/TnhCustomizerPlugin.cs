/*
 * Lets the player switch off individual Take and Hold encryption types and Institution construct
 * spawners through BepInEx config entries. Awake binds the settings, groups encryption types by
 * tier and applies the Harmony patches in Patches. The patches reroute the hold point's reads of
 * the current phase's encryption type and target counts to the static Get*ForPhase methods. In
 * System target mode those methods build one substitute per phase, cache it in _tnhPhases, and
 * reuse it on every later read. The LoadFromSettings postfix clears that cache for each new run,
 * and the construct prefixes skip spawning when their setting is on.
 */
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using FistVR;
using UnityEngine;
using HarmonyLib;
using System.Reflection.Emit;

namespace Lanvovan.TnhCustomizer;

[BepInProcess("h3vr.exe")]
[BepInPlugin(Id, "TNH Customizer", "1.0.0")]
public class TnhCustomizerPlugin : BaseUnityPlugin
{
    /// <summary>
    /// Used both as the plugin GUID and as the Harmony instance id in Awake.
    /// </summary>
    public const string Id = "Lanvovan.TNHCustomizer";

    public static string Name => "TNH Customizer";

    public static string Version => "1.0.0";

    /// <summary>
    /// Filled in Awake with one entry per TNH_EncryptionType value; a true Value means that type
    /// must not be chosen.
    /// </summary>
    internal static readonly Dictionary<TNH_EncryptionType, ConfigEntry<bool>>
        ConfigDisableEncryptionTypes = new();
    /// <summary>
    /// The null! construct fields are assigned in Awake before any patch that reads them is
    /// applied.
    /// </summary>
    internal static ConfigEntry<bool> ConfigDisableConstructSentinel = null!;
    internal static ConfigEntry<bool> ConfigDisableConstructBlister = null!;
    internal static ConfigEntry<bool> ConfigDisableConstructFloater = null!;
    internal static ConfigEntry<bool> ConfigDisableConstructIris = null!;
    internal static ConfigEntry<bool> ConfigDisableConstructNode = null!;

    /// <summary>
    /// Tier numbers run from 0 to 3, the range GetHoldPhaseOverride searches and diffBonus indexes.
    /// Awake reads this table with the indexer, so every enum value needs an entry here or Awake
    /// throws before patching.
    /// </summary>
    private static readonly Dictionary<TNH_EncryptionType, int> _encryptionTierLookup = new()
    {
        [TNH_EncryptionType.Static] = 0,
        [TNH_EncryptionType.Panopticon] = 1,
        [TNH_EncryptionType.GoldAura] = 1,
        [TNH_EncryptionType.CCTV] = 1,
        [TNH_EncryptionType.PowerUpDistraction] = 2,
        [TNH_EncryptionType.Golems] = 2,
        [TNH_EncryptionType.SmallPopUpRangeIncrease] = 3,
        [TNH_EncryptionType.BreakableGlass] = 2,
        [TNH_EncryptionType.Grid] = 2,
        [TNH_EncryptionType.LargePopUptRangeIncrease] = 3,
        [TNH_EncryptionType.Matrix] = 3
    };

    /// <summary>
    /// Built in Awake from _encryptionTierLookup, mapping each tier to its encryption types in enum
    /// order.
    /// </summary>
    private static readonly Dictionary<int, List<TNH_EncryptionType>> _encryptionTierLookupInverse = new();

    /// <summary>
    /// Per-phase cache of substitutes, so the encryption and target counts stay consistent between
    /// reads of the same phase during a hold.
    /// </summary>
    private static readonly Dictionary<TNH_HoldChallenge.Phase, TnhPhaseOverride> _tnhPhases = new();

    /// <summary>
    /// Hides the base Logger so the static helpers can log; it is set at the start of Awake.
    /// </summary>
    internal static new ManualLogSource Logger { get; private set; } = null!;

    private void Awake()
    {
        Logger = base.Logger;

        foreach (var encryptionType in System.Enum.GetValues(typeof(TNH_EncryptionType)).Cast<TNH_EncryptionType>())
        {
            // Key and description come from the enum name, so each encryption type gets its own
            // toggle under "Encryptions".
            ConfigDisableEncryptionTypes[encryptionType] = Config.Bind
            (
                "Encryptions",
                $"Disable{encryptionType}Encryption",
                false,
                $"Prevents the {encryptionType} encryption from spawning during TNH."
            );
            
            // The lookup builds the inverse table in the same pass, which gives
            // TryGetEncryptionFromTier the types sharing a tier.
            var tier = _encryptionTierLookup[encryptionType];
            if (!_encryptionTierLookupInverse.ContainsKey(tier))
                _encryptionTierLookupInverse[tier] = new List<TNH_EncryptionType>();
            _encryptionTierLookupInverse[tier].Add(encryptionType);
        }
        
        ConfigDisableConstructSentinel = Config.Bind
        (
            "Institution Constructs",
            $"DisableSentinel",
            false,
            $"Prevents the Sentinel constructs from spawning on Institution."
        );
        
        ConfigDisableConstructBlister = Config.Bind
        (
            "Institution Constructs",
            $"DisableBlister",
            false,
            $"Prevents the Blister constructs from spawning on Institution."
        );
        
        ConfigDisableConstructFloater = Config.Bind
        (
            "Institution Constructs",
            $"DisableFloater",
            false,
            $"Prevents the Floater constructs from spawning on Institution."
        );
        
        ConfigDisableConstructIris = Config.Bind
        (
            "Institution Constructs",
            $"DisableIris",
            false,
            $"Prevents the Iris constructs from spawning on Institution."
        );
        
        ConfigDisableConstructNode = Config.Bind
        (
            "Institution Constructs",
            $"DisableNode",
            false,
            $"Prevents the Node constructs from spawning on Institution."
        );

        // Patching comes last, so the config entries and tier tables are ready before any patched
        // game code can call into this class.
        Harmony.CreateAndPatchAll(typeof(Patches), Id);
    }

    /// <summary>
    /// Called from the LoadFromSettings postfix so substitutes from an earlier run are not reused.
    /// </summary>
    internal static void ResetState()
    { 
        _tnhPhases.Clear();
    }

    /// <summary>
    /// Outside System target mode the phase's own encryption is returned and nothing is cached.
    /// Otherwise the first call for a phase creates its substitute, and the two target-count
    /// getters read the same cached entry.
    /// </summary>
    internal static TNH_EncryptionType GetEncryptionTypeForPhase(TNH_HoldPoint holdPoint)
    {
        var phase = holdPoint.m_curPhase;

        if (holdPoint.M.TargetMode != TNHSetting_TargetMode.System)
            return phase.Encryption;
        
        if (!_tnhPhases.ContainsKey(phase))
            _tnhPhases.Add(phase, GetHoldPhaseOverride(holdPoint));
        
        return _tnhPhases[phase].Type;
    }
    
    internal static int GetMinTargetsForPhase(TNH_HoldPoint holdPoint)
    {
        var phase = holdPoint.m_curPhase;

        if (holdPoint.M.TargetMode != TNHSetting_TargetMode.System)
            return phase.MinTargets;
        
        if (!_tnhPhases.ContainsKey(phase))
            _tnhPhases.Add(phase, GetHoldPhaseOverride(holdPoint));
        
        return _tnhPhases[phase].MinEncryptions;
    }
    
    internal static int GetMaxTargetsForPhase(TNH_HoldPoint holdPoint)
    {
        var phase = holdPoint.m_curPhase;
        
        if (holdPoint.M.TargetMode != TNHSetting_TargetMode.System)
            return phase.MaxTargets;
        
        if (!_tnhPhases.ContainsKey(phase))
            _tnhPhases.Add(phase, GetHoldPhaseOverride(holdPoint));
        
        return _tnhPhases[phase].MaxEncryptions;
    }

    /// <summary>
    /// Keeps the phase's encryption when it is enabled; otherwise it picks an enabled type from the
    /// same tier, then lower tiers, then higher ones, and adjusts the target counts by how far it
    /// moved.
    /// </summary>
    private static TnhPhaseOverride GetHoldPhaseOverride(TNH_HoldPoint holdPoint)
    {
        var phase = holdPoint.m_curPhase;

        var encryptionType = phase.Encryption;
        
        if (!ConfigDisableEncryptionTypes[encryptionType].Value)
            return new TnhPhaseOverride(encryptionType, phase.MinTargets, phase.MaxTargets);

        var oldTier = _encryptionTierLookup[encryptionType];

        // Same tier: the counts are left unchanged.
        if (TryGetEncryptionFromTier(oldTier, out var type))
            return new TnhPhaseOverride(type, phase.MinTargets, phase.MaxTargets);

        var maxTargetsInHold = holdPoint.GetMaxTargsInHold();
        // Bonus targets for dropping to an easier tier, indexed by tier distance (1 to 3).
        var diffBonus = new int[] { 0, 2, 4, 7 };

        // Example: Golems (tier 2) is disabled and no tier 2 type is enabled, but tier 1 has one;
        // distance 1 adds 2, so targets 3–4 become 5–6, each capped at GetMaxTargsInHold().
        for (var newTier = oldTier - 1; newTier >= 0; newTier--)
        {
            var tierDiff = (oldTier - newTier);
            if (TryGetEncryptionFromTier(newTier, out type))
                return new TnhPhaseOverride(type,
                    Mathf.Min(phase.MinTargets + diffBonus[tierDiff], maxTargetsInHold),
                    Mathf.Min(phase.MaxTargets + diffBonus[tierDiff], maxTargetsInHold)
                );
        }

        // Reached only when no lower tier has an enabled type; moving up one tier removes one
        // target from each bound, never going below 1.
        for (var newTier = oldTier + 1; newTier < 4; newTier++)
        {
            var tierDiff = (newTier - oldTier);
            if (TryGetEncryptionFromTier(newTier, out type))
            {
                var newMin = Mathf.Max(phase.MinTargets - tierDiff, 1);
                var newMax = Mathf.Max(phase.MaxTargets - tierDiff, 1);
                // A tier 3 substitute always gets exactly one target, whatever the distance.
                if (newTier == 3)
                {
                    newMin = 1;
                    newMax = 1;
                }
                
                return new TnhPhaseOverride(type, newMin, newMax);
            }
        }
        
        // Reached when all encryption types are disabled; the LoadFromSettings postfix switches to
        // StaticSosigs in that case, so System mode should not request a substitute.
        Logger.LogError($"Somehow, no valid encryption types were found for the current settings.");
        return new TnhPhaseOverride(TNH_EncryptionType.Static, 2, maxTargetsInHold);
    }

    /// <summary>
    /// Returns false when the tier has no entries or every type in it is disabled.
    /// </summary>
    private static bool TryGetEncryptionFromTier(int tier, out TNH_EncryptionType type)
    {
        if (!_encryptionTierLookupInverse.ContainsKey(tier))
        {
            type = default;
            return false;
        }

        var enabledEncryptions = _encryptionTierLookupInverse[tier]
            .Where(t => !ConfigDisableEncryptionTypes[t].Value).ToArray();

        if (enabledEncryptions.Length == 0)
        {
            type = default;
            return false;
        }

        // Range's upper bound is exclusive for ints, so each enabled type in the tier is equally
        // likely.
        type = enabledEncryptions[UnityEngine.Random.Range(0, enabledEncryptions.Length)];
        return true;
    }

    /// <summary>
    /// Immutable replacement values for one phase, stored in _tnhPhases.
    /// </summary>
    private class TnhPhaseOverride
    {
        public TNH_EncryptionType Type { get; }
        public int MinEncryptions { get; }
        public int MaxEncryptions { get; }

        public TnhPhaseOverride(TNH_EncryptionType type, int minEncryptions, int maxEncryptions)
        {
            Type = type;
            MinEncryptions = minEncryptions;
            MaxEncryptions = maxEncryptions;
        }
    }
}

internal static class Patches
{
    /// <summary>
    /// Runs after the game reads its TNH settings: it can change the target mode, and it clears the
    /// phase cache for the new run.
    /// </summary>
    [HarmonyPatch(typeof(TNH_Manager), nameof(TNH_Manager.LoadFromSettings))]
    [HarmonyPostfix]
    public static void TNHManager_LoadFromSettings(TNH_Manager __instance)
    {
        // Counts the encryption types that are still enabled.
        var numAllowedEncryptions = TnhCustomizerPlugin.ConfigDisableEncryptionTypes.Values.Count(x => !x.Value);
        var staticAllowed = !TnhCustomizerPlugin.ConfigDisableEncryptionTypes[TNH_EncryptionType.Static].Value;
        
        // With nothing enabled the mode becomes StaticSosigs. With exactly one enabled and that
        // one Static, it becomes StaticQuantity. Any other combination keeps the player's mode.
        __instance.TargetMode = numAllowedEncryptions switch
        {
            0 => TNHSetting_TargetMode.StaticSosigs,
            1 when staticAllowed => TNHSetting_TargetMode.StaticQuantity,
            _ => __instance.TargetMode
        };
        
        TnhCustomizerPlugin.ResetState();
    }

    [HarmonyPatch(typeof(TNH_HoldPoint), nameof(TNH_HoldPoint.IdentifyEncryption))]
    [HarmonyPatch(typeof(TNH_HoldPoint), nameof(TNH_HoldPoint.SpawnTargetGroup))]
    [HarmonyTranspiler]
    public static IEnumerable<CodeInstruction> HoldPoint_ReplacePhaseEncryptionType(IEnumerable<CodeInstruction> instructions)
    {
        var holdPoint_m_curPhase = AccessTools.Field(typeof(TNH_HoldPoint), "m_curPhase");
        var phase_Encryption = AccessTools.Field(typeof(TNH_HoldChallenge.Phase), "Encryption");
        var info = AccessTools.Method(typeof(TnhCustomizerPlugin), nameof(TnhCustomizerPlugin.GetEncryptionTypeForPhase));

        return new CodeMatcher(instructions)
            .MatchForward(false,
                new CodeMatch(OpCodes.Ldarg_0),
                new CodeMatch(OpCodes.Ldfld, holdPoint_m_curPhase),
                new CodeMatch(OpCodes.Ldfld, phase_Encryption)
            )
            .ThrowIfInvalid("HoldPoint_ReplacePhaseEncryptionType IL match failed :c")
            .Advance(1)
            .RemoveInstructions(2)
            .Insert(new CodeInstruction(OpCodes.Call, info))
            .InstructionEnumeration();
    }

    [HarmonyPatch(typeof(TNH_HoldPoint), nameof(TNH_HoldPoint.SpawnWarpInMarkers))]
    [HarmonyTranspiler]
    public static IEnumerable<CodeInstruction> TNHHoldPoint_SpawnWarpInMarkers(IEnumerable<CodeInstruction> instructions)
    {
        var holdPoint_m_curPhase = AccessTools.Field(typeof(TNH_HoldPoint), "m_curPhase");
        var phase_Encryption = AccessTools.Field(typeof(TNH_HoldChallenge.Phase), "Encryption");
        var phase_MinTargets = AccessTools.Field(typeof(TNH_HoldChallenge.Phase), "MinTargets");
        var phase_MaxTargets = AccessTools.Field(typeof(TNH_HoldChallenge.Phase), "MaxTargets");
        
        var min = AccessTools.Method(typeof(TnhCustomizerPlugin), nameof(TnhCustomizerPlugin.GetMinTargetsForPhase));
        var max = AccessTools.Method(typeof(TnhCustomizerPlugin), nameof(TnhCustomizerPlugin.GetMaxTargetsForPhase));
        
        return new CodeMatcher(instructions)
            .MatchForward(false,
                new CodeMatch(OpCodes.Ldarg_0),
                new CodeMatch(OpCodes.Ldfld, holdPoint_m_curPhase),
                new CodeMatch(OpCodes.Ldfld, phase_Encryption)
            )
            .Advance(1)
            .RemoveInstructions(2)
            .Insert(new CodeInstruction(OpCodes.Call, AccessTools.Method(typeof(TnhCustomizerPlugin), nameof(TnhCustomizerPlugin.GetEncryptionTypeForPhase))))
            
            .MatchForward(false,
                new CodeMatch(OpCodes.Ldarg_0),
                new CodeMatch(OpCodes.Ldarg_0),
                new CodeMatch(OpCodes.Ldfld, holdPoint_m_curPhase),
                new CodeMatch(OpCodes.Ldfld, phase_MinTargets),
                new CodeMatch(OpCodes.Ldarg_0),
                new CodeMatch(OpCodes.Ldfld, holdPoint_m_curPhase),
                new CodeMatch(OpCodes.Ldfld, phase_MaxTargets)
            )
            .ThrowIfInvalid("TNHHoldPoint_SpawnWarpInMarkers IL match failed :c")
            .Advance(1)
            .RemoveInstructions(6)
            .Insert(
                new CodeInstruction(OpCodes.Ldarg_0),
                new CodeInstruction(OpCodes.Call, min),
                new CodeInstruction(OpCodes.Ldarg_0),
                new CodeInstruction(OpCodes.Call, max)
            )
            .InstructionEnumeration();
    }
    
    /// <summary>
    /// Each construct prefix returns false when its toggle is on, which makes Harmony skip the
    /// game's SpawnConstructs for that spawner.
    /// </summary>
    [HarmonyPatch(typeof(Construct_Blister_Volume), nameof(Construct_Blister_Volume.SpawnConstructs))]
    [HarmonyPrefix]
    public static bool Prefix_ConstructBlisterVolume()
    {
        return !TnhCustomizerPlugin.ConfigDisableConstructBlister.Value;
    }
    
    [HarmonyPatch(typeof(Construct_Floater_Volume), nameof(Construct_Floater_Volume.SpawnConstructs))]
    [HarmonyPrefix]
    public static bool Prefix_ConstructFloaterVolume()
    {
        return !TnhCustomizerPlugin.ConfigDisableConstructFloater.Value;
    }
    
    [HarmonyPatch(typeof(Construct_Iris_Volume), nameof(Construct_Iris_Volume.SpawnConstructs))]
    [HarmonyPrefix]
    public static bool Prefix_ConstructIrisVolume()
    {
        return !TnhCustomizerPlugin.ConfigDisableConstructIris.Value;
    }
    
    [HarmonyPatch(typeof(Construct_Node_Volume), nameof(Construct_Node_Volume.SpawnConstructs))]
    [HarmonyPrefix]
    public static bool Prefix_ConstructNodeVolume()
    {
        return !TnhCustomizerPlugin.ConfigDisableConstructNode.Value;
    }
    
    [HarmonyPatch(typeof(Construct_Sentinel_Path), nameof(Construct_Sentinel_Path.SpawnConstructs))]
    [HarmonyPrefix]
    public static bool Prefix_ConstructSentinelPath()
    {
        return !TnhCustomizerPlugin.ConfigDisableConstructSentinel.Value;
    }
}
