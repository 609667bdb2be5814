using UnityEngine;

namespace MinecraftMoon.World
{
    /// <summary>
    /// Per-block render kind, solidity, surface sound and face textures, indexed by the block's
    /// integer value.
    /// </summary>
    internal static class Blocks
    {
        /// <summary>
        /// Every B value must be below 75, or its registration throws during static construction
        /// and the whole class becomes unusable. A B value that is never registered keeps a default
        /// entry.
        /// </summary>
        public static readonly BlockInfo[] Info = new BlockInfo[75];

        /// <summary>
        /// Entries are stored by index, so their order here does not matter. Registering the same
        /// block twice keeps the later entry.
        /// </summary>
        static Blocks()
        {
            // Air draws nothing and is not solid. Its surface and textures are still set, so the
            // slot holds a full entry.
            bo(B.Air, RenderKind.None, false, Surface.Grass, T.GrassTop, T.GrassTop, T.GrassTop);
            // Three textures are given: top, all four sides, then bottom. The final true sets
            // Natural. Only Dirt, Sand, Gravel, Farmland, Snow, SnowyGrass, Path and Clay share
            // this flag.
            bo(B.Grass, RenderKind.Opaque, true, Surface.Grass, T.GrassTop, T.GrassSide, T.Dirt, true);
            bp(B.Dirt, T.Dirt, Surface.Grass, true);
            bp(B.Stone, T.Stone, Surface.Rock);
            bp(B.Cobble, T.Cobble, Surface.Rock);
            bo(B.OakLog, RenderKind.Opaque, true, Surface.Wood, T.OakLogTop, T.OakLog, T.OakLogTop);
            bp(B.OakPlanks, T.OakPlanks, Surface.Wood);
            // Cutout blocks such as leaves, glass, ice and the spawner are solid but never hide
            // neighbouring faces.
            bo(B.OakLeaves, RenderKind.Cutout, true, Surface.Grass, T.OakLeaves, T.OakLeaves, T.OakLeaves);
            bp(B.Sand, T.Sand, Surface.Gravel, true);
            bp(B.Gravel, T.Gravel, Surface.Gravel, true);
            bo(B.Water, RenderKind.Water, false, Surface.Grass, T.Water, T.Water, T.Water);
            bp(B.CoalOre, T.CoalOre, Surface.Rock);
            bp(B.IronOre, T.IronOre, Surface.Rock);
            bp(B.GoldOre, T.GoldOre, Surface.Rock);
            bp(B.DiamondOre, T.DiamondOre, Surface.Rock);
            bp(B.RedstoneOre, T.RedstoneOre, Surface.Rock);
            bp(B.LapisOre, T.LapisOre, Surface.Rock);
            bp(B.EmeraldOre, T.EmeraldOre, Surface.Rock);
            bp(B.Bedrock, T.Bedrock, Surface.Rock);
            bp(B.Obsidian, T.Obsidian, Surface.Rock);
            bo(B.Glass, RenderKind.Cutout, true, Surface.Rock, T.Glass, T.Glass, T.Glass);
            bo(B.Glowstone, RenderKind.Emissive, true, Surface.Rock, T.Glowstone, T.Glowstone, T.Glowstone);
            // Lava and Portal glow but are not solid, so Occludes treats them as see-through.
            // Glowstone, Magma, JackOLantern and CryingObsidian do occlude.
            bo(B.Lava, RenderKind.Emissive, false, Surface.Rock, T.Lava, T.Lava, T.Lava);
            bo(B.Portal, RenderKind.Emissive, false, Surface.Rock, T.Portal, T.Portal, T.Portal);
            bo(B.BirchLog, RenderKind.Opaque, true, Surface.Wood, T.BirchLogTop, T.BirchLog, T.BirchLogTop);
            bo(B.BirchLeaves, RenderKind.Cutout, true, Surface.Grass, T.BirchLeaves, T.BirchLeaves, T.BirchLeaves);
            bp(B.Bricks, T.Bricks, Surface.Rock);
            bp(B.StoneBricks, T.StoneBricks, Surface.Rock);
            bp(B.MossyCobble, T.MossyCobble, Surface.Rock);
            bo(B.Sandstone, RenderKind.Opaque, true, Surface.Rock, T.SandstoneTop, T.SandstoneSide, T.SandstoneTop);
            bo(B.ChiseledSandstone, RenderKind.Opaque, true, Surface.Rock, T.SandstoneTop, T.ChiseledSandstone, T.SandstoneTop);
            bo(B.Cactus, RenderKind.Opaque, true, Surface.Grass, T.CactusTop, T.CactusSide, T.CactusTop);
            bo(B.Farmland, RenderKind.Opaque, true, Surface.Grass, T.Farmland, T.Dirt, T.Dirt, true);
            bo(B.Wheat, RenderKind.Cross, false, Surface.Grass, T.Wheat, T.Wheat, T.Wheat);
            bo(B.TallGrass, RenderKind.Cross, false, Surface.Grass, T.TallGrass, T.TallGrass, T.TallGrass);
            bo(B.Poppy, RenderKind.Cross, false, Surface.Grass, T.Poppy, T.Poppy, T.Poppy);
            bo(B.Dandelion, RenderKind.Cross, false, Surface.Grass, T.Dandelion, T.Dandelion, T.Dandelion);
            bp(B.Snow, T.Snow, Surface.Snow, true);
            bo(B.SnowyGrass, RenderKind.Opaque, true, Surface.Snow, T.Snow, T.SnowyGrassSide, T.Dirt, true);
            bo(B.Tnt, RenderKind.Opaque, true, Surface.Grass, T.TntTop, T.TntSide, T.TntBottom);
            bo(B.CraftingTable, RenderKind.Opaque, true, Surface.Wood, T.CraftingTop, T.CraftingSide, T.OakPlanks);
            bo(B.Furnace, RenderKind.Opaque, true, Surface.Rock, T.FurnaceTop, T.FurnaceFront, T.FurnaceTop);
            bo(B.Bookshelf, RenderKind.Opaque, true, Surface.Wood, T.OakPlanks, T.Bookshelf, T.OakPlanks);
            bo(B.Hay, RenderKind.Opaque, true, Surface.Grass, T.HayTop, T.HaySide, T.HayTop);
            bo(B.Pumpkin, RenderKind.Opaque, true, Surface.Wood, T.PumpkinTop, T.PumpkinSide, T.PumpkinTop);
            bo(B.JackOLantern, RenderKind.Emissive, true, Surface.Wood, T.PumpkinTop, T.JackOLantern, T.PumpkinTop);
            bo(B.Melon, RenderKind.Opaque, true, Surface.Wood, T.MelonTop, T.MelonSide, T.MelonTop);
            bp(B.WoolWhite, T.WoolWhite, Surface.Grass);
            bp(B.WoolRed, T.WoolRed, Surface.Grass);
            bo(B.Cobweb, RenderKind.Cross, false, Surface.Grass, T.Cobweb, T.Cobweb, T.Cobweb);
            bo(B.Rail, RenderKind.Flat, false, Surface.Rock, T.Rail, T.Rail, T.Rail);
            bo(B.SugarCane, RenderKind.Cross, false, Surface.Grass, T.SugarCane, T.SugarCane, T.SugarCane);
            bo(B.LilyPad, RenderKind.Flat, false, Surface.Grass, T.LilyPad, T.LilyPad, T.LilyPad);
            bo(B.Path, RenderKind.Opaque, true, Surface.Gravel, T.PathTop, T.PathSide, T.Dirt, true);
            bp(B.Netherrack, T.Netherrack, Surface.Rock);
            bo(B.Magma, RenderKind.Emissive, true, Surface.Rock, T.Magma, T.Magma, T.Magma);
            bo(B.CryingObsidian, RenderKind.Emissive, true, Surface.Rock, T.CryingObsidian, T.CryingObsidian, T.CryingObsidian);
            bp(B.IronBlock, T.IronBlock, Surface.Rock);
            bp(B.GoldBlock, T.GoldBlock, Surface.Rock);
            bp(B.DiamondBlock, T.DiamondBlock, Surface.Rock);
            bo(B.IronDoor, RenderKind.Opaque, true, Surface.Rock, T.IronBlock, T.IronDoor, T.IronBlock);
            bp(B.TerracottaOrange, T.TerracottaOrange, Surface.Rock);
            bp(B.TerracottaBlue, T.TerracottaBlue, Surface.Rock);
            bp(B.Clay, T.Clay, Surface.Gravel, true);
            bo(B.DeadBush, RenderKind.Cross, false, Surface.Grass, T.DeadBush, T.DeadBush, T.DeadBush);
            bo(B.Spawner, RenderKind.Cutout, true, Surface.Rock, T.Spawner, T.Spawner, T.Spawner);
            bo(B.MushroomRed, RenderKind.Cross, false, Surface.Grass, T.MushroomRed, T.MushroomRed, T.MushroomRed);
            bo(B.MushroomBrown, RenderKind.Cross, false, Surface.Grass, T.MushroomBrown, T.MushroomBrown, T.MushroomBrown);
            bp(B.BirchPlanks, T.BirchPlanks, Surface.Wood);
            bo(B.Ice, RenderKind.Cutout, true, Surface.Snow, T.Ice, T.Ice, T.Ice);
            bo(B.OakFence, RenderKind.Opaque, true, Surface.Wood, T.OakPlanks, T.OakPlanks, T.OakPlanks);
            bo(B.Chest, RenderKind.Opaque, true, Surface.Wood, T.ChestTop, T.ChestFront, T.ChestTop);
            bp(B.MossyStoneBricks, T.MossyStoneBricks, Surface.Rock);
            bo(B.SpruceLeaves, RenderKind.Cutout, true, Surface.Grass, T.SpruceLeaves, T.SpruceLeaves, T.SpruceLeaves);
            bo(B.SpruceLog, RenderKind.Opaque, true, Surface.Wood, T.SpruceLogTop, T.SpruceLog, T.SpruceLogTop);
        }

        /// <summary>
        /// Lookups index the array directly, so a value outside 0 to 74 throws.
        /// </summary>
        public static bool IsSolid(B b) { return Info[(int)b].Solid; }
        public static RenderKind Kind(B b) { return Info[(int)b].Kind; }
        /// <summary>
        /// A block hides its neighbours' faces only if it is Opaque, or Emissive and solid. Water,
        /// Cutout, Cross and Flat blocks never do.
        /// </summary>
        public static bool Occludes(B b) { return Info[(int)b].Kind == RenderKind.Opaque || (Info[(int)b].Kind == RenderKind.Emissive && Info[(int)b].Solid); }

        /// <summary>
        /// The side texture covers all four vertical faces. Natural is false unless passed.
        /// </summary>
        internal static void bo(B b, RenderKind k, bool solid, Surface s, T top, T side, T bottom, bool natural = false)
        {
            Info[(int)b] = new BlockInfo { Kind = k, Solid = solid, Surface = s, Top = top, Side = side, Bottom = bottom, Natural = natural };
        }
        /// <summary>
        /// Shorthand for an opaque, solid block with one texture on every face.
        /// </summary>
        internal static void bp(B b, T all, Surface s, bool natural = false)
        {
            bo(b, RenderKind.Opaque, true, s, all, all, all, natural);
        }
    }
}
