/*
 * Holds a fixed table of per-block properties, filled once by the static constructor and read by
 * enum index. Each entry records how a block renders, whether it is solid, its surface category,
 * its top, side and bottom textures, and whether it is marked natural. The lookup helpers cast the
 * block value to int and read the matching slot, so any block passed to them needs a registered
 * entry.
 */
using UnityEngine;

namespace MinecraftMoon.World
{
    internal static class Blocks
    {
        /// <summary>
        /// Sized to match the 75 registrations in the static constructor; a block value whose int
        /// cast falls outside 0..74 throws IndexOutOfRangeException on lookup.
        /// </summary>
        public static readonly BlockInfo[] Info = new BlockInfo[75];

        /// <summary>
        /// Runs before the first use of Info or any helper, so the table is complete by the time a
        /// lookup happens. Each call writes the slot at the block's own index, so call order does
        /// not matter, and registering the same block twice would keep only the later entry.
        /// </summary>
        static Blocks()
        {
            // Air is registered with RenderKind.None and as not solid; its Surface and textures
            // are filled only because Register requires them.
            Register(B.Air, RenderKind.None, false, Surface.Grass, T.GrassTop, T.GrassTop, T.GrassTop);
            // Grass passes three different tiles (GrassTop above, GrassSide around, Dirt below)
            // and is flagged natural by the trailing argument.
            Register(B.Grass, RenderKind.Opaque, true, Surface.Grass, T.GrassTop, T.GrassSide, T.Dirt, true);
            RegisterPlain(B.Dirt, T.Dirt, Surface.Grass, true);
            RegisterPlain(B.Stone, T.Stone, Surface.Rock);
            RegisterPlain(B.Cobble, T.Cobble, Surface.Rock);
            Register(B.OakLog, RenderKind.Opaque, true, Surface.Wood, T.OakLogTop, T.OakLog, T.OakLogTop);
            RegisterPlain(B.OakPlanks, T.OakPlanks, Surface.Wood);
            Register(B.OakLeaves, RenderKind.Cutout, true, Surface.Grass, T.OakLeaves, T.OakLeaves, T.OakLeaves);
            RegisterPlain(B.Sand, T.Sand, Surface.Gravel, true);
            RegisterPlain(B.Gravel, T.Gravel, Surface.Gravel, true);
            // Water and Lava are not solid, so IsSolid returns false for them; Lava is Emissive
            // but, being non-solid, does not count as occluding in Occludes.
            Register(B.Water, RenderKind.Water, false, Surface.Grass, T.Water, T.Water, T.Water);
            RegisterPlain(B.CoalOre, T.CoalOre, Surface.Rock);
            RegisterPlain(B.IronOre, T.IronOre, Surface.Rock);
            RegisterPlain(B.GoldOre, T.GoldOre, Surface.Rock);
            RegisterPlain(B.DiamondOre, T.DiamondOre, Surface.Rock);
            RegisterPlain(B.RedstoneOre, T.RedstoneOre, Surface.Rock);
            RegisterPlain(B.LapisOre, T.LapisOre, Surface.Rock);
            RegisterPlain(B.EmeraldOre, T.EmeraldOre, Surface.Rock);
            RegisterPlain(B.Bedrock, T.Bedrock, Surface.Rock);
            RegisterPlain(B.Obsidian, T.Obsidian, Surface.Rock);
            // Glass and the other Cutout blocks are solid yet never occlude, since Occludes
            // accepts only Opaque kinds or solid Emissive ones.
            Register(B.Glass, RenderKind.Cutout, true, Surface.Rock, T.Glass, T.Glass, T.Glass);
            Register(B.Glowstone, RenderKind.Emissive, true, Surface.Rock, T.Glowstone, T.Glowstone, T.Glowstone);
            Register(B.Lava, RenderKind.Emissive, false, Surface.Rock, T.Lava, T.Lava, T.Lava);
            Register(B.Portal, RenderKind.Emissive, false, Surface.Rock, T.Portal, T.Portal, T.Portal);
            Register(B.BirchLog, RenderKind.Opaque, true, Surface.Wood, T.BirchLogTop, T.BirchLog, T.BirchLogTop);
            Register(B.BirchLeaves, RenderKind.Cutout, true, Surface.Grass, T.BirchLeaves, T.BirchLeaves, T.BirchLeaves);
            RegisterPlain(B.Bricks, T.Bricks, Surface.Rock);
            RegisterPlain(B.StoneBricks, T.StoneBricks, Surface.Rock);
            RegisterPlain(B.MossyCobble, T.MossyCobble, Surface.Rock);
            Register(B.Sandstone, RenderKind.Opaque, true, Surface.Rock, T.SandstoneTop, T.SandstoneSide, T.SandstoneTop);
            Register(B.ChiseledSandstone, RenderKind.Opaque, true, Surface.Rock, T.SandstoneTop, T.ChiseledSandstone, T.SandstoneTop);
            Register(B.Cactus, RenderKind.Opaque, true, Surface.Grass, T.CactusTop, T.CactusSide, T.CactusTop);
            // Farmland uses its own tile only on top, with Dirt on the sides and bottom.
            Register(B.Farmland, RenderKind.Opaque, true, Surface.Grass, T.Farmland, T.Dirt, T.Dirt, true);
            // The Cross-rendered plants registered here and below, like the Flat Rail and LilyPad,
            // are all non-solid.
            Register(B.Wheat, RenderKind.Cross, false, Surface.Grass, T.Wheat, T.Wheat, T.Wheat);
            Register(B.TallGrass, RenderKind.Cross, false, Surface.Grass, T.TallGrass, T.TallGrass, T.TallGrass);
            Register(B.Poppy, RenderKind.Cross, false, Surface.Grass, T.Poppy, T.Poppy, T.Poppy);
            Register(B.Dandelion, RenderKind.Cross, false, Surface.Grass, T.Dandelion, T.Dandelion, T.Dandelion);
            RegisterPlain(B.Snow, T.Snow, Surface.Snow, true);
            Register(B.SnowyGrass, RenderKind.Opaque, true, Surface.Snow, T.Snow, T.SnowyGrassSide, T.Dirt, true);
            Register(B.Tnt, RenderKind.Opaque, true, Surface.Grass, T.TntTop, T.TntSide, T.TntBottom);
            Register(B.CraftingTable, RenderKind.Opaque, true, Surface.Wood, T.CraftingTop, T.CraftingSide, T.OakPlanks);
            Register(B.Furnace, RenderKind.Opaque, true, Surface.Rock, T.FurnaceTop, T.FurnaceFront, T.FurnaceTop);
            Register(B.Bookshelf, RenderKind.Opaque, true, Surface.Wood, T.OakPlanks, T.Bookshelf, T.OakPlanks);
            Register(B.Hay, RenderKind.Opaque, true, Surface.Grass, T.HayTop, T.HaySide, T.HayTop);
            Register(B.Pumpkin, RenderKind.Opaque, true, Surface.Wood, T.PumpkinTop, T.PumpkinSide, T.PumpkinTop);
            // JackOLantern reuses the pumpkin top tile and, as a solid Emissive block, occludes
            // like an opaque one.
            Register(B.JackOLantern, RenderKind.Emissive, true, Surface.Wood, T.PumpkinTop, T.JackOLantern, T.PumpkinTop);
            Register(B.Melon, RenderKind.Opaque, true, Surface.Wood, T.MelonTop, T.MelonSide, T.MelonTop);
            RegisterPlain(B.WoolWhite, T.WoolWhite, Surface.Grass);
            RegisterPlain(B.WoolRed, T.WoolRed, Surface.Grass);
            Register(B.Cobweb, RenderKind.Cross, false, Surface.Grass, T.Cobweb, T.Cobweb, T.Cobweb);
            Register(B.Rail, RenderKind.Flat, false, Surface.Rock, T.Rail, T.Rail, T.Rail);
            Register(B.SugarCane, RenderKind.Cross, false, Surface.Grass, T.SugarCane, T.SugarCane, T.SugarCane);
            Register(B.LilyPad, RenderKind.Flat, false, Surface.Grass, T.LilyPad, T.LilyPad, T.LilyPad);
            Register(B.Path, RenderKind.Opaque, true, Surface.Gravel, T.PathTop, T.PathSide, T.Dirt, true);
            RegisterPlain(B.Netherrack, T.Netherrack, Surface.Rock);
            Register(B.Magma, RenderKind.Emissive, true, Surface.Rock, T.Magma, T.Magma, T.Magma);
            Register(B.CryingObsidian, RenderKind.Emissive, true, Surface.Rock, T.CryingObsidian, T.CryingObsidian, T.CryingObsidian);
            RegisterPlain(B.IronBlock, T.IronBlock, Surface.Rock);
            RegisterPlain(B.GoldBlock, T.GoldBlock, Surface.Rock);
            RegisterPlain(B.DiamondBlock, T.DiamondBlock, Surface.Rock);
            Register(B.IronDoor, RenderKind.Opaque, true, Surface.Rock, T.IronBlock, T.IronDoor, T.IronBlock);
            RegisterPlain(B.TerracottaOrange, T.TerracottaOrange, Surface.Rock);
            RegisterPlain(B.TerracottaBlue, T.TerracottaBlue, Surface.Rock);
            RegisterPlain(B.Clay, T.Clay, Surface.Gravel, true);
            Register(B.DeadBush, RenderKind.Cross, false, Surface.Grass, T.DeadBush, T.DeadBush, T.DeadBush);
            Register(B.Spawner, RenderKind.Cutout, true, Surface.Rock, T.Spawner, T.Spawner, T.Spawner);
            Register(B.MushroomRed, RenderKind.Cross, false, Surface.Grass, T.MushroomRed, T.MushroomRed, T.MushroomRed);
            Register(B.MushroomBrown, RenderKind.Cross, false, Surface.Grass, T.MushroomBrown, T.MushroomBrown, T.MushroomBrown);
            RegisterPlain(B.BirchPlanks, T.BirchPlanks, Surface.Wood);
            Register(B.Ice, RenderKind.Cutout, true, Surface.Snow, T.Ice, T.Ice, T.Ice);
            Register(B.OakFence, RenderKind.Opaque, true, Surface.Wood, T.OakPlanks, T.OakPlanks, T.OakPlanks);
            Register(B.Chest, RenderKind.Opaque, true, Surface.Wood, T.ChestTop, T.ChestFront, T.ChestTop);
            RegisterPlain(B.MossyStoneBricks, T.MossyStoneBricks, Surface.Rock);
            Register(B.SpruceLeaves, RenderKind.Cutout, true, Surface.Grass, T.SpruceLeaves, T.SpruceLeaves, T.SpruceLeaves);
            Register(B.SpruceLog, RenderKind.Opaque, true, Surface.Wood, T.SpruceLogTop, T.SpruceLog, T.SpruceLogTop);
        }

        public static bool IsSolid(B b) { return Info[(int)b].Solid; }
        public static RenderKind Kind(B b) { return Info[(int)b].Kind; }
        /// <summary>
        /// True for Opaque blocks and for Emissive blocks that are also solid. Example: Glowstone
        /// (Emissive, solid) occludes, Portal (Emissive, not solid) does not, and Glass (Cutout)
        /// does not.
        /// </summary>
        public static bool Occludes(B b) { return Info[(int)b].Kind == RenderKind.Opaque || (Info[(int)b].Kind == RenderKind.Emissive && Info[(int)b].Solid); }

        /// <summary>
        /// Builds a new BlockInfo and stores it at the block's index; natural defaults to false, so
        /// only calls that pass true mark a block natural.
        /// </summary>
        internal static void Register(B b, RenderKind k, bool solid, Surface s, T top, T side, T bottom, bool natural = false)
        {
            Info[(int)b] = new BlockInfo { Kind = k, Solid = solid, Surface = s, Top = top, Side = side, Bottom = bottom, Natural = natural };
        }
        /// <summary>
        /// Shorthand for a solid Opaque block that uses one tile on its top, sides and bottom.
        /// </summary>
        internal static void RegisterPlain(B b, T all, Surface s, bool natural = false)
        {
            Register(b, RenderKind.Opaque, true, s, all, all, all, natural);
        }
    }
}
