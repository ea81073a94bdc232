// Stand-in for the Unity player: builds the scene, runs a frame about every 33 ms, and taps the object named on a typed line.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using UnityEngine;

public class Player {
	// The boot scene (GameLoader under a UI root), or the splash scene (miniLoader).
	public static GameObject Scene(string name)
	{
		GameObject go = new GameObject(name);
		if (name == "miniLoader") go.AddComponent<miniLoader>();
		else go.AddComponent<GameLoader>().rootUICamera = new GameObject("UI Root");
		return go;
	}

	public static void Tap(string name)
	{
		GameObject go = GameObject.Find(name);
		if (go != null) UIEventListener.Get(go).onClick?.Invoke(go);
	}

	static void Main(string[] args)
	{
		Application.dataPath = Path.GetFullPath("src");
		Application.persistentDataPath = Path.Combine(AppContext.BaseDirectory, "persistent");
		Directory.CreateDirectory(Application.persistentDataPath);
		var taps = new ConcurrentQueue<string>();
		new Thread(() => { string l; while ((l = Console.ReadLine()) != null) taps.Enqueue(l.Trim()); }) { IsBackground = true }.Start();
		Scene(args.Length > 0 ? args[0] : "GameLoader");
		while (true) {
			while (taps.TryDequeue(out string t)) Tap(t);
			MonoBehaviour.Frame();
			Thread.Sleep(33);
		}
	}
}
