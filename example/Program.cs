// Reads one command a line from standard input and prints the player's state after each.
using System;

Level1.Build();
string line;
while ((line = Console.ReadLine()) != null)
    if (line.Trim() != "")
        Console.WriteLine(Level1.Run(line));
