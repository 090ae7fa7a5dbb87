/*
 * Tests the CustomWorld map logic through TestCustomWorld: the generated ring island, biome
 * classification from height and water, the placement checks, and world-object placement with its
 * queue for multi-tile objects. Each test gets its own world seeded with 3 after the shared static
 * scene is reset, so no test sees another's writes. Most tests write straight into the world's
 * maps and then query a check, so the order matters: a blocking object is written only after a
 * check has passed, so the same check can be seen to flip.
 */
using ralrelia.CustomWorldGenerator;
using Xunit;
using Biome = ralrelia.CustomWorldGenerator.CustomWorld.Biome;

public class CustomWorldTests {
    // An ungenerated world: ocean at border height everywhere, so the ground is flat.
    private readonly TestCustomWorld World = new TestCustomWorld();

    public CustomWorldTests() {
        // Resets the static game scene that the plug-in and game share, so state left by other
        // test classes cannot leak into this world's checks.
        Host.LogOutToFreshMenu();
        World.SetSeed(3);
    }

    [Fact]
    public void TestGeneratorBuildsARingedIslandWithDockAndTowers() {
        World.GenerateNewMapContents();

        // At the corner, [40, 40] keeps the border height and is cold ocean, while the far corner
        // [960, 960] is warm ocean, under water and empty (-1 is an empty tile).
        Assert.Equal(CustomWorld.WorldBorderHeight, World.HeightMap[40, 40]);
        Assert.Equal(Biome.ColdOcean, World.BiomeMap[40, 40]);
        Assert.Equal(Biome.WarmOcean, World.BiomeMap[960, 960]);
        Assert.True(World.WaterMap[960, 960]);
        Assert.Equal(-1, World.TileObjectMap[960, 960]);
        // Samples east from the island centre: height 5 near the dock, height 1 still dry at
        // x=544, and height -3 under water at x=567.
        Assert.Equal(5, World.HeightMap[510, 490]);
        Assert.Equal(5, World.HeightMap[522, 500]);
        Assert.Equal(1, World.HeightMap[544, 500]);
        Assert.False(World.WaterMap[544, 500]);
        Assert.Equal(-3, World.HeightMap[567, 500]);
        Assert.True(World.WaterMap[567, 500]);

        // The dock sits at the centre, and each tower is 250 tiles from it along one axis, with
        // north at larger Y and east at larger X.
        Assert.Equal(new[] { 500, 500 }, World.DockPosition);
        Assert.Equal(new[] { 500, 750 }, World.NorthTowerPosition);
        Assert.Equal(new[] { 750, 500 }, World.EastTowerPosition);
        Assert.Equal(new[] { 500, 250 }, World.SouthTowerPosition);
        Assert.Equal(new[] { 250, 500 }, World.WestTowerPosition);
    }

    [Fact]
    public void CheckBiomeTypeSplitsBillabongsAndOcean() {
        // At MaxBillabongDeepWaterHeight a billabong tile reads as Billabong. At height 0, or at
        // -2 once the tile is marked dry, it reads as the bank type.
        World.BiomeMap[10, 10] = Biome.Billabong;
        World.HeightMap[10, 10] = CustomWorld.MaxBillabongDeepWaterHeight;
        Assert.Equal((int)Biome.Billabong, World.CheckBiomeType(10, 10));
        World.HeightMap[10, 10] = 0;
        Assert.Equal((int)Biome.BillabongBank_DoNotUse, World.CheckBiomeType(10, 10));
        World.HeightMap[10, 10] = -2;
        World.WaterMap[10, 10] = false;
        Assert.Equal((int)Biome.BillabongBank_DoNotUse, World.CheckBiomeType(10, 10));

        // This tile's biome is never set, yet at the ocean deep-water bound it reads as WarmOcean.
        // At height 0 it gives the shallow-ocean type.
        World.HeightMap[20, 900] = CustomWorld.MaxOceanDeepWaterHeight;
        Assert.Equal((int)Biome.WarmOcean, World.CheckBiomeType(20, 900));
        World.HeightMap[20, 900] = 0;
        Assert.Equal((int)Biome.ShallowOcean_DoNotUse, World.CheckBiomeType(20, 900));
    }

    [Fact]
    public void PlacementChecksKeepEdgesFootprintsAndObjects() {
        // Single tiles on the map edge are refused, both at x=0 and at y=MaxCoord. The dock needs
        // x of at least 5 on the west side.
        Assert.False(World.CheckIfTileObjectCanBePlaced(0, 500));
        Assert.False(World.CheckIfTileObjectCanBePlaced(500, CustomWorld.MaxCoord));
        Assert.False(World.CheckIfDockCanBePlaced(4, 500));
        Assert.True(World.CheckIfDockCanBePlaced(5, 500));
        // Turned, the dock is five tiles long: from 995 it would end past 998.
        Assert.False(World.CheckIfDockCanBePlaced(995, 500));
        // A tower at 995 fits where the dock does not, so its footprint reaches fewer tiles past
        // its origin in that direction.
        Assert.True(World.CheckIfTowerCanBePlaced(995, 500));

        // Grass and buried treasure do not block: both a single tile and a tower over them are
        // accepted.
        World.TileObjectMap[101, 100] = GameScene.GrassIds[0];
        World.TileObjectMap[100, 101] = GameScene.BuriedTreasureId;
        Assert.True(World.CheckIfTileObjectCanBePlaced(101, 100));
        Assert.True(World.CheckIfTileObjectCanBePlaced(100, 101));
        Assert.True(World.CheckIfTowerCanBePlaced(100, 100));
        // An unrelated object id at [102, 102] blocks that tile and also the tower at 100,100, so
        // the tower's footprint reaches two tiles past its origin on both axes.
        World.TileObjectMap[102, 102] = 42;
        Assert.False(World.CheckIfTileObjectCanBePlaced(102, 102));
        Assert.False(World.CheckIfTowerCanBePlaced(100, 100));

        World.HeightMap[201, 200] = 3;
        // With the last argument set, the one raised tile at [201, 200] (height 3) makes the same
        // footprint fail. With it cleared, the uneven ground is accepted.
        Assert.True(World.CheckIfMultiTileObjectCanBePlaced(GameScene.TowerIds[0], 200, 200, 0, false));
        Assert.False(World.CheckIfMultiTileObjectCanBePlaced(GameScene.TowerIds[0], 200, 200, 0, true));

        // The inner tiles of a multi-tile object block both checks.
        World.PlaceNorthTower(300, 300);
        Assert.False(World.CheckIfTileObjectCanBePlaced(301, 301));
        Assert.False(World.CheckIfTileObjectCanBePlaced(300, 302));
        // A multi-tile tree at 302,301 would overlap the tower placed at 300,300, so it is
        // refused.
        Assert.False(World.CheckIfMultiTileObjectCanBePlaced(GameScene.MultiTileTreeIds[0], 302, 301, 0, false));
    }

    [Fact]
    public void WorldObjectsNeverOverwriteAndMultiTileObjectsWaitForTheQueue() {
        int Tree = GameScene.TreeIds[0];
        // The second placement on the same tile is ignored, and placing -1 leaves the tile empty.
        // The placed tree also sets status 2 on its tile.
        World.PlaceWorldObject(Tree, 100, 100);
        World.PlaceWorldObject(42, 100, 100);
        World.PlaceWorldObject(-1, 100, 101);
        Assert.Equal(Tree, World.TileObjectMap[100, 100]);
        Assert.Equal(2, World.TileObjectStatusMap[100, 100]);
        Assert.Equal(-1, World.TileObjectMap[100, 101]);

        int BigTree = GameScene.MultiTileTreeIds[0];
        // Multi-tile objects are only queued here. Both tiles stay -1 until the queue is
        // processed.
        World.PlaceWorldObject(BigTree, 200, 200);
        World.PlaceWorldObject(BigTree, 201, 201);
        Assert.Equal(-1, World.TileObjectMap[200, 200]);
        Assert.Equal(-1, World.TileObjectMap[201, 201]);

        // The first in the queue wins the overlap; the second is dropped for good.
        World.PlaceQueuedMultiTileObjects();
        Assert.Equal(BigTree, World.TileObjectMap[200, 200]);
        // [201, 201] holds -2, not the second tree's id, because it lies inside the first tree's
        // footprint.
        Assert.Equal(-2, World.TileObjectMap[201, 201]);
        // After the tile is cleared by hand, a second queue run places nothing there, so each run
        // empties the queue.
        World.TileObjectMap[201, 201] = -1;
        World.PlaceQueuedMultiTileObjects();
        Assert.Equal(-1, World.TileObjectMap[201, 201]);
    }
}
