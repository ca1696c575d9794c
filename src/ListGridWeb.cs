using UnityEngine;
using System;
using System.Collections;

public class ListGridWeb : MonoBehaviour {
	public GameObject grid;

	// one child of grid per shared device, named by its line "<id> <By>"
	public IEnumerator buildListFromPHP() {
		WWW w = new WWW("http://gallery.example/sharePHP/listRecData.php");
		yield return w;
		// On error the grid keeps its old entries; only a successful reply replaces them.
		if(w.error != null) {
			Debug.Log("There was an error: " + w.error);
		} else {
			foreach(Transform child in grid.transform)
				Destroy(child.gameObject);
			// Empty lines are dropped, so the final newline adds no entry.
			foreach(string line in w.text.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
				new GameObject(line).transform.parent = grid.transform;
		}
	}
}
