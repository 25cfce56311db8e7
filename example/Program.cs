/*
 * The start: builds the scenes on the engine stand-in, begins with Bootstrap and hands the game to
 * the console (see the README for its commands). --mobile starts the mobile scene.
 */
using System;
using System.Linq;
using UnityEngine;

public static class Program
{
    public static void Main(string[] args)
    {
        Scenes.Start(args.Contains("--mobile"));
        EngineConsole.Run(Console.In);
    }
}
