using System;
using System.Collections.Generic;
using System.IO;
using Mirror;
using ralrelia.CustomWorldGenerator;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>The custom-world screen in the main menu and the game's flow around it, played as a player would.</summary>
public class MenuScreenTests : IDisposable {
    public MenuScreenTests() {
        Host.LogOutToFreshMenu();
    }

    public void Dispose() {
        // The preview hooks are static. If they were left set, later tests would see preview calls
        // and an enabled save-images button.
        Plugin.PreviewModAvailable = false;
        Plugin.AttachPreviewTextures = null;
        Plugin.UpdatePreviewTextures = null;
        Plugin.SavePreviewTextures = null;
        Input.HeldKeys.Clear();
        NetworkMapSharer.share.isClientOnly = false;
    }

    private static Transform MenuScreen => GameObject.Find("MapCanvas").transform.Find("MenuScreen");
    private static Transform Screen => MenuScreen.Find("Worldgen UI");
    private static Transform Seed => Screen.Find("Seed");
    private static Transform Generator => Screen.Find("Generator");

    private static InvButton Button(Transform Group, string Name) => Group.Find(Name).GetComponent<InvButton>();
    private static bool Press(Transform Group, string Name) => Button(Group, Name).Press();
    private static bool OpenScreen() => MenuScreen.Find("MenuButtons").Find("Main Menu Button").GetComponent<InvButton>().Press();
    private static void Type(Transform Group, string Text) => Group.Find("Text Entry").GetComponent<TMP_InputField>().text = Text;
    private static string Shown(Transform Group, string Name) => Group.Find(Name).Find("Value").GetComponent<TextMeshProUGUI>().text;
    private static string ShownSeed => Shown(Seed, "Current Seed");

    /// <summary>
    /// saveCharSetUp has to run before saving. PluginTests shows that the name file is written only
    /// for a name fixed at that call.
    /// </summary>
    private static string SavedGeneratorName() {
        GameScene.CharacterCreator.saveCharSetUp();
        SaveLoad.saveOrLoad.saveOverFrames();
        return File.ReadAllText(Host.GeneratorNameFile);
    }

    /// <summary>
    /// A non-null DockPosition shows that the generator actually ran, not just that it was
    /// selected.
    /// </summary>
    private static void AssertGenerated(string Name, int SeedValue) {
        CustomWorld Current = Plugin.GetCurrentGenerator();
        Assert.Equal(Name, Current.GetGeneratorName());
        Assert.Equal(SeedValue, Current.Seed);
        Assert.NotNull(Current.DockPosition);
    }

    [Fact]
    public void MenuGetsTheButtonAndTheHiddenScreenOnce() {
        // The screen starts hidden, and a plain frame creates no generator. One exists only once
        // the screen is opened.
        Assert.False(Screen.gameObject.activeSelf);
        EngineLoop.RunFrame();
        Assert.Null(Plugin.GetCurrentGenerator());

        // Built twice, the button would open the second screen and leave this one hidden.
        Assert.True(OpenScreen());
        Assert.True(Screen.gameObject.activeSelf);
        Assert.False(MenuScreen.Find("MenuButtons").gameObject.activeSelf);
        // On first opening, the screen shows seed 12345 and vanilla and generates that world at
        // once.
        Assert.Equal("12345", ShownSeed);
        Assert.Equal("vanilla", Shown(Generator, "Current Generator"));
        AssertGenerated("vanilla", 12345);

        Assert.True(Press(Screen, "Return to Menu"));
        Assert.False(Screen.gameObject.activeSelf);
        Assert.True(MenuScreen.Find("MenuButtons").gameObject.activeSelf);
    }

    [Fact]
    public void SeedControlsFollowTheFieldAndRegenerate() {
        OpenScreen();
        Type(Generator, "test");
        Press(Generator, "Select Generator");
        // Each row gives the field text, then whether the from-number and random buttons should be
        // enabled. " 42 " is trimmed to a valid int. "4x" is not a number, and 3000000000 exceeds
        // int.MaxValue (2147483647), so both disable from-number. Only empty text enables the
        // random button.
        foreach ((string Text, bool FromNumber, bool Random) in new[] { (" 42 ", true, false), ("4x", false, false), ("3000000000", false, false), ("", false, true) }) {
            Type(Seed, Text);
            Assert.Equal(FromNumber, Button(Seed, "Generate Seed From Number").enabled);
            Assert.Equal(Random, Button(Seed, "Generate Random Seed").enabled);
        }

        Type(Seed, " 42 ");
        Assert.True(Press(Seed, "Generate Seed From Number"));
        Assert.Equal("42", ShownSeed);
        AssertGenerated("test", 42);
        Type(Seed, "hello");
        Assert.True(Press(Seed, "Generate Seed From Text"));
        // A text seed is the string's GetHashCode. .NET randomizes string hashes per process, so
        // the expected value is computed in the same run.
        Assert.Equal("hello".GetHashCode().ToString(), ShownSeed);
        AssertGenerated("test", "hello".GetHashCode());

        // Only the configured key (RightAlt) brings back the seed shown before the last random one.
        Type(Seed, "");
        Assert.True(Press(Seed, "Generate Random Seed"));
        string FirstRandom = ShownSeed;
        AssertGenerated("test", int.Parse(FirstRandom));
        Input.HeldKeys.Add(KeyCode.LeftAlt);
        Press(Seed, "Generate Random Seed");
        // With only LeftAlt held, the press rolls a new random seed instead of restoring the seed
        // shown before the first random one.
        Assert.NotEqual("hello".GetHashCode().ToString(), ShownSeed);
        Input.HeldKeys.Add(KeyCode.RightAlt);
        // LeftAlt is still held and RightAlt is added. The seed shown before this press was the
        // second random seed, so the press brings back FirstRandom: hello, then FirstRandom, then
        // a new random, then FirstRandom again.
        Press(Seed, "Generate Random Seed");
        Assert.Equal(FirstRandom, ShownSeed);
        AssertGenerated("test", int.Parse(FirstRandom));
    }

    [Fact]
    public void GeneratorControlsSelectOnlyRegisteredNames() {
        OpenScreen();
        // An unknown name is refused. The padded " test " is accepted after trimming, and the
        // world is regenerated with the seed already shown, 12345.
        Type(Generator, "nope");
        Assert.False(Press(Generator, "Select Generator"));
        Type(Generator, " test ");
        Assert.True(Press(Generator, "Select Generator"));
        Assert.Equal("test", Shown(Generator, "Current Generator"));
        AssertGenerated("test", 12345);

        Assert.True(Press(Generator, "Use Vanilla Generator"));
        Assert.Equal("vanilla", Shown(Generator, "Current Generator"));
        AssertGenerated("vanilla", 12345);
    }

    [Fact]
    public void PreviewHooksAttachOnceUpdateEachGenerationAndSave() {
        Assert.True(OpenScreen());
        // Without the preview mod, the save-images button refuses the press.
        Assert.False(Press(Generator, "Save World Images"));
        Press(Screen, "Return to Menu");

        List<string> Calls = new List<string>();
        Plugin.AttachPreviewTextures = (InGameMapImage, FeaturesImage) => Calls.Add($"attach {InGameMapImage != null && FeaturesImage != null && InGameMapImage != FeaturesImage}");
        Plugin.UpdatePreviewTextures = Generated => Calls.Add($"update {Generated.Seed}");
        Plugin.SavePreviewTextures = (GeneratorName, SeedValue) => Calls.Add($"save {GeneratorName} {SeedValue}");
        // The menu is laid out again after the hooks are set, so the rebuilt screen is built with
        // the preview mod reported as present.
        Plugin.PreviewModAvailable = true;
        Host.LogOutToFreshMenu();

        OpenScreen();
        Press(Screen, "Return to Menu");
        OpenScreen();
        Type(Seed, "7");
        Press(Seed, "Generate Seed From Number");
        Assert.True(Press(Generator, "Save World Images"));
        // Across two openings there is exactly one attach and one update for 12345, so reopening
        // neither regenerates nor attaches again. The attach comes after that first update, and it
        // receives two distinct, non-null images.
        Assert.Equal(new[] { "update 12345", "attach True", "update 7", "save vanilla 7" }, Calls);
    }

    [Fact]
    public void NewWorldIsTheScreensChoiceOnlyOnceTheScreenWasOpened() {
        // Until the screen is opened, saveCharSetUp publishes no tile map and leaves the game's
        // seed at 12345. The game's own generation then matches a vanilla world built directly
        // from 12345.
        GameScene.CharacterCreator.saveCharSetUp();
        Assert.Null(WorldManager.manageWorld.tileTypeMap);
        Assert.Equal(12345, GenerateMap.generate.seed);
        Host.GenerateNewMap(GenerateMap.generate.seed);
        VanillaCustomWorld Vanilla = new VanillaCustomWorld();
        Vanilla.SetSeed(12345);
        Vanilla.GenerateNewMapContents();
        Assert.True(Host.SameMap(Vanilla.HeightMap, WorldManager.manageWorld.heightMap));

        OpenScreen();
        Type(Generator, "test");
        Press(Generator, "Select Generator");
        Type(Seed, "77");
        Press(Seed, "Generate Seed From Number");
        // After a choice on the screen, saveCharSetUp hands the game the chosen generator's own
        // TileTypeMap array (Assert.Same), not a copy.
        CustomWorld Chosen = Plugin.GetCurrentGenerator();
        GameScene.CharacterCreator.saveCharSetUp();
        Assert.Same(Chosen.TileTypeMap, WorldManager.manageWorld.tileTypeMap);
        Assert.Equal(77, GenerateMap.generate.seed);
        SaveLoad.saveOrLoad.saveOverFrames();
        Assert.Equal("test", File.ReadAllText(Host.GeneratorNameFile));
    }

    [Fact]
    public void ClientGetsVanillaOnceAndScansTheMapOnce() {
        // As a client, a sync with the initial-state flag set replaces the assigned "test" with
        // vanilla. A later non-initial sync keeps the assigned name.
        NetworkMapSharer.share.isClientOnly = true;
        Plugin.AssignGenerator("test");
        NetworkMapSharer.share.DeserializeSyncVars(new NetworkReader(), true);
        Assert.Equal("vanilla", SavedGeneratorName());
        Plugin.AssignGenerator("test");
        NetworkMapSharer.share.DeserializeSyncVars(new NetworkReader(), false);
        Assert.Equal("test", SavedGeneratorName());

        NetworkMapSharer.share.localChar = new GameObject("Player");
        EngineLoop.RunFrame();
        Host.GenerateNewMap(5);
        // Underground, a frame runs no map scan. Back above ground, two frames yield exactly one
        // scan, not one per frame.
        RealWorldTimeLight.time.underGround = true;
        EngineLoop.RunFrame();
        Assert.Equal(0, RenderMap.map.scansRun);
        RealWorldTimeLight.time.underGround = false;
        EngineLoop.RunFrame();
        EngineLoop.RunFrame();
        Assert.Equal(1, RenderMap.map.scansRun);
    }

    [Fact]
    public void LoggingOutRevertsToVanillaAndRebuildsTheScreen() {
        NetworkMapSharer.share.localChar = new GameObject("Player");
        NetworkMapSharer.share.isClientOnly = true;
        NetworkMapSharer.share.DeserializeSyncVars(new NetworkReader(), true);
        Plugin.AssignGenerator("test");
        GameScene.CharacterCreator.saveCharSetUp();
        EngineLoop.RunFrame();

        // Destroys the player and lays out the main menu to play a logout while still flagged as a
        // client.
        UnityEngine.Object.Destroy(NetworkMapSharer.share.localChar);
        NetworkMapSharer.share.localChar = null;
        GameScene.LayOutMainMenu();
        EngineLoop.RunFrame();
        SaveLoad.saveOrLoad.saveOverFrames();
        // Without saveCharSetUp, saving writes no name file, just as in a fresh slot.
        Assert.False(File.Exists(Host.GeneratorNameFile));
        Assert.Equal("vanilla", SavedGeneratorName());
        Plugin.AssignGenerator("test");
        NetworkMapSharer.share.DeserializeSyncVars(new NetworkReader(), false);
        Assert.Equal("vanilla", SavedGeneratorName());

        // The screen opens and shows after the logout, so it was built again for the new menu.
        Assert.True(OpenScreen());
        Assert.True(Screen.gameObject.activeSelf);
    }
}
