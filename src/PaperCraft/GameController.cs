using UnityEngine;
using System.Collections.Generic;

namespace PaperCraft
{
    /// <summary>
    /// Holds the state of a game: whose turn it is, the moves left in it, money, units, the map and
    /// the bases. Spoken from the player's side: "enemy" is the computer.
    /// </summary>
    public class GameController : MonoBehaviour
    {
        public enum difficultyLevels {EASY, NORMAL};
        public difficultyLevels difficulty = difficultyLevels.NORMAL;
        public int playerTeam = 0;
        public int currPlayerTurn = 0;
        public int movesPerTurn = 5;
        public int moves = 5;
        public bool turnInProgress = true;
        public bool gameOver;
        public int[] moneyPlayer = new int[2];
        public Dictionary<string, int> unitCost = new Dictionary<string, int> { { "soldier", 100 }, { "tank", 250 }, { "helicopter", 300 }, { "boat", 350 } };
        // Team 0, team 1, and the units that belong to neither.
        public List<Unit>[] units = { new List<Unit>(), new List<Unit>(), new List<Unit>() };
        public TileNode[] map;
        public List<GameObject> playerCity = new List<GameObject>();
        public List<GameObject> enemyCity = new List<GameObject>();
        public GameObject myCommandBase;
        public GameObject enemyCommandBase;
        public GameObject enemyNavalYard;
        public CamMover camMover;

        // Damage of a full attack, by attacker (rows) and target (columns), both in the order of
        // Unit.unitTypes: Soldier, Tank, Helicopter, Boat (and Outpost, a target only).
        static readonly int[,] damage = {
            { 20, 10, 30, 10, 15 },
            { 35, 25, 10, 25, 30 },
            { 30, 40, 20, 35, 25 },
            { 25, 30, 20, 30, 35 } };
        // Move and attack range by unit type, in the same order.
        static readonly int[] moveRanges = { 2, 3, 4, 3, 0 };
        static readonly int[] attackRanges = { 1, 2, 2, 3, 0 };

        public int CheckAllUnitsCount(int team)
        {
            return units[team].Count;
        }

        public int CheckUnits(int team, Unit.unitTypes type)
        {
            return units[team].FindAll(unit => unit.unitType == type).Count;
        }

        /// <summary>A free tile of the given type next to _node, or null.</summary>
        public TileNode SpawnUnitCheckOccupiedSpace(TileNode _node, TileNode.TileType _tile)
        {
            return System.Array.Find(map, tile => _node.IsDirectNeighbour(tile) && tile.tileTypeMask == _tile && tile.units.Count == 0);
        }

        /// <summary>Creates a unit of the given type ("soldier", "tank", "helicopter", "boat" or "outpost") for the team on _node.</summary>
        public Unit SpawnUnit(int team, string type, TileNode _node)
        {
            Unit unit = new GameObject(type).AddComponent<Unit>();
            unit.unitType = (Unit.unitTypes)System.Enum.Parse(typeof(Unit.unitTypes), type, true);
            unit.team = team;
            unit.tileLevel = (unit.unitType == Unit.unitTypes.Boat) ? TileNode.TileType.Water : TileNode.TileType.Normal;
            unit.moveRange = moveRanges[(int)unit.unitType];
            unit.attackRange = attackRanges[(int)unit.unitType];
            unit.node = _node;
            unit.transform.position = _node.transform.position;
            _node.units.Add(unit);
            units[team].Add(unit);
            return unit;
        }

        /// <summary>
        /// Spends moves; when none are left the turn passes to the other team with a fresh count,
        /// and the computer's turn starts when it is the computer's.
        /// </summary>
        public void UseMove(int n)
        {
            moves -= n;
            if (moves > 0)
            {
                return;
            }
            currPlayerTurn = (currPlayerTurn == 0) ? 1 : 0;
            moves = movesPerTurn;
            turnInProgress = true;
            ComputerAI ai = GetComponent<ComputerAI>();
            if (currPlayerTurn == ai.computerTeam)
            {
                ai.turns++;
                ai.ChooseUnit(false);
            }
        }

        /// <summary>A side whose command base is destroyed has lost.</summary>
        public void CheckForWinner()
        {
            if (!myCommandBase || !enemyCommandBase)
            {
                gameOver = true;
            }
        }

        public int CalculateDamage(string targetType, Unit attacker, int percent)
        {
            int target = (int)System.Enum.Parse(typeof(Unit.unitTypes), targetType);
            return Mathf.Max(1, damage[(int)attacker.unitType, target] * percent / 100);
        }
    }
}
