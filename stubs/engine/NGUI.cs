// Stand-in for NGUI's widgets: only the members this project calls.
using UnityEngine;

public class UIInput : MonoBehaviour {
	public string text = "";
}

public class UITexture : MonoBehaviour {
	public Texture2D mainTexture;
}
