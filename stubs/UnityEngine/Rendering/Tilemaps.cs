// Stand-in for the Unity engine: Grid and UnityEngine.Tilemaps (tiles, tile data, and a Tilemap
// that keeps for each cell its tile and the data the tile gave). Nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Tilemaps;

namespace UnityEngine
{
    public sealed class Grid : Behaviour { }
}

namespace UnityEngine.Tilemaps
{
    [Flags] public enum TileFlags { LockColor = 1, LockTransform = 2 }

    public struct TileData
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; }
        public Matrix4x4 transform { get; set; }
        public TileFlags flags { get; set; }
        public Tile.ColliderType colliderType { get; set; }
    }

    public struct TileAnimationData
    {
        public Sprite[] animatedSprites { get; set; }
        public float animationSpeed { get; set; }
        public float animationStartTime { get; set; }
    }

    public abstract class TileBase : ScriptableObject
    {
        public virtual void RefreshTile(Vector3Int position, ITilemap tilemap) => tilemap.RefreshTile(position);
        public virtual void GetTileData(Vector3Int position, ITilemap tilemap, ref TileData tileData) { }
        public virtual bool GetTileAnimationData(Vector3Int position, ITilemap tilemap, ref TileAnimationData tileAnimationData) => false;
    }

    public class Tile : TileBase
    {
        public enum ColliderType { None, Sprite }

        [SerializeField] Color m_Color = Color.white;
        [SerializeField] ColliderType m_ColliderType = ColliderType.Sprite;

        public override void GetTileData(Vector3Int position, ITilemap tilemap, ref TileData tileData)
        {
            tileData.color = m_Color;
            tileData.colliderType = m_ColliderType;
        }
    }

    /// <summary>
    /// The view of a tilemap that tiles receive. A Tilemap makes one over itself; a test can make
    /// one over a Tilemap, or derive one and override its members.
    /// </summary>
    public class ITilemap
    {
        readonly Tilemap _tilemap;
        public ITilemap(Tilemap tilemap) { _tilemap = tilemap; }
        public virtual TileBase GetTile(Vector3Int position) => _tilemap?.GetTile(position);
        public virtual void RefreshTile(Vector3Int position) => _tilemap?.RefreshTile(position);
    }

    /// <summary>
    /// Cells by position. SetTile lets the old and the new tile refresh the cells they care about
    /// (TileBase.RefreshTile); refreshing a cell asks its tile for its TileData (then its animation
    /// data, as Unity does) and keeps the TileData: GetSprite reads the sprite chosen.
    /// </summary>
    public sealed class Tilemap : Behaviour
    {
        [NonSerialized] readonly Dictionary<Vector3Int, (TileBase tile, TileData data)> _cells = new();
        [NonSerialized] ITilemap _view;
        ITilemap View => _view ??= new ITilemap(this);

        public TileBase GetTile(Vector3Int position) => _cells.TryGetValue(position, out var c) ? c.tile : null;
        public Sprite GetSprite(Vector3Int position) => _cells.TryGetValue(position, out var c) ? c.data.sprite : null;

        public void SetTile(Vector3Int position, TileBase tile)
        {
            var old = GetTile(position);
            if (tile == null) _cells.Remove(position);
            else _cells[position] = (tile, default);
            if (old != null && old != tile) old.RefreshTile(position, View);
            if (tile != null) tile.RefreshTile(position, View);
        }

        public void RefreshTile(Vector3Int position)
        {
            if (!_cells.TryGetValue(position, out var cell)) return;
            var data = new TileData { color = Color.white, transform = Matrix4x4.identity, colliderType = Tile.ColliderType.Sprite };
            cell.tile.GetTileData(position, View, ref data);
            var animation = new TileAnimationData();
            cell.tile.GetTileAnimationData(position, View, ref animation);
            _cells[position] = (cell.tile, data);
        }
    }
}
