/*
 * Checks VanillaCustomWorld on its own. The same seed must rebuild identical height and object
 * maps, a different seed must change the heights, and one world for seed 2024 must keep map-wide
 * rules checked tile by tile. The scan records the Y of every tile under its biome type, which
 * tests both that each listed biome appears and where cold and tropical lie relative to each
 * other.
 */
using System.Collections.Generic;
using System.Linq;
using ralrelia.CustomWorldGenerator;
using Xunit;
using Biome = ralrelia.CustomWorldGenerator.CustomWorld.Biome;

public class VanillaCustomWorldTests {
    public VanillaCustomWorldTests() {
        Host.LogOutToFreshMenu();
    }

    [Fact]
    public void VanillaBuildsTheSameIslandWorldFromTheSameSeed() {
        VanillaCustomWorld World = new VanillaCustomWorld();
        World.SetSeed(2024);
        World.GenerateNewMapContents();
        // The clones keep the first run's values even if the second run writes into the same
        // arrays.
        int[,] Heights = (int[,])World.HeightMap.Clone();
        int[,] Objects = (int[,])World.TileObjectMap.Clone();
        World.SetSeed(2024);
        World.GenerateNewMapContents();
        Assert.True(Host.SameMap(Heights, World.HeightMap));
        Assert.True(Host.SameMap(Objects, World.TileObjectMap));
        VanillaCustomWorld Other = new VanillaCustomWorld();
        Other.SetSeed(2025);
        Other.GenerateNewMapContents();
        Assert.False(Host.SameMap(Heights, Other.HeightMap));

        Dictionary<int, List<int>> RowsByBiome = new Dictionary<int, List<int>>();
        for (int X = 0; X < CustomWorld.MapSize; X++) {
            for (int Y = 0; Y < CustomWorld.MapSize; Y++) {
                bool Ring = X == 0 || Y == 0 || X == CustomWorld.MaxCoord || Y == CustomWorld.MaxCoord;
                // Every tile on the outer ring must be at border height with an ocean biome. This
                // relies on the ocean biomes comparing at or above WarmOcean.
                Assert.True(!Ring || World.HeightMap[X, Y] == CustomWorld.WorldBorderHeight && World.BiomeMap[X, Y] >= Biome.WarmOcean);
                Assert.InRange(World.HeightMap[X, Y], CustomWorld.MinHeight, CustomWorld.MaxHeight);
                // Water marks exactly the tiles at or below MaxWaterHeight.
                Assert.Equal(World.HeightMap[X, Y] <= CustomWorld.MaxWaterHeight, World.WaterMap[X, Y]);
                int Type = World.CheckBiomeType(X, Y);
                if (!RowsByBiome.ContainsKey(Type)) {
                    RowsByBiome[Type] = new List<int>();
                }
                RowsByBiome[Type].Add(Y);
            }
        }

        Biome[] Expected = {
            Biome.Beach, Biome.Tropical, Biome.Billabong, Biome.BillabongBank_DoNotUse, Biome.Bushland, Biome.Desert,
            Biome.ColdForest, Biome.Plains, Biome.Cold, Biome.WarmOcean, Biome.ColdOcean, Biome.ShallowOcean_DoNotUse,
            Biome.NaturalQuarry, Biome.WaryMuNest, Biome.BushDevilDen, Biome.DiggoDen, Biome.TropicalIsland
        };
        Assert.All(Expected, Kind => Assert.Contains((int)Kind, RowsByBiome.Keys));
        // On average, cold tiles lie at smaller Y than tropical ones.
        Assert.True(RowsByBiome[(int)Biome.Cold].Average() < RowsByBiome[(int)Biome.Tropical].Average());
        Assert.Contains(World.WaterMap.Cast<bool>(), Water => !Water);

        Assert.NotNull(World.DockPosition);
        // The tile two north of the dock must be dry land.
        Assert.False(World.WaterMap[World.DockPosition[0], World.DockPosition[1] + 2]);
        Assert.All(new[] { World.NorthTowerPosition, World.EastTowerPosition, World.SouthTowerPosition, World.WestTowerPosition }, Assert.NotNull);
        // The towers are ordered along their axes: north above south in Y, and east beyond west in
        // X.
        Assert.True(World.NorthTowerPosition[1] > World.SouthTowerPosition[1] && World.EastTowerPosition[0] > World.WestTowerPosition[0]);
        int[] Placed = World.TileObjectMap.Cast<int>().ToArray();
        Assert.Contains(GameScene.BuriedTreasureId, Placed);
        // Both buried treasure and at least one multi-tile tree are placed.
        Assert.Contains(Placed, GameScene.MultiTileTreeIds.Contains);
    }
}
