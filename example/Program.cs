// Does the host's part: creates the plugin as the mod loader would, calls its Awake as the engine
// would, then asks the patched Skills methods as the game would.
// Usage: dotnet run --project example -- <SkillType> <level>, e.g. Swords 150
using System.Globalization;
using System.Reflection;
using SkillLimitExtenderDamagePatch;

var skillType = Enum.Parse<Skills.SkillType>(args[0], ignoreCase: true);
float level = float.Parse(args[1], CultureInfo.InvariantCulture);

var plugin = new Plugin();
typeof(Plugin).GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(plugin, null);

var skills = new Skills();
skills.SetSkillLevel(skillType, level);
skills.GetRandomSkillRange(out float min, out float max, skillType);
Console.WriteLine($"{skillType} at level {level}: damage range {min:F3}-{max:F3}");
Console.WriteLine($"Damage factor: {skills.GetRandomSkillFactor(skillType):F3}");
