namespace MinecraftMoon.World
{
    /// <summary>
    /// Atlas tiles, numbered in the order Textures.Build draws them (Dirt 0 ... IronDoor 84, then
    /// Spawner 85 ... CakeBottom 94).
    /// </summary>
    internal enum T
    {
        Dirt, GrassTop, GrassSide, SnowyGrassSide, Stone, Cobble, MossyCobble,
        OakLog, OakLogTop, OakPlanks, BirchPlanks, OakLeaves, BirchLeaves, SpruceLeaves,
        BirchLog, BirchLogTop, SpruceLog, SpruceLogTop, Sand, Gravel, Clay, Water,
        CoalOre, IronOre, GoldOre, DiamondOre, RedstoneOre, LapisOre, EmeraldOre,
        Bedrock, Obsidian, CryingObsidian, Glass, Ice, Glowstone, Lava, Magma, Portal,
        Bricks, StoneBricks, MossyStoneBricks, SandstoneTop, SandstoneSide, ChiseledSandstone,
        TerracottaOrange, TerracottaBlue, CactusSide, CactusTop, Farmland, Wheat,
        TallGrass, Poppy, Dandelion, DeadBush, MushroomRed, MushroomBrown, SugarCane, LilyPad,
        Snow, TntSide, TntTop, TntBottom, CraftingTop, CraftingSide, FurnaceTop, FurnaceFront,
        Bookshelf, HaySide, HayTop, PumpkinSide, PumpkinTop, JackOLantern, MelonSide, MelonTop,
        WoolWhite, WoolRed, Cobweb, Rail, PathTop, PathSide, Netherrack,
        IronBlock, GoldBlock, DiamondBlock, IronDoor,
        Spawner, ChestTop, ChestFront, TorchFlame, Cloud,
        CreeperSkin, CreeperFace, CakeTop, CakeSide, CakeBottom,
    }

    /// <summary>
    /// Block types, one byte per cell of VoxelWorld. Air is 0 so a new world reads as air; every
    /// value stays below 75, the size of Blocks.Info.
    /// </summary>
    internal enum B : byte
    {
        Air, Grass, Dirt, Stone, Cobble, OakLog, OakPlanks, OakLeaves, Sand, Gravel, Water,
        CoalOre, IronOre, GoldOre, DiamondOre, RedstoneOre, LapisOre, EmeraldOre, Bedrock, Obsidian,
        Glass, Glowstone, Lava, Portal, BirchLog, BirchLeaves, Bricks, StoneBricks, MossyCobble,
        Sandstone, ChiseledSandstone, Cactus, Farmland, Wheat, TallGrass, Poppy, Dandelion, Snow,
        SnowyGrass, Tnt, CraftingTable, Furnace, Bookshelf, Hay, Pumpkin, JackOLantern, Melon,
        WoolWhite, WoolRed, Cobweb, Rail, SugarCane, LilyPad, Path, Netherrack, Magma, CryingObsidian,
        IronBlock, GoldBlock, DiamondBlock, IronDoor, TerracottaOrange, TerracottaBlue, Clay, DeadBush,
        Spawner, MushroomRed, MushroomBrown, BirchPlanks, Ice, OakFence, Chest, MossyStoneBricks,
        SpruceLeaves, SpruceLog,

        /// <summary>Blocks the generator places that have no slot of their own: drawn as another block.</summary>
        Torch = Glowstone, Bed = WoolRed, Barrel = OakLog, Lever = Cobweb, Button = Cobweb,
        Fire = Lava, EnchantingTable = Obsidian, ItemFrame = OakPlanks,
    }

    /// <summary>How a block is drawn. None is 0, so an unregistered entry draws nothing.</summary>
    internal enum RenderKind { None, Opaque, Cutout, Water, Emissive, Cross, Flat }

    /// <summary>The surface sound of a block.</summary>
    internal enum Surface { Grass, Rock, Wood, Gravel, Snow }

    /// <summary>One entry of Blocks.Info: render kind, solidity, sound and face tiles.</summary>
    internal struct BlockInfo
    {
        public RenderKind Kind;
        public bool Solid;
        public Surface Surface;
        public T Top, Side, Bottom;
        public bool Natural;
    }
}
