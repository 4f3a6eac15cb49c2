/*
 * Disables the Node and Iris constructs and enables the other three, then runs each construct
 * kind's spawn call once. It checks that only the enabled kinds record a spawn.
 */
using FistVR;
using Lanvovan.TnhCustomizer;
using Xunit;

namespace TnhCustomizer.Tests;

public class ConstructTests : PluginTests
{
    [Fact]
    public void DisabledConstructKindsDoNotSpawnAndEnabledOnesDo()
    {
        // All five options are set here because the entries are shared with earlier tests in the
        // collection, which may have left any of them changed.
        TnhCustomizerPlugin.ConfigDisableConstructNode.Value = true;
        TnhCustomizerPlugin.ConfigDisableConstructIris.Value = true;
        TnhCustomizerPlugin.ConfigDisableConstructBlister.Value = false;
        TnhCustomizerPlugin.ConfigDisableConstructFloater.Value = false;
        TnhCustomizerPlugin.ConfigDisableConstructSentinel.Value = false;
        var blister = new Construct_Blister_Volume();
        var floater = new Construct_Floater_Volume();
        var iris = new Construct_Iris_Volume();
        var node = new Construct_Node_Volume();
        var sentinel = new Construct_Sentinel_Path();

        blister.SpawnConstructs();
        floater.SpawnConstructs();
        iris.SpawnConstructs();
        node.SpawnConstructs();
        sentinel.SpawnConstructs();

        Assert.False(node.Spawned);
        Assert.False(iris.Spawned);
        Assert.True(blister.Spawned);
        Assert.True(floater.Spawned);
        Assert.True(sentinel.Spawned);
    }
}
