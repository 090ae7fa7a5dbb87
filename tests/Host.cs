using System.Collections;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using ralrelia.CustomWorldGenerator;
using UnityEngine;
using Xunit;

// The plug-in and the game are static singletons, as in the game.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The host's part for the tests: the stand-in scene, with the plug-in loaded once by the loader
/// stand-in, from a config file that a user wrote beforehand.
/// </summary>
static class Host {
    public static readonly string ConfigFilePath;

    static Host() {
        Paths.ConfigPath = NewFolder();
        ConfigFilePath = Path.Combine(Paths.ConfigPath, "ralrelia.CustomWorldGenerator.cfg");
        File.WriteAllText(ConfigFilePath, "[General]\nUsePreviousRandomSeedKey = RightAlt\n");
        GameScene.LayOut(NewFolder());
        Chainloader.LoadPlugin(typeof(Plugin).Assembly);
        EngineLoop.RunFrame();
    }

    /// <summary>Where the plug-in keeps the generator's name in the current save slot.</summary>
    public static string GeneratorNameFile => Path.Combine(SaveLoad.saveOrLoad.saveSlot(), "WorldGeneratorName.txt");

    public static string NewFolder() => Directory.CreateTempSubdirectory("cwg-tests-").FullName;

    /// <summary>In game, then logged out into a freshly laid out game and main menu.</summary>
    public static void LogOutToFreshMenu() {
        NetworkMapSharer.share.localChar = new GameObject("Player");
        EngineLoop.RunFrame();
        UnityEngine.Object.Destroy(NetworkMapSharer.share.localChar);
        GameScene.LayOut(NewFolder());
        EngineLoop.RunFrame();
    }

    public static void Run(IEnumerator routine) {
        while (routine.MoveNext()) {
        }
    }

    public static void GenerateNewMap(int seed) => Run(GenerateMap.generate.generateNewMap(seed));

    public static bool SameMap<T>(T[,] a, T[,] b) => a.Cast<T>().SequenceEqual(b.Cast<T>());
}
