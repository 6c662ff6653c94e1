/*
 * Drives the plugin through the host's steps and checks what it produces. Each test resets or
 * writes the settings file, constructs Plugin, invokes its non-public Awake by reflection and sets
 * a Swords level. It then asserts on the damage range, on factors drawn from it, on the settings
 * file written back and on the console log, with expected numbers worked out by hand.
 */
using System.Reflection;
using SkillLimitExtenderDamagePatch;
using Xunit;

// The plugin's settings are static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class PluginTests
{
    /// <summary>
    /// Must equal the path the BaseUnityPlugin stub builds from the plugin's GUID, or the settings
    /// written here are not the ones the plugin reads.
    /// </summary>
    private const string SettingsPath = "BepInEx/config/soltavik.skilllimitextenderdamagepatch.cfg";

    /// <summary>
    /// xUnit makes a new instance for each test, so each test starts with an empty log.
    /// </summary>
    private readonly StringWriter console = new();

    // Does the host's part as the example does: settings file, plugin, Awake, a skill's level.
    private Skills Load(float level, string? settings = null)
    {
        Directory.CreateDirectory("BepInEx/config");
        // Deleting the file first makes a null settings argument mean defaults, not the values a
        // previous test left behind.
        File.Delete(SettingsPath);
        if (settings != null)
        {
            // Each ';' becomes a line break so one InlineData string can hold several settings, so
            // "A = 1;B = 2" becomes a Damage section with two lines.
            File.WriteAllText(SettingsPath, "[Damage]\n" + settings.Replace(';', '\n'));
        }
        // Redirected before the plugin is built and Awake runs, so the load messages are captured
        // too.
        Console.SetOut(console);
        var plugin = new Plugin();
        typeof(Plugin).GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(plugin, null);
        var skills = new Skills();
        skills.SetSkillLevel(Skills.SkillType.Swords, level);
        return skills;
    }

    private static void AssertRange(Skills skills, float expectedMin, float expectedMax)
    {
        skills.GetRandomSkillRange(out float min, out float max, Skills.SkillType.Swords);
        // Compares within an absolute tolerance of 0.001.
        Assert.Equal(expectedMin, min, 0.001);
        Assert.Equal(expectedMax, max, 0.001);
    }

    [Fact]
    public void Load_WritesAllFourSettingsAndLogsThem()
    {
        Load(50);

        string file = File.ReadAllText(SettingsPath);
        Assert.Contains("[Damage]", file);
        Assert.Contains("## The damage multiplier reached at ReferenceSkillLevel.", file);
        foreach (string line in new[] { "ReferenceSkillLevel = 200", "ReferenceDamageMultiplier = 1.5",
                     "VanillaDamageMultiplier = 1", "VanillaDamageExponent = 1" })
        {
            Assert.Contains(line, file);
        }
        Assert.Contains("SkillLimitExtenderDamagePatch loaded!", console.ToString());
        Assert.Contains("ReferenceDamageMultiplier = 1.500", console.ToString());
    }

    [Theory]
    [InlineData(50, 0.55, 0.85)]
    [InlineData(200, 1.275, 1.5)]
    public void Range_WithDefaults_FollowsTheCurveAndLogsAbove100(float level, float min, float max)
    {
        AssertRange(Load(level), min, max);

        // Level 50 must log no range line and level 200 must log one. At 200 with the defaults,
        // 0.85..1.0 is scaled by 1.5 to 1.275..1.5.
        Assert.Equal(level > 100, console.ToString().Contains("Skill range: Swords"));
    }

    [Fact]
    public void Factor_Above100_IsDrawnInsideThePatchedRange()
    {
        Skills skills = Load(150);

        // 1.5 ^ (ln 1.5 / ln 2) ≈ 1.2677 times 0.85..1.0.
        var draws = Enumerable.Range(0, 200)
            .Select(_ => skills.GetRandomSkillFactor(Skills.SkillType.Swords)).ToList();
        // The bounds are 0.85 × 1.2677 ≈ 1.0775 and 1.0 × 1.2677, with the upper bound rounded up
        // to 1.2678.
        Assert.All(draws, draw => Assert.InRange(draw, 1.0775f, 1.2678f));
        // More than one distinct value shows the factor is drawn at random rather than fixed at
        // one end of the range.
        Assert.True(draws.Distinct().Count() > 1);
        Assert.Contains("Damage factor: Swords", console.ToString());
    }

    [Theory]
    // Center 0.4 + 0.6 * 0.5 ^ 2 * 0.5 = 0.475.
    [InlineData("VanillaDamageMultiplier = 0.5;VanillaDamageExponent = 2", 50, 0.325, 0.625)]
    // 0.85..1.0 at level 100, times 3 ^ (ln 2 / ln 3) = 2.
    [InlineData("ReferenceSkillLevel = 300;ReferenceDamageMultiplier = 2", 300, 1.7, 2.0)]
    public void Settings_FromTheFile_ChangeTheCurve(string settings, float level, float min, float max)
    {
        AssertRange(Load(level, settings), min, max);
    }

    [Theory]
    // A negative multiplier acts as 0: center 0.4.
    [InlineData("VanillaDamageMultiplier = -1", 50, 0.25, 0.55)]
    // A non-positive exponent acts as 1.
    [InlineData("VanillaDamageExponent = 0", 50, 0.55, 0.85)]
    // A reference level at or below 100 acts as 200.
    [InlineData("ReferenceSkillLevel = 100", 200, 1.275, 1.5)]
    // A non-positive reference multiplier acts as 1: no extension.
    [InlineData("ReferenceDamageMultiplier = 0", 200, 0.85, 1.0)]
    public void Settings_OutOfRange_FallBack(string settings, float level, float min, float max)
    {
        AssertRange(Load(level, settings), min, max);
    }
}
