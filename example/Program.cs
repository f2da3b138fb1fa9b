// The start: does the engine's part. It builds in code what a scene would hold, lets the player
// pass each turn, runs the computer's turns on simulated time and prints what came of them.
using System;
using System.Linq;
using PaperCraft;
using UnityEngine;

UnityEngine.Random.InitState(7);
GameController game = Scene.Build(10, 6);
ComputerAI ai = game.GetComponent<ComputerAI>();
game.moneyPlayer[ai.computerTeam] = 800;
game.SpawnUnit(0, "soldier", Scene.Tile(game, 2, 2));
game.SpawnUnit(0, "soldier", Scene.Tile(game, 3, 4));
game.SpawnUnit(0, "tank", Scene.Tile(game, 4, 1));
game.SpawnUnit(1, "tank", Scene.Tile(game, 7, 3));

// A banner of two parts of different colours, under a parent away from the origin.
GameObject stand = new GameObject("Stand");
stand.transform.position = new Vector3(5f, 0f, 3f);
GameObject banner = new GameObject("Banner");
banner.transform.parent = stand.transform;
banner.transform.localPosition = new Vector3(0f, 1f, 0f);
foreach ((string part, Color color) in new[] { ("Pole", new Color(0.5f, 0.5f, 0.5f, 1f)), ("Cloth", new Color(0.8f, 0.1f, 0.1f, 1f)) })
{
    GameObject child = new GameObject(part);
    child.transform.parent = banner.transform;
    child.AddComponent<Renderer>().materials = new[] { new Material { color = color } };
}
FadeAtDistance fade = banner.AddComponent<FadeAtDistance>();

string[] sides = { "Player", "Computer" };
Engine.Step(0.5f);
while (ai.turns < 6 && !game.gameOver)
{
    if (game.currPlayerTurn == game.playerTeam)
    {
        game.UseMove(game.moves);
    }
    Engine.Step(0.5f);
    if (game.currPlayerTurn == game.playerTeam || game.gameOver)
    {
        Console.WriteLine($"After the computer's turn {ai.turns} (t = {Engine.time}s):");
        foreach (Unit unit in game.units[0].Concat(game.units[1]))
        {
            Console.WriteLine($"  {sides[unit.team],-8} {unit.name,-10} {unit.unitType,-10} tile {unit.node.name,-6} health {unit.health}");
        }
        string losses = string.Join(", ", ai.losses.Select(loss => $"{loss.Key} {loss.Value}"));
        Console.WriteLine($"  computer money {game.moneyPlayer[ai.computerTeam]}; losses: {losses}");
        Console.WriteLine($"  banner alpha {fade.alpha:0.00} at camera {game.camMover.transform.position}");
    }
}
Console.WriteLine(game.gameOver ? "Game over." : "The player's turn again.");
