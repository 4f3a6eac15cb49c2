// Stand-in for the game's Take-and-Hold types: a plain model that the plug-in patches, not the game.
// The hold methods read the phase's values the way the plug-in's transpilers expect, and keep what
// they got where the host can read it.
namespace FistVR;

public enum TNH_EncryptionType
{
    Static,
    Panopticon,
    GoldAura,
    CCTV,
    PowerUpDistraction,
    Golems,
    SmallPopUpRangeIncrease,
    BreakableGlass,
    Grid,
    LargePopUptRangeIncrease,
    Matrix
}

public enum TNHSetting_TargetMode
{
    System,
    StaticSosigs,
    StaticQuantity
}

public class TNH_Manager
{
    public TNHSetting_TargetMode TargetMode;

    /// <summary>Starts a new run with the settings set on the manager.</summary>
    public void LoadFromSettings()
    {
    }
}

public class TNH_HoldChallenge
{
    public class Phase
    {
        public TNH_EncryptionType Encryption;
        public int MinTargets;
        public int MaxTargets;
    }
}

public class TNH_HoldPoint
{
    public TNH_Manager M = null!;
    public TNH_HoldChallenge.Phase m_curPhase = null!;
    public int NumTargetSpawnPoints;

    public TNH_EncryptionType m_shownEncryption;
    public TNH_EncryptionType m_warpInEncryption;
    public TNH_EncryptionType m_spawnedEncryption;
    public int m_numTargsToSpawn;

    public int GetMaxTargsInHold() => NumTargetSpawnPoints;

    public void IdentifyEncryption()
    {
        m_shownEncryption = m_curPhase.Encryption;
    }

    public void SpawnWarpInMarkers()
    {
        m_warpInEncryption = m_curPhase.Encryption;
        m_numTargsToSpawn = UnityEngine.Random.Range(m_curPhase.MinTargets, m_curPhase.MaxTargets + 1);
    }

    public void SpawnTargetGroup()
    {
        m_spawnedEncryption = m_curPhase.Encryption;
    }
}

public class Construct_Blister_Volume
{
    public bool Spawned;

    public void SpawnConstructs() => Spawned = true;
}

public class Construct_Floater_Volume
{
    public bool Spawned;

    public void SpawnConstructs() => Spawned = true;
}

public class Construct_Iris_Volume
{
    public bool Spawned;

    public void SpawnConstructs() => Spawned = true;
}

public class Construct_Node_Volume
{
    public bool Spawned;

    public void SpawnConstructs() => Spawned = true;
}

public class Construct_Sentinel_Path
{
    public bool Spawned;

    public void SpawnConstructs() => Spawned = true;
}
