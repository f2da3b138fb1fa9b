/*
 * Plays the computer side of a turn-based game one move at a time, with GameController holding the
 * shared turn state: moves left, current team, unit lists and money. ChooseUnit starts
 * ChooseUnitCo, which waits for the board to settle and then either buys a unit through
 * PurchaseUnit or picks a unit and calls AiDecide. AiDecide and ChooseMove set state, unitEnemy
 * and moveToNode, and AiAct carries that state out, with InvokeRepeatAction repeating attacks or
 * heals every two seconds. Most outcomes end by spending a move with game.UseMove or by calling
 * ChooseUnit again, so the cycle runs until moves are gone and turnInProgress is cleared. A
 * 20-second watchdog resumes it if ChooseUnit is not called in that time.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace PaperCraft
{
    public class ComputerAI : MonoBehaviour
    {
        /// <summary>
        /// A fresh component starts in DO_NOTHING, the enum default. AiAct has no case for
        /// DO_NOTHING or CAN_ATTACK, and InvokeRepeatAction acts only for ATTACK and FLEE.
        /// </summary>
        public enum states {DO_NOTHING, MOVE_TO_ATTACK, CAN_ATTACK, ATTACK, FLEE, MOVE};
        private GameController game;
        public Unit unitCurrent;
        public Unit unitPrev;
        public Unit unitEnemy;
        public TileNode moveToNode;
        /// <summary>
        /// Set while a decision is being carried out; ChooseUnitCo waits for it to clear before
        /// choosing again.
        /// </summary>
        public bool isPerformingMove;
        public bool canAttack;
        /// <summary>
        /// Attacks or heals still to run in InvokeRepeatAction, decremented once per call.
        /// </summary>
        public int repeat = 0;
        /// <summary>
        /// Counts MoveTo failures in AiAct; it is reset only when it reaches 3, and that third
        /// failure spends a move.
        /// </summary>
        public int failedAttempts = 0;
        /// <summary>
        /// Read only by ChooseMove on EASY difficulty; nothing in this class changes it.
        /// </summary>
        public int turns;
        public int computerTeam = 1;
        public int randomRange;
        /// <summary>
        /// Read and cleared by AiDecide. While it is set, only units within moveRange of the
        /// command center take the offensive branch, and the rest retreat to the command center.
        /// </summary>
        public bool baseUnderAttack;
        public states state;
        public GameObject commandCenter;
        public Dictionary<string, int> losses;
        /// <summary>
        /// Rebuilt by UpdateEnemyResultList before each unit choice.
        /// </summary>
        public List<Unit> enemyResultList;

        // Use this for initialization
        void Start()
        {
            game = GameObject.FindGameObjectWithTag("GameController").GetComponent<GameController>();
            // The computer always plays the team other than the player's: player 0 gives 1,
            // anything else gives 0.
            computerTeam = (game.playerTeam == 0) ? 1 : 0;
            commandCenter = (computerTeam == 1) ? GameObject.Find("P2_Command") : GameObject.Find("P1_Command");
            // Only these six capitalised keys are counted. AddLosses ignores any other name, and
            // GetLosses returns 0 for it.
            losses = new Dictionary<string, int> { { "Soldier", 0 }, { "Tank", 0 }, { "Helicopter", 0 }, { "Boat", 0 }, { "Outpost", 0 }, { "Jet", 0 } };
        }
        public void AddLosses(string _type)
        {
            if (losses.ContainsKey(_type))
            {
                losses[_type]++;
            }
        }
        public int GetLosses(string _type)
        {
            if (losses.ContainsKey(_type))
            {
                return losses[_type];
            }
            return 0;
        }
        /// <summary>
        /// Buys at most one unit and returns true only when a spawn happened; ChooseUnitCo then
        /// spends a move for it.
        /// </summary>
        public bool PurchaseUnit()
        {
            // check for easy level, AI uses less money:
            if (game.difficulty == GameController.difficultyLevels.EASY)
            {
                // Random.Range(0, 100) yields 0..99, so on EASY half of the calls give up before
                // any check.
                if (UnityEngine.Random.Range(0, 100) < 50) return false;
            }
            // Needs positive money, fewer than 5 units from CheckAllUnitsCount, and at least one
            // move left.
            if (game.moneyPlayer[computerTeam] > 0 && game.CheckAllUnitsCount(computerTeam) < 5 && game.moves >= 1)
            {
                TileNode spawnLocation = null;
                bool canBuy = false;
                string unitType = string.Empty;
                // How many of each type the money covers, by integer division (money 250 at cost
                // 100 gives 2). The order is soldier, tank, helicopter, boat, matching the if
                // chain below.
                int[] maxBuy = new int[] {game.moneyPlayer[computerTeam] / game.unitCost["soldier"], game.moneyPlayer[computerTeam] / game.unitCost["tank"], game.moneyPlayer[computerTeam] / game.unitCost["helicopter"], game.moneyPlayer[computerTeam] / game.unitCost["boat"] };
                int playerSoldierCount = game.CheckUnits(game.playerTeam, Unit.unitTypes.Soldier);
                int playerTankCount = game.CheckUnits(game.playerTeam, Unit.unitTypes.Tank);
                int playerHeliCount = game.CheckUnits(game.playerTeam, Unit.unitTypes.Helicopter);
                int playerBoatCount = game.CheckUnits(game.playerTeam, Unit.unitTypes.Boat);

                int compSoldierCount = game.CheckUnits(computerTeam, Unit.unitTypes.Soldier);
                int compTankCount = game.CheckUnits(computerTeam, Unit.unitTypes.Tank);
                int compHeliCount = game.CheckUnits(computerTeam, Unit.unitTypes.Helicopter);
                int compBoatCount = game.CheckUnits(computerTeam, Unit.unitTypes.Boat);

                // Each rule answers the player's army. Soldiers counter helicopters or soldiers
                // without tanks, while soldier losses stay at or below 5 and the computer has
                // under 5 soldiers. Tanks answer more than 2 soldiers, 1 to 2 tanks, or heavy
                // soldier losses, but only with no player boats and no game.enemyNavalYard.
                // Helicopters answer a tank-heavy army or any boat. Boats need game.enemyNavalYard
                // plus a player city, boat or 2 or more tanks.
                Dictionary<string, bool> unitsToBuy = new Dictionary<string, bool>
                {
                    {
                        "soldier", (playerHeliCount >= 1 || (playerSoldierCount >= 1 && playerTankCount < 1)) && GetLosses("Soldier") <= 5 && compSoldierCount < 5
                    },
                    {
                        "tank", (playerSoldierCount > 2 || ((playerTankCount >= 1 && playerTankCount <= 2) || GetLosses("Soldier") > 5)) && playerBoatCount == 0 && game.enemyNavalYard == null
                    },
                    {
                        "helicopter", (playerSoldierCount <= 2 && playerTankCount > 2) || (playerBoatCount >= 1)
                    },
                    {
                        "boat", (game.playerCity.Count >= 1 || playerBoatCount >= 1 || playerTankCount >= 2) && game.enemyNavalYard != null
                    }
                };

                // The first type whose rule holds and that money covers is chosen. If both soldier
                // and helicopter qualify, a soldier is bought.
                if (unitsToBuy["soldier"] && maxBuy[0] >= 1)
                {
                    spawnLocation = game.SpawnUnitCheckOccupiedSpace(commandCenter.GetComponent<Unit>().node, TileNode.TileType.Normal);
                    unitType = "soldier";
                    canBuy = true;
                }
                else if (unitsToBuy["tank"] && maxBuy[1] >= 1)
                {
                    spawnLocation = game.SpawnUnitCheckOccupiedSpace(commandCenter.GetComponent<Unit>().node, TileNode.TileType.Normal);
                    unitType = "tank";
                    canBuy = true;
                }
                else if (unitsToBuy["helicopter"] && maxBuy[2] >= 1)
                {
                    spawnLocation = game.SpawnUnitCheckOccupiedSpace(commandCenter.GetComponent<Unit>().node, TileNode.TileType.Normal);
                    unitType = "helicopter";
                    canBuy = true;
                }
                else if (unitsToBuy["boat"] && maxBuy[3] >= 1)
                {
                    // Boats spawn next to the naval yard rather than the command center.
                    spawnLocation = game.SpawnUnitCheckOccupiedSpace(game.enemyNavalYard.GetComponent<Unit>().node, TileNode.TileType.Normal);
                    unitType = "boat";
                    canBuy = true;
                }
                else
                {
                    canBuy = false;
                }
                
                // With no free spawn tile, the purchase is dropped and no money is spent.
                if (canBuy && spawnLocation)
                {
                    game.SpawnUnit(computerTeam, unitType, spawnLocation);
                    game.moneyPlayer[computerTeam] -= game.unitCost[unitType];
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Targets are the player's units plus any units in game.units[2].
        /// </summary>
        void UpdateEnemyResultList()
        {
            enemyResultList = new List<Unit>();
            enemyResultList.AddRange(game.units[game.playerTeam]);
            if (game.units[2].Count > 0)
            {
                enemyResultList.AddRange(game.units[2]);
            }
        }
        public bool IsPerformingMove
        {
            get
            {
                return isPerformingMove;
            }
            set
            {
                isPerformingMove = value;
            }
        }
        private bool CheckUnitsInAction()
        {
            // Whether any of the computer's units is in action or moving.
            foreach (Unit unit in game.units[computerTeam])
            {
                if (unit.isInAction || unit.isMoving) return true;
            }
            return false;
        }
        /// <summary>
        /// Finds a free tile near _node for unitCurrent. The closest neighbouring node is returned
        /// at once if its tileTypeMask equals _tile. Otherwise the first direct neighbour of _node
        /// within range that unitCurrent can stand on and that holds no units is returned, or null
        /// if there is none.
        /// </summary>
        TileNode CheckForEmptySpace(TileNode _node, TileNode.TileType _tile, bool _unitInWay = false, int _range = 0)
        {
            // With _range 0, the radius is unitCurrent's tile distance to _node: a unit 5 tiles
            // away searches 5 tiles.
            int tileCount = (_range > 0) ? _range : unitCurrent.node.TileCountTo(_node);
            TileNode neighbourNode = _node.GetClosestNeighboringNode(tileCount, unitCurrent.tileLevel);
            List<TileNode> neighbours = _node.GetAllInRange(tileCount, _tile, _unitInWay, false, true);

            if (neighbourNode != null)
            {
                if (neighbourNode.tileTypeMask == _tile)
                {
                    return neighbourNode;
                }
            }
            neighbourNode = null;
            if (neighbourNode == null && _node)
            {
                for (int i = 0; i < neighbours.Count; i++)
                {
                    if (neighbours[i] != null)
                    {
                        if (_node.IsDirectNeighbour(neighbours[i]))
                        {
                            if (unitCurrent.CanStandOn(neighbours[i], _unitInWay))
                            {
                                if (neighbours[i].units.Count == 0)
                                {
                                    return neighbours[i];
                                }
                            }
                        }
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Picks, by squared distance, the closest of game.enemyCity and game.enemyCommandBase.
        /// Squared distance ranks the same as distance without a square root.
        /// </summary>
        GameObject ChooseAlliedOutpost()
        {
            List<GameObject> list = new List<GameObject>();
            list.AddRange(game.enemyCity);
            list.Add(game.enemyCommandBase);
            GameObject result = null;
            float closestSqrMagnitude = float.PositiveInfinity;
            Vector3 position = Vector3.zero;
            // Without a current unit, ChooseUnit restarts the choice and distances are measured
            // from the world origin.
            if (!unitCurrent)
            {
                ChooseUnit(false);
            }
            else
            {
                position = unitCurrent.transform.position;
            }
            foreach (GameObject outpost in list)
            {
                if (outpost != null)
                {
                    float sqrMagnitude = (outpost.transform.position - position).sqrMagnitude;
                    if (sqrMagnitude < closestSqrMagnitude)
                    {
                        closestSqrMagnitude = sqrMagnitude;
                        result = outpost;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Nearest non-null entry of enemyResultList to unitCurrent, or null for an empty list;
        /// unitCurrent must be set.
        /// </summary>
        Unit GetClosestEnemy()
        {
            Unit result = null;
            float closestSqrMagnitude = float.PositiveInfinity;
            Vector3 position = unitCurrent.transform.position;
            foreach (Unit unit in enemyResultList)
            {
                if (unit != null)
                {
                    float sqrMagnitude = (unit.transform.position - position).sqrMagnitude;
                    if (sqrMagnitude < closestSqrMagnitude)
                    {
                        closestSqrMagnitude = sqrMagnitude;
                        result = unit;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// ChooseUnit stops and restarts this on every call, so it fires only after 20 seconds
        /// without another ChooseUnit. On the computer's turn it then ends the turn if no moves
        /// remain, or tries another choice.
        /// </summary>
        IEnumerator CheckIfStuck()
        {
            yield return new WaitForSeconds(20f);
            if (game.currPlayerTurn == computerTeam)
            {
                if (game.moves <= 0)
                {
                    game.turnInProgress = false;
                    game.UseMove(1);
                }
                else
                {
                    ChooseUnit(false);
                }
            }
            yield break;
        }

        /// <summary>
        /// StopAllCoroutines cancels any pending ChooseUnitCo and the old watchdog before the new
        /// watchdog starts. Clearing unitEnemy.targetedBy lets that enemy be claimed again.
        /// </summary>
        public void ChooseUnit(bool same = false)
        {
            StopAllCoroutines();
            StartCoroutine(CheckIfStuck());
            if (unitEnemy)
            {
                unitEnemy.targetedBy = null;
            }
            if (game.moves >= 1 && game.currPlayerTurn == computerTeam && !game.gameOver)
            {
                // Started by name so that AiAct can stop it with StopCoroutine("ChooseUnitCo").
                StartCoroutine("ChooseUnitCo", same);
                return;
            }
            if (game.moves <= 0)
            {
                game.turnInProgress = false;
            }
        }

        /// <summary>
        /// Makes one move. It either buys a unit or picks a unit for AiDecide; if neither happens,
        /// the move is spent and ChooseUnit runs again.
        /// </summary>
        IEnumerator ChooseUnitCo(bool same = false)
        {
            // Waits three seconds, then until no move is in progress and every unit is idle.
            yield return new WaitForSeconds(3f);
            
            do {
                yield return null;
            } while (CheckUnitsInAction() || IsPerformingMove);
            // The player's turn may have started during the wait.
            if (game.currPlayerTurn == game.playerTeam) {
                yield break;
            }
            // A purchase spends one move. With more than one left, the next choice starts; when
            // the last is spent, turnInProgress is cleared.
            if (PurchaseUnit()){
                if (game.moves > 1) {
                    game.UseMove(1);
                    ChooseUnit(false);
                } else if (game.moves == 1) {
                    game.UseMove(1);
                }
                if (game.moves <= 0) {
                    game.turnInProgress = false;
                }
                yield break;
            }
            game.CheckForWinner();
            IsPerformingMove = true;
            UpdateEnemyResultList();
            bool checkNearbyEnemy = false;
            repeat = 0;
            bool bBreak = false;
            // bBreakRand is drawn here but takes no part in the choice below.
            int bBreakRand = Random.Range(0, game.units[computerTeam].Count);
            if (game.units[computerTeam].Count > 0) {
                // The first mobile unit, in list order, with any enemy within its attackRange
                // tiles is chosen with state CAN_ATTACK. That state lets AiDecide attack even at
                // 10 health or less.
                foreach (Unit compUnit in game.units[computerTeam]) {
                    foreach (Unit enemyUnit in enemyResultList) {
                        if (compUnit.isMobile) {
                            checkNearbyEnemy = compUnit.node.TileCountTo(enemyUnit.node) <= compUnit.attackRange;
                            if (checkNearbyEnemy) {
                                unitPrev = compUnit;
                                unitCurrent = compUnit;
                                bBreak = true;
                                state = states.CAN_ATTACK;
                                AiDecide();
                                break;
                            }
                        }
                    }
                    if (bBreak) {
                        yield break;
                    }
                }
                // With several units, random units are drawn until a mobile one differs from the
                // previous choice. After 21 draws the loop stops, keeping the previous unit, or
                // null if none was ever chosen.
                if (!checkNearbyEnemy && game.units[computerTeam].Count > 1) {
                    int tries = 0;
                    while (unitPrev == unitCurrent) {
                        Unit _unit = game.units[computerTeam][Random.Range(0, game.units[computerTeam].Count)];
                        if (_unit.isMobile) {
                            unitPrev = _unit;
                        }
                        tries++;
                        if (tries > 20) {
                            break;
                        }
                    }
                    unitCurrent = unitPrev;
                    // A null unit falls through to spending the move.
                    if (unitCurrent) {
                        AiDecide();
                        yield break;
                    }
                } else {
                    // A single unit acts only if it is mobile.
                    if (game.units[computerTeam][0].isMobile) {
                        unitCurrent = game.units[computerTeam][0];
                        AiDecide();
                        yield break;
                    } else {
                        game.CheckForWinner();
                    }
                }
            }
            // No unit can act: the move is spent and another choice made.
            IsPerformingMove = false;
            game.UseMove(1);
            ChooseUnit(false);
        }
        /// <summary>
        /// Sets state, unitEnemy and moveToNode for unitCurrent and hands over to AiAct, or to
        /// ChooseMove when no enemy fits.
        /// </summary>
        public void AiDecide()
        {
            moveToNode = null;
            bool generalMove = false;
            // This reads as ((health > 10 or CAN_ATTACK) and base not under attack) or (base under
            // attack and unit within moveRange of the command center). For example, health 8 in
            // state MOVE with the base safe takes the flee branch.
            if ((unitCurrent.health > 10 || state == states.CAN_ATTACK) && !baseUnderAttack || (baseUnderAttack && unitCurrent.node.TileCountTo(commandCenter.GetComponent<Unit>().node) <= unitCurrent.moveRange)) {
                baseUnderAttack = false;
                int index = enemyResultList.IndexOf(GetClosestEnemy());
                // Scanning starts at the closest enemy's index and wraps around to the enemies
                // listed before it.
                for (int i = 0; i < enemyResultList.Count; i++)
                {
                    Unit unit = enemyResultList[(index + i) % enemyResultList.Count];
                    int tileCount = unitCurrent.node.TileCountTo(unit.node);
                    bool inAttackRange = unitCurrent.CanAttack(unit) || unitCurrent.node.IsInRange(unit.node, unitCurrent.attackRange);
                    bool pathFound = true;
                    Outpost component = unit.GetComponent<Outpost>();
                    // Air-base outposts are skipped unless unitCurrent is a helicopter.
                    if (component && component.outpostType == Outpost.outpostTypes.AIR_BASE && unitCurrent.unitType != Unit.unitTypes.Helicopter)
                    {
                        continue;
                    }
                    // An untargeted enemy on the same tileLevel, beyond attackRange but within
                    // moveRange*3 tiles, is approached. With attackRange 1 and moveRange 2, that
                    // is 2 to 6 tiles away. Setting targetedBy makes this test skip the enemy for
                    // other units.
                    if (tileCount > unitCurrent.attackRange && tileCount <= (unitCurrent.moveRange * 3) && unit.tileLevel == unitCurrent.tileLevel && unit.targetedBy == null)
                    {
                        state = states.MOVE_TO_ATTACK;
                        unitEnemy = unit;
                        unitEnemy.targetedBy = unitCurrent;
                        moveToNode = CheckForEmptySpace(unit.node, unitCurrent.tileLevel, true);
                        pathFound = unitCurrent.MoveTo(moveToNode, true);
                        AiAct();
                        return;
                    }
                    // Each enemy is tested in scan order, and the first one passing either test
                    // decides the action.
                    if (inAttackRange)
                    {
                        canAttack = true;
                        state = states.ATTACK;
                        unitEnemy = unit;
                        unitEnemy.targetedBy = unitCurrent;
                        moveToNode = null;
                        AiAct();
                        return;
                    }
                    if ((!inAttackRange && tileCount > (unitCurrent.moveRange * 3)) || (!pathFound))
                    {
                        generalMove = true;
                    }
                }
                // If the scan ends without returning, ChooseMove runs whenever the computer has
                // any unit.
                generalMove = true;
                if (generalMove && game.units[computerTeam].Count > 0) {
                    ChooseMove();
                }
            } else {
                // The flee branch heads for the closest outpost or command base, or for the
                // command center while the base is under attack.
                GameObject retreatTarget = null;
                if (!baseUnderAttack) {
                    retreatTarget = ChooseAlliedOutpost();
                } else {
                    retreatTarget = commandCenter;
                }
                Unit retreatUnit = null;
                state = states.FLEE;
                if (retreatTarget) {
                    retreatUnit = retreatTarget.GetComponent<Unit>();
                    if (retreatUnit) {
                        // moveToNode may be null here; AiAct's FLEE case then spends a move.
                        moveToNode = CheckForEmptySpace(retreatUnit.node, unitCurrent.tileLevel, true);
                        AiAct();
                        baseUnderAttack = false;
                        return;
                    }
                    // A retreat target without a Unit component gives a general move instead.
                    ChooseMove();
                    return;
                }
                ChooseMove();
            }
        }
        /// <summary>
        /// Picks a destination in stages. First it tries a free tile within moveRange of
        /// game.myCommandBase. Next it tries the node of a random unit from game.units[2], or else
        /// from the player's units. Last it tries random map tiles that unitCurrent can stand on
        /// and reach and that are empty. If nothing is found, ChooseUnit picks again without
        /// spending a move.
        /// </summary>
        void ChooseMove()
        {
            state = states.MOVE;
            TileNode tileNode = null;
            moveToNode = null;
            int num = 0;
            if (game.difficulty == GameController.difficultyLevels.EASY)
            {
                // On EASY, heading toward the player's command base happens only on every third turn.
                if (turns % 3 == 0)
                {
                    tileNode = CheckForEmptySpace(game.myCommandBase.GetComponent<Unit>().node, unitCurrent.tileLevel, true, unitCurrent.moveRange);
                }
            }
            else
            {
                tileNode = CheckForEmptySpace(game.myCommandBase.GetComponent<Unit>().node, unitCurrent.tileLevel, true, unitCurrent.moveRange);
            }
            // A drawn unit's node ends this loop unless it is null; the loop makes at most
            // game.map.Length draws.
            while (tileNode == null)
            {
                if (game.units[2].Count > 0)
                {
                    tileNode = game.units[2][UnityEngine.Random.Range(0, game.units[2].Count)].node;
                }
                else
                {
                    tileNode = game.units[game.playerTeam][UnityEngine.Random.Range(0, game.units[game.playerTeam].Count)].node;
                }
                num++;
                if (num > game.map.Length - 1)
                {
                    break;
                }
            }
            // The free tile near the chosen node is kept only when MoveTo(tileNode, true) returns
            // true.
            if (tileNode && unitCurrent.MoveTo(tileNode, true))
            {
                moveToNode = CheckForEmptySpace(tileNode, unitCurrent.tileLevel, true, unitCurrent.moveRange);
            }
            int num2 = 0;
            num = 0;
            // This fallback draws up to game.map.Length random tiles.
            while (moveToNode == null)
            {
                num2 = UnityEngine.Random.Range(0, game.map.Length);
                if (unitCurrent.CanStandOn(game.map[num2], true) && unitCurrent.MoveTo(game.map[num2], true) && game.map[num2].units.Count == 0)
                {
                    moveToNode = game.map[num2];
                }
                num++;
                if (num > game.map.Length - 1)
                {
                    break;
                }
            }
            if (moveToNode == null)
            {
                IsPerformingMove = false;
                ChooseUnit(false);
                return;
            }
            AiAct();
        }
        /// <summary>
        /// Stopping ChooseUnitCo by name keeps a pending choice from running over this action,
        /// while the watchdog keeps running.
        /// </summary>
        public void AiAct()
        {
            StopCoroutine("ChooseUnitCo");
            switch (state)
            {
                case states.ATTACK:
                    // Integer division of health by damage per hit: health 45 and damage 20 give
                    // 2, so a final partial hit is not counted.
                    int hitsToKill = unitEnemy.health / game.CalculateDamage(unitEnemy.unitType.ToString(), unitCurrent, 100);
                    // Random.Range with ints excludes the upper bound, so this gives 1..moves-1,
                    // or 1 when moves is 1.
                    int randomMoves = UnityEngine.Random.Range(1, game.moves);
                    // On NORMAL, or when the draw is 2 or less, repeat is hitsToKill capped by the
                    // moves left and at least 1: 4 moves and 2 hits give 2. Otherwise repeat is a
                    // random 1..moves-1, which need not match hitsToKill.
                    if (randomMoves <= 2 || game.difficulty == GameController.difficultyLevels.NORMAL)
                    {
                        repeat = Mathf.Max(1, Mathf.Min(game.moves, hitsToKill));
                    }
                    else
                    {
                        repeat = UnityEngine.Random.Range(1, game.moves);
                    }
                    IsPerformingMove = true;
                    InvokeRepeatAction();
                    break;
                case states.MOVE_TO_ATTACK:
                    if (moveToNode && game.moves >= 1)
                    {
                        IsPerformingMove = true;
                        // When the move fails, the unit is reset. The first two failures lead to
                        // another choice; the third resets the counter and spends a move.
                        if (!unitCurrent.MoveTo(moveToNode, ref unitCurrent.moveRange, null, null))
                        {
                            failedAttempts++;
                            unitCurrent.Reset();
                            IsPerformingMove = false;
                            if (game.moves >= 1 && failedAttempts < 3)
                            {
                                ChooseUnit(false);
                            }
                            else
                            {
                                failedAttempts = 0;
                                game.UseMove(1);
                            }
                        }
                    }
                    else
                    {
                        // With no destination or no moves, the move is simply spent.
                        game.UseMove(1);
                    }
                    break;
                // Handled the same way as MOVE_TO_ATTACK.
                case states.MOVE:
                    if (moveToNode && game.moves >= 1)
                    {
                        IsPerformingMove = true;
                        if (!unitCurrent.MoveTo(moveToNode, ref unitCurrent.moveRange, null, null))
                        {
                            failedAttempts++;
                            unitCurrent.Reset();
                            IsPerformingMove = false;
                            if (game.moves >= 1 && failedAttempts < 3)
                            {
                                ChooseUnit(false);
                            }
                            else
                            {
                                failedAttempts = 0;
                                game.UseMove(1);
                            }
                        }
                    }
                    else
                    {
                        game.UseMove(1);
                    }
                    break;
                case states.FLEE:
                    if (moveToNode && game.moves >= 1)
                    {
                        // Out of move range, the unit walks toward the retreat tile, and a failed
                        // walk spends a move and chooses again. In range, a unit at 10 health or
                        // less heals; otherwise it is reset and another choice is made without
                        // spending a move.
                        bool withinMoveRange = unitCurrent.node.TileCountTo(moveToNode) <= unitCurrent.moveRange;
                        if (!withinMoveRange)
                        {
                            if (!unitCurrent.MoveTo(moveToNode, ref unitCurrent.moveRange, null, null))
                            {
                                game.UseMove(1);
                                unitCurrent.Reset();
                                IsPerformingMove = false;
                                ChooseUnit(false);
                            }
                        }
                        else if (unitCurrent.health <= 10)
                        {
                            // health / 10 gives 0 for health 7 and 1 for health 10; the Max with 1
                            // still schedules at least one heal.
                            int heals = unitCurrent.health / 10;
                            repeat = Mathf.Max(1, Mathf.Min(game.moves, heals));
                            InvokeRepeatAction();
                        }
                        else
                        {
                            unitCurrent.Reset();
                            IsPerformingMove = false;
                            ChooseUnit(false);
                        }
                    }
                    else
                    {
                        IsPerformingMove = false;
                        game.UseMove(1);
                    }
                    break;
            }
            // The camera follows unitCurrent whatever state ran.
            game.camMover.Follow(unitCurrent.transform);
        }
        /// <summary>
        /// Runs one attack or heal per call and schedules itself again with Invoke after 2 seconds.
        /// It stops when repeat runs out, the target is gone or one move remains; CancelInvoke
        /// drops any pending call.
        /// </summary>
        public void InvokeRepeatAction()
        {
            switch (state)
            {
                case states.ATTACK:
                    if (game.currPlayerTurn != computerTeam)
                    {
                        return;
                    }
                    if (game.moves <= 0)
                    {
                        IsPerformingMove = false;
                        return;
                    }
                    if (unitEnemy == null)
                    {
                        IsPerformingMove = false;
                        CancelInvoke();
                        return;
                    }
                    if (unitEnemy.health > 0 && repeat > 0)
                    {
                        unitCurrent.Attack(unitEnemy, game.CalculateDamage(unitEnemy.unitType.ToString(), unitCurrent, 100), false);
                        repeat--;
                        // At one move or fewer, the chain stops after this hit and no new choice
                        // is started here.
                        if (game.moves <= 1)
                        {
                            IsPerformingMove = false;
                            CancelInvoke();
                        }
                        else
                        {
                            Invoke("InvokeRepeatAction", 2f);
                        }
                    }
                    else
                    {
                        // Reached when the target is dead or repeat is spent. With more than one
                        // move left, a new choice begins on the computer's turn; otherwise the
                        // last move is spent and turnInProgress is cleared.
                        game.CheckForWinner();
                        if (game.moves > 1)
                        {
                            if (unitCurrent)
                            {
                                unitCurrent.Reset();
                            }
                            if (game.currPlayerTurn == computerTeam)
                            {
                                IsPerformingMove = false;
                                ChooseUnit(false);
                            }
                            else
                            {
                                game.turnInProgress = false;
                                game.UseMove(1);
                            }
                        }
                        else
                        {
                            game.turnInProgress = false;
                            IsPerformingMove = false;
                            game.UseMove(1);
                        }
                        CancelInvoke();
                    }
                    break;
                case states.FLEE:
                    // Each heal spends one move here and adds 10 health (7 becomes 17), and only
                    // while health is below 100.
                    if (repeat > 0 && unitCurrent.health < 100)
                    {
                        game.UseMove(1);
                        unitCurrent.IncreaseHealth(10f);
                        repeat--;
                        if (game.moves <= 1)
                        {
                            IsPerformingMove = false;
                            CancelInvoke();
                            return;
                        }
                        Invoke("InvokeRepeatAction", 2f);
                        return;
                    }
                    else
                    {
                        // Ends the same way as an attack chain: a new choice with moves to spare,
                        // otherwise the last move is spent.
                        if (game.moves > 1)
                        {
                            if (unitCurrent)
                            {
                                unitCurrent.Reset();
                            }
                            if (game.currPlayerTurn == computerTeam)
                            {
                                IsPerformingMove = false;
                                ChooseUnit(false);
                            }
                            else
                            {
                                game.turnInProgress = false;
                                game.UseMove(1);
                            }
                        }
                        else
                        {
                            game.turnInProgress = false;
                            IsPerformingMove = false;
                            game.UseMove(1);
                        }
                        CancelInvoke();
                        return;
                    }
                default:
                    return;
            }
        }
        IEnumerator AiWaitForUnitToFinish()
        {
            do
            {
                yield return null;
            }
            while (unitCurrent.isInAction);
            yield break;
        }
    }
}
