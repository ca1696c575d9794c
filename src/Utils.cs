/*
 * Writes a texture as name.png under persistentDataPath, and puts an object and all its
 * descendants on the layer with the given name.
 */
using UnityEngine;
using System.IO;

public class Utils {
	public static void SaveTexture(Texture2D texture, string name) {
		File.WriteAllBytes(Path.Combine(Application.persistentDataPath, name + ".png"), texture.EncodeToPNG());
	}

	public static void changeLayer(GameObject gameObject, string layerName) {
		foreach(Transform t in gameObject.GetComponentsInChildren<Transform>())
			t.gameObject.layer = LayerMask.NameToLayer(layerName);
	}
}
