/*
 * Replaces the game's skill-based damage roll with a configurable curve by using Harmony prefixes
 * on Skills.GetRandomSkillRange and Skills.GetRandomSkillFactor. Awake binds four config entries
 * and then applies the patches, and the static helpers read those entries, so they rely on Awake
 * having run first. Each prefix reads the skill factor and passes it to GetDamageRange. Up to a
 * factor of 1, that gives a band of ±0.15 around a reshaped center. Above 1, it scales the
 * level-100 band by a power curve. Each prefix returns false, so the original game method never
 * runs.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace SkillLimitExtenderDamagePatch;

[BepInPlugin("soltavik.skilllimitextenderdamagepatch", "Skill Limit Extender Damage Patch", "1.0.0")]
public class Plugin : BaseUnityPlugin
{
    /// <summary>
    /// Assigned in Awake; LogStatic checks it for null so logging before Awake is silently skipped.
    /// </summary>
    internal static ManualLogSource Log;

    /// <summary>
    /// Together with ReferenceDamageMultiplier, this fixes the exponent of the curve used above
    /// factor 1.
    /// </summary>
    private static ConfigEntry<int> ReferenceSkillLevel;
    private static ConfigEntry<float> ReferenceDamageMultiplier;

    /// <summary>
    /// Together with VanillaDamageExponent, this shapes only the center of the 0–1 factor range.
    /// </summary>
    private static ConfigEntry<float> VanillaDamageMultiplier;
    private static ConfigEntry<float> VanillaDamageExponent;

    private void Awake()
    {
        Log = Logger;

        ReferenceSkillLevel = Config.Bind(
            "Damage",
            "ReferenceSkillLevel",
            200,
            "The skill level at which the extended damage curve reaches ReferenceDamageMultiplier.\n" +
            "For example, with ReferenceSkillLevel = 200 and ReferenceDamageMultiplier = 1.5,\n" +
            "the damage at skill level 200 will be 1.5 times the damage at skill level 100.\n" +
            "The multiplier follows an exponential curve:\n" +
            "    multiplier = (level / 100) ^ exponent\n" +
            "The exponent is calculated automatically from ReferenceSkillLevel\n" +
            "and ReferenceDamageMultiplier."
        );

        ReferenceDamageMultiplier = Config.Bind(
            "Damage",
            "ReferenceDamageMultiplier",
            1.5f,
            "The damage multiplier reached at ReferenceSkillLevel.\n" +
            "For example, 1.5 means that at skill level 200 the damage will be\n" +
            "150% of the damage at skill level 100\n" +
            "1.0 means that no additional damage increase is applied above skill level 100."
        );

        VanillaDamageMultiplier = Config.Bind(
            "Damage",
            "VanillaDamageMultiplier",
            1.0f,
            "Controls how much of the vanilla skill-based damage increase is applied.\n" +
            "1.0 preserves the full vanilla damage increase.\n" +
            "0.5 means skills provide 50% of their normal additional damage.\n" +
            "0.0 means skill level does not increase the center damage factor at all.\n" +
            "This does NOT multiply the entire weapon damage.\n" +
            "Instead, it modifies only the damage increase provided by skill levels.\n" +
            "Formula:\n" +
            "    center = 0.4 + 0.6 * ((level / 100) ^ VanillaDamageExponent) * VanillaDamageMultiplier\n" +
            "The resulting damage at level 100 becomes the baseline for all levels above 100."
        );

        VanillaDamageExponent = Config.Bind(
            "Damage",
            "VanillaDamageExponent",
            1.0f,
            "Controls the shape of the skill-damage progression from level 0 to 100.\n" +
            "1.0 preserves the vanilla progression shape.\n" +
            "Values above 1.0 make damage increase more slowly at lower skill levels\n" +
            "and catch up toward level 100.\n" +
            "Values below 1.0 make damage increase faster at lower skill levels.\n" +
            "This value changes the progression curve but does not directly control\n" +
            "the final level-100 damage; VanillaDamageMultiplier controls that.\n" +
            "Formula:\n" +
            "    progression = (level / 100) ^ VanillaDamageExponent"
        );

        // PatchAll applies every HarmonyPatch-attributed class in this assembly, including the two
        // nested prefix classes below. It runs after binding, so the prefixes never see unbound
        // entries.
        var harmony = new Harmony("soltavik.skilllimitextenderdamagepatch");
        harmony.PatchAll();

        Logger.LogInfo("SkillLimitExtenderDamagePatch loaded!");
        Logger.LogInfo($"VanillaDamageMultiplier = {VanillaDamageMultiplier.Value:F3}");
        Logger.LogInfo($"VanillaDamageExponent = {VanillaDamageExponent.Value:F3}");
        Logger.LogInfo($"ReferenceSkillLevel = {ReferenceSkillLevel.Value}");
        Logger.LogInfo($"ReferenceDamageMultiplier = {ReferenceDamageMultiplier.Value:F3}");
    }

    internal static void LogStatic(string message)
    {
        Log?.LogInfo(message);
    }

    /// <summary>
    /// Clamps the factor to 0–1, so anything above level 100 gets the level-100 center. Example:
    /// factor 0.5 with exponent 1 and multiplier 1 gives 0.4 + 0.6 * 0.5 = 0.7.
    /// </summary>
    internal static float GetBaseDamageCenter(float skillFactor)
    {
        float baseSkillFactor = Mathf.Clamp01(skillFactor);

        float vanillaMultiplier = VanillaDamageMultiplier.Value;
        float vanillaExponent = VanillaDamageExponent.Value;

        // A negative multiplier becomes 0, which leaves a flat center of 0.4. A non-positive
        // exponent falls back to 1 rather than producing a degenerate power.
        if (vanillaMultiplier < 0f)
        {
            vanillaMultiplier = 0f;
        }

        if (vanillaExponent <= 0f)
        {
            vanillaExponent = 1f;
        }

        float progression =
            Mathf.Pow(baseSkillFactor, vanillaExponent);

        return 0.4f + 0.6f * progression * vanillaMultiplier;
    }

    internal static void GetBaseDamageRange(
        float skillFactor,
        out float min,
        out float max)
    {
        float center =
            GetBaseDamageCenter(skillFactor);

        // Both bounds are clamped to 0–1, so the band is cut at the top. A center of 0.7 gives
        // 0.55–0.85, but a center of 1.0 gives 0.85–1.0.
        min = Mathf.Clamp01(center - 0.15f);
        max = Mathf.Clamp01(center + 0.15f);
    }

    /// <summary>
    /// Solves exponent = ln(refMultiplier) / ln(refFactor) so that refFactor ^ exponent equals
    /// refMultiplier. With the defaults 200 and 1.5, the exponent is ln 1.5 / ln 2 ≈ 0.585, which
    /// gives about 1.27 at factor 1.5 and 1.5 at factor 2. A multiplier below 1 makes the exponent
    /// negative, so damage falls as level rises.
    /// </summary>
    internal static float GetExtendedDamageMultiplier(float skillFactor)
    {
        if (skillFactor <= 1f)
        {
            return 1f;
        }

        float referenceSkillFactor =
            ReferenceSkillLevel.Value / 100f;

        float referenceMultiplier =
            ReferenceDamageMultiplier.Value;

        // A reference level of 100 or less would make the log zero or negative, so it falls back
        // to factor 2, which is level 200.
        if (referenceSkillFactor <= 1f)
        {
            referenceSkillFactor = 2f;
        }

        if (referenceMultiplier <= 0f)
        {
            referenceMultiplier = 1f;
        }

        // With a multiplier of 1 the exponent would be 0, so this returns the flat result
        // directly.
        if (Mathf.Approximately(referenceMultiplier, 1f))
        {
            return 1f;
        }

        float exponent =
            Mathf.Log(referenceMultiplier)
            / Mathf.Log(referenceSkillFactor);

        return Mathf.Pow(skillFactor, exponent);
    }

    internal static void GetDamageRange(
        float skillFactor,
        out float min,
        out float max)
    {
        // Below or at level 100 the base band is used unscaled. Above that, the level-100 band is
        // multiplied. Example: with defaults at factor 2, 0.85–1.0 becomes 1.275–1.5, so only this
        // branch can exceed 1.
        if (skillFactor <= 1f)
        {
            GetBaseDamageRange(skillFactor, out min, out max);
            return;
        }

        // Fixed at 1 so that every level above 100 scales the same level-100 baseline.
        GetBaseDamageRange(1f, out float baseMin, out float baseMax);

        float multiplier =
            GetExtendedDamageMultiplier(skillFactor);

        min = baseMin * multiplier;
        max = baseMax * multiplier;
    }

    [HarmonyPatch(typeof(Skills), nameof(Skills.GetRandomSkillRange))]
    private static class GetRandomSkillRangePatch
    {
        private static bool Prefix(
            Skills __instance,
            ref float min,
            ref float max,
            Skills.SkillType skillType)
        {
            float skillFactor =
                __instance.GetSkillFactor(skillType);

            // Writes straight into the caller's ref min and max, so returning false hands the
            // caller this range instead of the game's own.
            GetDamageRange(
                skillFactor,
                out min,
                out max
            );

            // The multiplier is recomputed here only for the log line, and logging happens only
            // above level 100.
            if (skillFactor > 1f)
            {
                float multiplier =
                    GetExtendedDamageMultiplier(skillFactor);

                LogStatic(
                    $"Skill range: {skillType}, " +
                    $"skillFactor={skillFactor:F3}, " +
                    $"extended={multiplier:F3}, " +
                    $"range={min:F3}-{max:F3}"
                );
            }

            return false;
        }
    }

    [HarmonyPatch(
        typeof(Skills),
        nameof(Skills.GetRandomSkillFactor),
        new[] { typeof(Skills.SkillType) })]
    private static class GetRandomSkillFactorPatch
    {
        private static bool Prefix(
            Skills __instance,
            Skills.SkillType skillType,
            ref float __result)
        {
            float skillFactor =
                __instance.GetSkillFactor(skillType);

            GetDamageRange(
                skillFactor,
                out float min,
                out float max
            );

            // Random.value lies in 0–1, so the result is an interpolated draw anywhere from min to
            // max.
            __result =
                Mathf.Lerp(
                    min,
                    max,
                    UnityEngine.Random.value
                );

            if (skillFactor > 1f)
            {
                float multiplier =
                    GetExtendedDamageMultiplier(skillFactor);

                LogStatic(
                    $"Damage factor: {skillType}, " +
                    $"skillFactor={skillFactor:F3}, " +
                    $"extended={multiplier:F3}, " +
                    $"range={min:F3}-{max:F3}, " +
                    $"result={__result:F3}"
                );
            }

            return false;
        }
    }
}
