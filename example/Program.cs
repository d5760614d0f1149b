// The start: does the host's part. Registers the scenes, loads the loader scene, runs frames in real time (GAME_SPEED
// times faster when set) and reads typed lines that stand in for touches. See README.md for the commands.
using System;
using System.Collections.Concurrent;
using System.Text;
using System.Threading;
using UnityEngine;

public static class Program
{
	public static int Main(string[] args)
	{
		System.Globalization.CultureInfo.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
		ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
		Thread reader = new Thread(() => {
			string line;
			while ((line = Console.ReadLine()) != null)
				lines.Enqueue(line);
			lines.Enqueue("quit");
		});
		reader.IsBackground = true;
		reader.Start();

		int seed;
		if (int.TryParse(Environment.GetEnvironmentVariable("RANDOM_SEED"), out seed))
			UnityEngine.Random.InitState(seed); // a run that repeats; unset, the engine seeds from the clock
		Scenes.Register();
		Engine.LoadScene("loader");
		float waitUntil = 0f, speed;
		if (!float.TryParse(Environment.GetEnvironmentVariable("GAME_SPEED"), out speed) || speed <= 0f)
			speed = 1f;
		// Frames on a fixed schedule, so the game's time keeps pace with the clock (no catching up after a long stall).
		System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
		double next = 0;
		while (true) {
			string line;
			if (Time.realtimeSinceStartup >= waitUntil && lines.TryDequeue(out line)) {
				float seconds;
				if (line.StartsWith("wait ") && float.TryParse(line.Substring(5), out seconds))
					waitUntil = Time.realtimeSinceStartup + seconds;
				else if (!Command(line))
					break;
			}
			Engine.Frame();
			double now = clock.Elapsed.TotalSeconds;
			next = Math.Max(next + Engine.frameTime / speed, now - 0.1);
			if (next > now)
				Thread.Sleep(TimeSpan.FromSeconds(next - now));
		}
		Engine.Quit();
		return 0;
	}

	// One typed line: "<object> <message>" (to a UI script's object), "click|press|release <object>", "drag [<object>] <dx> <dy>",
	// "swipe <direction> <velocity>", "pause", "resume" (the app sent to the background and back), "screen",
	// "wait <seconds>" (handled above) or "quit". False ends the run.
	public static bool Command(string line)
	{
		string[] w = line.Trim().Split(new[] { ' ' }, 2);
		if (w[0] == "" || w[0].StartsWith("#"))
			return true;
		if (w[0] == "quit")
			return false;
		if (w[0] == "pause" || w[0] == "resume") {
			Engine.Pause(w[0] == "pause");
			return true;
		}
		if (w[0] == "screen") {
			Console.Write(Screen());
			return true;
		}
		if (w.Length < 2) {
			Console.WriteLine("? " + line);
			return true;
		}
		if (w[0] == "drag" && w[1].Split(' ').Length == 3) {
			string[] a = w[1].Split(' ');
			GameObject dragged = GameObject.Find(a[0]);
			if (dragged != null)
				UICamera.Drag(dragged, new Vector2(float.Parse(a[1]), float.Parse(a[2])));
			return true;
		}
		if (w[0] == "drag" || w[0] == "swipe") {
			string[] a = w[1].Split(' ');
			float x = a.Length > 1 ? float.Parse(a[1]) : 0f;
			if (w[0] == "drag")
				FingerGestures.ReportDrag(Vector2.zero, new Vector2(float.Parse(a[0]), x));
			else
				FingerGestures.ReportSwipe(Vector2.zero, (FingerGestures.SwipeDirection)Enum.Parse(typeof(FingerGestures.SwipeDirection), a[0], true), x);
			return true;
		}
		GameObject target = GameObject.Find(w[0] == "click" || w[0] == "press" || w[0] == "release" ? w[1] : w[0]);
		if (target == null)
			Console.WriteLine("no active object " + line);
		else if (w[0] == "click")
			UICamera.Click(target);
		else if (w[0] == "press" || w[0] == "release")
			UICamera.Press(target, w[0] == "press");
		else if (!ButtonTarget(target))
			Console.WriteLine("no button sends to " + w[0]);
		else
			target.SendMessage(w[1], SendMessageOptions.DontRequireReceiver);
		return true;
	}

	// A typed message stands for a button, so it reaches only an object of the game's UI scripts (the interface, the
	// multiplayer menus, the HUD, the store menu, the popups...), never Manager, PurchaseManager or another script.
	static bool ButtonTarget(GameObject go)
	{
		MonoBehaviour[] scripts = Array.FindAll(go.GetComponents<MonoBehaviour>(), b => b.GetType().Assembly == typeof(UIController).Assembly);
		return scripts.Length > 0 && Array.TrueForAll(scripts, b => b.GetType().Name.StartsWith("UI"));
	}

	// The active labels with their text, one a line.
	public static string Screen()
	{
		StringBuilder s = new StringBuilder();
		foreach (UILabel l in UnityEngine.Object.FindObjectsOfType(typeof(UILabel)))
			if (!string.IsNullOrEmpty(l.text))
				s.Append(l.gameObject.name).Append(": ").Append(l.text.Replace("\n", " | ")).Append('\n');
		return s.ToString();
	}
}
