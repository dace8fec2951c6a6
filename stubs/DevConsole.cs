// Stand-in for the DevConsole mod: commands built with CommandBuilder and registered by name, a
// console that runs a typed line, and WriteLine that prints.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DevConsole
{
    public static class GameConsole
    {
        internal static readonly Dictionary<string, Action<string[]>> commands = new Dictionary<string, Action<string[]>>();

        public static void WriteLine(string text, Color color) => Console.WriteLine(text);

        /// <summary>Host side: runs a typed line, the first word naming the command and the rest its arguments.</summary>
        public static bool RunCommand(string line)
        {
            string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return false;
            if (!commands.TryGetValue(words[0], out var run))
            {
                Console.WriteLine("Unknown command: " + words[0]);
                return false;
            }
            var args = new string[words.Length - 1];
            Array.Copy(words, 1, args, 0, args.Length);
            run(args);
            return true;
        }

        public static bool HasCommand(string name) => commands.ContainsKey(name);
    }
}

namespace DevConsole.Commands
{
    public class CommandBuilder
    {
        private readonly string name;
        private Action<string[]> run;
        public CommandBuilder(string name) { this.name = name; }
        public CommandBuilder Run(Action<string[]> run) { this.run = run; return this; }
        public void Register() => GameConsole.commands[name] = run;
    }
}
