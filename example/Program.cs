// The start: builds the scene, then runs the commands read from standard input (see README.md).
using System;
using System.Linq;

var scene = new SequencerScene(args.Contains("--metronome"));
for (string line; (line = Console.ReadLine()) != null;)
  scene.Run(line);
