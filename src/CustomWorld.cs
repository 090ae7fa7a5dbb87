using HarmonyLib;
using System;
using System.Collections.Generic;
using System.IO;
using Mirror;
using UnityEngine;

namespace ralrelia.CustomWorldGenerator
{
    /// <summary>
    /// This base class holds every map as [x, y] arrays of MapSize by MapSize. A subclass fills
    /// them in GenerateNewMapContents, and Publish hands them to the game.
    /// </summary>
    public abstract class CustomWorld
    {
        private struct MultiTileObjectRecord
        {
            public int TileObjectId;
            public int CoordX;
            public int CoordY;
            public int Rotation;
        }

        public int Seed;
        public MapRand MapRng;

        public int[,] TileTypeMap;
        public int[,] TileTypeStatusMap;
        public int[,] TileObjectMap;
        public int[,] TileObjectStatusMap;
        public int[,] HeightMap;
        public Biome[,] BiomeMap;
        public bool[,] WaterMap;
        private int[,] RotationMap;

        /// <summary>
        /// Each of these stays null until its Place method runs.
        /// </summary>
        public int[] DockPosition;
        public int[] NorthTowerPosition;
        public int[] EastTowerPosition;
        public int[] SouthTowerPosition;
        public int[] WestTowerPosition;

        // NOTE: CoordY = 0 is at the bottom of the map (-z), CoordY = MapSize - 1 is at the top (+z)

        public const int MapSize = 1000;
        public const int MinCoord = 0;
        public const int MaxCoord = MapSize - 1;
        /// <summary>
        /// Safe coordinates run from 1 to 998 and keep the outermost ring free.
        /// </summary>
        public const int MinSafeCoord = MinCoord + 1;
        public const int MaxSafeCoord = MaxCoord - 1;
        public const int MinHeight = -5;
        public const int MaxHeight = 12;
        public const int MinLandHeight = 1;
        public const int MaxWaterHeight = 0;
        public const int WorldBorderHeight = -2;
        public const int RiverBedHeight = -2;
        public const int MaxMapDeepWaterHeight = -2;
        public const int MaxOceanDeepWaterHeight = -1;
        public const int MaxBillabongDeepWaterHeight = -1;
        /// <summary>
        /// This is 499.5, midway between tiles 499 and 500.
        /// </summary>
        public const float AbsoluteCenter = 0.5f * (MapSize - 1);
        /// <summary>
        /// This is 0.001.
        /// </summary>
        public const float MapSizeScalingFactor = 1.0f / MapSize;

        public const int CommonGrassTileTypeId = 1;
        public const int MowedCommonGrassTileTypeId = 23;
        public const int ColdGrassTileTypeId = 15;
        public const int MowedColdGrassTileTypeId = 24;
        public const int TropicalGrassTileTypeId = 4;
        public const int MowedTropicalGrassTileTypeId = 25;
        public const int DirtTileTypeId = 0;
        public const int HardRockyDirtTileTypeId = 18;
        public const int SoftRockyDirtTileTypeId = 2;
        public const int SandTileTypeId = 3;
        public const int RedSandTileTypeId = 5;
        public const int MudTileTypeId = 14;

        private const int DockTileId = 215;
        private const int DockRotation = 2;
        private const int DockInteriorId = 13;
        private const int NorthTowerTileId = 288;
        private const int EastTowerTileId = 289;
        private const int SouthTowerTileId = 290;
        private const int WestTowerTileId = 291;
        private const int TowerRotation = 0;
        private const int BuriedTreasureTileId = 30;

        // NOTE: missing a handful of biomes with non-contiguous ids
        // NOTE: WorldChunk documentation thinks Bushland is 4 and ColdForest is 5, but that's wrong
        public enum Biome
        {
            Beach,
            Tropical,
            Billabong,
            BillabongBank_DoNotUse,
            Bushland,
            Desert,
            ColdForest,
            Plains,
            Cold,
            WarmOcean,
            ColdOcean,
            ShallowOcean_DoNotUse,
            NaturalQuarry,
            WaryMuNest,
            BushDevilDen,
            DiggoDen,
            BeachShore,
            TropicalIsland
        }

        public abstract void GenerateNewMapContents();

        public abstract string GetGeneratorName();

        /// <summary>
        /// Entries wait here until PlaceQueuedMultiTileObjects and are never placed otherwise.
        /// </summary>
        private List<MultiTileObjectRecord> PendingMultiTileObjects = new List<MultiTileObjectRecord>();

        /// <summary>
        /// Each map has 1,000,000 cells, so each int or Biome map takes about 4 MB.
        /// </summary>
        public CustomWorld()
        {
            Initialize();
        }

        // NOTE: Billabongs and the ocean use custom bank/shore transition logic, so we need to rig up something
        public int CheckBiomeType(int CoordX, int CoordY)
        {
            Biome RealBiome = BiomeMap[CoordX, CoordY];

            if (RealBiome == Biome.Billabong)
            {
                // A billabong tile counts as deep only when it is water and its height is -1 or
                // lower. Dry tiles or tiles at height 0 or above report as bank.
                if (HeightMap[CoordX, CoordY] > MaxBillabongDeepWaterHeight || !WaterMap[CoordX, CoordY])
                {
                    RealBiome = Biome.BillabongBank_DoNotUse;
                }
            }
            else if (RealBiome == Biome.WarmOcean || RealBiome == Biome.ColdOcean)
            {
                // Ocean tiles at height 0 or above report as shallow ocean, whatever their water
                // flag.
                if (HeightMap[CoordX, CoordY] > MaxOceanDeepWaterHeight)
                {
                    RealBiome = Biome.ShallowOcean_DoNotUse;
                }
            }

            // The enum values are implicit (0 to 17), so adding or reordering members changes the
            // ids returned through checkBiomType.
            return (int) RealBiome;
        }

        /// <summary>
        /// The starting state is sand under water at border height everywhere. Anything a generator
        /// does not overwrite stays ocean.
        /// </summary>
        private void Initialize()
        {
            // Some maps and some publishing mechanisms (e.g., dock) are not aware of map size
            // We'll have better support eventually, but for now we'll limit supported map size to 1000
            TileTypeMap = new int[MapSize, MapSize];
            TileTypeStatusMap = new int[MapSize, MapSize];
            TileObjectMap = new int[MapSize, MapSize];
            TileObjectStatusMap = new int[MapSize, MapSize];
            HeightMap = new int[MapSize, MapSize];
            RotationMap = new int[MapSize, MapSize];
            BiomeMap = new Biome[MapSize, MapSize];
            WaterMap = new bool[MapSize, MapSize];
            PendingMultiTileObjects.Clear();

            for (int i = 0; i < MapSize; i++)
            {
                for (int j = 0; j < MapSize; j++)
                {
                    TileTypeMap[i, j] = SandTileTypeId;
                    TileTypeStatusMap[i, j] = -1;

                    TileObjectMap[i, j] = -1;
                    TileObjectStatusMap[i, j] = -1;

                    HeightMap[i, j] = WorldBorderHeight;

                    // Rows 0..500 (the bottom half plus the middle row) start as cold ocean, and
                    // rows 501..999 start as warm ocean.
                    BiomeMap[i, j] = j <= MapSize / 2 ? Biome.ColdOcean : Biome.WarmOcean;
                    WaterMap[i, j] = true;
                }
            }
        }

        /// <summary>
        /// This must be called before any method that draws from MapRng.
        /// </summary>
        public void SetSeed(int Seed)
        {
            this.Seed = Seed;
            MapRng = new MapRand(Seed);
        }

        public bool CheckIfDockCanBePlaced(int CoordX, int CoordY)
        {
            return CheckIfMultiTileObjectCanBePlaced(DockTileId, CoordX, CoordY, DockRotation, false);
        }

        public void PlaceDock(int CoordX, int CoordY)
        {
            PlaceMultiTileObject(DockTileId, CoordX, CoordY, DockRotation, false);
            // The dock origin gets status 0, while towers get status 1.
            TileObjectStatusMap[CoordX, CoordY] = 0;
            DockPosition = new int[] { CoordX, CoordY };
        }

        public bool CheckIfTowerCanBePlaced(int CoordX, int CoordY)
        {
            // The bounding box is the same for all towers; we only need to check the north tower
            return CheckIfMultiTileObjectCanBePlaced(NorthTowerTileId, CoordX, CoordY, 2, false);
        }

        private int[] PlaceTower(int TowerTileObjectId, int CoordX, int CoordY)
        {
            // Towers flatten their footprint to the origin height, so the placement check does not
            // require flat ground.
            PlaceMultiTileObject(TowerTileObjectId, CoordX, CoordY, TowerRotation, true);
            TileObjectStatusMap[CoordX, CoordY] = 1;
            return new int[] { CoordX, CoordY };
        }

        public void PlaceNorthTower(int CoordX, int CoordY)
        {
            NorthTowerPosition = PlaceTower(NorthTowerTileId, CoordX, CoordY);
        }

        public void PlaceEastTower(int CoordX, int CoordY)
        {
            EastTowerPosition = PlaceTower(EastTowerTileId, CoordX, CoordY);
        }

        public void PlaceSouthTower(int CoordX, int CoordY)
        {
            SouthTowerPosition = PlaceTower(SouthTowerTileId, CoordX, CoordY);
        }

        public void PlaceWestTower(int CoordX, int CoordY)
        {
            WestTowerPosition = PlaceTower(WestTowerTileId, CoordX, CoordY);
        }

        public bool CheckIfTileObjectCanBePlaced(int CoordX, int CoordY)
        {
            if (CoordX < MinSafeCoord || CoordX > MaxSafeCoord || CoordY < MinSafeCoord || CoordY > MaxSafeCoord)
            {
                return false;
            }
            int ObjectId = TileObjectMap[CoordX, CoordY];
            // Empty tiles and buried treasure both count as free.
            if (ObjectId == -1 || ObjectId == BuriedTreasureTileId)
            {
                return true;
            }
            // Don't replace multi-tile objects; just think of grass as a background object
            if (ObjectId >= 0 && WorldManager.manageWorld.allObjectSettings[ObjectId].isGrass)
            {
                return true;
            }
            return false;
        }

        public bool CheckIfMultiTileObjectCanBePlaced(int TileObjectId, int CoordX, int CoordY, int Rotation, bool RequireFlatGround)
        {
            // There's some odd behavior on the edges of the map, so recommend a 5-tile buffer, even though
            // the dock built in to the map work and is placed 2 tiles from the edge
            if (CoordX < MinSafeCoord + 4 || CoordX > MaxCoord - 4 || CoordY < MinSafeCoord + 4 || CoordY > MaxCoord - 4)
            {
                return false;
            }

            TileObjectSettings TileObject = WorldManager.manageWorld.allObjectSettings[TileObjectId];
            int xSize;
            int ySize;

            // Rotation == 2 or Rotation == 4 causes x and y to be swapped
            // (which side counts as "north" or "south" depends on the map?)
            if (Rotation == 2 || Rotation == 4)
            {
                xSize = TileObject.ySize;
                ySize = TileObject.xSize;
            }
            else
            {
                xSize = TileObject.xSize;
                ySize = TileObject.ySize;
            }

            // The footprint must also end by 998. For example, an object 3 wide at x = 995 covers
            // 995..997 and passes.
            if (CoordX < MinSafeCoord || CoordX + xSize - 1 > MaxSafeCoord || CoordY < MinSafeCoord || CoordY + ySize - 1 > MaxSafeCoord)
            {
                return false;
            }

            int Height = HeightMap[CoordX, CoordY];

            for (int x = 0; x < xSize; ++x)
            {
                for (int y = 0; y < ySize; ++y)
                {
                    int OtherCoordX = CoordX + x;
                    int OtherCoordY = CoordY + y;
                    int ObjectId = TileObjectMap[OtherCoordX, OtherCoordY];

                    // -2 = tile containing "inner" part of multitile object
                    if (ObjectId < -1)
                    {
                        return false;
                    }

                    // Flatness is measured against the origin tile's height, not any average.
                    if (RequireFlatGround && HeightMap[OtherCoordX, OtherCoordY] != Height)
                    {
                        return false;
                    }

                    // We should never attempt to generate barriers, so we don't check for them

                    if (ObjectId != -1 && ObjectId != BuriedTreasureTileId && !WorldManager.manageWorld.allObjectSettings[ObjectId].isGrass)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public void PlaceMultiTileObject(int TileObjectId, int CoordX, int CoordY, int Rotation, bool FlattenUnderneath)
        {
            TileObjectSettings TileObject = WorldManager.manageWorld.allObjectSettings[TileObjectId];
            int xSize;
            int ySize;

            // Rotation == 2 or Rotation == 4 causes x and y to be swapped
            // (which side counts as "north" or "south" depends on the map?)
            if (Rotation == 2 || Rotation == 4)
            {
                xSize = TileObject.ySize;
                ySize = TileObject.xSize;
            }
            else
            {
                xSize = TileObject.xSize;
                ySize = TileObject.ySize;
            }

            int Height = HeightMap[CoordX, CoordY];

            for (int x = 0; x < xSize; ++x)
            {
                for (int y = 0; y < ySize; ++y)
                {
                    int OtherCoordX = CoordX + x;
                    int OtherCoordY = CoordY + y;

                    // These other objects are fake objects; their map ids are -2, -3, and -4,
                    // and their object ids are negative also.
                    if (x == 0 && y == 0)
                    {
                        TileObjectMap[OtherCoordX, OtherCoordY] = TileObjectId;
                    }
                    else if (x == 0)
                    {
                        TileObjectMap[OtherCoordX, OtherCoordY] = -3;
                    }
                    else if (y == 0)
                    {
                        TileObjectMap[OtherCoordX, OtherCoordY] = -4;
                    }
                    else
                    {
                        TileObjectMap[OtherCoordX, OtherCoordY] = -2;
                    }

                    if (FlattenUnderneath)
                    {
                        HeightMap[OtherCoordX, OtherCoordY] = Height;
                    }
                }
            }

            // Rotation is stored only on the origin tile. The other footprint tiles keep whatever
            // value they had.
            RotationMap[CoordX, CoordY] = Rotation;
        }

        // Queue up a multi-tile object to be placed later in case another object would clobber it
        public void QueueMultiTiledObject(int TileObjectId, int CoordX, int CoordY, int Rotation)
        {
            PendingMultiTileObjects.Add(new MultiTileObjectRecord() { TileObjectId=TileObjectId, CoordX=CoordX, CoordY=CoordY, Rotation=Rotation});
        }

        // Place queued multi-tile objects, where the coordinates *now* support the object's placement
        // This is subject to modification as the objects may prevent other objects from being placed
        public void PlaceQueuedMultiTileObjects()
        {
            foreach (MultiTileObjectRecord MultiTileObject in PendingMultiTileObjects)
            {
                // Each queued entry is checked against the map as it stands now, including objects
                // placed by earlier entries in this loop. Queue order decides which of two
                // overlapping objects wins, and entries that fail are dropped by the Clear below.
                if (CheckIfMultiTileObjectCanBePlaced(MultiTileObject.TileObjectId, MultiTileObject.CoordX, MultiTileObject.CoordY, MultiTileObject.Rotation, true))
                {
                    // The check above required flat ground, so nothing needs flattening here.
                    PlaceMultiTileObject(MultiTileObject.TileObjectId, MultiTileObject.CoordX, MultiTileObject.CoordY, MultiTileObject.Rotation, false);
                }
            }
            PendingMultiTileObjects.Clear();
        }

        // NOTE: this percent chance is a linear chance, presumably percent = 100% * (dense + moist * 2) / 3? The encoding is strange, the values range from 0 to 10
        // NOTE: dense works backwards from the name: a dense value of 0 means things are everywhere; nothing is moist if the dense value is 0!
        public void PlaceBuriedTreasure(int CoordX, int CoordY, float PercentChance)
        {
            // NOTE: this function exists mainly to allow the call to MapRand.Range in the caller to be skipped when the TreasureOn flag is false
            if (MapRng.Range(0.0f, 100.0f) < PercentChance)
            {
                // Place object over existing objects, but let everything else override it
                TileObjectMap[CoordX, CoordY] = BuriedTreasureTileId;
            }
        }

        // If TileObjectId is -1, we interpret that as not wanting to place any objects.
        public void PlaceWorldObject(int TileObjectId, int CoordX, int CoordY)
        {
            // As above, we don't overwrite existing objects
            // There are potentially some places that we'd like to be able to overwrite objects mid-generation
            if (TileObjectId != -1 && TileObjectMap[CoordX, CoordY] == -1)
            {
                TileObjectGrowthStages Stage = WorldManager.manageWorld.allObjects[TileObjectId].tileObjectGrowthStages;
                if (Stage != null)
                {
                    // A lot of objects have growth statuses; some get random values, but let the final version be most common/impressive
                    TileObjectStatusMap[CoordX, CoordY] = Stage.objectStages.Length - 1;
                }

                // Some trees can get big enough to touch more than one tile, which requires special handling
                if (WorldManager.manageWorld.allObjects[TileObjectId].isMultiTileObject())
                {
                    // There's some local code that decides the rotation based on the object id, but we ignore it and make up our own
                    QueueMultiTiledObject(TileObjectId, CoordX, CoordY, MapRng.Range(1,4));
                }
                else
                {
                    TileObjectMap[CoordX, CoordY] = TileObjectId;
                }
            }
        }

        public void PlaceWorldObject(int CoordX, int CoordY, BiomSpawnTable SpawnTable)
        {
            // The spawn table may return -1, which leaves the tile untouched.
            PlaceWorldObject(SpawnTable.getBiomObject(MapRng), CoordX, CoordY);
        }


        public float DistanceFromHorizontalLine(int TileX, int TileY, float LinePosition)
        {
            return Mathf.Abs(TileY - LinePosition);
        }

        public float DistanceFromVerticalLine(int TileX, int TileY, float LinePosition)
        {
            return Mathf.Abs(TileX - LinePosition);
        }

        public float DistanceFromPoint(int TileX, int TileY, Vector2 Point)
        {
            return (new Vector2(TileX, TileY) - Point).magnitude;
        }

        public float DistanceFromAbsoluteCenter(int TileX, int TileY)
        {
            // For example, tile (0, 0) is about 706.4 from the center.
            return (new Vector2(TileX, TileY) - new Vector2(AbsoluteCenter, AbsoluteCenter)).magnitude;
        }

        private void PublishDock()
        {
            TownManager.manage.startingDockPosition = DockPosition;

            // The "4" here accounts for the 2-tile wide block that the dock occupies,
            // plus an additional 1 tile on each side that narrows the beach to the boardwalk
            WorldManager.manageWorld.spawnPos.position = new Vector3(DockPosition[0] * 2, 4, DockPosition[1] * 2 + 4);
            GenerateMap.generate.originalSpawnPoint = WorldManager.manageWorld.spawnPos.position;

            // On a first connect, we need to spawn buildings (e.g., the tent)
            if (TownManager.manage.firstConnect)
            {
                // Traverse looks up this private field by name, so renaming it in the game breaks
                // this at runtime. The dock must be added before placeAllBuildings runs.
                Traverse.Create(GenerateMap.generate).Field<List<int[]>>("tilesToSpawnBuildingsOn").Value.Add(DockPosition);
                GenerateMap.generate.placeAllBuildings();
                // This replaces the spawn position set above for first connects.
                WorldManager.manageWorld.spawnPos.position = TownManager.manage.allShopFloors[DockInteriorId].transform.Find("FirstConnectSpawnPos").position;
                // NOTE: First connect to a Lakeland world will lead to the player spawning inside the interiors set, which is bad
            }
        }

        public void Publish()
        {
            // The map arrays are swapped while inside is true. It is cleared only after
            // chunksToRefresh is emptied and before the changed-chunk maps are reset.
            NewChunkLoader.loader.inside = true;

            // These lines assign the arrays themselves, so the game and this generator share them
            // after publishing.
            WorldManager.manageWorld.tileTypeMap = TileTypeMap;
            WorldManager.manageWorld.tileTypeStatusMap = TileTypeStatusMap;
            WorldManager.manageWorld.onTileMap = TileObjectMap;
            WorldManager.manageWorld.onTileStatusMap = TileObjectStatusMap;
            WorldManager.manageWorld.heightMap = HeightMap;

            WorldManager.manageWorld.rotationMap = RotationMap;
            WorldManager.manageWorld.waterMap = WaterMap;

            // GenerateNewMapContents must have called PlaceDock. Otherwise DockPosition is null
            // and PublishDock throws when it indexes it.
            PublishDock();
            // Tower positions are passed on as they are, and stay null for any tower that was
            // never placed.
            TownManager.manage.northTowerPos = NorthTowerPosition;
            TownManager.manage.eastTowerPos = EastTowerPosition;
            TownManager.manage.southTowerPos = SouthTowerPosition;
            TownManager.manage.westTowerPos = WestTowerPosition;

            WorldManager.manageWorld.chunksToRefresh.Clear();
            
            // NOTE: blocking will occur when we load a map not *into* another map
            // But we *should* be able to update EXISTING chunks
            NewChunkLoader.loader.inside = false;
            WorldManager.manageWorld.resetAllChunkChangedMaps();

            // NOTE: If we are a player client, vanilla code would initialize the RNG with the same state every time
            // This isn't a big deal for vanilla generation because it mostly runs in Start and LateUpdate (but is
            // driven by the UI), but this mod runs in CheckAndUpdateMapAndPlayer, which is run only every 15th 
            // frame, so the RNG is only initialized every 15 frames, unless we do it here
            UnityEngine.Random.InitState(Environment.TickCount);
        }

        // NOTE: sometimes chunk colliders are missing and players fly through the environment when standing
        // on a multi-tile object next to an unloaded portion of map! Therefore, the tool uses a fixed-size map
    }


    // NOTE: these hooks need to work both when the character is created and when the character is loaded
    [HarmonyPatch(typeof(CharacterCreatorScript))]
    class HookCharacterCreatorScript
    {
        [HarmonyPrefix]
        [HarmonyPatch("saveCharSetUp")]
        static void SaveCharSetUpPrefix()
        {
            // The flag is raised even when there is no generator, so the next saveOverFrames
            // writes WorldGeneratorNameToSave as it stands.
            HookSaveLoad.ShouldSaveWorldGeneratorName = true;
            CustomWorld Generator = Plugin.GetCurrentGenerator();
            if (Generator != null)
            {
                // *Before* publishing the map (and thereby loading and resetting chunk data), we need to determine what chunks should be displayed
                HookSaveLoad.WorldGeneratorNameToSave = Generator.GetGeneratorName();
                // This must be set before generateNewMap runs, because its prefix dereferences
                // CurrentGenerator without a null check.
                HookGenerateMap.CurrentGenerator = Generator;
                GenerateMap.generate.seed = Generator.Seed;
                Generator.Publish();
            }
        }
    }

    [HarmonyPatch(typeof(SaveLoad))]
    class HookSaveLoad
    {
        [HarmonyPrefix]
        [HarmonyPatch("loadOverFrames")]
        static void LoadOverFramesPrefix()
        {
            string SavedPath = CurrentSavePath();
            if (File.Exists(SavedPath))
            {
                // The stored name goes through GetValidGeneratorName before use. Slots without the
                // file load with "vanilla".
                Plugin.AssignGenerator(Plugin.GetValidGeneratorName(File.ReadAllText(SavedPath)));
            }
            else
            {
                Plugin.AssignGenerator("vanilla");
            }
        }

        [HarmonyPrefix]
        [HarmonyPatch("saveOverFrames")]
        static void SaveOverFramesPrefix()
        {
            // Note: Publish is called properly for a new save, but somehow is not called for an existing save
            // Note: If we call Publish here *instead* of using shouldSaveWorldGeneratorName, Comet saves don't work properly
            if (ShouldSaveWorldGeneratorName)
            {
                // The name is written once per raised flag. Later saves leave the file as it is.
                File.WriteAllText(CurrentSavePath(), WorldGeneratorNameToSave);
                ShouldSaveWorldGeneratorName = false;
            }
        }

        static string CurrentSavePath()
        {
            return SaveLoad.saveOrLoad.saveSlot() + "/WorldGeneratorName.txt";
        }

        public static string WorldGeneratorNameToSave = null;
        public static bool ShouldSaveWorldGeneratorName = false;
    }

    [HarmonyPatch(typeof(NetworkMapSharer))]
    class HookNetworkMapSharer
    {
        public static bool IsConnectedClient = false;

        [HarmonyPrefix]
        [HarmonyPatch("DeserializeSyncVars")]
        static void DeserializeSyncVarsPrefix(NetworkMapSharer __instance)
        {
            // The assignment runs only on the first sync-var update seen while client-only. After
            // that, the flag suppresses it until something clears it.
            if (__instance.isClientOnly && !IsConnectedClient)
            {
                // If a client has not yet connected, use the default generator
                // NOTE: it's possible to have a default generator be set to something else...
                // ... but if the user has a mod manager, they might not notice
                // Therefore, connected clients will always get the vanilla map generator
                Plugin.AssignGenerator("vanilla");
                IsConnectedClient = true;
            }
        }
    }

    // NOTE: this hook into CharacterCreatorScript is finicky, but it seems to work when we use the original seed
    // (So we need to temporarily modify GenerateMap.seed to do what we want, either here or in CharacterCreatorScript.saveCharSetUp)
    [HarmonyPatch(typeof(GenerateMap))]
    class HookGenerateMap
    {
        public static CustomWorld CurrentGenerator;

        [HarmonyPrefix]
        [HarmonyPatch("generateNewMap")]
        static bool GenerateNewMapPrefix(int inSeed, ref System.Collections.IEnumerator __result)
        {
            CurrentGenerator.SetSeed(inSeed);
            CurrentGenerator.GenerateNewMapContents();
            CurrentGenerator.Publish();
            __result = StubCoroutine();
            return false;
        }

        private static System.Collections.IEnumerator StubCoroutine()
        {
            yield break;
        }

        [HarmonyPrefix]
        [HarmonyPatch("checkBiomType")]
        static bool CheckBiomeTypePrefix(int x, int y, ref int __result)
        {
            __result = CurrentGenerator.CheckBiomeType(x, y);
            return false;
        }
    }
}
