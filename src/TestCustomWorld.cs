/*
 * Builds a test world: every tile within 450 of the map centre gets a random tile type, a random
 * spawn-table object, a random biome and a height that rises and falls in rings with distance.
 * Tiles with positive height are marked as land. A dock and four towers are then placed at fixed
 * coordinates.
 */
using UnityEngine;

namespace ralrelia.CustomWorldGenerator {
	public class TestCustomWorld : CustomWorld {
		#region constants
		//tile constants
		private const int CommonGrassId = 1;
		private const int FirGrassId = 15;
		private const int TropicalGrassId = 4;
		private const int DirtId = 0;
		private const int HardRockyDirtId = 18;
		private const int SoftRockyDirtId = 2;
		private const int SandId = 3;
		private const int RedSandId = 5;
		private const int MudId = 14;
		#endregion  //constants

		public override string GetGeneratorName() {
			return "test";
		}

		public override void GenerateNewMapContents() {
			int[] Tiles = new int[] {
				CommonGrassId, FirGrassId, TropicalGrassId, DirtId, HardRockyDirtId, SoftRockyDirtId, SandId, RedSandId, MudId
			};

			BiomSpawnTable[] Objects = new BiomSpawnTable[] {
				GenerateMap.generate.beachObjects,
				GenerateMap.generate.bushLandObjects,
				GenerateMap.generate.bushLandObjectsDirt,
				GenerateMap.generate.billabongObjects,
				GenerateMap.generate.desertObjects,
				GenerateMap.generate.tropicalObjects,
				GenerateMap.generate.tropicalIslandObjects,
				GenerateMap.generate.oceanObjects,
				GenerateMap.generate.southernOceanObejects,
				GenerateMap.generate.coldObjects,
				GenerateMap.generate.plainsObjects,
				GenerateMap.generate.plainsBottleTreeObjects,
				GenerateMap.generate.desertRockBiomObjects,
				GenerateMap.generate.oreNodeObjects,
				GenerateMap.generate.cassowaryNestObjects,
				GenerateMap.generate.aroundCassowaryNestObjects,
				GenerateMap.generate.boneObjects,
				GenerateMap.generate.denWallObjects,
			};

			//circular island with random tiles, objects and biomes, left as ocean outside its radius
			for(int X = 0; X < MapSize; X++) {
				for(int Y = 0; Y < MapSize; Y++) {
					float Distance = DistanceFromAbsoluteCenter(X, Y);

					if(Distance <= 450f) {
						TileTypeMap[X, Y] = Tiles[MapRng.Range(0, Tiles.Length)];
						PlaceWorldObject(X, Y, Objects[MapRng.Range(0, Objects.Length)]);
						// The biome is cast straight from an integer, so each value drawn must
						// match a Biome member.
						BiomeMap[X, Y] = (Biome)MapRng.Range(0, 18);

						//flat peak in the center, then rings of rising and falling height outwards
						if (Distance < 20f) {
							HeightMap[X, Y] = 5;
						} else {
							// Five full sine periods span the 450 radius, so the height lies
							// between -3 and 5. For example, distance 22.5 gives sin(π/2) = 1, so
							// 4 + 1 = 5, and distance 67.5 gives -1, so -4 + 1 = -3.
							HeightMap[X, Y] = Mathf.RoundToInt(Mathf.Sin(Mathf.PI * 2 * Distance / 450f * 5) * 4) + 1;
						}

						// Heights of zero or below leave WaterMap as it was, so those troughs are
						// not set dry here.
						if (HeightMap[X, Y] > 0) {
							WaterMap[X, Y] = false;
						}
					}
				}
			}

			//handle the towers specially
			PlaceDock(500, 500);
			PlaceNorthTower(500, 750);
			PlaceSouthTower(500, 250);
			PlaceEastTower(750, 500);
			PlaceWestTower(250, 500);
		}
	}
}
