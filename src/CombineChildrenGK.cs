using UnityEngine;

// put on each body by GKloadFromWork; nothing calls a member of it
public class CombineChildrenGK : MonoBehaviour {
}
