// The host's part: plays the game and its loader with the stand-ins in stubs/, in the order the game
// runs, and prints the world as created and as reloaded.
// Run as: dotnet run --project example -- GENERATOR SEED
using System;
using System.Collections;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using ralrelia.CustomWorldGenerator;
using TMPro;
using UnityEngine;

static class Program {
    static int Main(string[] args) {
        if (args.Length != 2) {
            Console.Error.WriteLine("usage: dotnet run --project example -- GENERATOR SEED");
            return 2;
        }
        string Generator = args[0];
        string Seed = args[1];

        // Start: the game's scene, then the loader adds the plug-in; config and saves go to a fresh folder.
        string Folder = Directory.CreateTempSubdirectory("custom-world-example-").FullName;
        Paths.ConfigPath = Path.Combine(Folder, "config");
        GameScene.LayOut(Path.Combine(Folder, "saves"));
        Chainloader.LoadPlugin(typeof(Plugin).Assembly);

        // Menu: frames until the plug-in's button is in the main menu.
        int Frames = 0;
        while (GameObject.Find("Main Menu Button") == null && Frames < 100) {
            EngineLoop.RunFrame();
            Frames++;
        }
        if (!Press(GameObject.Find("Main Menu Button"), "the custom world button")) {
            return 1;
        }

        // The screen: type the seed and the generator, and press their buttons.
        Transform Screen = GameObject.Find("Worldgen UI").transform;
        Transform SeedControls = Screen.Find("Seed");
        Transform GeneratorControls = Screen.Find("Generator");
        SeedControls.Find("Text Entry").GetComponent<TMP_InputField>().text = Seed;
        string SeedButton = int.TryParse(Seed.Trim(), out _) ? "Generate Seed From Number" : "Generate Seed From Text";
        Press(SeedControls.Find(SeedButton).gameObject, SeedButton);
        GeneratorControls.Find("Text Entry").GetComponent<TMP_InputField>().text = Generator;
        Press(GeneratorControls.Find("Select Generator").gameObject, "Select Generator");
        Console.WriteLine($"screen shows generator {Shown(GeneratorControls, "Current Generator")}, seed {Shown(SeedControls, "Current Seed")}");

        // New world: create the character, build the map with the game's seed, spawn and save.
        GameScene.CharacterCreator.saveCharSetUp();
        Run(GenerateMap.generate.generateNewMap(GenerateMap.generate.seed));
        NetworkMapSharer.share.localChar = new GameObject("Player");
        EngineLoop.RunFrame();
        SaveLoad.saveOrLoad.saveOverFrames();
        Report("created");

        // Log out to the main menu, load the slot and rebuild the map from the saved seed.
        UnityEngine.Object.Destroy(NetworkMapSharer.share.localChar);
        NetworkMapSharer.share.localChar = null;
        GameScene.LayOutMainMenu();
        EngineLoop.RunFrame();
        SaveLoad.saveOrLoad.loadOverFrames();
        Run(GenerateMap.generate.generateNewMap(GenerateMap.generate.seed));
        Report("reloaded");
        return 0;
    }

    // A player's click; a button that is off is reported and the player goes on.
    static bool Press(GameObject Button, string Name) {
        bool Pressed = Button != null && Button.GetComponent<InvButton>().Press();
        if (!Pressed) {
            Console.WriteLine($"'{Name}' is off; going on without it");
        }
        return Pressed;
    }

    static string Shown(Transform Controls, string Name) => Controls.Find(Name).Find("Value").GetComponent<TextMeshProUGUI>().text;

    static void Run(IEnumerator Routine) {
        while (Routine.MoveNext()) {
        }
    }

    static void Report(string Which) {
        string NameFile = Path.Combine(SaveLoad.saveOrLoad.saveSlot(), "WorldGeneratorName.txt");
        TownManager Town = TownManager.manage;
        Console.WriteLine($"world as {Which}:");
        Console.WriteLine($"  generator in slot: {(File.Exists(NameFile) ? File.ReadAllText(NameFile) : "(none)")}");
        Console.WriteLine($"  seed: {GenerateMap.generate.seed}");
        Console.WriteLine($"  dock: {Position(Town.startingDockPosition)}");
        Vector3 Spawn = WorldManager.manageWorld.spawnPos.position;
        Console.WriteLine($"  spawn point: ({Spawn.x}, {Spawn.y}, {Spawn.z})");
        Console.WriteLine($"  towers: north {Position(Town.northTowerPos)}, east {Position(Town.eastTowerPos)}, south {Position(Town.southTowerPos)}, west {Position(Town.westTowerPos)}");
        int[] Tiles = new int[Enum.GetValues<CustomWorld.Biome>().Length];
        for (int X = 0; X < CustomWorld.MapSize; X++) {
            for (int Y = 0; Y < CustomWorld.MapSize; Y++) {
                Tiles[GenerateMap.generate.checkBiomType(X, Y)]++;
            }
        }
        Console.WriteLine("  tiles per biome: " + string.Join(", ", Tiles.Select((Count, Id) => $"{(CustomWorld.Biome)Id} {Count}").Where((_, Id) => Tiles[Id] > 0)));
    }

    static string Position(int[] Tile) => Tile == null ? "(none)" : $"({Tile[0]}, {Tile[1]})";
}
