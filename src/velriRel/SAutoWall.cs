/*
 * Tile asset for wall runs that picks a sprite from only its left and right neighbours.
 * GetTileData builds a two-flag mask, gets a pattern from AutoWallData and takes a sprite variant
 * for the cell. GetTileAnimationData repeats that path and animates variants with two or more
 * frames. RefreshTile refreshes connecting cells in the 3x3 block around a change. OnValidate
 * sorts dropped sprites into LEFT, RIGHT, CENTER or SOLO by name, and SpriteVariant holds the
 * frame lists that patterns hand out.
 */
using System;
using UnityEngine;
using UnityEngine.Tilemaps;

namespace velriRel
{
    [CreateAssetMenu(menuName = "Tiles/norlavanAutoWall")]
    public class SAutoWall : TileBase
    {
        [Header("Animation")]
        [SerializeField] public float minSpeed = 1f;
        [SerializeField] public float maxSpeed = 1f;
        [SerializeField] public float animationStartTime = 0f;
        /// <summary>
        /// Source of the pattern for each left/right mask, and the target of name-based sprite
        /// assignment.
        /// </summary>
        [SerializeField] public AutoWallData AutoWallData;

        public bool IgnoreOtherAutoTiles = false;
        private SpriteVariant _currentSpriteVariant;
        public Color color = Color.white;
        public Tile.ColliderType ColliderType = Tile.ColliderType.Sprite;

        [Header("Drag Sprites here to auto-assign based on name.")]
        public Sprite[] AutoAddSprites;

        public override void GetTileData(Vector3Int tilePosition, ITilemap tilemap, ref TileData tileData)
        {
            UpdateTile(tilePosition, tilemap, ref tileData);
        }

        public override void RefreshTile(Vector3Int tilePosition, ITilemap tileMap)
        {
            for (int yd = -1; yd <= 1; yd++)
                for (int xd = -1; xd <= 1; xd++)
                {
                    Vector3Int nPos = new Vector3Int(tilePosition.x + xd, tilePosition.y + yd, tilePosition.z);
                    if (HasSameTileAtPosition(tileMap, nPos))
                        tileMap.RefreshTile(nPos);
                }
        }

        /// <summary>
        /// Only horizontal neighbours count, so a wall cell with matching tiles above or below gets
        /// the same sprite as one without them. With only a right neighbour, the mask is RIGHT
        /// alone.
        /// </summary>
        private void UpdateTile(Vector3Int location, ITilemap tileMap, ref TileData tileData)
        {
            tileData.transform = Matrix4x4.identity;
            tileData.color = Color.white;

            int mask = 0;
            mask += HasSameTileAtPosition(tileMap, location + new Vector3Int(1, 0, 0)) ? (int)SpriteFlags.RIGHT : 0;
            mask += HasSameTileAtPosition(tileMap, location + new Vector3Int(-1, 0, 0)) ? (int)SpriteFlags.LEFT : 0;

            AutoTilePattern pattern = AutoWallData.GetPattern((SpriteFlags)mask);

            // tileData is filled only when the cell itself passes the connection rule. Otherwise
            // it keeps the identity transform and white color set above.
            if (HasSameTileAtPosition(tileMap, location))
            {
                // Shared across all cells of this asset, as in SAutoTile; the animation call picks
                // it again for its own cell.
                _currentSpriteVariant = pattern.GetRandomSpriteVariant(location.x, location.y);

                // Same empty-frames handling as SAutoTile: a magenta placeholder is set, then the
                // method throws.
                if (_currentSpriteVariant.spriteFrames.Length == 0)
                {
                    tileData.sprite = Sprite.Create(Texture2D.whiteTexture, new Rect(1, 1, 1, 1), Vector2.zero, 16f);
                    tileData.color = Color.magenta;
                    throw new System.Exception($"AUTOTILE HAS NO SPRITEFRAMES IN TILEMAP: {tileMap} {location} {mask}");
                }

                tileData.sprite = _currentSpriteVariant.spriteFrames[0];
                tileData.color = color;
                tileData.flags = TileFlags.LockColor | TileFlags.LockTransform;
                tileData.colliderType = ColliderType;
            }
        }

        /// <summary>
        /// Connects to this asset, any SAutoTileCompatible and any SAutoWall. SAutoTile cells do
        /// not count here, though SAutoTileCompatible does refresh walls.
        /// </summary>
        private bool HasSameTileAtPosition(ITilemap tileMap, Vector3Int position)
        {
            TileBase otherTile = tileMap.GetTile(position);
            if (otherTile == null) return false;

            bool autoTileMatch = System.Object.ReferenceEquals(otherTile, this);
            bool hasAutoTileBase = otherTile is SAutoTileCompatible;
            bool hasAutoWall = otherTile is SAutoWall;
            
            return autoTileMatch || hasAutoTileBase || hasAutoWall;
        }

        /// <summary>
        /// Reruns GetTileData so the variant matches this cell. One frame means the cell stays
        /// static; two or more are played at a speed drawn between minSpeed and maxSpeed.
        /// </summary>
        public override bool GetTileAnimationData(Vector3Int position, ITilemap tilemap, ref TileAnimationData tileAnimationData)
        {
            TileData tileData = default;
            GetTileData(position, tilemap, ref tileData); // picks _currentSpriteVariant for this cell
            if (  _currentSpriteVariant == null || _currentSpriteVariant.spriteFrames.Length < 2)
                return false;

            tileAnimationData.animatedSprites = _currentSpriteVariant.spriteFrames;
            tileAnimationData.animationSpeed = UnityEngine.Random.Range(minSpeed, maxSpeed);
            tileAnimationData.animationStartTime = animationStartTime;
            return true;
        }

        /// <summary>
        /// Editor callback. The array is nulled after one pass so the same sprites are not assigned
        /// again.
        /// </summary>
        private void OnValidate()
        {
            if (AutoAddSprites == null || AutoAddSprites.Length == 0)
                return;

            foreach (Sprite sprite in AutoAddSprites)
            {
                AssignSpriteByName(sprite);
            }

            AutoAddSprites = null; // Clear the list after processing
        }

        /// <summary>
        /// Keywords are checked in the order left, right, center, solo, and the first hit wins, so
        /// 'wall_left_center' goes to LEFT. A name with none of them, or a slot that refuses the
        /// sprite, ends at the warning.
        /// </summary>
        private void AssignSpriteByName(Sprite sprite)
        {
            if (!sprite) return;

            string spriteName = sprite.name.ToLower();

            if (spriteName.Contains("left"))
            {
                if (AutoWallData.LEFT.AssignSpriteToPattern(sprite))
                {
                    Debug.Log($"Sprite {sprite.name} assigned to LEFT.");
                    return;
                }
            }
            else if (spriteName.Contains("right"))
            {
                if (AutoWallData.RIGHT.AssignSpriteToPattern(sprite))
                {
                    Debug.Log($"Sprite {sprite.name} assigned to RIGHT.");
                    return;
                }
            }
            else if (spriteName.Contains("center"))
            {
                if (AutoWallData.CENTER.AssignSpriteToPattern(sprite))
                {
                    Debug.Log($"Sprite {sprite.name} assigned to CENTER.");
                    return;
                }
            }
            else if (spriteName.Contains("solo"))
            {
                if (AutoWallData.SOLO.AssignSpriteToPattern(sprite))
                {
                    Debug.Log($"Sprite {sprite.name} assigned to SOLO.");
                    return;
                }
            }

            Debug.LogWarning($"Unable to assign Sprite {sprite.name} - no matching keywords found in name.");
        }
    }

    /// <summary>
    /// Serializable so Unity saves it as part of the fields that hold it. spriteFrames[0] is the
    /// static sprite, and two or more frames make a cell animate; probability defaults to 1.
    /// </summary>
    [Serializable]
    public class SpriteVariant
    {
        public Sprite[] spriteFrames;
        public int probability = 1;
    }
}
