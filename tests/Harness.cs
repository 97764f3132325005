// Test harness: boots the host's scenes on the engine stand-in and drives frames with simulated time.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using UnityEngine;
using WebGameServer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class H
{
	// One fixed step per frame.
	public const float DT = 0.02f;

	// A clean engine with the host's scenes, a fresh save folder (or the one given) and no gamepads, at the named scene.
	public static string Boot(string scene, string dataPath = null)
	{
		Engine.Reset();
		Engine.PersistentDataPath = dataPath ?? Path.Combine(Path.GetTempPath(), "robot-party-tests", Guid.NewGuid().ToString("N"));
		Engine.SetJoystickNames();
		Environment.SetEnvironmentVariable("HTTP_PROXY", null);
		Scenes.RegisterAll();
		Engine.LoadFirstScene(scene);
		return Engine.PersistentDataPath;
	}

	public static void Frames(int count)
	{
		for (int i = 0; i < count; i++)
		{
			Engine.Step(DT);
		}
	}

	public static void Seconds(float seconds)
	{
		Frames(Mathf.RoundToInt(seconds / DT));
	}

	// Steps until the condition holds (false when it does not within the simulated time); waitMs also lets real time pass per frame (web requests).
	public static bool Until(Func<bool> condition, float seconds, int waitMs = 0)
	{
		for (int i = 0; i < seconds / DT; i++)
		{
			if (condition())
			{
				return true;
			}
			if (waitMs > 0)
			{
				System.Threading.Thread.Sleep(waitMs);
			}
			Engine.Step(DT);
		}
		return condition();
	}

	// Down for one frame, up the next.
	public static void Tap(KeyCode key)
	{
		Engine.SetKey(key, true);
		Engine.Step(DT);
		Engine.SetKey(key, false);
		Engine.Step(DT);
	}

	public static bool Drew(string text)
	{
		return Engine.Drawn.Any(line => line.Contains(text));
	}

	public static string Screen()
	{
		return string.Join("\n", Engine.Drawn);
	}

	public static T Find<T>() where T : UnityEngine.Object
	{
		return UnityEngine.Object.FindObjectOfType<T>();
	}

	// The web game service in-process on a free loopback port, the game's requests sent to it through HTTP_PROXY.
	public static WebApplication WebService(out WebGameService service)
	{
		WebApplication app = Server.Build(new[] { "--urls", "http://127.0.0.1:0" });
		app.StartAsync().Wait();
		Environment.SetEnvironmentVariable("HTTP_PROXY", app.Urls.First());
		service = app.Services.GetRequiredService<WebGameService>();
		return app;
	}

	// A private field, where no public read exists.
	public static T Field<T>(object target, string name)
	{
		for (Type type = target.GetType(); type != null; type = type.BaseType)
		{
			FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
			if (field != null)
			{
				return (T)field.GetValue(target);
			}
		}
		throw new ArgumentException(target.GetType().Name + " has no field " + name);
	}
}
