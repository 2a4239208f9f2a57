/*
 * A tilemap tile that picks one sprite variant per cell from the cell's position, weighted by each
 * variant's probability. It animates the variant when that variant has more than one frame.
 * GetTileData stores the choice in a field shared by every cell. GetTileAnimationData calls it for
 * the same cell first, so it reads that cell's choice.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;


[CreateAssetMenu(menuName = "Tiles/Variant Tile")]
public class SVariantTile : TileBase
{
    [Header("Animation")]
    [SerializeField] public float minSpeed = 1f;
    [SerializeField] public float maxSpeed = 1f;
    [SerializeField] public float animationStartTime;


    // Current spriteSlotPatternPattern
    private velriRel.SpriteVariant _currentSpriteVariant;


    [Header("Tile")]
    public Color ColorTint = Color.white;
    public Tile.ColliderType ColliderType = Tile.ColliderType.Sprite;

    [Header("Sprites")]
    // Sprites
    public List<velriRel.SpriteVariant> SpriteVariants = new List<velriRel.SpriteVariant>();

    /// <summary>
    /// Leaves tileData untouched when the cell holds another tile. Locking transform and color
    /// keeps the tilemap from overriding them.
    /// </summary>
    public override void GetTileData(Vector3Int position, ITilemap tilemap, ref TileData tileData)
    {

        TileBase tile = tilemap.GetTile(position);
        if (tile == null || tile != this)
        {
            return;
        }

        // The chosen variant is kept in a field shared by every cell; the animation query picks it
        // again for its own cell.
        _currentSpriteVariant = GetRandomSpriteVariant(position.x, position.y);
        tileData.sprite = _currentSpriteVariant.spriteFrames[0];
        tileData.color = ColorTint;
        tileData.flags = TileFlags.LockTransform | TileFlags.LockColor;
        tileData.colliderType = ColliderType;
    }
    public override bool GetTileAnimationData(Vector3Int position, ITilemap tilemap, ref TileAnimationData tileAnimationData)
    {
        TileData tileData = default;
        GetTileData(position, tilemap, ref tileData); // picks _currentSpriteVariant for this cell
        if (_currentSpriteVariant == null || _currentSpriteVariant.spriteFrames.Length < 2)
            return false;

        tileAnimationData.animatedSprites = _currentSpriteVariant.spriteFrames;
        // A random speed per query within the range; with the defaults of 1 and 1 it is always 1.
        tileAnimationData.animationSpeed = UnityEngine.Random.Range(minSpeed, maxSpeed);
        tileAnimationData.animationStartTime = animationStartTime;
        return true;
    }

    
    /// <summary>
    /// Seeding from the coordinates gives the same cell the same variant on every refresh. Each
    /// variant is listed as many times as its probability, so weights 3 and 1 give chances of 3/4
    /// and 1/4. With no variants, or with all weights zero, the weighted list is empty and indexing
    /// it throws.
    /// </summary>
    private velriRel.SpriteVariant GetRandomSpriteVariant(int posX, int posY)
    {
        if (SpriteVariants.Count == 1) return SpriteVariants[0];
        
        // Generate seed
        int seed = (posX * 1204) ^ 484 ^ (posY * 842); // value from tilePosition


        // Create a list of SpriteVariants
        List<velriRel.SpriteVariant> listWithProbabilities = new List<velriRel.SpriteVariant>();

        // Add a sprite variant multiple times depending on their probability
        foreach (var v in SpriteVariants)
        {
            for(int i = 0; i < v.probability; i++)
            {
                listWithProbabilities.Add(v);
            }
        }

        int randomIdx = new System.Random(seed).Next(0, listWithProbabilities.Count);

        // get random
        foreach (var v in SpriteVariants)
        {
            // Finds the picked variant by matching references.
            if (v == listWithProbabilities[randomIdx])
            {
                Debug.Log(v.spriteFrames[0].name);
                return v; // produces random result
            }
        }

        throw new Exception("unable to get random spriteSlotPattern");
    }
}
