/*
 * Runs the computer's play through whole turns. Each test gets a fresh instance, and Scene.Build
 * inside it calls Engine.Reset, so the static engine lists and clock start over. A test places
 * units, money or water, then passes the player's turn. RunUntil then advances simulated time in
 * half-second frames until the expected state appears or a time limit runs out.
 */
using System;
using PaperCraft;
using UnityEngine;
using Xunit;

/// <summary>
/// The computer's jobs, run as the game joins them: a scene of 8 × 6 tiles (P1_Command at (0, 0),
/// P2_Command at (7, 5)), the player passing its turn, and frames on simulated time.
/// </summary>
public class ComputerAITests
{
    readonly GameController game;
    readonly ComputerAI ai;

    public ComputerAITests()
    {
        UnityEngine.Random.InitState(1);
        game = Scene.Build(8, 6);
        ai = game.GetComponent<ComputerAI>();
        // One frame gives every behaviour present its Start before the test's setup; units spawned
        // later get Start in the first frame of RunUntil.
        Engine.Step(0.5f);
    }

    TileNode Tile(int x, int z) => Scene.Tile(game, x, z);
    Unit Base(GameObject commandBase) => commandBase.GetComponent<Unit>();
    /// <summary>
    /// Spending every remaining move brings UseMove's count to 0, so the turn passes and, being the
    /// computer's, ai.turns rises and ChooseUnit runs at once, before any frame.
    /// </summary>
    void PassPlayerTurn() => game.UseMove(game.moves);

    /// <summary>
    /// The condition is checked only after each step, so one already true beforehand is not seen; a
    /// limit of 1.5 gives three steps, 1 gives two.
    /// </summary>
    static bool RunUntil(Func<bool> condition, float seconds)
    {
        for (float end = Engine.time + seconds; Engine.time < end;)
        {
            Engine.Step(0.5f);
            if (condition()) return true;
        }
        return false;
    }

    [Fact]
    public void ComputerTurnStartsAfterThePlayersAndHandsBackOnceItsMovesAreSpent()
    {
        Unit soldier = game.SpawnUnit(1, "soldier", Tile(3, 3));
        Unit target = game.SpawnUnit(0, "tank", Tile(3, 2));
        PassPlayerTurn();
        // The pair is (1, 1) with no frame run yet, because UseMove started the computer's turn
        // itself.
        Assert.Equal((1, 1), (ai.turns, game.currPlayerTurn));

        Assert.True(RunUntil(() => game.currPlayerTurn == game.playerTeam, 60));
        // All five moves must be hits on the adjacent tank: a soldier on a tank deals damage[0, 1]
        // = 10, so health ends at 100 − 50 = 50.
        Assert.Equal(100 - 5 * game.CalculateDamage("Tank", soldier, 100), target.health);
        // The player takes its time before passing again.
        RunUntil(() => false, 5);
        PassPlayerTurn();
        Assert.Equal(2, ai.turns);
        Assert.True(RunUntil(() => game.currPlayerTurn == game.playerTeam, 60));
    }

    [Fact]
    public void BuysTheCounterUnitNextToTheCommandCenterAndPaysForIt()
    {
        game.moneyPlayer[1] = 1000;
        game.SpawnUnit(0, "soldier", Tile(1, 1));
        PassPlayerTurn();

        Assert.True(RunUntil(() => game.CheckUnits(1, Unit.unitTypes.Soldier) == 1, 10));
        // Soldier cost 100 from 1000 leaves 900; units[1][0] is P2_Command from Scene.Build, so
        // index 1 is the bought unit.
        Assert.Equal(1000 - game.unitCost["soldier"], game.moneyPlayer[1]);
        Assert.True(game.units[1][1].node.IsDirectNeighbour(Base(game.enemyCommandBase).node));
    }

    [Fact]
    public void BuysABoatNextToTheNavalYard()
    {
        game.moneyPlayer[1] = 1000;
        game.enemyNavalYard = game.SpawnUnit(1, "outpost", Tile(3, 5)).gameObject;
        game.SpawnUnit(0, "tank", Tile(1, 1));
        game.SpawnUnit(0, "tank", Tile(1, 2));
        PassPlayerTurn();

        Assert.True(RunUntil(() => game.CheckUnits(1, Unit.unitTypes.Boat) == 1, 10));
        // units[1] holds P2_Command, the yard and then the boat; a boat costs 350, leaving 650.
        Assert.Equal(1000 - game.unitCost["boat"], game.moneyPlayer[1]);
        Assert.True(game.units[1][2].node.IsDirectNeighbour(Tile(3, 5)));
    }

    [Fact]
    public void BuysNothingAndPaysNothingWithTooLittleMoneyOrNoFreeTileThenHandsTheTurnBack()
    {
        game.SpawnUnit(0, "soldier", Tile(1, 1));
        game.moneyPlayer[1] = 50;
        PassPlayerTurn();
        // No unit of the computer's can move: its moves are spent.
        Assert.True(RunUntil(() => game.currPlayerTurn == game.playerTeam, 60));
        // 50 is under the cheapest cost of 100, so P2_Command stays team 1's only unit and the
        // money is untouched.
        Assert.Equal((50, 1), (game.moneyPlayer[1], game.CheckAllUnitsCount(1)));

        game.moneyPlayer[1] = 1000;
        // (6, 5) and (7, 4) are the only tiles beside P2_Command at (7, 5) within the 8 × 6 map,
        // so turning both to water leaves no normal tile next to it.
        Tile(6, 5).tileTypeMask = TileNode.TileType.Water;
        Tile(7, 4).tileTypeMask = TileNode.TileType.Water;
        game.SpawnUnit(1, "outpost", Tile(0, 5));
        PassPlayerTurn();
        Assert.True(RunUntil(() => game.currPlayerTurn == game.playerTeam, 60));
        Assert.Equal((1000, 2), (game.moneyPlayer[1], game.CheckAllUnitsCount(1)));
    }

    [Fact]
    public void AttacksAHitAMoveEveryTwoSecondsDestroysTheTargetAndTheWatchdogPicksAgain()
    {
        Unit tank = game.SpawnUnit(1, "tank", Tile(3, 3));
        Unit soldier = game.SpawnUnit(0, "soldier", Tile(3, 2));
        // A second enemy in range: still one hit a move.
        game.SpawnUnit(0, "soldier", Tile(4, 2));
        // A tank on a soldier deals 35: health goes 65, then 30, and the third hit reaches −5,
        // which destroys it.
        int damage = game.CalculateDamage("Soldier", tank, 100);
        PassPlayerTurn();

        Assert.True(RunUntil(() => soldier.health < 100, 10));
        // Moves at 4 show the hit spent one of five, through Attack's SpendMove calling
        // UseMove(1).
        Assert.Equal((100 - damage, 4), (soldier.health, game.moves));
        // Together with the next line this puts the second hit between 1.5 s and 2.5 s after the
        // first.
        Assert.False(RunUntil(() => soldier.health < 100 - damage, 1.5f));
        Assert.True(RunUntil(() => soldier.health < 100 - damage, 1));
        Assert.Equal(100 - 2 * damage, soldier.health);

        // Object's overloaded == makes a destroyed unit equal null; Attack has already taken it
        // out of units[0] and its tile.
        Assert.True(RunUntil(() => soldier == null, 10));
        Assert.DoesNotContain(soldier, game.units[0]);
        Assert.Empty(Tile(3, 2).units);
        Assert.True(RunUntil(() => game.currPlayerTurn == game.playerTeam, 120));
    }

    [Fact]
    public void ApproachesAnEnemyBeyondAttackRangeWithTheCameraFollowing()
    {
        Unit tank = game.SpawnUnit(1, "tank", Tile(6, 5));
        Unit soldier = game.SpawnUnit(0, "soldier", Tile(2, 2));
        PassPlayerTurn();

        Assert.True(RunUntil(() => tank.isMoving, 10));
        Assert.Equal(tank, soldier.targetedBy);
        Assert.True(RunUntil(() => !tank.isMoving, 10));
        // From (6, 5) to (2, 2) is 4 + 3 = 7 tiles; a walk of the tank's 3 tiles leaves 4.
        Assert.Equal(7 - tank.moveRange, tank.node.TileCountTo(soldier.node));
        // One more frame lets CamMover.Update place the camera at the tank plus its offset.
        Engine.Step(0.5f);
        Assert.Equal(tank.transform.position + game.camMover.offset, game.camMover.transform.position);
    }

    [Fact]
    public void AdvancesTowardThePlayersCommandBaseWithNoEnemyNear()
    {
        Unit tank = game.SpawnUnit(1, "tank", Tile(7, 4));
        PassPlayerTurn();

        Assert.True(RunUntil(() => tank.isMoving, 10));
        Assert.True(RunUntil(() => !tank.isMoving, 10));
        // From (7, 4) to P1_Command at (0, 0) is 7 + 4 = 11 tiles; one walk of 3 leaves 8.
        Assert.Equal(11 - tank.moveRange, tank.node.TileCountTo(Base(game.myCommandBase).node));
        // The finished walk hands back to the computer, which chooses again at once.
        Assert.True(RunUntil(() => tank.isMoving, 5));
    }

    [Fact]
    public void AdvancesToARandomReachableTileWhenThePlayersBaseCannotBeReached()
    {
        // These water tiles ring the 2 × 2 corner holding P1_Command, so FindPath finds no
        // normal-tile path to it.
        foreach ((int x, int z) in new[] { (2, 0), (2, 1), (2, 2), (1, 2), (0, 2) })
        {
            Tile(x, z).tileTypeMask = TileNode.TileType.Water;
        }
        Unit tank = game.SpawnUnit(1, "tank", Tile(7, 4));
        PassPlayerTurn();

        Assert.True(RunUntil(() => tank.isMoving, 10));
    }

    [Fact]
    public void AUnitWithNowhereToGoGivesWayToAnother()
    {
        // With (5, 5) and (6, 4) water and P2_Command on (7, 5), the tank at (6, 5) has no free
        // neighbour.
        Tile(5, 5).tileTypeMask = TileNode.TileType.Water;
        Tile(6, 4).tileTypeMask = TileNode.TileType.Water;
        game.SpawnUnit(1, "tank", Tile(6, 5));
        Unit free = game.SpawnUnit(1, "tank", Tile(4, 2));
        PassPlayerTurn();

        Assert.True(RunUntil(() => game.currPlayerTurn == game.playerTeam, 120));
        Assert.NotEqual(Tile(4, 2), free.node);
    }

    [Fact]
    public void AWoundedUnitWalksBackToItsBaseAndHeals()
    {
        Unit tank = game.SpawnUnit(1, "tank", Tile(2, 5));
        tank.health = 10;
        PassPlayerTurn();

        Assert.True(RunUntil(() => tank.health > 10, 30));
        // Health must rise by exactly 10 from 10, ending within the tank's move range of
        // P2_Command.
        Assert.Equal(20, tank.health);
        Assert.True(tank.node.TileCountTo(Base(game.enemyCommandBase).node) <= tank.moveRange);
    }

    [Fact]
    public void AnAttackOnTheCommandCenterCallsAUnitBack()
    {
        Unit tank = game.SpawnUnit(1, "tank", Tile(0, 5));
        Unit soldier = game.SpawnUnit(0, "soldier", Tile(7, 4));
        Unit commandCenter = Base(game.enemyCommandBase);
        // This direct Attack spends one of the player's moves, so PassPlayerTurn then spends the
        // other four.
        soldier.Attack(commandCenter, game.CalculateDamage("Outpost", soldier, 100), false);
        Assert.True(ai.baseUnderAttack);
        PassPlayerTurn();

        Assert.True(RunUntil(() => tank.isMoving, 10));
        Assert.True(RunUntil(() => !tank.isMoving, 10));
        // (0, 5) to (7, 5) is 7 tiles; one walk of 3 leaves 4.
        Assert.Equal(7 - tank.moveRange, tank.node.TileCountTo(commandCenter.node));
    }

    [Fact]
    public void CountsDestroyedUnitsAsLossesAndBuysTanksAfterFiveSoldiersLost()
    {
        Unit player = game.SpawnUnit(0, "soldier", Tile(1, 1));
        // Each of the six attacks spends a move; starting from 7 leaves 1, so the turn never
        // passes mid-loop.
        game.moves = 7;
        for (int i = 0; i < 6; i++)
        {
            // Each new soldier has 100 health, so 100 damage destroys it and Attack records a loss
            // of team 1's "Soldier".
            player.Attack(game.SpawnUnit(1, "soldier", Tile(1, 2)), 100, false);
        }
        Assert.Equal(6, ai.GetLosses("Soldier"));

        game.moneyPlayer[1] = 1000;
        PassPlayerTurn();
        // Two units means P2_Command plus one bought unit, which must be a tank.
        Assert.True(RunUntil(() => game.CheckAllUnitsCount(1) == 2, 10));
        Assert.Equal(1, game.CheckUnits(1, Unit.unitTypes.Tank));
    }

    [Fact]
    public void WaitsForEveryUnitToStopMovingBeforeChoosingAgain()
    {
        game.moneyPlayer[1] = 1000;
        game.SpawnUnit(0, "soldier", Tile(1, 1));
        Unit tank = game.SpawnUnit(1, "tank", Tile(7, 1));
        PassPlayerTurn();
        int range = 10;
        // Ten tiles from (7, 1) to (0, 4) at 0.5 s a tile keep the tank walking about 5 s, and
        // buying must wait for it.
        tank.MoveTo(Tile(0, 4), ref range, null, null);

        Assert.True(RunUntil(() => game.moneyPlayer[1] < 1000, 30));
        Assert.False(tank.isMoving);
    }

    [Fact]
    public void AMoveWhosePathFailsIsSpentAfterThreeTries()
    {
        // Water on the whole column x = 3 cuts the map in two, so the tank cannot reach the
        // soldier, who is 3 tiles off, beyond attack range 2.
        for (int z = 0; z < 6; z++)
        {
            Tile(3, z).tileTypeMask = TileNode.TileType.Water;
        }
        Unit tank = game.SpawnUnit(1, "tank", Tile(5, 3));
        game.SpawnUnit(0, "soldier", Tile(2, 3));
        PassPlayerTurn();

        // One move is spent while the tank never leaves (5, 3).
        Assert.True(RunUntil(() => game.moves == 4, 30));
        Assert.True(RunUntil(() => game.currPlayerTurn == game.playerTeam, 120));
        Assert.Equal(Tile(5, 3), tank.node);
    }
}
