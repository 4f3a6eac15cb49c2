/*
 * Checks how starting a new run picks the target mode from the encryption options set at that
 * moment. With every kind disabled the run switches to StaticSosigs, with only Static left it
 * switches to StaticQuantity, and with one other kind left it stays in System.
 */
using FistVR;
using Xunit;
using static FistVR.TNH_EncryptionType;

namespace TnhCustomizer.Tests;

public class TargetModeTests : PluginTests
{
    [Fact]
    public void NewRunSwitchesTheModeWhenTooFewKindsAreLeft()
    {
        Disable(Enum.GetValues<TNH_EncryptionType>());
        Assert.Equal(TNHSetting_TargetMode.StaticSosigs, LoadRun().TargetMode);

        Disable(Enum.GetValues<TNH_EncryptionType>().Except([Static]).ToArray());
        Assert.Equal(TNHSetting_TargetMode.StaticQuantity, LoadRun().TargetMode);

        Disable(Enum.GetValues<TNH_EncryptionType>().Except([Grid]).ToArray());
        Assert.Equal(TNHSetting_TargetMode.System, LoadRun().TargetMode);
    }

    [Fact]
    public void NewRunPicksAPhaseAnewUnderTheOptionsOfThen()
    {
        // The same phase object is played in two runs, so any replacement depends on the options
        // at each load and not on the phase.
        var phase = Phase(Matrix, 2, 3);
        Disable(Matrix);
        Assert.NotEqual(Matrix, Play(LoadRun(), phase).m_shownEncryption);

        Disable();
        Assert.Equal(Matrix, Play(LoadRun(), phase).m_shownEncryption);
    }
}
