using UnityEngine;
using System;
using System.Reflection;

// The host's part, in place of Unity's player: builds the objects the scene holds, then runs frames.
// Each line on standard input is a button press: "<message> [argument]" sent to the SaveLoadAll object,
// or "type <text>" typed into the name field.
public class Scene {
	public static GameObject Build() {
		GameObject all = new GameObject("All");
		// All hangs under a root named Area TD, so groups are reached by paths such as "/Area
		// TD/All/G1".
		all.transform.parent = new GameObject("Area TD").transform;
		// The MainCamera tag is what lets Camera.main find this camera.
		new GameObject("Main Camera").AddComponent<Camera>().gameObject.tag = "MainCamera";
		GameObject host = new GameObject("SaveLoadAll");
		SaveLoadAll saveLoadAll = host.AddComponent<SaveLoadAll>();
		host.AddComponent<ObjectHandling>().all = all;
		host.AddComponent<ListGridWeb>().grid = new GameObject("Grid");
		saveLoadAll.all = all;
		saveLoadAll.grd = new GameObject("grd");
		saveLoadAll.ngui = new GameObject("ngui");
		saveLoadAll.pro = new GameObject("pro");
		saveLoadAll.pleaseWaitScreen = new GameObject("pleaseWaitScreen");
		saveLoadAll.myNameInput = new GameObject("myNameInput").AddComponent<UIInput>();
		// a blank model for each part field, holding the parts that GKloadFromWork looks up in it
		foreach(FieldInfo field in typeof(SaveLoadAll).GetFields()) {
			if(!field.Name.StartsWith("part"))
				continue;
			GameObject model = new GameObject(field.Name);
			// The model's part is named from the field: partG45 gives Part-G45, while partR1pref
			// gives Part-Roda1.
			string[] parts = { field.Name == "partR1pref" ? "Part-Roda1" : "Part-" + field.Name.Substring(4) };
			if(field.Name == "partMotor1L")
				parts = new string[] { "Part-MotorStator", "Part-MotorRotor" };
			foreach(string part in parts)
				new GameObject(part).transform.parent = model.transform;
			field.SetValue(saveLoadAll, model);
		}
		return host;
	}

	// frames until no coroutine is left
	public static void Run() {
		// At least one frame runs, so behaviours added since the last frame get Start even when no
		// coroutine is waiting.
		do {
			FrameLoop.Frame();
		} while(FrameLoop.busy);
	}

	static void Main() {
		GameObject host = Build();
		Run();
		string line;
		// Stops at the end of input, or once the host is destroyed, as when a level load ends the
		// scene.
		while(host && (line = Console.ReadLine()) != null) {
			if(line.StartsWith("type ")) {
				host.GetComponent<SaveLoadAll>().myNameInput.text = line.Substring(5);
			} else {
				// At most two pieces: "LoadSystem Saved" sends LoadSystem with "Saved", and any
				// later spaces stay in the argument.
				string[] words = line.Split(new char[] { ' ' }, 2);
				host.SendMessage(words[0], words.Length > 1 ? words[1] : null);
			}
			Run();
		}
	}
}
