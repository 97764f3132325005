// The start program: builds the scenes, steps the engine 60 times a second and applies input commands read from standard input.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using UnityEngine;

public static class Program
{
	private const float FRAME_TIME = 1.0f / 60.0f;

	public static void Main(string[] args)
	{
		int gamepads;
		int.TryParse(Environment.GetEnvironmentVariable("GAME_GAMEPADS"), out gamepads);
		string[] names = new string[Math.Max(0, gamepads)];
		for (int i = 0; i < names.Length; i++)
		{
			names[i] = "Gamepad " + (i + 1);
		}
		Engine.SetJoystickNames(names);

		Scenes.RegisterAll();
		Engine.LoadFirstScene(args.Length > 0 ? args[0] : "SceneMenuMain");

		ConcurrentQueue<string> commands = new ConcurrentQueue<string>();
		bool inputEnded = false;
		Thread reader = new Thread(() =>
		{
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				commands.Enqueue(line.Trim());
			}
			inputEnded = true;
		});
		reader.IsBackground = true;
		reader.Start();

		// A tapped key goes up the frame after it went down; no other command runs until then.
		List<KeyCode> tapped = new List<KeyCode>();
		Stopwatch clock = Stopwatch.StartNew();
		long frame = 0;
		while (!Engine.QuitRequested)
		{
			if (tapped.Count > 0)
			{
				tapped.ForEach(key => Engine.SetKey(key, false));
				tapped.Clear();
			}
			else
			{
				string command;
				while (tapped.Count == 0 && commands.TryDequeue(out command))
				{
					Apply(command, tapped);
				}
				if (inputEnded && commands.IsEmpty && tapped.Count == 0)
				{
					Engine.Quit();
					break;
				}
			}

			Engine.Step(FRAME_TIME);

			frame++;
			long wait = (long)(frame * FRAME_TIME * 1000) - clock.ElapsedMilliseconds;
			if (wait > 0)
			{
				Thread.Sleep((int)wait);
			}
		}
	}

	// Key taps it, +Key presses, -Key releases, "mouse X Y" moves the mouse, "screen" prints what the last frame drew.
	private static void Apply(string command, List<KeyCode> tapped)
	{
		string[] parts = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		if (parts.Length == 0)
		{
			return;
		}
		if (parts[0] == "screen")
		{
			Console.WriteLine("--- screen ---");
			foreach (string line in Engine.Drawn)
			{
				Console.WriteLine(line);
			}
			Console.WriteLine("---");
			return;
		}
		float x, y;
		if (parts[0] == "mouse" && parts.Length == 3 && float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out x) && float.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
		{
			Engine.SetMousePosition(new Vector3(x, y, 0));
			return;
		}

		string name = parts[0].TrimStart('+', '-');
		KeyCode key;
		if (!Enum.TryParse(name, true, out key) || name.Length == 0 || char.IsDigit(name[0]))
		{
			Console.WriteLine("unknown command: " + command);
			return;
		}
		Engine.SetKey(key, parts[0][0] != '-');
		if (parts[0][0] != '+' && parts[0][0] != '-')
		{
			tapped.Add(key);
		}
	}
}
