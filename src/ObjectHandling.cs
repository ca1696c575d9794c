/*
 * Treats the tree under all as groups, their bodies and the bodies' parts. FinishCommand refills
 * two parallel undo lists with each body's position and rotation, so index i of both is one body.
 * ZoomAllButton frames all parts with the main camera, and MakeNewTab stores the WORK save under
 * the first free DeviceN key and records it in Global.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ObjectHandling : MonoBehaviour {
	public GameObject all;
	public List<Vector3> undoPos = new List<Vector3>();
	public List<Quaternion> undoRot = new List<Quaternion>();

	public void FinishCommand() {
		UndoSaveOnlyMove();
	}

	public void UndoSaveOnlyMove() {
		undoPos.Clear();
		undoRot.Clear();
		foreach(Transform group in all.transform) {
			foreach(Transform body in group) {
				undoPos.Add(body.position);
				undoRot.Add(body.rotation);
			}
		}
	}

	public void ZoomAllButton() {
		List<Vector3> parts = new List<Vector3>();
		foreach(Transform group in all.transform)
			foreach(Transform body in group)
				foreach(Transform part in body)
					parts.Add(part.position);
		if(parts.Count == 0)
			return;
		Vector3 centre = Vector3.zero;
		foreach(Vector3 pos in parts)
			centre += pos;
		centre /= parts.Count;
		float spread = 0;
		foreach(Vector3 pos in parts)
			spread = Math.Max(spread, Vector3.Distance(centre, pos));
		// Parts at (0,0,0) and (2,0,0) give centre (1,0,0) and spread 1, so the camera goes to
		// (1,0,-13).
		Camera.main.transform.position = new Vector3(centre.x, centre.y, centre.z - 10 - 3 * spread);
		Camera.main.transform.rotation = Quaternion.identity;
	}

	public void MakeNewTab() {
		int n = 1;
		while(PlayerPrefs.HasKey("Device" + n))
			n++;
		Global.workSystemName = "Device" + n;
		Global.workSystemData = PlayerPrefs.GetString("WORK");
		PlayerPrefs.SetString(Global.workSystemName, Global.workSystemData);
		GameObject tab = new GameObject(Global.workSystemName);
		tab.AddComponent<UITexture>();
		Global.lastDeviceTab = tab;
	}
}
