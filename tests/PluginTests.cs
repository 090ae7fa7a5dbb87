using System;
using System.IO;
using System.Linq;
using ralrelia.CustomWorldGenerator;
using UnityEngine;
using Xunit;

public class PluginTests {
    public PluginTests() {
        Host.LogOutToFreshMenu();
    }

    /// <summary>
    /// A generator that produces no content, used only to exercise registration and creation.
    /// </summary>
    private class EmptyCustomWorld : CustomWorld {
        public override string GetGeneratorName() => "empty";
        public override void GenerateNewMapContents() { }
    }

    [Fact]
    public void StartKeepsTheConfigAssignsVanillaAndPatchesTheGame() {
        string[] Config = File.ReadAllLines(Host.ConfigFilePath);
        // Loading keeps the key the user wrote (RightAlt) and adds the NexusID entry beside it.
        Assert.Contains("NexusID = 164", Config);
        Assert.Contains("UsePreviousRandomSeedKey = RightAlt", Config);

        // With no choice made, the game's generation equals vanilla for seed 31. The game's biome
        // check also agrees with the vanilla world's, sampled on every seventh tile along both
        // axes.
        Host.GenerateNewMap(31);
        VanillaCustomWorld Expected = new VanillaCustomWorld();
        Expected.SetSeed(31);
        Expected.GenerateNewMapContents();
        Assert.True(Host.SameMap(Expected.HeightMap, WorldManager.manageWorld.heightMap));
        for (int X = 0; X < CustomWorld.MapSize; X += 7) {
            for (int Y = 0; Y < CustomWorld.MapSize; Y += 7) {
                Assert.Equal(Expected.CheckBiomeType(X, Y), GenerateMap.generate.checkBiomType(X, Y));
            }
        }
    }

    [Fact]
    public void RegistryTakesEachCustomWorldNameOnce() {
        // A second "empty", the reserved "vanilla" name and a type that is not a CustomWorld are
        // all refused, and the refused name does not count as valid.
        Assert.True(Plugin.AddGenerator("empty", typeof(EmptyCustomWorld)));
        Assert.False(Plugin.AddGenerator("empty", typeof(EmptyCustomWorld)));
        Assert.False(Plugin.AddGenerator("vanilla", typeof(EmptyCustomWorld)));
        Assert.False(Plugin.AddGenerator("unrelated", typeof(string)));
        Assert.False(Plugin.IsValidGeneratorName("unrelated"));

        Assert.Equal("empty", Plugin.GetValidGeneratorName("empty"));
        // Name lookup is case-sensitive: "Empty" is not registered, so it falls back to vanilla.
        Assert.Equal("vanilla", Plugin.GetValidGeneratorName("Empty"));
        CustomWorld First = Plugin.CreateGenerator("empty");
        Assert.IsType<EmptyCustomWorld>(First);
        // CreateGenerator builds a new instance on each call.
        Assert.NotSame(First, Plugin.CreateGenerator("empty"));
    }

    [Fact]
    public void GenerateNewMapPublishesTheCurrentGeneratorsWorld() {
        Plugin.AssignGenerator("test");
        Host.GenerateNewMap(77);

        TestCustomWorld Expected = new TestCustomWorld();
        Expected.SetSeed(77);
        Expected.GenerateNewMapContents();
        Assert.True(Host.SameMap(Expected.TileTypeMap, WorldManager.manageWorld.tileTypeMap));
        Assert.True(Host.SameMap(Expected.TileObjectMap, WorldManager.manageWorld.onTileMap));
        Assert.Equal(new[] { 500, 500 }, TownManager.manage.startingDockPosition);
        // The expected spawn point, (1000, 4, 1004), is twice the tile (500, 502), two tiles north
        // of the dock. Both the spawn transform and the original spawn point use it.
        Assert.Equal(new Vector3(1000f, 4f, 1004f), WorldManager.manageWorld.spawnPos.position);
        Assert.Equal(new Vector3(1000f, 4f, 1004f), GenerateMap.generate.originalSpawnPoint);
        Assert.Equal(new[] { 500, 750 }, TownManager.manage.northTowerPos);
        Assert.Equal(new[] { 750, 500 }, TownManager.manage.eastTowerPos);
        Assert.Equal(new[] { 500, 250 }, TownManager.manage.southTowerPos);
        Assert.Equal(new[] { 250, 500 }, TownManager.manage.westTowerPos);
        // Without a first connect, no buildings are placed.
        Assert.Empty(GenerateMap.generate.placedBuildings);

        // A first connect places the buildings, the dock among them, and spawns in the dock's interior.
        TownManager.manage.firstConnect = true;
        Host.GenerateNewMap(77);
        // Exactly one building is recorded, at the dock's tile 500,500.
        Assert.Equal(new[] { new[] { 500, 500 } }, GenerateMap.generate.placedBuildings);
        Vector3 FirstConnectSpawn = TownManager.manage.allShopFloors[13].transform.Find("FirstConnectSpawnPos").position;
        Assert.Equal(FirstConnectSpawn, WorldManager.manageWorld.spawnPos.position);
    }

    [Fact]
    public void SaveSlotKeepsTheGeneratorName() {
        string NameFile = Host.GeneratorNameFile;
        SaveLoad.saveOrLoad.saveOverFrames();
        // With no saveCharSetUp yet, saving writes no name file.
        Assert.False(File.Exists(NameFile));

        Plugin.AssignGenerator("test");
        GameScene.CharacterCreator.saveCharSetUp();
        SaveLoad.saveOrLoad.saveOverFrames();
        Assert.Equal("test", File.ReadAllText(NameFile));
        // The name saved is the one fixed at saveCharSetUp, so assigning vanilla afterwards still
        // saves "test".
        Plugin.AssignGenerator("vanilla");
        SaveLoad.saveOrLoad.saveOverFrames();
        Assert.Equal("test", File.ReadAllText(NameFile));

        SaveLoad.saveOrLoad.loadOverFrames();
        // Loading brings back "test", which puts the dock at 500,500 for seed 5.
        Host.GenerateNewMap(5);
        Assert.Equal(new[] { 500, 500 }, TownManager.manage.startingDockPosition);

        // An unknown saved name loads as vanilla, so the dock lands elsewhere.
        File.WriteAllText(NameFile, "unknown");
        SaveLoad.saveOrLoad.loadOverFrames();
        Host.GenerateNewMap(5);
        Assert.NotEqual(new[] { 500, 500 }, TownManager.manage.startingDockPosition);

        Plugin.AssignGenerator("test");
        // NameFile still points at the slot that was current at the start. Slot 1 gets no name
        // because saveCharSetUp was not called, so loading it gives a world that is not "test".
        SaveLoad.saveOrLoad.slot = 1;
        SaveLoad.saveOrLoad.saveOverFrames();
        SaveLoad.saveOrLoad.loadOverFrames();
        Host.GenerateNewMap(5);
        Assert.NotEqual(new[] { 500, 500 }, TownManager.manage.startingDockPosition);
    }
}
