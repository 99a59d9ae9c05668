// The start: loads the arena (Arena.cs), runs each line of the input file named on the command
// line and prints what the game shows after it.
using System;
using System.Globalization;
using System.IO;
using System.Linq;

CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
Arena arena = Arena.Build();
foreach (string line in File.ReadLines(args[0]))
{
    string input = line.Split('#')[0].Trim();
    string[] words = input.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0) continue;
    arena.Run(int.Parse(words[0]), words.Skip(1).ToArray());
    Console.WriteLine($"> {input}: {arena.Show()}");
}
