using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace PaperCraft
{
    /// <summary>
    /// A unit, outpost or command center on a tile: it walks, attacks and heals, and hands the turn
    /// back to the computer's opponent logic once a move of the computer's is done.
    /// </summary>
    public class Unit : MonoBehaviour
    {
        public enum unitTypes {Soldier, Tank, Helicopter, Boat, Outpost};
        public unitTypes unitType;
        public int team;
        public TileNode node;
        public TileNode.TileType tileLevel;
        public int health = 100;
        public int moveRange;
        public int attackRange;
        public bool isMoving;
        public bool isInAction;
        public Unit targetedBy;

        public bool isMobile
        {
            get
            {
                return unitType != unitTypes.Outpost;
            }
        }

        GameController game
        {
            get
            {
                return GameObject.FindGameObjectWithTag("GameController").GetComponent<GameController>();
            }
        }

        /// <summary>The tile's type fits the unit and, with _unitInWay, the tile holds no unit.</summary>
        public bool CanStandOn(TileNode _node, bool _unitInWay)
        {
            return _node.tileTypeMask == tileLevel && (!_unitInWay || _node.units.Count == 0);
        }

        public bool CanAttack(Unit target)
        {
            return target.team != team && node.IsInRange(target.node, attackRange);
        }

        /// <summary>Whether a path to _node exists; moves nothing.</summary>
        public bool MoveTo(TileNode _node, bool _unitInWay)
        {
            return FindPath(_node, _unitInWay) != null;
        }

        /// <summary>
        /// Walks toward _node, at most range tiles, a tile at a time; false when there is no path.
        /// path is one found already (null to find one); onArrived runs when the walk ends.
        /// </summary>
        public bool MoveTo(TileNode _node, ref int range, List<TileNode> path, System.Action onArrived)
        {
            path = path ?? FindPath(_node, true);
            if (path == null)
            {
                return false;
            }
            StartCoroutine(Walk(path.GetRange(0, Mathf.Min(range, path.Count)), onArrived));
            return true;
        }

        // Breadth-first over the map; only the goal may hold a unit. The path leaves out the start.
        List<TileNode> FindPath(TileNode goal, bool _unitInWay)
        {
            if (!goal)
            {
                return null;
            }
            TileNode[] map = game.map;
            Dictionary<TileNode, TileNode> cameFrom = new Dictionary<TileNode, TileNode> { { node, null } };
            Queue<TileNode> open = new Queue<TileNode>();
            open.Enqueue(node);
            while (open.Count > 0)
            {
                TileNode current = open.Dequeue();
                if (current == goal)
                {
                    List<TileNode> path = new List<TileNode>();
                    for (TileNode step = goal; step != node; step = cameFrom[step])
                    {
                        path.Insert(0, step);
                    }
                    return path;
                }
                foreach (TileNode next in map)
                {
                    if (!cameFrom.ContainsKey(next) && current.IsDirectNeighbour(next) && CanStandOn(next, _unitInWay && next != goal))
                    {
                        cameFrom[next] = current;
                        open.Enqueue(next);
                    }
                }
            }
            return null;
        }

        IEnumerator Walk(List<TileNode> path, System.Action onArrived)
        {
            isMoving = true;
            isInAction = true;
            foreach (TileNode next in path)
            {
                yield return new WaitForSeconds(0.5f);
                node.units.Remove(this);
                next.units.Add(this);
                node = next;
                transform.position = next.transform.position;
            }
            isMoving = false;
            isInAction = false;
            onArrived?.Invoke();
            SpendMove(true);
        }

        public void Attack(Unit target, int damage, bool retaliation)
        {
            GameController game = this.game;
            ComputerAI ai = game.GetComponent<ComputerAI>();
            if (target.gameObject == ai.commandCenter)
            {
                ai.baseUnderAttack = true;
            }
            target.health -= damage;
            if (target.health <= 0)
            {
                game.units[target.team].Remove(target);
                target.node.units.Remove(target);
                game.playerCity.Remove(target.gameObject);
                game.enemyCity.Remove(target.gameObject);
                if (target.team == ai.computerTeam)
                {
                    ai.AddLosses(target.unitType.ToString());
                }
                Destroy(target.gameObject);
                game.CheckForWinner();
            }
            if (!retaliation)
            {
                SpendMove(false);
            }
        }

        /// <summary>
        /// Spends a move. A computer's move that ends its turn, or a finished walk (chooseNext), clears
        /// ComputerAI's IsPerformingMove; after a walk ComputerAI chooses again while its turn lasts.
        /// </summary>
        void SpendMove(bool chooseNext)
        {
            game.UseMove(1);
            ComputerAI ai = game.GetComponent<ComputerAI>();
            if (team != ai.computerTeam)
            {
                return;
            }
            bool turnLasts = game.currPlayerTurn == team;
            if (chooseNext || !turnLasts)
            {
                ai.IsPerformingMove = false;
            }
            if (chooseNext && turnLasts)
            {
                ai.ChooseUnit(false);
            }
        }

        public void IncreaseHealth(float amount)
        {
            health = Mathf.Min(100, health + (int)amount);
        }

        /// <summary>Ends the unit's current action.</summary>
        public void Reset()
        {
            StopAllCoroutines();
            isMoving = false;
            isInAction = false;
        }
    }
}
