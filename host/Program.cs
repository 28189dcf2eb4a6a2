using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

namespace Host
{
    /// <summary>
    /// The player: builds the assets and scenes, loads MainMenu and runs frames from typed commands.
    /// </summary>
    public static class Program
    {
        public static Assets Assets { get; private set; }

        public static void Main()
        {
            Start();
            string line;
            while ((line = Console.ReadLine()) != null && Execute(line))
            {
            }
        }

        /// <summary>
        /// A fresh start: everything from an earlier run is destroyed first.
        /// </summary>
        public static void Start()
        {
            Engine.Reset();
            Assets = new Assets();
            Engine.RegisterScene("MainMenu", () => Scenes.MainMenu(Assets));
            Engine.RegisterScene("Game", () => Scenes.Game(Assets));
            Engine.Boot("MainMenu");
        }

        /// <summary>
        /// Runs one command; false once the game has quit.
        /// </summary>
        public static bool Execute(string line)
        {
            string[] word = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (word.Length == 0) return true;
            try
            {
                Run(word);
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException)
            {
                Console.WriteLine("commands: wait S | click X Y | rclick X Y | point X Y | key K | press NAME | hover NAME | screen | quit");
            }
            if (word[0] == "quit") return false;
            if (Engine.QuitRequested)
            {
                Console.WriteLine("(the game has quit)");
                return false;
            }
            return true;
        }

        private static void Run(string[] word)
        {
            switch (word[0])
            {
                case "wait":
                    Engine.Advance(Number(word, 1));
                    break;
                case "click":
                case "rclick":
                case "point":
                    var world = new Vector3(Number(word, 1), Number(word, 2), 0f);
                    Mouse.current.Warp(Camera.main != null ? (Vector2)Camera.main.WorldToScreenPoint(world) : (Vector2)world);
                    if (word[0] != "point") Mouse.current.Press(word[0] == "rclick");
                    UIInput.Leave();
                    Engine.Step();
                    break;
                case "key":
                    Keyboard.current.Press(word[1]);
                    Engine.Step();
                    break;
                case "press":
                    if (!UIInput.Press(word[1])) Console.WriteLine($"(no button {word[1]} to press)");
                    Engine.Step();
                    break;
                case "hover":
                    if (!UIInput.Hover(word[1])) Console.WriteLine($"(no element {word[1]} to hover)");
                    Engine.Step();
                    break;
                case "screen":
                    Console.WriteLine(Engine.ScreenDump());
                    break;
                case "quit":
                    break;
                default:
                    throw new FormatException();
            }
        }

        private static float Number(string[] word, int index)
        {
            return float.Parse(word[index], CultureInfo.InvariantCulture);
        }
    }
}
