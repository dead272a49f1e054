/*
 * Does the Unity engine's part for the scripts under src/, and no more: builds in code the scene
 * that Unity would load (the engine's scene and prefab files are not written), loads it, runs
 * frames and prints what the map holds. Then each line of standard input holds the player's
 * input for a number of frames, after which the round's state is printed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

public class Game
{
    public GameObject map;
    public GameObject controller;

    /// <summary>
    /// Builds the scene, lets setup change it, loads it into an empty one and runs its first frame.
    /// </summary>
    public static Game Load(Action<Game> setup = null)
    {
        Scene.Clear();
        Game game = Build();
        setup?.Invoke(game);
        Controller script = game.controller.GetComponent<Controller>();
        Scene.Load(game.map, game.controller, script.TIMER_TEXT.gameObject, script.SCORE_TEXT.gameObject, script.ARROW);
        Scene.Frame();
        return game;
    }

    /// <summary>The map with its prefabs and the controller with its own; nothing is loaded yet.</summary>
    public static Game Build()
    {
        GameObject terrain = new GameObject("TERRAIN");
        terrain.AddComponent<LODGroup>();
        terrain.AddComponent<MeshFilter>();
        terrain.AddComponent<MeshCollider>();
        terrain.AddComponent<TerrainGenerator>().SAMPLING_RATE = 10;

        GameObject road = new GameObject("ROAD");
        road.AddComponent<MeshFilter>();
        road.AddComponent<RoadGenerator>();

        GameObject building = new GameObject("CENTER_BUILDING");
        building.AddComponent<MeshFilter>();
        building.AddComponent<MeshCollider>();
        building.AddComponent<BuildingCenterGenerator>();

        GameObject city = new GameObject("CITY");
        CityGenerator cityGenerator = city.AddComponent<CityGenerator>();
        cityGenerator.ROAD = road;
        cityGenerator.CENTER_BUILDING = building;
        cityGenerator.TREE = new GameObject("TREE");

        Game game = new Game { map = new GameObject("MAP"), controller = new GameObject("CONTROLLER") };
        // The goal: a trigger box at the world origin that ends the round.
        cityGenerator.SCHOOL = new GameObject("SCHOOL");
        BoxCollider goal = cityGenerator.SCHOOL.AddComponent<BoxCollider>();
        goal.isTrigger = true;
        goal.size = new Vector3(10, 10, 10);
        cityGenerator.SCHOOL.AddComponent<EndTrigger>().GAME_CONTROLLER = game.controller;
        MapGenerator mapGenerator = game.map.AddComponent<MapGenerator>();
        mapGenerator.TERRAIN = terrain;
        mapGenerator.CITY = city;

        GameObject peon = new GameObject("PEON");
        peon.AddComponent<PeonController>().m_animator = peon.AddComponent<Animator>();
        peon.AddComponent<Rigidbody>();
        peon.AddComponent<BoxCollider>();

        Controller controller = game.controller.AddComponent<Controller>();
        controller.MAP = game.map;
        GameObject camera = new GameObject("CAMERA");
        camera.AddComponent<Camera>();
        camera.transform.parent = game.controller.transform;
        controller.TIMER_TEXT = new GameObject("TIMER_TEXT").AddComponent<Text>();
        controller.SCORE_TEXT = new GameObject("SCORE_TEXT").AddComponent<Text>();
        controller.ARROW = new GameObject("ARROW");
        controller.PEON_TEMPLATE = peon;
        return game;
    }

    public CityGenerator City => map.GetComponent<MapGenerator>().CREATED_CITY.GetComponent<CityGenerator>();

    /// <summary>The objects directly under parent that pass the test.</summary>
    public static List<GameObject> Children(GameObject parent, Func<GameObject, bool> test)
    {
        List<GameObject> found = new List<GameObject>();
        for (int i = 0; i < parent.transform.childCount; i++)
        {
            GameObject child = parent.transform.GetChild(i).gameObject;
            if (test(child)) found.Add(child);
        }
        return found;
    }

    public PeonController Player => Children(controller, o => o.tag == "main")[0].GetComponent<PeonController>();

    public List<GameObject> Ghosts => Children(controller, o => o.tag == "replay");

    /// <summary>Holds the input for that many frames.</summary>
    public void Play(int frames, float vertical, float horizontal, float mouseX, float mouseY, bool jump)
    {
        Input.SetAxis("Vertical", vertical);
        Input.SetAxis("Horizontal", horizontal);
        Input.SetAxis("Mouse X", mouseX);
        Input.SetAxis("Mouse Y", mouseY);
        Input.SetKey(KeyCode.Space, jump);
        for (int i = 0; i < frames; i++) Scene.Frame();
    }
}

public static class Program
{
    public static void Main()
    {
        Game game = Game.Load();
        GameObject city = game.City.gameObject;
        Console.WriteLine($"terrain chunks: {Game.Children(game.map, o => o.GetComponent<TerrainGenerator>() != null).Count}");
        Console.WriteLine($"roads: {Game.Children(city, o => o.GetComponent<RoadGenerator>() != null).Count}");
        Console.WriteLine($"buildings: {Game.Children(city, o => o.GetComponent<BuildingCenterGenerator>() != null).Count}");
        Console.WriteLine($"trees: {Game.Children(city, o => o.name == "TREE").Count}");
        Console.WriteLine($"school: {Game.Children(city, o => o.name == "SCHOOL")[0].transform.position}");
        Console.WriteLine($"player spawn: {game.Player.transform.position}");

        Console.WriteLine("input lines: <frames> <Vertical> <Horizontal> <Mouse X> <Mouse Y> [jump]");
        Controller controller = game.controller.GetComponent<Controller>();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            float[] axes = new float[4];
            bool valid = words.Length >= 5 && int.TryParse(words[0], out int frames) && frames >= 0;
            for (int i = 0; valid && i < 4; i++)
            {
                valid = float.TryParse(words[i + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out axes[i]);
            }
            if (!valid)
            {
                if (words.Length > 0) Console.Error.WriteLine($"not an input line: {line}");
                continue;
            }
            game.Play(int.Parse(words[0]), axes[0], axes[1], axes[2], axes[3], words.Length > 5 && words[5] == "jump");
            PeonController player = game.Player;
            Console.WriteLine($"timer {controller.TIMER_TEXT.text} score {controller.SCORE_TEXT.text} position {player.transform.position} " +
                $"forward {player.transform.forward} grounded {player.isGrounded} ghosts {game.Ghosts.Count}");
        }
    }
}
