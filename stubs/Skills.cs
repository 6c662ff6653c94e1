// Stand-in for the game's Skills class (global namespace): a character's skill levels and the
// unmodded damage range rule that src/Plugin.cs replaces.
using UnityEngine;

public class Skills
{
    public enum SkillType { Swords, Axes, Bows, Unarmed }

    private readonly Dictionary<SkillType, float> levels = new();

    public void SetSkillLevel(SkillType skillType, float level) => levels[skillType] = level;

    /// <summary>Level / 100, not capped at 100.</summary>
    public float GetSkillFactor(SkillType skillType) => levels.GetValueOrDefault(skillType) / 100f;

    public void GetRandomSkillRange(out float min, out float max, SkillType skillType) =>
        GetVanillaRange(skillType, out min, out max);

    public float GetRandomSkillFactor(SkillType skillType)
    {
        GetVanillaRange(skillType, out float min, out float max);
        return Mathf.Lerp(min, max, UnityEngine.Random.value);
    }

    // Center 0.4 + 0.6 x factor (capped to 0..1), spread ±0.15 capped to 0..1.
    private void GetVanillaRange(SkillType skillType, out float min, out float max)
    {
        float center = 0.4f + 0.6f * Mathf.Clamp01(GetSkillFactor(skillType));
        min = Mathf.Clamp01(center - 0.15f);
        max = Mathf.Clamp01(center + 0.15f);
    }
}
