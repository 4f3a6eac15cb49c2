/*
 * Reads back the config file that the plug-in wrote at start and checks its layout and values. It
 * needs one Disable option per encryption kind and one per construct kind. Every option must read
 * false except the one the fixture saved as true, and the start must have loaded that saved value
 * into its entry.
 */
using FistVR;
using Xunit;

namespace TnhCustomizer.Tests;

public class ConfigTests(PluginFixture fixture) : PluginTests
{
    [Fact]
    public void StartWritesEveryOptionAndKeepsTheSavedOne()
    {
        var sections = new Dictionary<string, Dictionary<string, string>>();
        // Options before any header go under the empty name, and section names keep their
        // brackets, as the lookups below expect.
        var section = sections[""] = new();
        foreach (var line in File.ReadAllLines(fixture.ConfigPath))
        {
            if (line.StartsWith('['))
                section = sections[line] = new();
            else if (line.Split(" = ") is [var key, var value])
                section[key] = value;
        }

        var encryptionKeys = Enum.GetValues<TNH_EncryptionType>().Select(t => $"Disable{t}Encryption");
        Assert.Equal(encryptionKeys.Order(), sections["[Encryptions]"].Keys.Order());
        Assert.Equal(["DisableBlister", "DisableFloater", "DisableIris", "DisableNode", "DisableSentinel"],
            sections["[Institution Constructs]"].Keys.Order());
        Assert.All(sections.Values.SelectMany(s => s),
            option => Assert.Equal(option.Key == PluginFixture.SavedOption, bool.Parse(option.Value)));
        Assert.True(fixture.SavedEntryAtStart);
    }
}
