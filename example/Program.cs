using System;
using System.Globalization;
using UnityEngine;

// The start: plays Unity's part. Registers each level's build with the engine stand-in, loads the first
// level (scene_010_Splash, or the one named on the command line) and feeds a player's input, a command a line.
public static class Game
{
	public static void Start(string level)
	{
		Host.Reset();
		Host.RegisterLevel("scene_000_SplashLoader", Scene000.Build);
		Host.RegisterLevel("scene_010_Splash", Scene010.Build);
		Host.RegisterLevel("scene_020_BuildBoat", Scene020.Build);
		Host.RegisterLevel("scene_030_SailBoat", Scene030.Build);
		Host.RegisterLevel("scene_040_PickupHay", Scene040.Build);
		Host.RegisterLevel("scene_060_TractorTransport", Scene060.Build);
		Host.RegisterLevel("scene_070_PickupGroceries", Scene070.Build);
		Host.RegisterLevel("scene_080_OffloadGroceries", Scene080.Build);
		Host.LoadFirstLevel(level);
		Host.Frame();
	}

	static float F(string s)
	{
		return float.Parse(s, CultureInfo.InvariantCulture);
	}

	// One command: click X Y, press X Y, drag X Y, release, key NAME, wait SECONDS, look.
	public static void Command(string line)
	{
		string[] t = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
		if (t.Length == 0)
			return;
		switch (t[0])
		{
			case "click":
				Host.MouseDown(F(t[1]), F(t[2]));
				Host.Frame();
				Host.MouseUp();
				Host.Frame();
				break;
			case "press":
				Host.MouseDown(F(t[1]), F(t[2]));
				Host.Frame();
				break;
			case "drag":
				Host.MouseMove(F(t[1]), F(t[2]));
				Host.Frame();
				break;
			case "release":
				Host.MouseUp();
				Host.Frame();
				break;
			case "key":
				KeyCode k = Enum.Parse<KeyCode>(t[1], true);
				Host.KeyDown(k);
				Host.Frame();
				Host.KeyUp(k);
				Host.Frame();
				break;
			case "wait":
				Host.Run(F(t[1]));
				break;
			case "look":
				Console.Write(Look());
				break;
			default:
				Console.WriteLine("Unknown command: " + line);
				break;
		}
	}

	// What is on screen, in place of the renderer: each tappable object with its screen rectangle, each clip's sequence.
	public static string Look()
	{
		System.Text.StringBuilder sb = new System.Text.StringBuilder();
		System.Collections.Generic.HashSet<Collider> listed = new System.Collections.Generic.HashSet<Collider>();
		foreach (Camera cam in Camera.allCameras)
		{
			sb.AppendLine("camera " + cam.name + ":");
			foreach (GameObject go in Host.Objects())
			{
				Collider c = go.collider;
				if (!go.activeInHierarchy || c == null || !c.enabled || listed.Contains(c))
					continue;
				Vector3 a = cam.WorldToScreenPoint(c.bounds.min), b = cam.WorldToScreenPoint(c.bounds.max);
				if (b.x < 0 || b.y < 0 || a.x > Screen.width || a.y > Screen.height)
					continue;
				listed.Add(c);
				sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "  tap {0}: x {1:0}..{2:0} y {3:0}..{4:0}", go.name, a.x, b.x, a.y, b.y));
			}
		}
		sb.AppendLine("clips:");
		foreach (GameObject go in Host.Objects())
		{
			FlashMovieClip mc = go.GetComponent<FlashMovieClip>();
			if (go.activeInHierarchy && mc != null && mc.myseq != null)
				sb.AppendLine("  clip " + go.name + ": " + (string.IsNullOrEmpty(mc.curPlayingSequenceName) ? mc.currentFrameLabel : mc.curPlayingSequenceName)
					+ " frame " + (int)mc.curFrame + (mc.isPlaying ? " playing" : ""));
		}
		return sb.ToString();
	}

	public static void Main(string[] args)
	{
		Start(args.Length > 0 ? args[0] : "scene_010_Splash");
		string line;
		while (!Host.QuitRequested && (line = Console.ReadLine()) != null)
		{
			try { Command(line); }
			catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException) { Console.WriteLine("Bad command: " + line); }
		}
	}
}
