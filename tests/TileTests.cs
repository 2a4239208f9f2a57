/*
 * Tests the velriRel tiles: auto tiles picking sprites from their neighbours, compatible tiles
 * counting as neighbours, weighted variants that stay the same per cell and may animate, and
 * OnValidate sorting dropped sprites into patterns by name. At reads the sprite that the Tilemap
 * resolved for a cell, which is null for an empty cell. The first test checks the level's own
 * maps, and the others build a bare Tilemap after Play.Start.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Tilemaps;
using velriRel;
using Xunit;

public class TileTests
{
    static string At(Tilemap map, int x, int y) => map.GetSprite(new Vector3Int(x, y, 0))?.name;

    [Fact]
    public void LevelTilesPickTheirSpritesByNeighbours()
    {
        Play.HostNewGame();
        var floor = Play.Find("Floor").GetComponent<Tilemap>();
        var walls = Play.Find("Walls").GetComponent<Tilemap>();

        // Corner and edge cells of the level's floor get their corner and edge sprites.
        Assert.Equal("floor_bottomleft", At(floor, -6, -5));
        Assert.Equal("floor_top", At(floor, 0, 4));
        Assert.Equal("floor_topright", At(floor, 4, 4));
        Assert.Equal("floor_bottomleft_inverse", At(floor, 4, 3));   // only its up-right neighbour is missing
        // A full centre cell draws one of its weighted variants, plain or mossy, so either name is
        // accepted.
        Assert.Contains(At(floor, 0, 0), new[] { "floor_center", "floor_moss_0" });
        // A one-row run at y = -9 gets left, middle and right pieces.
        Assert.Equal(new[] { "floor_horizontal_left", "floor_horizontal_middle", "floor_horizontal_right" }, new[] { At(floor, -3, -9), At(floor, 0, -9), At(floor, 3, -9) });
        Assert.Equal("floor_solo", At(floor, 7, -9));
        // Decor cells are placed on the floor map beside each other.
        Assert.Equal(new[] { "decor_torch_0", "decor_stones" }, new[] { At(floor, -9, -2), At(floor, -8, -2) });

        // The run's right end touches the pillar, a compatible tile: it stays a middle piece.
        Assert.Equal(new[] { "wall_left", "wall_center", "wall_center", "wall_pillar", "wall_solo" },
            new[] { At(walls, -6, -7), At(walls, 0, -7), At(walls, 4, -7), At(walls, 5, -7), At(walls, -9, -7) });

        // The walls' outline is copied into the time simulation's grid as a static collider.
        var copy = GameObject.Find("GRID").transform.Find("Walls").GetComponent<PolygonCollider2D>();
        Assert.Equal(2, copy.pathCount);
        Assert.Empty(StandIn.Errors);
    }

    [Fact]
    public void PlacingAndRemovingTilesRefreshesTheirNeighbours()
    {
        Play.Start();
        var map = new GameObject("Map").AddComponent<Tilemap>();
        var floor = Game.FloorTile();
        map.SetTile(Vector3Int.zero, floor);
        // Trace: a lone cell has no neighbours, so it is solo.
        Assert.Equal("floor_solo", At(map, 0, 0));
        map.SetTile(new Vector3Int(1, 0, 0), floor);
        // A right neighbour at (1, 0) turns the pair into the two ends of a horizontal run.
        Assert.Equal(new[] { "floor_horizontal_left", "floor_horizontal_right" }, new[] { At(map, 0, 0), At(map, 1, 0) });
        map.SetTile(new Vector3Int(0, 1, 0), Build.Asset<SAutoTileCompatible>("Pillar"));   // counts as a neighbour
        // With neighbours to the right and above, the cell at (0, 0) becomes a bottom-left corner.
        Assert.Equal("floor_bottomleft", At(map, 0, 0));
        map.SetTile(new Vector3Int(1, 0, 0), null);
        // With the right neighbour removed, only the pillar above is left, which makes the cell
        // the bottom of a vertical run.
        Assert.Equal("floor_vertical_bottom", At(map, 0, 0));
    }

    [Fact]
    public void VariantsAreWeightedStablePerCellAndAnimated()
    {
        Play.Start();
        var map = new GameObject("Map").AddComponent<Tilemap>();
        var view = new ITilemap(map);
        var decor = Game.DecorTile();
        int torches = 0;
        // A 20 by 20 block gives 400 cells for the weight count.
        for (int x = 0; x < 20; x++)
            for (int y = 0; y < 20; y++)
            {
                var cell = new Vector3Int(x, y, 0);
                map.SetTile(cell, decor);
                var data = new TileData();
                decor.GetTileData(cell, view, ref data);
                var animation = new TileAnimationData();
                // Animation data is reported only for the torch variant, which has two frames.
                bool animated = decor.GetTileAnimationData(cell, view, ref animation);
                Assert.Equal(map.GetSprite(cell), data.sprite);   // the same cell gives the same variant again
                Assert.Equal(data.sprite.name == "decor_torch_0", animated);
                if (animated) { torches++; Assert.Equal(2, animation.animatedSprites.Length); }
            }
        Assert.InRange(torches, 70, 130);   // weight 1 of 4 over 400 cells
        for (int x = 0; x < 20; x++)   // asked after every cell's tile data, each cell still animates its own variant
        {
            var animation = new TileAnimationData();
            Assert.Equal(At(map, x, 0) == "decor_torch_0", decor.GetTileAnimationData(new Vector3Int(x, 0, 0), view, ref animation));
        }

        // An auto tile's variant with frames animates too: the floor's centre, 3 : 1 plain or mossy.
        var floor = Game.FloorTile();
        // A 3 by 3 block at y = 30..32, clear of the decor rows 0..19, gives the cell (1, 31)
        // neighbours on all eight sides, so it takes the centre pattern.
        for (int x = 0; x < 3; x++) for (int y = 0; y < 3; y++) map.SetTile(new Vector3Int(x, y + 30, 0), floor);
        var centre = new Vector3Int(1, 31, 0);
        var tileData = new TileData();
        floor.GetTileData(centre, view, ref tileData);
        var frames = new TileAnimationData();
        Assert.Equal(tileData.sprite.name == "floor_moss_0", floor.GetTileAnimationData(centre, view, ref frames));
    }

    [Fact]
    public void OnValidateSortsDroppedSpritesIntoPatternsByName()
    {
        Play.Start();
        var tile = ScriptableObject.CreateInstance<SAutoTile>();
        // Every pattern field gets an empty AutoTilePattern, so OnValidate has somewhere to sort
        // each sprite.
        foreach (var f in typeof(AutoTileData).GetFields())
            f.SetValue(tile.data, new AutoTilePattern());
        // The list mixes case ("Floor_Top_Left"), a short form ("bot"), a duplicate floor_center,
        // a second centre name and floor_odd.
        var names = new[] { "Floor_Top_Left", "floor_inverse_bot_right", "floor_vertical_top", "floor_horizontal_middle", "floor_center", "floor_center", "floor_center_cracked", "floor_solo", "floor_odd" };
        tile.AutoAddSprites = names.Select(Build.Sprite).ToArray();
        // OnValidate is private, and Unity only calls it from the editor, so the test invokes it
        // through reflection.
        typeof(SAutoTile).GetMethod("OnValidate", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(tile, null);

        // Null when the pattern's first variant holds no frames.
        string First(AutoTilePattern p) => p.Variants[0].spriteFrames.FirstOrDefault()?.name;
        Assert.Equal(new[] { "Floor_Top_Left", "floor_inverse_bot_right", "floor_vertical_top", "floor_horizontal_middle", "floor_solo" },
            new[] { First(tile.data.TOPLEFT), First(tile.data.BOTTOMRIGHT_INVERSE), First(tile.data.VERTICAL_TOP), First(tile.data.HORIZONTAL_MIDDLE), First(tile.data.SOLO) });
        // A second sprite of the same name is refused; another name becomes a second variant.
        Assert.Equal(new[] { "floor_center", "floor_center_cracked" }, tile.data.CENTER.Variants.Select(v => v.spriteFrames[0].name));
        // Once sorted, the dropped sprites are cleared from the tile.
        Assert.Null(tile.AutoAddSprites);
    }
}
