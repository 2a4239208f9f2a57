using System.Collections.Generic;
using System.Linq;
using Desynched.Time;
using UnityEngine;
using UnityEngine.Tilemaps;
using velriRel;
using static Build;

/// <summary>
/// The level's tiles: a Grid with a floor Tilemap (auto tiles: the start room's floor with a notch,
/// a one-wide run, a lone tile; variant decor tiles) and a walls Tilemap (auto walls ending on a
/// compatible pillar, a lone wall further west) whose outline is a static collider that TimePhysics records.
/// South of the start room and west of it: off Player 1's path along y=0 and out of the rooms.
/// </summary>
public static partial class Game
{
    static partial void TileArea()
    {
        var grid = Go("Grid");
        grid.Add<Grid>();

        var floor = Go("Floor", grid.transform).Add<Tilemap>();
        var floorTile = FloorTile();
        for (int x = -6; x <= 5; x++)
            for (int y = -5; y <= 4; y++)
                if (x != 5 || y != 4) floor.SetTile(new Vector3Int(x, y, 0), floorTile);   // notch: (4,3) an inner corner
        for (int x = -3; x <= 3; x++) floor.SetTile(new Vector3Int(x, -9, 0), floorTile);
        floor.SetTile(new Vector3Int(7, -9, 0), floorTile);
        var decor = DecorTile();
        for (int x = -9; x <= -8; x++)
            for (int y = -2; y <= 0; y++)
                floor.SetTile(new Vector3Int(x, y, 0), decor);   // a torch at (-9,-2)

        // Walls: cells (-6..4, -7) then the pillar at (5,-7); a lone wall at (-9,-7). The composite's
        // outline is what the editor would merge from the tile colliders.
        var walls = Go("Walls", grid.transform, layer: "Default");
        var wallsMap = walls.Add<Tilemap>();
        var wallTile = WallTile();
        for (int x = -6; x <= 4; x++) wallsMap.SetTile(new Vector3Int(x, -7, 0), wallTile);
        wallsMap.SetTile(new Vector3Int(5, -7, 0), Asset<SAutoTileCompatible>("WallPillar", "sprite", Sprite("wall_pillar")));
        wallsMap.SetTile(new Vector3Int(-9, -7, 0), wallTile);
        walls.Add<Rigidbody2D>("m_BodyType", RigidbodyType2D.Static);
        walls.Add<CompositeCollider2D>("m_Paths", new[] { WallOutline(-6, -7, 6, -6), WallOutline(-9, -7, -8, -6) });
        walls.Add<TimePhysicsObject2D>("TimePhysicsObject2DType", TimePhysicsObject2DType.Static);
    }

    static Vector2[] WallOutline(float x0, float y0, float x1, float y1) => new[] { new Vector2(x0, y0), new Vector2(x1, y0), new Vector2(x1, y1), new Vector2(x0, y1) };

    static SpriteVariant TileVariant(int probability, params string[] frames) =>
        new SpriteVariant { probability = probability, spriteFrames = frames.Select(n => Sprite(n)).ToArray() };

    static AutoTilePattern TilePattern(params SpriteVariant[] variants) => new AutoTilePattern { Variants = variants };

    /// <summary>The floor auto tile as its asset is saved: every pattern one sprite named after it
    /// ("floor_topleft_inverse"); CENTER plain (weight 3) or mossy and animated (weight 1).</summary>
    public static SAutoTile FloorTile()
    {
        var tile = Asset<SAutoTile>("FloorAuto", "ColliderType", Tile.ColliderType.None);
        foreach (var f in typeof(AutoTileData).GetFields())
            f.SetValue(tile.data, TilePattern(TileVariant(1, "floor_" + f.Name.ToLower())));
        tile.data.CENTER = TilePattern(TileVariant(3, "floor_center"), TileVariant(1, "floor_moss_0", "floor_moss_1"));
        return tile;
    }

    static SAutoWall WallTile() => Asset<SAutoWall>("WallAuto", "AutoWallData", new AutoWallData
    {
        CENTER = TilePattern(TileVariant(1, "wall_center")), LEFT = TilePattern(TileVariant(1, "wall_left")),
        RIGHT = TilePattern(TileVariant(1, "wall_right")), SOLO = TilePattern(TileVariant(1, "wall_solo")),
    });

    /// <summary>Stones (weight 3) or an animated torch (weight 1), picked per cell.</summary>
    public static SVariantTile DecorTile() => Asset<SVariantTile>("DecorVariant", "ColliderType", Tile.ColliderType.None,
        "SpriteVariants", new List<SpriteVariant> { TileVariant(3, "decor_stones"), TileVariant(1, "decor_torch_0", "decor_torch_1") });
}
