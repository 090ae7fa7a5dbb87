using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using Mirror;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;

namespace ralrelia.CustomWorldGenerator {
	[BepInPlugin("ralrelia.CustomWorldGenerator", "ralrelia.CustomWorldGenerator", "1.0.1")]
	public class Plugin : BaseUnityPlugin {
		#region Constants and statics
		//this is the nexus id of this mod, to be used during update checking
		private const int ModId = 164;

		#region config vars
		private static KeyCode UsePreviousRandomSeedKey;
		#endregion  //config vars

		//stuff derived from config
		private static bool InGame;
		private static bool MapRefreshed;

		//main menu stuff
		private static bool InMainMenu;
		private static GameObject MainMenuButtonPrefab;
		private static GameObject WorldgenUiPrefab;
		private static GameObject MainMenuButtons;
		private static GameObject WorldgenUi;

		//preview renderer
		private static RawImage InGameMapPreviewHost;
		private static RawImage FeaturesPreviewHost;

		//worldgen ui pieces
		private static SimpleButton ReturnToMenuButton;
		private static SimpleButton GenerateSeedFromNumberButton;
		private static SimpleButton GenerateSeedFromTextButton;
		private static SimpleButton GenerateRandomSeedButton;
		private static SimpleButton SelectGeneratorButton;
		private static SimpleButton UseVanillaGeneratorButton;
		private static SimpleButton SaveWorldImagesButton;

		private static TextMeshProUGUI CurrentSeedValueText;
		private static TextMeshProUGUI CurrentGeneratorValueText;

		//state-saving of gui input fields
		private static string CurrentEnteredSeedValue;
		private static string CurrentEnteredGeneratorValue;

		//state-saving of worldgen ui vars
		private static CustomWorld CurrentGenerator;
		private static bool HasBeenOpenedThisSceneLoad;
		private static int PreviousRandomSeed;

		//map gen interfacing stuff
		private static Dictionary<string, Type> AvailableGenerators = new Dictionary<string, Type>() {
			{ "vanilla", typeof(VanillaCustomWorld) },
			{ "test", typeof(TestCustomWorld) },
		};

		//various public-intended things

		//preview stuff
		public static bool PreviewModAvailable = false;

		/// <summary>
		/// All three are invoked without a null check whenever PreviewModAvailable is true. A
		/// preview mod must therefore assign them before setting that flag.
		/// </summary>
		public static AttachPreviewTexturesDelegate AttachPreviewTextures;
		public static UpdatePreviewTexturesDelegate UpdatePreviewTextures;
		public static SavePreviewTexturesDelegate SavePreviewTextures;

		//delegate definitions
		public delegate void AttachPreviewTexturesDelegate(RawImage InGameMapImage, RawImage FeaturesImage);

		public delegate void UpdatePreviewTexturesDelegate(CustomWorld Generator);

		public delegate void SavePreviewTexturesDelegate(string GeneratorName, int SeedValue);
		#endregion  //constants and statics

		#region setup
		// Store the Mod ID in the config.  Used for update checking.
		private void StoreModId() {
			//bind form is (section, name, default value, description string)
			ConfigEntry<int> ConfigNexusId = Config.Bind("Developer", "NexusID", ModId, "nexus mod id -- automatically generated -- cannot be changed");

			//this *should* write it when loading, generating the file for the time
			//user also shouldn't ever be able to change anything. "don't remove -- it's used by Mod Updating"
			if (ConfigNexusId.Value != ModId) {
				ConfigNexusId.Value = ModId;
				Config.Save();
			}
		}

		/// <summary>
		/// Accepts only types deriving from CustomWorld, so a null or unrelated type returns false.
		/// The first registration of a name wins and later ones are refused; "vanilla" and "test"
		/// are always taken. Names are matched case-sensitively, and a null name throws from the
		/// dictionary.
		/// </summary>
		public static bool AddGenerator(string GeneratorName, Type GeneratorType) {
			if (typeof(CustomWorld).IsAssignableFrom(GeneratorType) && !AvailableGenerators.ContainsKey(GeneratorName)) {
				AvailableGenerators[GeneratorName] = GeneratorType;
				
				return true;
			}
			
			return false;
		}

		public static bool IsValidGeneratorName(string RequestedGeneratorName) {
			return AvailableGenerators.ContainsKey(RequestedGeneratorName);
		}

		public static string GetValidGeneratorName(string RequestedGeneratorName) {
			if (!IsValidGeneratorName(RequestedGeneratorName)) {
				return "vanilla";
			}

			return RequestedGeneratorName;
		}

		/// <summary>
		/// Throws KeyNotFoundException for an unregistered name, so callers must check
		/// IsValidGeneratorName or use GetValidGeneratorName first. Activator also needs a public
		/// parameterless constructor on the registered type.
		/// </summary>
		public static CustomWorld CreateGenerator(string GeneratorName) {
			return (CustomWorld)Activator.CreateInstance(AvailableGenerators[GeneratorName]);
		}

		//this central bit does not belong in SaveLoad
		public static void AssignGenerator(string GeneratorName) {
			// The generator is created before the save name changes, so a failing name leaves the
			// name to save untouched.
			HookGenerateMap.CurrentGenerator = CreateGenerator(GeneratorName);
			HookSaveLoad.WorldGeneratorNameToSave = GeneratorName;
		}

		// Called when the mod is first loaded.
		private void Start() {
			UsePreviousRandomSeedKey = Config.Bind("General", "UsePreviousRandomSeedKey", KeyCode.LeftAlt, "key/button to hold when selecting 'Generate Random Seed' to use previous value").Value;
			
			StoreModId();

			//default to generating vanilla maps
			AssignGenerator("vanilla");

			// Start runs before the first Update, so the prefabs are loaded before BuildGui tries
			// to instantiate them. Patching comes last, once the vanilla generator is assigned.
			LoadGui();
			new Harmony("ralrelia.CustomWorldGenerator").PatchAll();
		}
		#endregion  //setup

		#region general event handling
		// Called once per frame.
		private void Update() {
			//I don't know how much notice this ever takes, so I won't bother running it less frequently
			if(NetworkMapSharer.share.localChar == null) {
				//if not in game, should set up main menu ui for the next run
				if(!InMainMenu) {
					// BuildGui returns false until the menu is found and active, so this retries
					// every frame outside a game.
					InMainMenu = BuildGui();
				}

				//but additionally, if we *are* in game, then it means the game has just been logged out of
				//revert default hooks, because it's not needed out of saves
				if(InGame) {
					AssignGenerator("vanilla");

					//it isn't technically needed since loading, but revert this anyway
					HookSaveLoad.ShouldSaveWorldGeneratorName = false;

					//also revert stuff that makes the client load properly
					HookNetworkMapSharer.IsConnectedClient = false;

					//if this isn't reset, then you won't get a refresh if the generator becomes relevant on a later run
					MapRefreshed = false;

					//at the very end, mark out of game
					InGame = false;
				}
			} else {
				//leaving the main menu means the ui has to be rebuilt next time
				if(InMainMenu) {
					InMainMenu = false;
				}

				//if in game, mark it so logging out can be detected
				if(!InGame) {
					InGame = true;
				}

				//completely independent of the other, but needs checking not to go to the uninitialized cache
				if(!MapRefreshed && HookNetworkMapSharer.IsConnectedClient && HookGenerateMap.CurrentGenerator.TileObjectMap == WorldManager.manageWorld.onTileMap && !RealWorldTimeLight.time.underGround) {
					StartCoroutine(RenderMap.map.scanTheMap());
					MapRefreshed = true;
				}
			}
		}
		#endregion  //general event handling

		#region state queries
		// I think my implementation of this is bad, but whatever - it's bad for all the same places I'd do something differently
		public static CustomWorld GetCurrentGenerator() {
			// Returns null until OpenGui has run once since the last BuildGui, even if an older
			// generator instance is still held.
			if(!HasBeenOpenedThisSceneLoad) {
				return null;
			}

			return CurrentGenerator;
		}
		#endregion  //state qeuries

		#region other miscellaneous class methods
		private static AssetBundle LoadAssetBundle(string Name) {
			//because the worldgen assetbundle is embedded as a resource, need this to extract it, and then it gets loaded
			
			//first need to find the matching one among all the resources available
			Assembly ExecutingAssembly = Assembly.GetExecutingAssembly();
			// Takes the first resource whose name merely contains Name. If none matches,
			// ResourceName is null and GetManifestResourceStream throws.
			string ResourceName = ExecutingAssembly.GetManifestResourceNames().ToList().Find(delegate (string CurrentResource) {
				return CurrentResource.Contains(Name);
			});

			return AssetBundle.LoadFromStream(ExecutingAssembly.GetManifestResourceStream(ResourceName));
		}

		public static void LoadGui() {
			AssetBundle AssetBundle = LoadAssetBundle("worldgen");

			MainMenuButtonPrefab = AssetBundle.LoadAsset<GameObject>("Main Menu Button");
			WorldgenUiPrefab = AssetBundle.LoadAsset<GameObject>("Worldgen UI");
		}

		public static bool BuildGui() {
			//flag this as a new opening every time the builder is called
			//because this only happens in the main menu, it's basically perfectly paired with an on-demand unloading
			HasBeenOpenedThisSceneLoad = false;

			//find popular stuff
			GameObject MapCanvas = GameObject.Find("MapCanvas");

			if(MapCanvas != null) {
				Transform MenuScreen = MapCanvas.transform.Find("MenuScreen");

				//worldgen UI will belong as a sibling to the very major parts of 'MenuScreen'
				//the main menu itself seems to belong in the 'MenuButtons' group
				Transform MainMenu = MenuScreen.Find("MenuButtons");

				// An inactive menu is treated as not found yet, so nothing is instantiated and
				// Update keeps retrying.
				if(MainMenu.gameObject.activeInHierarchy) {
					MainMenuButtons = MainMenu.gameObject;

					//I need to get a hold of for scale purposes, as well as things I will steal
					RectTransform MainMenuRectTransform = MainMenu.GetComponent<RectTransform>();

					//font material in particular, to look consistent
					Material TemplateFontMaterial = MainMenu.Find("Quit To Desktop").Find("Text").GetComponent<TextMeshProUGUI>().fontMaterial;

					//#########################################################
					//#################### main menu button ###################
					//#########################################################
					//instantiate buttons from prefab
					GameObject MainMenuCustomWorldButton = Instantiate(MainMenuButtonPrefab, MainMenu);
					MainMenuCustomWorldButton.transform.Find("Text").GetComponent<TextMeshProUGUI>().fontMaterial = TemplateFontMaterial;
					MainMenuCustomWorldButton.GetComponent<InvButton>().onButtonPress.AddListener(OpenGui);

					//resize main menu to handle addition of custom worldgen button
					MainMenuRectTransform.localPosition = new Vector3(0f, -114f, 0f);
					MainMenuRectTransform.sizeDelta = new Vector2(222f, 280f);

					//########################################################
					//######################### worldgen ui #####################
					//#########################################################
					//make the main worldgen ui group
					WorldgenUi = Instantiate(WorldgenUiPrefab, MenuScreen);
					Transform WorldgenUiTransform = WorldgenUi.transform;

					//preview areas
					InGameMapPreviewHost = WorldgenUiTransform.Find("Left Preview").Find("Underlay").Find("Underlay Inset").Find("RawImage").GetComponent<RawImage>();
					FeaturesPreviewHost = WorldgenUiTransform.Find("Right Preview").Find("Underlay").Find("Underlay Inset").Find("RawImage").GetComponent<RawImage>();
					
					//various buttons
					ReturnToMenuButton = new SimpleButton(
							WorldgenUiTransform.Find("Return to Menu").gameObject,
							TemplateFontMaterial,
							CloseGui
						);

					//generate seed from number gets disabled while the field holds no valid number
					Transform SeedTransform = WorldgenUiTransform.Find("Seed");
					GenerateSeedFromNumberButton = new SimpleButton(
							SeedTransform.Find("Generate Seed From Number").gameObject,
							TemplateFontMaterial,
							HandleGenerateSeedFromNumber
					);

					//this one never gets disabled by anything
					GenerateSeedFromTextButton = new SimpleButton(
							SeedTransform.Find("Generate Seed From Text").gameObject,
							TemplateFontMaterial,
							HandleGenerateSeedFromText
					);

					//only available while the seed entry field is empty
					GenerateRandomSeedButton = new SimpleButton(
							SeedTransform.Find("Generate Random Seed").gameObject,
							TemplateFontMaterial,
							HandleGenerateRandomSeed
					);

					//always shows the current seed, so don't keep track of it herein
					Transform SeedValueTransform = SeedTransform.Find("Current Seed");
					SeedValueTransform.GetComponent<TextMeshProUGUI>().fontMaterial = TemplateFontMaterial;
					CurrentSeedValueText = SeedValueTransform.Find("Value").GetComponent<TextMeshProUGUI>();
					CurrentSeedValueText.text = GenerateMap.generate.seed.ToString();
					CurrentSeedValueText.fontMaterial = TemplateFontMaterial;

					//an entry box for custom seed values (empty by default so the other seed buttons can tell what's going on)
					//has a on-change hook to adjust which seed buttons should be active or not
					TMP_InputField SeedEntryField = SeedTransform.Find("Text Entry").GetComponent<TMP_InputField>();
					SeedEntryField.onValueChanged.AddListener(HandleSeedTextChanged);
					SeedEntryField.transform.Find("Text Area").Find("Text").GetComponent<TextMeshProUGUI>().fontMaterial = TemplateFontMaterial;

					//generator control
					Transform GeneratorTransform = WorldgenUiTransform.Find("Generator");
					SelectGeneratorButton = new SimpleButton(
							GeneratorTransform.Find("Select Generator").gameObject,
							TemplateFontMaterial,
							HandleSelectGenerator
					);

					UseVanillaGeneratorButton = new SimpleButton(
							GeneratorTransform.Find("Use Vanilla Generator").gameObject,
							TemplateFontMaterial,
							HandleUseVanillaGenerator
					);

					SaveWorldImagesButton = new SimpleButton(
							GeneratorTransform.Find("Save World Images").gameObject,
							TemplateFontMaterial,
							HandleSaveWorldImages
					);

					Transform GeneratorValueTransform = GeneratorTransform.Find("Current Generator");
					GeneratorValueTransform.GetComponent<TextMeshProUGUI>().fontMaterial = TemplateFontMaterial;
					CurrentGeneratorValueText = GeneratorValueTransform.Find("Value").GetComponent<TextMeshProUGUI>();
					CurrentGeneratorValueText.text = "vanilla";
					CurrentGeneratorValueText.fontMaterial = TemplateFontMaterial;

					TMP_InputField GeneratorEntryField = GeneratorTransform.Find("Text Entry").GetComponent<TMP_InputField>();
					GeneratorEntryField.onValueChanged.AddListener(HandleGeneratorTextChanged);
					GeneratorEntryField.transform.Find("Text Area").Find("Text").GetComponent<TextMeshProUGUI>().fontMaterial = TemplateFontMaterial;

					//default to off, so the whole thing isn't in the way on main screen
					WorldgenUi.SetActive(false);

					//assign other stuff
					PreviousRandomSeed = GenerateMap.generate.seed;

					//and finally finish
					return true;
				}
			}

			//try again, eventually I'll find it
			return false;
		}
		#endregion  //other miscellaneous class methods

		#region gui handling
		//opens when the special map option is selected
		private static void OpenGui() {
			//swap which main screen is being used
			MainMenuButtons.SetActive(false);

			//these updates aren't transient, so follow a special update logic
			WorldgenUi.SetActive(true);
			//initialize values
			//only do it on the *first* pass
			if(!HasBeenOpenedThisSceneLoad) {
				//copy all current values to the ui
				//but only do it once, because the ui instance persists if you don't reload the scene
				CurrentGeneratorValueText.text = "vanilla";
				CurrentSeedValueText.text = GenerateMap.generate.seed.ToString();

				//check what to disable at first-time runtime
				HandleSeedTextChanged("");
				HandleGeneratorTextChanged("");

				//force some button stuff
				SetAndExecuteGenerator();

				//if this has external UI support, then attach it now that everything is non-default
				if(PreviewModAvailable) {
					//since these are defined externally, always allow them to be triggered
					SaveWorldImagesButton.SetState(true);

					// Attached only on the first open per menu build, because the hosts persist
					// while the UI instance does.
					AttachPreviewTextures.Invoke(InGameMapPreviewHost, FeaturesPreviewHost);
				} else {
					// Without the preview mod the save button is turned off, since
					// SavePreviewTextures would be invoked with no handler.
					SaveWorldImagesButton.SetState(false);
				}

				//mark it as built so it doesn't get run over
				HasBeenOpenedThisSceneLoad = true;
			}
		}

		//closes worldgen, reopens main
		private static void CloseGui() {
			//swap ui pieces
			WorldgenUi.SetActive(false);
			MainMenuButtons.SetActive(true);
		}

		/// <summary>
		/// This instance belongs to the UI only. It is separate from
		/// HookGenerateMap.CurrentGenerator, which only AssignGenerator sets.
		/// </summary>
		private static void SetAndExecuteGenerator() {
			//set it
			CurrentGenerator = CreateGenerator(CurrentGeneratorValueText.text);
			// The seed text must always hold an int. Each writer puts one there: a
			// TryParse-checked entry, a hash, or a random value.
			CurrentGenerator.SetSeed(int.Parse(CurrentSeedValueText.text));
			CurrentGenerator.GenerateNewMapContents();

			if(PreviewModAvailable) {
				//then execute it
				UpdatePreviewTextures.Invoke(CurrentGenerator);
			}
		}

		//event triggered when tyning in seed field
		private static void HandleSeedTextChanged(string NewText) {
			// Surrounding spaces are ignored, so " 42 " counts as a number. Values outside int
			// range, such as 3000000000, fail TryParse and disable the button.
			NewText = NewText.Trim();
			GenerateSeedFromNumberButton.SetState(int.TryParse(NewText, out _));
			GenerateRandomSeedButton.SetState(NewText == "");
			CurrentEnteredSeedValue = NewText;
		}

		//try to make sure the selectable generator names change accordingly
		private static void HandleGeneratorTextChanged(string NewText) {
			NewText = NewText.Trim();
			SelectGeneratorButton.SetState(IsValidGeneratorName(NewText));
			CurrentEnteredGeneratorValue = NewText;
		}

		//set the UI to the relevant seed values
		private static void HandleGenerateSeedFromNumber() {
			CurrentSeedValueText.text = CurrentEnteredSeedValue;
			SetAndExecuteGenerator();
		}

		//convert text to hash, then use like normal
		private static void HandleGenerateSeedFromText() {
			// The seed is whatever string.GetHashCode gives on the running runtime, so the same
			// text only maps to the same seed while that hash stays stable. Empty text also
			// produces a seed.
			CurrentSeedValueText.text = CurrentEnteredSeedValue.GetHashCode().ToString();
			SetAndExecuteGenerator();
		}

		//generate a new seed, or bring back the previous one while the configured key is held
		private static void HandleGenerateRandomSeed() {
			int NewSeed;

			//alternate state management
			if(Input.GetKey(UsePreviousRandomSeedKey)) {
				// PreviousRandomSeed is not overwritten here, so holding the key repeatedly keeps
				// returning the same seed.
				NewSeed = PreviousRandomSeed;
			} else {
				//save the current seed, so holding the key can provide it back
				PreviousRandomSeed = int.Parse(CurrentSeedValueText.text);

				// Next() never returns a negative value. Two clicks within the same tick count get
				// the same seed.
				NewSeed = new System.Random(Environment.TickCount).Next();
			}

			CurrentSeedValueText.text = NewSeed.ToString();

			SetAndExecuteGenerator();
		}

		//set the UI to the relevant generator values
		private static void HandleSelectGenerator() {
			CurrentGeneratorValueText.text = CurrentEnteredGeneratorValue;

			SetAndExecuteGenerator();
		}

		//this should apparently be the default behavior
		private static void HandleUseVanillaGenerator() {
			CurrentGeneratorValueText.text = "vanilla";

			SetAndExecuteGenerator();
		}

		//can't live in previewrenderer itself, because it doesn't have very good knowledge of mod structure
		private static void HandleSaveWorldImages() {
			//pass the generator name and seed in per the library's interface
			SavePreviewTextures.Invoke(CurrentGeneratorValueText.text, int.Parse(CurrentSeedValueText.text));
		}
		#endregion  //gui handling

		#region custom ui component
		/// <summary>
		/// Turning a button off hides its image and disables its InvButton, but its text stays
		/// visible.
		/// </summary>
		private class SimpleButton {
			//components
			private Image ButtonImage;
			private InvButton ButtonController;

			//constructor
			public SimpleButton(GameObject ButtonObject, Material TextMaterial, UnityAction Listener) {
				ButtonImage = ButtonObject.GetComponent<Image>();
				ButtonController = ButtonObject.GetComponent<InvButton>();

				ButtonController.onButtonPress.AddListener(Listener);

				ButtonObject.transform.Find("Text").GetComponent<TextMeshProUGUI>().fontMaterial = TextMaterial;
			}

			//methods
			public void SetState(bool isActive) {
				ButtonImage.enabled = isActive;
				ButtonController.enabled = isActive;
			}
		}
		#endregion  //custom ui component
	}
}
