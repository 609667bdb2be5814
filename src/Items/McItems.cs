/*
 * Defines the mod's Minecraft scrap items as a static table of Def entries, and turns each entry
 * into a registered scrap Item with a network prefab. Register must run first: it fills each Def's
 * Item and IconPixels, which the later steps read. CompleteFromVanilla then copies sounds and
 * animations from base-game items, and AddToLevel makes the items spawnable on a level. At runtime
 * McItemVisual looks up its Def through Find and builds the shared mesh and material. MusicDisc is
 * the grabbable behaviour used by "disc" items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameNetcodeStuff;
using LethalLib.Modules;
using MinecraftMoon.World;
using Unity.Netcode;
using UnityEngine;

namespace MinecraftMoon.Items
{
    // Objets-scrap Minecraft : power-ups et ressources.
    internal static class McItems
    {
        /// <summary>
        /// One item's static settings plus the Item, Mesh, Material and icon pixels filled in
        /// later. An entry uses either Sprite or the Block faces; BlockFront stays null when the
        /// front face matches the sides.
        /// </summary>
        internal class Def
        {
            public string Id, Name;
            public int Min, Max, Rarity;
            public float Weight = 1.05f;
            public float Size = 0.4f;        // côté en unités (les objets sont 2D extrudés)
            public Vector3 BlockSize = Vector3.one * 0.4f;
            public Func<Color32[]> Sprite;   // sprite 2D extrudé
            public T? BlockTop, BlockSide, BlockBottom, BlockFront; // OU bloc 3D texturé
            /// <summary>
            /// Chooses the grabbable component, the hold offsets and the tooltips; any value other
            /// than "pickaxe" or "disc" gives a plain physics prop.
            /// </summary>
            public string Kind = "prop";     // "prop", "pickaxe", "disc"
            public Item Item;
            public Material Mat;
            public Mesh Mesh;
            public Color32[] IconPixels;
        }

        /// <summary>
        /// Rarity is the spawn weight AddToLevel passes to each level, and Min/Max are scaled in
        /// Register before being stored on the Item.
        /// </summary>
        internal static readonly List<Def> All = new()
        {
            new Def{Id="McDiamond",     Name="Diamond",          Min=45, Max=95, Rarity=30, Weight=1.02f, Sprite=Sprites.Diamond},
            new Def{Id="McEmerald",     Name="Emerald",          Min=35, Max=70, Rarity=35, Weight=1.02f, Sprite=Sprites.Emerald},
            new Def{Id="McGoldIngot",   Name="Gold ingot",       Min=22, Max=48, Rarity=45, Weight=1.08f, Sprite=Sprites.GoldIngot},
            new Def{Id="McGoldenApple", Name="Golden apple",     Min=35, Max=75, Rarity=30, Weight=1.03f, Sprite=Sprites.GoldenApple},
            new Def{Id="McEnderPearl",  Name="Ender pearl",      Min=25, Max=55, Rarity=35, Weight=1.01f, Sprite=Sprites.EnderPearl},
            new Def{Id="McEnchantedBook",Name="Enchanted book",  Min=30, Max=65, Rarity=30, Weight=1.06f, Sprite=Sprites.EnchantedBook},
            new Def{Id="McTotem",       Name="Totem of undying", Min=70, Max=120, Rarity=12, Weight=1.08f, Sprite=Sprites.Totem},
            new Def{Id="McPickaxe",     Name="Diamond pickaxe",  Min=30, Max=60, Rarity=18, Weight=1.12f, Size=.6f,
                    Sprite=Sprites.DiamondPickaxe, Kind="pickaxe"},
            new Def{Id="McMusicDisc",   Name="Music disc",       Min=28, Max=55, Rarity=22, Weight=1.02f, Sprite=Sprites.MusicDisc, Kind="disc"},
            new Def{Id="McTnt",         Name="TNT",              Min=18, Max=40, Rarity=30, Weight=1.22f,
                    BlockTop=T.TntTop, BlockSide=T.TntSide, BlockBottom=T.TntBottom},
            new Def{Id="McGrassBlock",  Name="Grass block",      Min=8, Max=20, Rarity=40, Weight=1.18f,
                    BlockTop=T.GrassTop, BlockSide=T.GrassSide, BlockBottom=T.Dirt},
            new Def{Id="McCake",        Name="Cake",              Min=25, Max=50, Rarity=25, Weight=1.06f,
                    BlockTop=T.CakeTop, BlockSide=T.CakeSide, BlockBottom=T.CakeBottom,
                    BlockSize = new Vector3(.42f, .24f, .42f)},
            new Def{Id="McCreeperHead", Name="Creeper head",      Min=40, Max=85, Rarity=15, Weight=1.10f,
                    BlockTop=T.CreeperSkin, BlockSide=T.CreeperSkin,
                    BlockBottom=T.CreeperSkin, BlockFront=T.CreeperFace},
        };

        public static void Register()
        {
            foreach (var d in All)
            {
                var item = ScriptableObject.CreateInstance<Item>();
                item.name = d.Id; item.itemName = d.Name;
                item.isScrap = true;
                // Each bound is divided by 0.4 and rounded, so the gold ingot's 22 and 48 become
                // 55 and 120.
                item.minValue = Mathf.RoundToInt(d.Min / 0.4f);
                item.maxValue = Mathf.RoundToInt(d.Max / 0.4f);
                item.weight = d.Weight;
                item.twoHanded = false;
                item.canBeGrabbedBeforeGameStart = true;
                item.itemSpawnsOnGround = true;
                item.requiresBattery = false;
                item.syncUseFunction = true;
                item.highestSalePercentage = 80;
                item.allowDroppingAheadOfPlayer = true;
                item.isConductiveMetal = d.Id == "McGoldIngot";

                // Flat sprite items rest lying on their back (90° on X). The pickaxe gets its own
                // tilted hold rotation and offset instead.
                bool spr = d.Sprite != null && d.Kind != "pickaxe";
                item.restingRotation = spr ? new Vector3(90, 0, 0) : Vector3.zero;
                item.rotationOffset = spr ? new Vector3(0, 90, 0) : d.Kind == "pickaxe" ? new Vector3(0, 90, 45) : Vector3.zero;
                item.positionOffset = d.Kind == "pickaxe" ? new Vector3(0, .15f, 0) : Vector3.zero;
                // Block items sit on their base, so the offset is half the block height: the
                // cake's 0.24 gives 0.12.
                item.verticalOffset = spr ? 0.05f : d.Kind == "pickaxe" ? 0.06f : d.BlockSize.y / 2f;
                if (d.Kind == "disc") item.toolTips = new[] { "Play / stop : [LMB]" };
                if (d.Kind == "pickaxe") { item.holdButtonUse = true; item.isDefensiveWeapon = true; item.toolTips = new[] { "Swing : [LMB]" }; }
                // Block items take their icon from the front face if there is one, otherwise from
                // the side, so the creeper head shows its face.
                var icon = d.Sprite != null ? d.Sprite() : Sprites.FromTile(d.BlockFront ?? d.BlockSide.Value);
                item.itemIcon = Sprites.Icon(icon, d.Id);
                item.meshVariants = new Mesh[0];
                item.materialVariants = new Material[0];
                item.hideFlags |= HideFlags.DontUnloadUnusedAsset;
                // Must be set before BuildPrefab, which copies d.Item into the grabbable
                // component's itemProperties.
                d.Item = item;
                item.spawnPrefab = BuildPrefab(d, icon);
                // Registered with rarity 0 and no level type, so nothing spawns from this call;
                // spawning comes from AddToLevel.
                LethalLib.Modules.Items.RegisterScrap(item, 0, LethalLib.Modules.Levels.LevelTypes.None);
            }
            Plugin.Log.LogInfo($"{All.Count} objets Minecraft enregistrés.");
        }

        /// <summary>
        /// Builds the network prefab: a root collider, a 3D audio source, a grabbable component
        /// chosen by Kind, an empty "Visual" child that McItemVisual fills in, and a scan node.
        /// </summary>
        private static GameObject BuildPrefab(Def d, Color32[] icon)
        {
            var prefab = NetworkPrefabs.CreateNetworkPrefab(d.Id);
            prefab.layer = LayerMask.NameToLayer("Props");
            prefab.tag = "PhysicsProp";
            var col = prefab.AddComponent<BoxCollider>();
            // Sprites get a thin box, at full Size for the pickaxe and 90% of Size for the others.
            // Blocks use their exact BlockSize.
            if (d.Sprite != null)
                col.size = d.Kind == "pickaxe" ? new Vector3(d.Size, d.Size, .1f) : new Vector3(d.Size * .9f, d.Size * .9f, .12f);
            else col.size = d.BlockSize;
            var audio = prefab.AddComponent<AudioSource>();
            audio.playOnAwake = false; audio.spatialBlend = 1f; audio.rolloffMode = AudioRolloffMode.Linear; audio.maxDistance = 30;

            GrabbableObject grab = d.Kind switch
            {
                "pickaxe" => prefab.AddComponent<Shovel>(),
                "disc" => prefab.AddComponent<MusicDisc>(),
                _ => prefab.AddComponent<PhysicsProp>(),
            };
            grab.itemProperties = d.Item;
            grab.grabbable = true;
            grab.grabbableToEnemies = true;
            grab.isInFactory = true;
            // The pickaxe reuses the prefab's own audio source for hits. CompleteFromVanilla later
            // replaces this hit force with the base-game shovel's.
            if (grab is Shovel sh) { sh.shovelHitForce = 1; sh.shovelAudio = audio; }

            var vis = new GameObject("Visual");
            vis.transform.SetParent(prefab.transform, false);
            vis.layer = prefab.layer;
            vis.AddComponent<MeshFilter>();
            var mr = vis.AddComponent<MeshRenderer>();
            grab.mainObjectRenderer = mr;
            // McItemVisual needs the Id to find this Def again when the prefab is instantiated,
            // and it builds the mesh from the IconPixels stored next.
            prefab.AddComponent<McItemVisual>().Id = d.Id;
            d.IconPixels = icon;

            // The scan node gets a 0.5 trigger box and can be scanned from 1 to 13 units, with
            // line of sight only.
            var scan = new GameObject("ScanNode") { layer = LayerMask.NameToLayer("ScanNode") };
            scan.transform.SetParent(prefab.transform, false);
            var sc = scan.AddComponent<BoxCollider>();
            sc.isTrigger = true; sc.size = Vector3.one * .5f;
            var node = scan.AddComponent<ScanNodeProperties>();
            node.headerText = d.Name; node.subText = "Value: "; node.nodeType = 2;
            node.minRange = 1; node.maxRange = 13; node.requiresLineOfSight = true; node.creatureScanID = -1;
            return prefab;
        }

        // Complète les items avec les sons / animations des objets du jeu de base (fallback).
        public static void CompleteFromVanilla(StartOfRound sor)
        {
            // Returns early when the round has no item list, which leaves the items without
            // borrowed sounds or animations.
            var all = sor.allItemsList?.itemsList;
            if (all == null) return;
            var shovel = all.FirstOrDefault(i => i != null && i.spawnPrefab != null && i.spawnPrefab.GetComponent<Shovel>() != null);
            // Prefers the base "Gold bar" as the sound and animation source and falls back to the
            // first one-handed scrap item.
            var scrap = all.FirstOrDefault(i => i != null && i.itemName == "Gold bar") ?? all.FirstOrDefault(i => i != null && i.isScrap && !i.twoHanded);
            foreach (var d in All)
            {
                // Only the pickaxe borrows from the shovel, and only when one was found. If no
                // scrap source exists, the other items are skipped and keep their defaults.
                var src = d.Kind == "pickaxe" && shovel != null ? shovel : scrap;
                if (src == null) continue;
                d.Item.grabSFX = src.grabSFX; d.Item.dropSFX = src.dropSFX; d.Item.pocketSFX = src.pocketSFX; d.Item.throwSFX = src.throwSFX;
                d.Item.grabAnim = src.grabAnim; d.Item.useAnim = src.useAnim; d.Item.pocketAnim = src.pocketAnim; d.Item.throwAnim = src.throwAnim;
                d.Item.grabAnimationTime = src.grabAnimationTime;
                if (d.Kind == "pickaxe" && shovel != null)
                {
                    var s0 = shovel.spawnPrefab.GetComponent<Shovel>();
                    var s1 = d.Item.spawnPrefab.GetComponent<Shovel>();
                    // Copies the shovel's swing sounds and force onto the pickaxe prefab's own
                    // Shovel component, replacing the force of 1 set in BuildPrefab.
                    s1.reelUp = s0.reelUp; s1.swing = s0.swing; s1.hitSFX = s0.hitSFX; s1.shovelHitForce = s0.shovelHitForce;
                    d.Item.holdButtonUse = shovel.holdButtonUse;
                    d.Item.twoHandedAnimation = shovel.twoHandedAnimation;
                }
            }
        }

        /// <summary>
        /// Linear search by Id; returns null for an unknown id.
        /// </summary>
        public static Def Find(string id) => All.FirstOrDefault(d => d.Id == id);

        /// <summary>
        /// Adds each item once with its Def rarity. Items already listed are skipped, so calling
        /// this again on the same level adds no duplicates.
        /// </summary>
        public static void AddToLevel(SelectableLevel level)
        {
            foreach (var d in All)
                if (!level.spawnableScrap.Any(s => s.spawnableItem == d.Item))
                    level.spawnableScrap.Add(new SpawnableItemWithRarity(d.Item, d.Rarity));
        }
    }

    // Affiche un objet sous forme d'un sprite extrudé ou d'un bloc 3D texturé.
    internal class McItemVisual : MonoBehaviour
    {
        public string Id;
        /// <summary>
        /// Runs on each instance, but the mesh and material are built only for the first one and
        /// then cached on the Def, so all copies share them.
        /// </summary>
        void Awake()
        {
            var d = McItems.Find(Id);
            if (d == null) return;
            if (d.Mesh == null)
            {
                if (d.Sprite != null)
                {
                    // Extrudes the icon pixels saved by BuildPrefab into a thin mesh. The book and
                    // the totem get a slight glow (0.25 emissive).
                    d.Mesh = Sprites.Extrude(d.IconPixels, d.Size, d.Id);
                    d.Mat = MatLib.Lit("MC_" + d.Id, Sprites.ToTexture(d.IconPixels, d.Id), false, false, false,
                        emissive: d.Id == "McEnchantedBook" || d.Id == "McTotem" ? .25f : 0f, metal: .35f);
                }
                else
                {
                    // Block items get a textured box with separate top, side and bottom tiles,
                    // plus the optional front tile.
                    d.Mesh = Decorations.Box(d.BlockSize, d.BlockTop.Value, d.BlockSide.Value, d.BlockBottom.Value,
                        Vector3.zero, d.BlockFront);
                    MatLib.Keep(d.Mesh);
                    d.Mat = MatLib.Opaque;
                }
            }
            // Depends on the "Visual" child created in BuildPrefab; the MeshFilter and
            // MeshRenderer added there start empty.
            var visual = transform.Find("Visual");
            visual.GetComponent<MeshFilter>().sharedMesh = d.Mesh;
            visual.GetComponent<MeshRenderer>().sharedMaterial = d.Mat;
        }
    }

    // Disque : joue ou arrête une musique audible à proximité.
    internal class MusicDisc : GrabbableObject
    {
        /// <summary>
        /// Cached in Start and fetched again in ItemActivate if it is still null.
        /// </summary>
        AudioSource src;
        public override void Start()
        {
            base.Start();
            src = GetComponent<AudioSource>();
        }
        public override void ItemActivate(bool used, bool buttonDown = true)
        {
            base.ItemActivate(used, buttonDown);
            if (src == null) src = GetComponent<AudioSource>();
            // Reacts only to the button press, so releasing the button does not toggle the music a
            // second time.
            if (!buttonDown || src == null) return;
            // Works as a toggle: a press while music is playing stops it and starts nothing.
            if (src.isPlaying) { src.Stop(); return; }
            src.clip = Music.Disc;
            src.volume = .8f;
            src.maxDistance = 35;
            src.Play();
            // Emits a game noise of radius 18 at the disc, so the music can draw attention.
            RoundManager.Instance?.PlayAudibleNoise(transform.position, 18f, .6f, 0,
                isInShipRoom && StartOfRound.Instance.hangarDoorsClosed, 0);
        }
        /// <summary>
        /// Stops the music whenever the disc is put in the inventory.
        /// </summary>
        public override void PocketItem()
        {
            base.PocketItem();
            if (src != null) src.Stop();
        }
    }
}
