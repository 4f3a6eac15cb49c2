// The example host: loads the plug-in as the mod loader does, then plays one TNH hold and spawns the
// Institution constructs as the game does. First argument: the player's target mode (System by default).
using System.Reflection;
using FistVR;
using Lanvovan.TnhCustomizer;

var plugin = new TnhCustomizerPlugin();
typeof(TnhCustomizerPlugin).GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(plugin, null);

var manager = new TNH_Manager
{
    TargetMode = args.Length > 0 ? Enum.Parse<TNHSetting_TargetMode>(args[0]) : TNHSetting_TargetMode.System
};
manager.LoadFromSettings();
Console.WriteLine($"Target mode: {manager.TargetMode}");

var hold = new TNH_HoldPoint { M = manager, NumTargetSpawnPoints = 6 };
Console.WriteLine($"Hold with {hold.GetMaxTargsInHold()} target spawn points");
foreach (var encryption in Enum.GetValues<TNH_EncryptionType>())
{
    hold.m_curPhase = new TNH_HoldChallenge.Phase { Encryption = encryption, MinTargets = 2, MaxTargets = 3 };
    hold.IdentifyEncryption();
    hold.SpawnWarpInMarkers();
    hold.SpawnTargetGroup();
    Console.WriteLine($"Phase {encryption} (2 to 3 targets): shown {hold.m_shownEncryption}, " +
                      $"warping in {hold.m_warpInEncryption} x{hold.m_numTargsToSpawn}, spawned {hold.m_spawnedEncryption}");
}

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
Console.WriteLine($"Constructs spawned: Blister {blister.Spawned}, Floater {floater.Spawned}, Iris {iris.Spawned}, " +
                  $"Node {node.Spawned}, Sentinel {sentinel.Spawned}");
