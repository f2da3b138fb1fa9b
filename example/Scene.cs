using PaperCraft;
using UnityEngine;

/// <summary>
/// What a scene would hold, built in code: a map of width × depth normal tiles at whole x and z, the
/// object tagged GameController with ComputerAI, the player's command center P1_Command at (0, 0),
/// the computer's P2_Command in the far corner, and the main camera with CamMover.
/// </summary>
public static class Scene
{
    public static GameController Build(int width, int depth)
    {
        Engine.Reset();
        TileNode[] map = new TileNode[width * depth];
        for (int i = 0; i < map.Length; i++)
        {
            GameObject tile = new GameObject($"({i / depth},{i % depth})");
            tile.transform.position = new Vector3(i / depth, 0f, i % depth);
            map[i] = tile.AddComponent<TileNode>();
        }
        GameObject controller = new GameObject("GameController") { tag = "GameController" };
        GameController game = controller.AddComponent<GameController>();
        controller.AddComponent<ComputerAI>();
        game.map = map;
        game.myCommandBase = game.SpawnUnit(0, "outpost", map[0]).gameObject;
        game.myCommandBase.name = "P1_Command";
        game.enemyCommandBase = game.SpawnUnit(1, "outpost", map[map.Length - 1]).gameObject;
        game.enemyCommandBase.name = "P2_Command";
        GameObject cameraObject = new GameObject("Main Camera") { tag = "MainCamera" };
        cameraObject.AddComponent<Camera>();
        game.camMover = cameraObject.AddComponent<CamMover>();
        return game;
    }

    public static TileNode Tile(GameController game, int x, int z)
    {
        return System.Array.Find(game.map, tile => tile.transform.position.x == x && tile.transform.position.z == z);
    }
}
