/*
 * Plain tile that draws one fixed sprite with its own color and collider, unaffected by its
 * neighbours. Autotiles and autowalls count it as connecting, so when it changes, RefreshTile
 * refreshes any SAutoTile, SAutoWall or compatible tile in the surrounding 3x3 block, letting them
 * rebuild their masks.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

namespace velriRel
{
    [CreateAssetMenu(menuName = "Tiles/norlavanAutoTile Compatible", order = 1)]
    public class SAutoTileCompatible : TileBase
    {
        public Color color = Color.white;
        public Sprite sprite;
        public Tile.ColliderType ColliderType = Tile.ColliderType.Sprite;
        public override void GetTileData(Vector3Int tilePosition, ITilemap tileMap, ref TileData tileData)
        {
            tileData.color = color;
            tileData.sprite = sprite;
            tileData.transform = Matrix4x4.identity;
            tileData.flags = TileFlags.LockColor | TileFlags.LockTransform;
            tileData.colliderType = ColliderType;
        }

        public override void RefreshTile(Vector3Int tilePosition, ITilemap tileMap)
        {
            for (int yd = -1; yd <= 1; yd++)
                for (int xd = -1; xd <= 1; xd++)
                {
                    Vector3Int nPos = new Vector3Int(tilePosition.x + xd, tilePosition.y + yd, tilePosition.z);
                    if (HasAutoTileAtPosition(tileMap, nPos))
                        tileMap.RefreshTile(nPos);
                }
        }

        /// <summary>
        /// Unlike the autotiles' own checks, this one accepts all three tile types and has no
        /// ignore option.
        /// </summary>
        private bool HasAutoTileAtPosition(ITilemap tileMap, Vector3Int position)
        {
            TileBase otherTile = tileMap.GetTile(position);
            if (otherTile == null) return false;

            bool hasAutoTile = otherTile is SAutoTile;
            bool hasAutoTileBase = otherTile is SAutoTileCompatible;
            bool hasAutoWall = otherTile is SAutoWall;
            return hasAutoTile || hasAutoTileBase || hasAutoWall;
        }
    }
}
