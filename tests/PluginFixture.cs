using System.Reflection;
using FistVR;
using Lanvovan.TnhCustomizer;
using Xunit;

namespace TnhCustomizer.Tests;

/// <summary>
/// Starts the plug-in once a process, as the mod loader does, in a fresh working directory whose
/// config file holds one option, saved as true. Awake patches the game, so every test shares it.
/// </summary>
public class PluginFixture
{
    public const string SavedOption = "DisableMatrixEncryption";

    public string ConfigPath { get; }

    /// <summary>The saved option's entry right after the start; the tests change the entries later.</summary>
    public bool SavedEntryAtStart { get; }

    public PluginFixture()
    {
        var directory = Directory.CreateTempSubdirectory("tnh-customizer-");
        Directory.SetCurrentDirectory(directory.FullName);
        ConfigPath = Path.Combine(directory.FullName, "BepInEx", "config", TnhCustomizerPlugin.Id + ".cfg");
        Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath)!);
        File.WriteAllLines(ConfigPath, ["[Encryptions]", $"{SavedOption} = true"]);

        var plugin = new TnhCustomizerPlugin();
        typeof(TnhCustomizerPlugin).GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(plugin, null);
        SavedEntryAtStart = TnhCustomizerPlugin.ConfigDisableEncryptionTypes[TNH_EncryptionType.Matrix].Value;
    }
}

/// <summary>The options are static, so the tests run one at a time.</summary>
[CollectionDefinition(Name)]
public class PluginCollection : ICollectionFixture<PluginFixture>
{
    public const string Name = "Plugin";
}

[Collection(PluginCollection.Name)]
public abstract class PluginTests
{
    /// <summary>Disables the given encryption kinds and enables every other, as a user's config file does.</summary>
    protected static void Disable(params TNH_EncryptionType[] disabled)
    {
        foreach (var (type, entry) in TnhCustomizerPlugin.ConfigDisableEncryptionTypes)
            entry.Value = disabled.Contains(type);
    }

    protected static TNH_Manager LoadRun(TNHSetting_TargetMode mode = TNHSetting_TargetMode.System)
    {
        var manager = new TNH_Manager { TargetMode = mode };
        manager.LoadFromSettings();
        return manager;
    }

    /// <summary>Plays a phase in a hold of the run as the game does.</summary>
    protected static TNH_HoldPoint Play(TNH_Manager manager, TNH_HoldChallenge.Phase phase, int targetSpawnPoints = 6)
    {
        var hold = new TNH_HoldPoint { M = manager, m_curPhase = phase, NumTargetSpawnPoints = targetSpawnPoints };
        hold.IdentifyEncryption();
        hold.SpawnWarpInMarkers();
        hold.SpawnTargetGroup();
        return hold;
    }

    protected static TNH_HoldChallenge.Phase Phase(TNH_EncryptionType encryption, int min, int max) =>
        new() { Encryption = encryption, MinTargets = min, MaxTargets = max };
}
