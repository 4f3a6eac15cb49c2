/*
 * Plays single System-mode phases whose encryption kind is disabled and checks which kind the hold
 * ends up with and what target range it uses. The three tier arrays group the kinds as these tests
 * expect the replacement to search them. Each case goes through Disable, LoadRun, Play and Played
 * in that order.
 */
using FistVR;
using Lanvovan.TnhCustomizer;
using Xunit;
using static FistVR.TNH_EncryptionType;

namespace TnhCustomizer.Tests;

public class EncryptionReplacementTests : PluginTests
{
    private static readonly TNH_EncryptionType[] Tier1 = [Panopticon, GoldAura, CCTV];
    private static readonly TNH_EncryptionType[] Tier2 = [PowerUpDistraction, Golems, BreakableGlass, Grid];
    private static readonly TNH_EncryptionType[] Tier3 = [SmallPopUpRangeIncrease, LargePopUptRangeIncrease, Matrix];

    /// <summary>
    /// The kind that the three hold methods got, which must agree, and the phase's target range,
    /// which must hold the number of targets spawned.
    /// </summary>
    private static (TNH_EncryptionType Kind, int Min, int Max) Played(TNH_HoldPoint hold)
    {
        Assert.Equal(hold.m_shownEncryption, hold.m_warpInEncryption);
        Assert.Equal(hold.m_shownEncryption, hold.m_spawnedEncryption);
        // The range comes from the plug-in's getters and not from the phase. For example, in the
        // capped case below the phase still holds 3 to 4 while the getters return 4 to 4.
        var (min, max) = (TnhCustomizerPlugin.GetMinTargetsForPhase(hold), TnhCustomizerPlugin.GetMaxTargetsForPhase(hold));
        Assert.InRange(hold.m_numTargsToSpawn, min, max);
        return (hold.m_shownEncryption, min, max);
    }

    [Fact]
    public void DisabledKindBecomesAnotherOfItsTierWithItsOwnRange()
    {
        Disable(Matrix);
        // Only Matrix is off, so a kind from its own tier replaces it and the 2 to 3 range is
        // kept.
        var (kind, min, max) = Played(Play(LoadRun(), Phase(Matrix, 2, 3)));

        Assert.Contains(kind, new[] { SmallPopUpRangeIncrease, LargePopUptRangeIncrease });
        Assert.Equal((2, 3), (min, max));
    }

    [Fact]
    public void EmptyTierFallsToTheNearestLowerTierWithMoreTargetsCappedAtTheHold()
    {
        Disable(Tier3);
        // With all of tier 3 off, tier 2 takes over and the range moves from 3–4 up one to 4–5,
        // whose top is then capped to the hold's four spawn points, giving 4–4.
        var (kind, min, max) = Played(Play(LoadRun(), Phase(Matrix, 3, 4), targetSpawnPoints: 4));
        Assert.Contains(kind, Tier2);
        Assert.Equal((4, 4), (min, max));

        Disable([.. Tier2, .. Tier3]);
        (kind, min, max) = Played(Play(LoadRun(), Phase(Matrix, 1, 3), targetSpawnPoints: 6));
        Assert.Contains(kind, Tier1);
        Assert.Equal((5, 6), (min, max));
    }

    [Fact]
    public void WithNoLowerTierTheNearestHigherTierTakesFewerTargetsAndTier3One()
    {
        Disable(Static);
        // Static has no lower tier, so tier 1 takes over and a 1–6 phase is expected to shrink to
        // 1–5.
        var (kind, min, max) = Played(Play(LoadRun(), Phase(Static, 1, 6)));
        Assert.Contains(kind, Tier1);
        Assert.Equal((1, 5), (min, max));

        Disable([Static, .. Tier1, .. Tier2]);
        (kind, min, max) = Played(Play(LoadRun(), Phase(Static, 5, 6)));
        Assert.Contains(kind, Tier3);
        Assert.Equal((1, 1), (min, max));
    }

    [Fact]
    public void OtherTargetModeKeepsThePhaseUntouched()
    {
        Disable(Matrix);
        var played = Played(Play(LoadRun(TNHSetting_TargetMode.StaticQuantity), Phase(Matrix, 2, 3)));

        Assert.Equal((Matrix, 2, 3), played);
    }

    [Fact]
    public void EveryKindDisabledAfterTheLoadLogsAndFallsBackToStatic()
    {
        // Enabling every kind before the load keeps the run in System mode, so disabling them all
        // afterwards reaches the hold's fallback rather than the load-time mode switch.
        Disable();
        var manager = LoadRun();
        Disable(Enum.GetValues<TNH_EncryptionType>());
        var console = Console.Out;
        var log = new StringWriter();
        // The log source writes to the console, so the output is captured here, and the finally
        // block restores it for later tests.
        Console.SetOut(log);
        try
        {
            Assert.Equal((Static, 2, 4), Played(Play(manager, Phase(Matrix, 3, 3), targetSpawnPoints: 4)));
        }
        finally
        {
            Console.SetOut(console);
        }

        Assert.Contains("[Error  :TNH Customizer] Somehow, no valid encryption types were found", log.ToString());
    }
}
