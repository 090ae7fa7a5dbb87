using System;
using UnityEngine;

namespace ralrelia.CustomWorldGenerator {
	/// <summary>
	/// Default generator: one island around the center, its coast and biomes shaped by noise, with
	/// billabongs, rivers, small patches, tropical islets, the dock on the south coast and a tower
	/// near each edge. Every random choice comes from MapRng, and every tile is set anew on each run,
	/// so a seed always gives the same world.
	/// </summary>
	public class VanillaCustomWorld : CustomWorld {
		#region constants
		//the coast lies about this far from the center, moved in and out by noise
		private const float IslandRadius = 360f;
		//land this close to the coast (in the noise's units) is beach
		private const float BeachWidth = 0.02f;
		//detail noise above this turns part of a biome into its patch variant (dirt, rocks, bottle trees)
		private const float PatchThreshold = 0.65f;
		#endregion  //constants

		//noise offsets drawn from MapRng, so each seed gets its own coast, biomes and patches
		private float CoastX, CoastY, LatitudeX, LatitudeY, VarietyX, VarietyY, DetailX, DetailY, TreasureX, TreasureY;

		public override string GetGeneratorName() {
			return "vanilla";
		}

		public override void GenerateNewMapContents() {
			CoastX = MapRng.Range(0f, 10000f);
			CoastY = MapRng.Range(0f, 10000f);
			LatitudeX = MapRng.Range(0f, 10000f);
			LatitudeY = MapRng.Range(0f, 10000f);
			VarietyX = MapRng.Range(0f, 10000f);
			VarietyY = MapRng.Range(0f, 10000f);
			DetailX = MapRng.Range(0f, 10000f);
			DetailY = MapRng.Range(0f, 10000f);
			TreasureX = MapRng.Range(0f, 10000f);
			TreasureY = MapRng.Range(0f, 10000f);

			//the island: heights, water and biomes, with every tile's objects cleared
			for(int X = 0; X < MapSize; X++) {
				for(int Y = 0; Y < MapSize; Y++) {
					TileTypeStatusMap[X, Y] = -1;
					TileObjectMap[X, Y] = -1;
					TileObjectStatusMap[X, Y] = -1;
					Biome Ocean = Y <= MapSize / 2 ? Biome.ColdOcean : Biome.WarmOcean;

					if(X == MinCoord || Y == MinCoord || X == MaxCoord || Y == MaxCoord) {
						SetTile(X, Y, WorldBorderHeight, Ocean);
						continue;
					}

					//above 0 on land, rising inland; below 0 in the sea, falling offshore
					float Land = 1f - DistanceFromAbsoluteCenter(X, Y) / IslandRadius + (Noise(CoastX, CoastY, X, Y, 5f) - 0.5f) * 0.5f;

					if(Land <= 0f) {
						SetTile(X, Y, Math.Max(MinHeight, MaxWaterHeight + (int)(Land * 12f)), Ocean);
					} else if(Land < BeachWidth) {
						SetTile(X, Y, MinLandHeight, Biome.Beach);
					} else {
						SetTile(X, Y, Math.Min(MaxHeight, MinLandHeight + (int)(Land * 10f)), LandBiome(X, Y));
					}
				}
			}

			//features cut into the island
			for(int Lake = 0; Lake < 6; Lake++) {
				PlaceBillabong();
			}

			for(int River = 0; River < 3; River++) {
				PlaceRiver();
			}

			foreach(Biome Patch in new Biome[] { Biome.NaturalQuarry, Biome.WaryMuNest, Biome.BushDevilDen, Biome.DiggoDen }) {
				for(int Count = 0; Count < 3; Count++) {
					PlacePatch(Patch);
				}
			}

			for(int Islet = 0; Islet < 4; Islet++) {
				PlaceTropicalIslet();
			}

			//the dock goes where the south coast first takes it, with land to spawn on two tiles north
			DockPosition = null;

			for(int Offset = 0; DockPosition == null && Offset < 200; Offset++) {
				int X = (int)AbsoluteCenter + (Offset % 2 == 0 ? Offset / 2 : -(Offset + 1) / 2);

				for(int Y = MinSafeCoord + 4; Y < (int)AbsoluteCenter; Y++) {
					if(!WaterMap[X, Y + 2]) {
						if(CheckIfDockCanBePlaced(X, Y)) {
							PlaceDock(X, Y);
						}
						break;
					}
				}
			}

			int[] Spot = FindTowerSpot(0, 1);
			PlaceNorthTower(Spot[0], Spot[1]);
			Spot = FindTowerSpot(1, 0);
			PlaceEastTower(Spot[0], Spot[1]);
			Spot = FindTowerSpot(0, -1);
			PlaceSouthTower(Spot[0], Spot[1]);
			Spot = FindTowerSpot(-1, 0);
			PlaceWestTower(Spot[0], Spot[1]);

			//ground and objects, from each tile's biome
			for(int X = MinSafeCoord; X <= MaxSafeCoord; X++) {
				for(int Y = MinSafeCoord; Y <= MaxSafeCoord; Y++) {
					PlaceGroundAndObjects(X, Y);
				}
			}

			PlaceQueuedMultiTileObjects();
		}

		#region helpers
		private float Noise(float OffsetX, float OffsetY, int X, int Y, float Frequency) {
			return Mathf.PerlinNoise(OffsetX + X * MapSizeScalingFactor * Frequency, OffsetY + Y * MapSizeScalingFactor * Frequency);
		}

		//water lies exactly where the height is at most MaxWaterHeight
		private void SetTile(int X, int Y, int Height, Biome TileBiome) {
			HeightMap[X, Y] = Height;
			WaterMap[X, Y] = Height <= MaxWaterHeight;
			BiomeMap[X, Y] = TileBiome;
		}

		//cold in the south, tropical in the north, and bushland, plains or desert between them
		private Biome LandBiome(int X, int Y) {
			float Latitude = Y * MapSizeScalingFactor + (Noise(LatitudeX, LatitudeY, X, Y, 4f) - 0.5f) * 0.2f;
			float Variety = Noise(VarietyX, VarietyY, X, Y, 8f);

			if(Latitude < 0.33f) {
				return Variety < 0.5f ? Biome.Cold : Biome.ColdForest;
			}

			if(Latitude > 0.67f) {
				return Biome.Tropical;
			}

			return Variety < 0.42f ? Biome.Bushland : Variety < 0.58f ? Biome.Plains : Biome.Desert;
		}

		private bool IsInlandTile(int X, int Y) {
			return !WaterMap[X, Y] && BiomeMap[X, Y] != Biome.Beach && BiomeMap[X, Y] != Biome.TropicalIsland;
		}

		//a random inland tile within Radius of the center, or null when the draw lands elsewhere
		private int[] DrawInlandTile(float Radius) {
			double Angle = MapRng.Range(0f, 2f * Mathf.PI);
			float Distance = MapRng.Range(0f, Radius);
			int X = Mathf.RoundToInt(AbsoluteCenter + (float)Math.Cos(Angle) * Distance);
			int Y = Mathf.RoundToInt(AbsoluteCenter + (float)Math.Sin(Angle) * Distance);

			return IsInlandTile(X, Y) ? new int[] { X, Y } : null;
		}

		//deep water in the middle, a dry bank around it
		private void PlaceBillabong() {
			int[] Center = DrawInlandTile(250f);
			int Radius = MapRng.Range(8, 16);

			if(Center == null) {
				return;
			}

			for(int X = Center[0] - Radius - 3; X <= Center[0] + Radius + 3; X++) {
				for(int Y = Center[1] - Radius - 3; Y <= Center[1] + Radius + 3; Y++) {
					float Distance = DistanceFromPoint(X, Y, new Vector2(Center[0], Center[1]));

					if(Distance <= Radius + 3 && (IsInlandTile(X, Y) || BiomeMap[X, Y] == Biome.Billabong)) {
						SetTile(X, Y, Distance <= Radius ? MaxBillabongDeepWaterHeight : MinLandHeight, Biome.Billabong);
					}
				}
			}
		}

		//a channel three tiles wide at RiverBedHeight, winding from the interior until it meets the sea
		private void PlaceRiver() {
			double Angle = MapRng.Range(0f, 2f * Mathf.PI);
			float X = AbsoluteCenter + MapRng.Range(-100f, 100f);
			float Y = AbsoluteCenter + MapRng.Range(-100f, 100f);

			while(X > MinSafeCoord + 1 && X < MaxSafeCoord - 1 && Y > MinSafeCoord + 1 && Y < MaxSafeCoord - 1) {
				int TileX = Mathf.RoundToInt(X);
				int TileY = Mathf.RoundToInt(Y);

				if(BiomeMap[TileX, TileY] == Biome.WarmOcean || BiomeMap[TileX, TileY] == Biome.ColdOcean) {
					return;
				}

				for(int DX = -1; DX <= 1; DX++) {
					for(int DY = -1; DY <= 1; DY++) {
						SetTile(TileX + DX, TileY + DY, RiverBedHeight, BiomeMap[TileX + DX, TileY + DY]);
					}
				}

				Angle += MapRng.Range(-0.1f, 0.1f);
				X += (float)Math.Cos(Angle);
				Y += (float)Math.Sin(Angle);
			}
		}

		//a small round patch of the given biome on inland ground, a nest in the middle of a wary mu nest
		private void PlacePatch(Biome Patch) {
			int[] Center = DrawInlandTile(300f);
			int Radius = MapRng.Range(4, 8);

			if(Center == null) {
				return;
			}

			for(int X = Center[0] - Radius; X <= Center[0] + Radius; X++) {
				for(int Y = Center[1] - Radius; Y <= Center[1] + Radius; Y++) {
					if(DistanceFromPoint(X, Y, new Vector2(Center[0], Center[1])) <= Radius && IsInlandTile(X, Y)) {
						BiomeMap[X, Y] = Patch;
					}
				}
			}

			if(Patch == Biome.WaryMuNest) {
				PlaceWorldObject(Center[0], Center[1], GenerateMap.generate.cassowaryNestObjects);
			}
		}

		//a small island in the warm sea to the north, between the coast and the border
		private void PlaceTropicalIslet() {
			double Angle = MapRng.Range(0.2f * Mathf.PI, 0.8f * Mathf.PI);
			float Distance = MapRng.Range(440f, 470f);
			int Radius = MapRng.Range(5, 10);
			Vector2 Center = new Vector2(AbsoluteCenter + (float)Math.Cos(Angle) * Distance, AbsoluteCenter + (float)Math.Sin(Angle) * Distance);

			for(int X = (int)Center.x - Radius; X <= (int)Center.x + Radius + 1; X++) {
				for(int Y = (int)Center.y - Radius; Y <= (int)Center.y + Radius + 1; Y++) {
					float FromCenter = DistanceFromPoint(X, Y, Center);

					if(FromCenter <= Radius && BiomeMap[X, Y] == Biome.WarmOcean) {
						SetTile(X, Y, FromCenter < Radius - 3 ? MinLandHeight + 1 : MinLandHeight, Biome.TropicalIsland);
					}
				}
			}
		}

		//from the border toward the center, past the coast and some way inland, to the first spot that takes a tower
		private int[] FindTowerSpot(int DirectionX, int DirectionY) {
			int Inland = 0;

			for(int Step = (int)AbsoluteCenter - 5; Step > 0; Step--) {
				int X = (int)AbsoluteCenter + DirectionX * Step;
				int Y = (int)AbsoluteCenter + DirectionY * Step;

				if(!WaterMap[X, Y] && ++Inland > 20 && CheckIfTowerCanBePlaced(X, Y)) {
					return new int[] { X, Y };
				}
			}

			return null;
		}

		private void PlaceGroundAndObjects(int X, int Y) {
			Biome TileBiome = BiomeMap[X, Y];
			bool Patchy = Noise(DetailX, DetailY, X, Y, 20f) > PatchThreshold;
			int Ground;
			BiomSpawnTable Objects;

			switch(TileBiome) {
				case Biome.WarmOcean: Ground = SandTileTypeId; Objects = GenerateMap.generate.oceanObjects; break;
				case Biome.ColdOcean: Ground = SandTileTypeId; Objects = GenerateMap.generate.southernOceanObejects; break;
				case Biome.Beach: Ground = SandTileTypeId; Objects = GenerateMap.generate.beachObjects; break;
				case Biome.Tropical: Ground = TropicalGrassTileTypeId; Objects = GenerateMap.generate.tropicalObjects; break;
				case Biome.TropicalIsland: Ground = TropicalGrassTileTypeId; Objects = GenerateMap.generate.tropicalIslandObjects; break;
				case Biome.Cold:
				case Biome.ColdForest: Ground = ColdGrassTileTypeId; Objects = GenerateMap.generate.coldObjects; break;
				case Biome.Bushland:
					Ground = Patchy ? DirtTileTypeId : CommonGrassTileTypeId;
					Objects = Patchy ? GenerateMap.generate.bushLandObjectsDirt : GenerateMap.generate.bushLandObjects;
					break;
				case Biome.Plains:
					Ground = CommonGrassTileTypeId;
					Objects = Patchy ? GenerateMap.generate.plainsBottleTreeObjects : GenerateMap.generate.plainsObjects;
					break;
				case Biome.Desert:
					Ground = Patchy ? HardRockyDirtTileTypeId : RedSandTileTypeId;
					Objects = Patchy ? GenerateMap.generate.desertRockBiomObjects : GenerateMap.generate.desertObjects;
					break;
				case Biome.Billabong: Ground = MudTileTypeId; Objects = GenerateMap.generate.billabongObjects; break;
				case Biome.NaturalQuarry: Ground = SoftRockyDirtTileTypeId; Objects = GenerateMap.generate.oreNodeObjects; break;
				case Biome.WaryMuNest: Ground = DirtTileTypeId; Objects = GenerateMap.generate.aroundCassowaryNestObjects; break;
				case Biome.BushDevilDen: Ground = HardRockyDirtTileTypeId; Objects = GenerateMap.generate.denWallObjects; break;
				default: Ground = DirtTileTypeId; Objects = GenerateMap.generate.boneObjects; break;  //DiggoDen
			}

			bool Ocean = TileBiome == Biome.WarmOcean || TileBiome == Biome.ColdOcean;

			//a river runs over sand, and land objects stay out of it
			if(WaterMap[X, Y] && !Ocean && TileBiome != Biome.Billabong) {
				TileTypeMap[X, Y] = SandTileTypeId;
				return;
			}

			TileTypeMap[X, Y] = Ground;
			PlaceWorldObject(X, Y, Objects);

			//treasure only where the ground stayed free; dense and moist run 0 to 10, and nothing is moist where dense is 0
			if(!WaterMap[X, Y] && TileObjectMap[X, Y] == -1) {
				int Dense = Mathf.RoundToInt(Noise(TreasureX, TreasureY, X, Y, 30f) * 10f);
				int Moist = Dense == 0 ? 0 : Mathf.RoundToInt(Noise(TreasureY, TreasureX, X, Y, 30f) * 10f);
				PlaceBuriedTreasure(X, Y, (Dense + Moist * 2) / 3f * 0.1f);
			}
		}
		#endregion  //helpers
	}
}
