/*
 * Tile asset that picks each cell's sprite from which of its eight neighbours hold a connecting
 * tile. The tilemap calls GetTileData, which builds a neighbour mask, gets a pattern from data for
 * that mask and takes a sprite variant for the cell. GetTileAnimationData reruns that same path
 * and animates the variant when it has two or more frames. RefreshTile refreshes connecting cells
 * around a change so their masks are rebuilt. In the editor, OnValidate sorts sprites dropped on
 * AutoAddSprites into pattern slots by keywords in their names.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.Tilemaps;

namespace velriRel
{
    [CreateAssetMenu(menuName = "Tiles/norlavanAutoTile", order = 1)]
    public class SAutoTile : TileBase
    {
        /// <summary>
        /// Bounds for the animation speed. Each GetTileAnimationData call draws a fresh value with
        /// Random.Range, so with both at 1 the speed is always 1.
        /// </summary>
        [Header("Animation")]
        [SerializeField] public float minSpeed = 1f;
        [SerializeField] public float maxSpeed = 1f;
        /// <summary>
        /// Passed unchanged to every animated cell of this asset.
        /// </summary>
        [SerializeField] public float animationStartTime = 0f;
        /// <summary>
        /// FormerlySerializedAs keeps values saved under the old field name, so existing assets
        /// keep their patterns when loaded.
        /// </summary>
        [FormerlySerializedAs("patterns")]
        [SerializeField] public AutoTileData data = new();
        /// <summary>
        /// Private and not marked for serialization, so Unity does not save it. It only carries the
        /// chosen variant from UpdateTile to GetTileAnimationData within one call chain.
        /// </summary>
        private SpriteVariant _currentSpriteVariant;
        /// <summary>
        /// Applied only to cells that pass the same-tile check at their own position.
        /// </summary>
        public Tile.ColliderType ColliderType = Tile.ColliderType.Sprite;
        /// <summary>
        /// Tint for drawn cells. The LockColor flag set with it keeps the tilemap's per-cell color
        /// from overriding it.
        /// </summary>
        public Color color = Color.white;

        /// <summary>
        /// If TRUE, this AutoTile will NOT auto-connect to other autotiles that are
        /// the same name but different tiles
        /// </summary>
        public bool IgnoreOtherAutoTiles = false;

        /// <summary>
        /// Inspector drop slot consumed by OnValidate: each sprite is sorted by its name, and then
        /// the array is set back to null.
        /// </summary>
        [Header("Drag Sprites here to auto-assign based on name.")]
        public Sprite[] AutoAddSprites;

        /// <summary>
        /// All the work is in UpdateTile. GetTileAnimationData also calls this to reselect the
        /// variant for its own cell.
        /// </summary>
        public override void GetTileData(Vector3Int tilePosition, ITilemap tilemap, ref TileData tileData)
        {
            UpdateTile(tilePosition, tilemap, ref tileData);
        }

        /// <summary>
        /// Walks the 3x3 block, including the changed cell, and refreshes each cell that passes
        /// HasSameTileAtPosition so those neighbours rebuild their masks. Cells holding
        /// non-connecting tiles are left alone.
        /// </summary>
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
        /// Builds the neighbour mask, looks up the pattern and fills tileData. When data is null it
        /// returns without touching tileData.
        /// </summary>
        private void UpdateTile(Vector3Int location, ITilemap tileMap, ref TileData tileData)
        {
            if (!HasPatterns()) return;

            // Reset first, so a cell that fails the own-position check below still gets an
            // identity transform and white color.
            tileData.transform = Matrix4x4.identity;
            tileData.color = Color.white;

            // Each direction is tested once, so each flag is added at most once; with only top and
            // right neighbours, mask = UP + RIGHT.
            int mask = HasSameTileAtPosition(tileMap, location + new Vector3Int(0, 1, 0)) ? (int)SpriteFlags.UP : 0;
            mask += HasSameTileAtPosition(tileMap, location + new Vector3Int(1, 1, 0)) ? (int)SpriteFlags.UP_RIGHT : 0;
            mask += HasSameTileAtPosition(tileMap, location + new Vector3Int(1, 0, 0)) ? (int)SpriteFlags.RIGHT : 0;
            mask += HasSameTileAtPosition(tileMap, location + new Vector3Int(1, -1, 0)) ? (int)SpriteFlags.DOWN_RIGHT : 0;
            mask += HasSameTileAtPosition(tileMap, location + new Vector3Int(0, -1, 0)) ? (int)SpriteFlags.DOWN : 0;
            mask += HasSameTileAtPosition(tileMap, location + new Vector3Int(-1, -1, 0)) ? (int)SpriteFlags.DOWN_LEFT : 0;
            mask += HasSameTileAtPosition(tileMap, location + new Vector3Int(-1, 0, 0)) ? (int)SpriteFlags.LEFT : 0;
            mask += HasSameTileAtPosition(tileMap, location + new Vector3Int(-1, 1, 0)) ? (int)SpriteFlags.UP_LEFT : 0;

            // The mask can hold any mix of the eight flags. How a mask maps to a pattern is
            // decided by AutoTileData.GetPattern.
            AutoTilePattern pattern = data.GetPattern((SpriteFlags)mask);

            // Checks the cell itself with the same connection rule. tileData gets a sprite, color,
            // flags and collider only when that check holds.
            if (HasSameTileAtPosition(tileMap, location))
            {
                // This field lives on the asset and is shared by every cell using it;
                // GetTileAnimationData picks it again for the cell it is asked about.
                _currentSpriteVariant = pattern.GetRandomSpriteVariant(location.x, location.y);

                // An empty frame list sets a magenta placeholder on tileData and then throws,
                // naming the tilemap, location and mask.
                if (_currentSpriteVariant.spriteFrames.Length == 0)
                {
                    tileData.sprite = Sprite.Create(Texture2D.whiteTexture, new Rect(1, 1, 1, 1), Vector2.zero, 16f);
                    tileData.color = Color.magenta;
                    throw new System.Exception($"AUTOTILE HAS NO SPRITEFRAMES IN TILEMAP: {tileMap} {location} {mask}");
                }

                // The first frame is the static sprite; further frames are only used as animation.
                tileData.sprite = _currentSpriteVariant.spriteFrames[0];
                tileData.color = color;
                // LockTransform keeps the identity matrix set above from being replaced by the
                // tilemap's per-cell transform.
                tileData.flags = TileFlags.LockColor | TileFlags.LockTransform;
                tileData.colliderType = ColliderType;
            }
        }

        /// <summary>
        /// Connection rule: true for this same asset, for any SAutoTileCompatible, and for any
        /// other SAutoTile unless IgnoreOtherAutoTiles is set. Empty cells and SAutoWall tiles
        /// never connect.
        /// </summary>
        private bool HasSameTileAtPosition(ITilemap tileMap, Vector3Int position)
        {
            TileBase otherTile = tileMap.GetTile(position);
            if (otherTile == null) return false;

            bool autoTileMatch = System.Object.ReferenceEquals(otherTile, this);
            bool hasAutoTileBase = otherTile is SAutoTileCompatible;
            bool hasAutoTile = otherTile is SAutoTile;
            bool connectToAutoTiles = !IgnoreOtherAutoTiles && hasAutoTile;
            
            return autoTileMatch || hasAutoTileBase || connectToAutoTiles;
        }

        /// <summary>
        /// Reruns GetTileData so _currentSpriteVariant belongs to this position, then animates only
        /// a variant with at least two frames. Returning false leaves the cell static.
        /// </summary>
        public override bool GetTileAnimationData(Vector3Int position, ITilemap tilemap, ref TileAnimationData tileAnimationData)
        {
            TileData tileData = default;
            GetTileData(position, tilemap, ref tileData); // picks _currentSpriteVariant for this cell
            // Example: a variant with one frame returns false and shows only spriteFrames[0],
            // while a variant with three frames plays all three.
            if (!HasPatterns() || _currentSpriteVariant == null || _currentSpriteVariant.spriteFrames.Length < 2)
                return false;

            tileAnimationData.animatedSprites = _currentSpriteVariant.spriteFrames;
            tileAnimationData.animationSpeed = Random.Range(minSpeed, maxSpeed);
            tileAnimationData.animationStartTime = animationStartTime;
            return true;
        }

        private bool HasPatterns()
        {
            if (data == null)
            {
                Debug.Log("Tile has no patterns");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Unity calls this in the editor when the asset is loaded or changed in the inspector.
        /// Nulling the array afterwards stops the same sprites from being assigned again on the
        /// next validate.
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
        /// Sorts one sprite into a pattern slot by lowercase keywords, checked in a fixed order
        /// where the first matching branch wins. For example, 'Wall_Top_Left' skips inverse,
        /// horizontal and vertical, then matches top and left and goes to TOPLEFT.
        /// </summary>
        private void AssignSpriteByName(Sprite sprite)
        {
            if (!sprite) return;

            string spriteName = sprite.name.ToLower();

            // Inverse assignments
            if (spriteName.Contains("inverse"))
            {
                // Inverse sprites need two keywords. An inverse name with only one of them, or
                // none, falls through to the warning.
                if (spriteName.Contains("left") && spriteName.Contains("top"))
                {
                    if (data.TOPLEFT_INVERSE.AssignSpriteToPattern(sprite))
                    {
                        Debug.Log($"Sprite {sprite.name} assigned to TOPLEFT_INVERSE.");
                        return;
                    }
                }
                else if (spriteName.Contains("left") && spriteName.Contains("bot"))
                {
                    if (data.BOTTOMLEFT_INVERSE.AssignSpriteToPattern(sprite))
                    {
                        Debug.Log($"Sprite {sprite.name} assigned to BOTLEFT_INVERSE.");
                        return;
                    }
                }
                else if (spriteName.Contains("right") && spriteName.Contains("bot"))
                {
                    if (data.BOTTOMRIGHT_INVERSE.AssignSpriteToPattern(sprite))
                    {
                        Debug.Log($"Sprite {sprite.name} assigned to BOTRIGHT_INVERSE.");
                        return;
                    }
                }
                else if (spriteName.Contains("right") && spriteName.Contains("top"))
                {
                    if (data.TOPRIGHT_INVERSE.AssignSpriteToPattern(sprite))
                    {
                        Debug.Log($"Sprite {sprite.name} assigned to TOPRIGHT_INVERSE.");
                        return;
                    }
                }
            }
            // Standard directional assignments
            else
            {
                // Horizontal assignments
                if (spriteName.Contains("horizontal"))
                {
                    // Horizontal and vertical are tested before top, bot, left and right, so
                    // 'horizontal_left' goes to HORIZONTAL_LEFT rather than LEFT.
                    if (spriteName.Contains("left"))
                    {
                        if (data.HORIZONTAL_LEFT.AssignSpriteToPattern(sprite))
                        {
                            Debug.Log($"Sprite {sprite.name} assigned to HORIZONTAL_LEFT.");
                            return;
                        }
                    }
                    else if (spriteName.Contains("right"))
                    {
                        if (data.HORIZONTAL_RIGHT.AssignSpriteToPattern(sprite))
                        {
                            Debug.Log($"Sprite {sprite.name} assigned to HORIZONTAL_RIGHT.");
                            return;
                        }
                    }
                    else if (spriteName.Contains("middle"))
                    {
                        if (data.HORIZONTAL_MIDDLE.AssignSpriteToPattern(sprite))
                        {
                            Debug.Log($"Sprite {sprite.name} assigned to HORIZONTAL_MIDDLE.");
                            return;
                        }
                    }
                }
                // Vertical assignments
                else if (spriteName.Contains("vertical"))
                {
                    // 'bot' also matches names spelled with 'bottom'.
                    if (spriteName.Contains("top"))
                    {
                        if (data.VERTICAL_TOP.AssignSpriteToPattern(sprite))
                        {
                            Debug.Log($"Sprite {sprite.name} assigned to VERTICAL_TOP.");
                            return;
                        }
                    }
                    else if (spriteName.Contains("bot"))
                    {
                        if (data.VERTICAL_BOTTOM.AssignSpriteToPattern(sprite))
                        {
                            Debug.Log($"Sprite {sprite.name} assigned to VERTICAL_BOTTOM.");
                            return;
                        }
                    }
                    else if (spriteName.Contains("middle"))
                    {
                        if (data.VERTICAL_MIDDLE.AssignSpriteToPattern(sprite))
                        {
                            Debug.Log($"Sprite {sprite.name} assigned to VERTICAL_MIDDLE.");
                            return;
                        }
                    }
                }
                // Top-left, Top-right, and Top assignments
                else if (spriteName.Contains("top"))
                {
                    // A top name without left or right falls to TOP.
                    if (spriteName.Contains("left"))
                    {
                        if (data.TOPLEFT.AssignSpriteToPattern(sprite))
                        {
                            Debug.Log($"Sprite {sprite.name} assigned to TOPLEFT.");
                            return;
                        }
                    }
                    else if (spriteName.Contains("right"))
                    {
                        if (data.TOPRIGHT.AssignSpriteToPattern(sprite))
                        {
                            Debug.Log($"Sprite {sprite.name} assigned to TOPRIGHT.");
                            return;
                        }
                    }
                    else if (data.TOP.AssignSpriteToPattern(sprite))
                    {
                        Debug.Log($"Sprite {sprite.name} assigned to TOP.");
                        return;
                    }
                }
                // Bottom-left, Bottom-right, and Bottom assignments
                else if (spriteName.Contains("bot"))
                {
                    if (spriteName.Contains("left"))
                    {
                        if (data.BOTTOMLEFT.AssignSpriteToPattern(sprite))
                        {
                            Debug.Log($"Sprite {sprite.name} assigned to BOTLEFT.");
                            return;
                        }
                    }
                    else if (spriteName.Contains("right"))
                    {
                        if (data.BOTTOMRIGHT.AssignSpriteToPattern(sprite))
                        {
                            Debug.Log($"Sprite {sprite.name} assigned to BOTRIGHT.");
                            return;
                        }
                    }
                    else if (data.BOTTOM.AssignSpriteToPattern(sprite))
                    {
                        Debug.Log($"Sprite {sprite.name} assigned to BOT.");
                        return;
                    }
                }
                // Left, Right, Center, and Solo assignments
                else if (spriteName.Contains("left"))
                {
                    // The plain side and single-tile slots are reached only when none of inverse,
                    // horizontal, vertical, top or bot appears in the name.
                    if (data.LEFT.AssignSpriteToPattern(sprite))
                    {
                        Debug.Log($"Sprite {sprite.name} assigned to LEFT.");
                        return;
                    }
                }
                else if (spriteName.Contains("right"))
                {
                    if (data.RIGHT.AssignSpriteToPattern(sprite))
                    {
                        Debug.Log($"Sprite {sprite.name} assigned to RIGHT.");
                        return;
                    }
                }
                else if (spriteName.Contains("center"))
                {
                    if (data.CENTER.AssignSpriteToPattern(sprite))
                    {
                        Debug.Log($"Sprite {sprite.name} assigned to CENTER.");
                        return;
                    }
                }
                else if (spriteName.Contains("solo"))
                {
                    if (data.SOLO.AssignSpriteToPattern(sprite))
                    {
                        Debug.Log($"Sprite {sprite.name} assigned to SOLO.");
                        return;
                    }
                }
            }

            // Reached when no branch matches, and also when AssignSpriteToPattern returns false
            // for the chosen slot.
            Debug.LogWarning($"Unable to assign Sprite {sprite.name} - no matching keywords found in name.");
        }
    }
}
