// Stand-in for the game's scenes and data, which cannot run here: the one place that lays out the
// managers with their singletons, the object catalogue and spawn tables, and the main menu canvas,
// for the example and the tests alike. The catalogue is made up for the stand-in; it holds the ids
// that the plug-in names and the footprints it relies on.
using System.Linq;
using TMPro;
using UnityEngine;

public static class GameScene {
    public const int DockId = 215;
    public const int BuriedTreasureId = 30;
    public static readonly int[] TowerIds = { 288, 289, 290, 291 };
    public static readonly int[] GrassIds = { 1, 2, 3 };
    // Trees have growth stages; of them, 20 to 23 stand on two by two tiles.
    public static readonly int[] TreeIds = Enumerable.Range(10, 14).ToArray();
    public static readonly int[] MultiTileTreeIds = { 20, 21, 22, 23 };

    public static CharacterCreatorScript CharacterCreator;
    private static GameObject[] LaidOut = new GameObject[0];

    /// <summary>Lays out the game's managers and main menu anew; the save slots go in savesFolder.</summary>
    public static void LayOut(string savesFolder) {
        foreach (GameObject obj in LaidOut) {
            Object.Destroy(obj);
        }
        TileObjectSettings[] settings = Enumerable.Range(0, 300).Select(Settings).ToArray();
        WorldManager.manageWorld = new WorldManager {
            allObjectSettings = settings,
            allObjects = Enumerable.Range(0, 300).Select(id => new TileObject {
                Settings = settings[id],
                tileObjectGrowthStages = TreeIds.Contains(id) ? new TileObjectGrowthStages { objectStages = new GameObject[3] } : null
            }).ToArray(),
            spawnPos = new GameObject("Spawn Pos").transform
        };
        GameObject dockInterior = new GameObject("Dock Interior");
        new GameObject("FirstConnectSpawnPos").transform.SetParent(dockInterior.transform);
        dockInterior.transform.Find("FirstConnectSpawnPos").position = new Vector3(-1000f, 1f, -1000f);
        TownManager.manage = new TownManager { allShopFloors = new GameObject[14] };
        TownManager.manage.allShopFloors[13] = dockInterior;
        GenerateMap.generate = new GenerateMap {
            seed = 12345,
            beachObjects = Table(95, 40, 41),
            bushLandObjects = Table(70, 1, 2, 10, 11, 20, 42),
            bushLandObjectsDirt = Table(85, 43, 12),
            billabongObjects = Table(80, 44, 3, 21),
            desertObjects = Table(92, 45, 46, 13),
            tropicalObjects = Table(60, 3, 14, 15, 22, 47),
            tropicalIslandObjects = Table(80, 14, 48),
            oceanObjects = Table(99, 50),
            southernOceanObejects = Table(99, 51),
            coldObjects = Table(70, 1, 16, 17, 23, 52),
            plainsObjects = Table(75, 1, 2, 18, 53),
            plainsBottleTreeObjects = Table(80, 19, 20),
            desertRockBiomObjects = Table(85, 54, 55),
            oreNodeObjects = Table(70, 56, 57),
            cassowaryNestObjects = Table(0, 58),
            aroundCassowaryNestObjects = Table(70, 59, 1),
            boneObjects = Table(90, 60),
            denWallObjects = Table(60, 61)
        };
        NewChunkLoader.loader = new NewChunkLoader();
        RenderMap.map = new RenderMap();
        RealWorldTimeLight.time = new RealWorldTimeLight();
        SaveLoad.saveOrLoad = new SaveLoad { savesFolder = savesFolder };
        NetworkMapSharer.share = new GameObject("Network Map Sharer").AddComponent<NetworkMapSharer>();
        CharacterCreator = new GameObject("Character Creator").AddComponent<CharacterCreatorScript>();
        LaidOut = new[] { WorldManager.manageWorld.spawnPos.gameObject, dockInterior, NetworkMapSharer.share.gameObject, CharacterCreator.gameObject };
        LayOutMainMenu();
    }

    /// <summary>The main menu, laid out anew as the game does when it is shown again.</summary>
    public static void LayOutMainMenu() {
        GameObject oldCanvas = GameObject.Find("MapCanvas");
        if (oldCanvas != null) {
            Object.Destroy(oldCanvas);
        }
        GameObject canvas = new GameObject("MapCanvas", typeof(RectTransform));
        GameObject menuScreen = Child(canvas, "MenuScreen");
        GameObject menuButtons = Child(menuScreen, "MenuButtons");
        GameObject quit = Child(menuButtons, "Quit To Desktop", typeof(InvButton));
        Child(quit, "Text", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>().fontMaterial = new Material();
    }

    private static GameObject Child(GameObject parent, string name, params System.Type[] components) {
        GameObject child = new GameObject(name, components.Prepend(typeof(RectTransform)).ToArray());
        child.transform.SetParent(parent.transform);
        return child;
    }

    private static TileObjectSettings Settings(int id) {
        bool multiTileTree = MultiTileTreeIds.Contains(id);
        return new TileObjectSettings {
            isGrass = GrassIds.Contains(id),
            // The dock is two tiles wide; the four towers share one box.
            xSize = id == DockId ? 2 : TowerIds.Contains(id) ? 3 : multiTileTree ? 2 : 1,
            ySize = id == DockId ? 5 : TowerIds.Contains(id) ? 3 : multiTileTree ? 2 : 1
        };
    }

    private static BiomSpawnTable Table(float emptyPercent, params int[] objectIds) {
        return new BiomSpawnTable { emptyPercent = emptyPercent, objectIds = objectIds };
    }
}
