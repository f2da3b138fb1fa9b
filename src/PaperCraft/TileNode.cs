using UnityEngine;
using System.Collections.Generic;

namespace PaperCraft
{
    /// <summary>One tile of the map, which is a grid of tiles at whole x and z.</summary>
    public class TileNode : MonoBehaviour
    {
        public enum TileType {Normal, Water};
        public TileType tileTypeMask;
        public List<Unit> units = new List<Unit>();

        /// <summary>Tiles between the two, walking along the grid.</summary>
        public int TileCountTo(TileNode _node)
        {
            Vector3 offset = _node.transform.position - transform.position;
            return (int)(System.Math.Abs(offset.x) + System.Math.Abs(offset.z));
        }

        public bool IsDirectNeighbour(TileNode _node)
        {
            return TileCountTo(_node) == 1;
        }

        public bool IsInRange(TileNode _node, int range)
        {
            return TileCountTo(_node) <= range;
        }

        /// <summary>
        /// The map's tiles within range: with _unitInWay only those holding no unit, with
        /// includeSelf this tile too, with onlyOfType only those of the given type.
        /// </summary>
        public List<TileNode> GetAllInRange(int range, TileType _tile, bool _unitInWay, bool includeSelf, bool onlyOfType)
        {
            GameController game = GameObject.FindGameObjectWithTag("GameController").GetComponent<GameController>();
            return new List<TileNode>(game.map).FindAll(tile => IsInRange(tile, range) && (includeSelf || tile != this)
                && (!_unitInWay || tile.units.Count == 0) && (!onlyOfType || tile.tileTypeMask == _tile));
        }

        /// <summary>The nearest free tile of the given type within range, or null.</summary>
        public TileNode GetClosestNeighboringNode(int range, TileType _tile)
        {
            TileNode result = null;
            foreach (TileNode tile in GetAllInRange(range, _tile, true, false, true))
            {
                if (!result || TileCountTo(tile) < TileCountTo(result))
                {
                    result = tile;
                }
            }
            return result;
        }
    }
}
