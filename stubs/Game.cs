// Stand-in for the game that the plug-in is loaded into, which cannot run here (global namespace, as the
// game has it). The game's own world generator, map renderer, chunk loader and building placement are
// plain; the names and parameter names of the methods that the plug-in patches match the game's.
// GameScene.cs lays out these managers and their data.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using Mirror;
using UnityEngine;
using UnityEngine.Events;

/// <summary>The game's seeded generator: the same seed gives the same draws.</summary>
public class MapRand {
    private readonly System.Random Generator;

    public MapRand(int seed) {
        Generator = new System.Random(seed);
    }

    public int Range(int min, int maxExclusive) => Generator.Next(min, maxExclusive);

    public float Range(float min, float max) => min + (float)Generator.NextDouble() * (max - min);
}

public class BiomSpawnTable {
    public int[] objectIds;
    public float emptyPercent;

    // An id from the table, drawn with the generator it is given, or -1 for nothing.
    public int getBiomObject(MapRand rand) {
        return rand.Range(0f, 100f) < emptyPercent ? -1 : objectIds[rand.Range(0, objectIds.Length)];
    }
}

public class TileObjectSettings {
    public bool isGrass;
    public int xSize = 1;
    public int ySize = 1;
}

public class TileObjectGrowthStages {
    public GameObject[] objectStages;
}

public class TileObject {
    public TileObjectGrowthStages tileObjectGrowthStages;
    internal TileObjectSettings Settings;

    public bool isMultiTileObject() => Settings.xSize > 1 || Settings.ySize > 1;
}

public class WorldManager {
    public static WorldManager manageWorld;

    public TileObjectSettings[] allObjectSettings;
    public TileObject[] allObjects;
    public Transform spawnPos;
    public int[,] tileTypeMap;
    public int[,] tileTypeStatusMap;
    public int[,] onTileMap;
    public int[,] onTileStatusMap;
    public int[,] heightMap;
    public int[,] rotationMap;
    public bool[,] waterMap;
    public List<int[]> chunksToRefresh = new List<int[]>();

    public void resetAllChunkChangedMaps() {
    }
}

public class TownManager {
    public static TownManager manage;

    public int[] startingDockPosition;
    public bool firstConnect;
    public GameObject[] allShopFloors;
    public int[] northTowerPos;
    public int[] eastTowerPos;
    public int[] southTowerPos;
    public int[] westTowerPos;
}

public class GenerateMap {
    public static GenerateMap generate;

    public int seed;
    public Vector3 originalSpawnPoint;
    private List<int[]> tilesToSpawnBuildingsOn = new List<int[]>();
    /// <summary>Where placeAllBuildings put a building; the host's part reads it.</summary>
    public List<int[]> placedBuildings = new List<int[]>();

    public BiomSpawnTable beachObjects;
    public BiomSpawnTable bushLandObjects;
    public BiomSpawnTable bushLandObjectsDirt;
    public BiomSpawnTable billabongObjects;
    public BiomSpawnTable desertObjects;
    public BiomSpawnTable tropicalObjects;
    public BiomSpawnTable tropicalIslandObjects;
    public BiomSpawnTable oceanObjects;
    public BiomSpawnTable southernOceanObejects;
    public BiomSpawnTable coldObjects;
    public BiomSpawnTable plainsObjects;
    public BiomSpawnTable plainsBottleTreeObjects;
    public BiomSpawnTable desertRockBiomObjects;
    public BiomSpawnTable oreNodeObjects;
    public BiomSpawnTable cassowaryNestObjects;
    public BiomSpawnTable aroundCassowaryNestObjects;
    public BiomSpawnTable boneObjects;
    public BiomSpawnTable denWallObjects;

    public void placeAllBuildings() {
        placedBuildings.AddRange(tilesToSpawnBuildingsOn);
    }

    // The game's own generator is not part of the stand-in: unpatched, it builds nothing.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public IEnumerator generateNewMap(int inSeed) {
        yield break;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public int checkBiomType(int x, int y) {
        return 0;
    }
}

public class NewChunkLoader {
    public static NewChunkLoader loader;

    public bool inside;
}

public class NetworkMapSharer : NetworkBehaviour {
    public static NetworkMapSharer share;

    /// <summary>The local player's character; null while in the main menu.</summary>
    public GameObject localChar;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DeserializeSyncVars(NetworkReader reader, bool initialState) {
    }
}

public class RenderMap {
    public static RenderMap map;

    /// <summary>How many map scans have run; the host's part reads it.</summary>
    public int scansRun;

    public IEnumerator scanTheMap() {
        scansRun++;
        yield break;
    }
}

public class RealWorldTimeLight {
    public static RealWorldTimeLight time;

    public bool underGround;
}

public class SaveLoad {
    public static SaveLoad saveOrLoad;

    /// <summary>The folder holding the save slots, and the slot in use; the host's part sets them.</summary>
    public string savesFolder;
    public int slot;

    public string saveSlot() {
        return Directory.CreateDirectory(Path.Combine(savesFolder, "Slot" + slot)).FullName;
    }

    // The game keeps its world in the slot; of it, this stand-in keeps the seed.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void saveOverFrames() {
        File.WriteAllText(Path.Combine(saveSlot(), "seed.txt"), GenerateMap.generate.seed.ToString());
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void loadOverFrames() {
        GenerateMap.generate.seed = int.Parse(File.ReadAllText(Path.Combine(saveSlot(), "seed.txt")));
    }
}

public class CharacterCreatorScript : MonoBehaviour {
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void saveCharSetUp() {
    }
}

public class InvButton : MonoBehaviour {
    public UnityEvent onButtonPress = new UnityEvent();

    /// <summary>A player's click: it reaches the listeners only while the button is enabled and shown.</summary>
    public bool Press() {
        if (!enabled || !gameObject.activeInHierarchy) {
            return false;
        }
        onButtonPress.Invoke();
        return true;
    }
}
