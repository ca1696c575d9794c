/*
 * Presses SaveLoadAll's buttons by SendMessage on the scene Scene.Build makes, running frames
 * after each until no coroutine is left, then checks PlayerPrefs, the tree under all, the main
 * camera, files and the gallery's records. The constructor gives each test an empty PlayerPrefs in
 * a new temp folder and ends the previous scene first. Most tests start from Device, which builds
 * a fixed two-group device and saves it to WORK.
 */
using UnityEngine;
using Microsoft.AspNetCore.Builder;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using Xunit;

// The buttons, pressed on the scene that the example builds. One class: the engine stand-in's state is static.
public class SaveLoadAllTests {
	GameObject host;
	SaveLoadAll saveLoadAll;

	public SaveLoadAllTests() {
		Application.persistentDataPath = Directory.CreateTempSubdirectory().FullName;
		// Global is static, so a name such as Device2 or Saved left by an earlier test would carry
		// over.
		Global.workSystemName = "Device1";
		Restart();
	}

	// ends the scene that is there and starts a new one
	void Restart() {
		Application.LoadLevel(0);
		// LoadLevel only queues the roots for Destroy; this Frame removes them, so Camera.main and
		// Find cannot hit the old camera or Area TD.
		FrameLoop.Frame();
		host = Scene.Build();
		saveLoadAll = host.GetComponent<SaveLoadAll>();
		Scene.Run();
	}

	void Press(string message, object value = null) {
		host.SendMessage(message, value);
		Scene.Run();
	}

	GameObject Add(GameObject parent, string name, float x) {
		GameObject g = new GameObject(name);
		g.transform.parent = parent.transform;
		g.transform.position = new Vector3(x, 1, 2);
		return g;
	}

	// G1: B1 (Part-B1, Part-G1, an unknown part) hinged with a motor to B2 (Part-MotorRotor); G2: B3 (Part-Roda1), hinged to nothing
	void Device() {
		GameObject g1 = Add(saveLoadAll.all, "G1", 1);
		GameObject b1 = Add(g1, "B1", 2);
		GameObject b2 = Add(g1, "B2", 3);
		Add(b1, "Part-B1", 4).transform.rotation = new Quaternion { y = 0.6f, w = 0.8f };
		Add(b1, "Part-G1", 5);
		Add(b1, "Part-X", 6);
		Add(b2, "Part-MotorRotor", 7);
		// The chain returns Part-Roda1, so the hinge goes on its parent B3 and stays without a
		// connected body.
		Add(Add(Add(saveLoadAll.all, "G2", 8), "B3", 9), "Part-Roda1", 10).transform.parent.gameObject.AddComponent<HingeJoint>();
		HingeJoint hj = b1.AddComponent<HingeJoint>();
		hj.axis = new Vector3(0, 1, 0);
		hj.anchor = new Vector3(0.5f, 0, 0);
		hj.useMotor = true;
		hj.motor = new JointMotor { targetVelocity = 90, force = 5 };
		hj.connectedBody = b2.AddComponent<Rigidbody>();
		Press("GKsaveToWORK");
	}

	[Fact]
	public void StartShowsNameRebuildsWorkAndZooms() {
		Device();
		PlayerPrefs.SetString("MyName", "Ann");
		// Restart keeps persistentDataPath, so the new scene's Start finds WORK and MyName.
		Restart();
		Assert.Equal("Ann", saveLoadAll.myNameInput.text);
		Assert.Equal(2, saveLoadAll.all.transform.childCount);
		// By ZoomAllButton's formula, parts at x 4, 5, 6, 7 and 10 with z 2 give centre x 6.4 and
		// spread 3.6, so z is -18.8; any spread above 2/3 passes.
		Assert.True(Camera.main.transform.position.z < -10);
	}

	[Fact]
	public void NameFieldStoresName() {
		saveLoadAll.myNameInput.text = "Bob";
		// The first change is picked up only by running frames; the second is stored by the
		// message itself, with no frame run.
		Scene.Run();
		Assert.Equal("Bob", PlayerPrefs.GetString("MyName"));
		saveLoadAll.myNameInput.text = "Cy";
		host.SendMessage("MyNameInputChanged");
		Assert.Equal("Cy", PlayerPrefs.GetString("MyName"));
	}

	[Fact]
	public void Save3DtoWorkSavesDeviceAndSnapshot() {
		Device();
		// Deleting WORK first means the Contains check proves this press wrote it.
		PlayerPrefs.DeleteKey("WORK");
		Global.lastDeviceTab = new GameObject("tab");
		Global.lastDeviceTab.AddComponent<UITexture>();
		Press("OnButtonSave3DtoWork");
		Assert.Contains("Part-MotorRotor", PlayerPrefs.GetString("WORK"));
		Assert.Equal(PlayerPrefs.GetString("WORK"), PlayerPrefs.GetString("Device1"));
		byte[] png = File.ReadAllBytes(Path.Combine(Application.persistentDataPath, "textureDevice1.png"));
		// 0x89 is the first byte of the PNG signature.
		Assert.Equal(0x89, png[0]);
		Assert.Equal(300, Global.lastDeviceTab.GetComponent<UITexture>().mainTexture.width);
		Assert.True(saveLoadAll.ngui.activeSelf);
	}

	[Fact]
	public void SaveAndMakeNewTabStoresANewDevice() {
		Device();
		// Device1 is taken, so the first free key is Device2.
		PlayerPrefs.SetString("Device1", "used");
		Press("SaveAndMakeNewTab");
		Assert.Equal("Device2", Global.workSystemName);
		Assert.Equal(PlayerPrefs.GetString("WORK"), PlayerPrefs.GetString("Device2"));
		Assert.NotNull(Global.lastDeviceTab.GetComponentInChildren<UITexture>());
	}

	[Fact]
	public void SaveAndGotoTutorialSavesAndEndsTheScene() {
		Device();
		PlayerPrefs.DeleteKey("WORK");
		Press("SaveAndGotoTutorial");
		Assert.Contains("Part-Roda1", PlayerPrefs.GetString("WORK"));
		// Uses the implicit bool: the host counts as false once the queued Destroy has run during
		// Press.
		Assert.False(host);
	}

	[Fact]
	public void RoundTripKeepsGroupsBodiesPartsAndHinges() {
		Device();
		// Index 0 is the partG45 model itself, so [1] is the child Scene.Build put under it.
		saveLoadAll.partG45.GetComponentsInChildren<Transform>()[1].gameObject.tag = "gear";
		Press("LoadSystemFromWORK");
		GameObject b1 = GameObject.Find("/Area TD/All/G1/B1");
		Assert.Equal(2, b1.transform.position.x);
		Assert.Equal(0.6f, GameObject.Find("/Area TD/All/G1/B1/Part-B1").transform.rotation.y);
		Assert.Equal("gear", GameObject.Find("/Area TD/All/G1/B1/Part-G1").tag);
		Assert.Equal(6, GameObject.Find("/Area TD/All/G1/B1/Part-X").transform.position.x);
		HingeJoint hj = b1.GetComponent<HingeJoint>();
		Assert.Equal(1, hj.axis.y);
		Assert.Equal(0.5f, hj.anchor.x);
		Assert.True(hj.useMotor);
		Assert.Equal(90, hj.motor.targetVelocity);
		Assert.Same(GameObject.Find("/Area TD/All/G1/B2").rigidbody, hj.connectedBody);
		Assert.Null(GameObject.Find("/Area TD/All/G2/B3").GetComponent<HingeJoint>().connectedBody);
	}

	[Fact]
	public void EmptyWorkLeavesTheAreaEmpty() {
		Device();
		PlayerPrefs.SetString("WORK", "EMPTY");
		Restart();
		Assert.Equal(0, saveLoadAll.all.transform.childCount);
		// ZoomAllButton returns early with no parts, so the new camera keeps its zero position.
		Assert.Equal(0, Camera.main.transform.position.z);
	}

	[Fact]
	public void LoadSystemRebuildsTheDevice() {
		Device();
		PlayerPrefs.SetString("Saved", PlayerPrefs.GetString("WORK"));
		PlayerPrefs.SetString("WORK", "EMPTY");
		Restart();
		Press("LoadSystem", "Saved");
		Assert.Equal("Saved", Global.workSystemName);
		Assert.Equal(PlayerPrefs.GetString("Saved"), PlayerPrefs.GetString("WORK"));
		Assert.Equal(2, saveLoadAll.all.transform.childCount);
		// Three bodies, B1, B2 and B3, so UndoSaveOnlyMove stored three positions.
		Assert.Equal(3, host.GetComponent<ObjectHandling>().undoPos.Count);
		Assert.True(Camera.main.transform.position.z < -10);
	}

	[Fact]
	public void LoadSystemFromWorkRebuildsAndHidesPleaseWait() {
		Device();
		Press("LoadSystemFromWORK");
		Assert.Equal(2, saveLoadAll.all.transform.childCount);
		Assert.Equal(1, GameObject.Find("/Area TD/All/G2").transform.childCount);
		Assert.False(saveLoadAll.pleaseWaitScreen.activeSelf);
	}

	[Fact]
	public void DelSystemDeletesTheDevice() {
		PlayerPrefs.SetString("Old", "x");
		Press("DelSystem", "Old");
		Assert.False(PlayerPrefs.HasKey("Old"));
	}

	[Fact]
	public void ShareStoresValidatesAndListsTheDevice() {
		// Port 0 lets the system choose; the default proxy then sends the WWW's requests for the
		// gallery host here.
		WebApplication gallery = Gallery.Start("http://127.0.0.1:0");
		HttpClient.DefaultProxy = new WebProxy(gallery.Urls.First());
		Device();
		saveLoadAll.myNameInput.text = "Dee";
		Press("UploadToServer");
		gallery.StopAsync().Wait();
		// records is static, so the newest record is this test's, and its id is records.Count.
		Gallery.Record record = Gallery.records.Last();
		Assert.Equal("Dee", record.fields["By"]);
		Assert.Equal(PlayerPrefs.GetString("WORK"), record.fields["Data"]);
		Assert.True(record.image);
		Assert.True(record.shared);
		Assert.Equal(Gallery.records.Count + " Dee", host.GetComponent<ListGridWeb>().grid.GetComponentsInChildren<Transform>()[1].name);
	}

	[Fact]
	public void ShareWithNoServerGivesUpAfterFiveTries() {
		TcpListener free = new TcpListener(IPAddress.Loopback, 0);
		free.Start();
		// Binding port 0 and stopping at once yields a port with no listener, so every request
		// fails to connect.
		HttpClient.DefaultProxy = new WebProxy("http://" + free.LocalEndpoint);
		free.Stop();
		GameObject grid = host.GetComponent<ListGridWeb>().grid;
		new GameObject("1 Old").transform.parent = grid.transform;
		StringWriter log = new StringWriter();
		Console.SetOut(log);
		Press("UploadToServer");
		Assert.Equal(5, log.ToString().Split("addRec\n").Length - 1);
		// The grid is not rebuilt, so the entry added beforehand stays first.
		Assert.Equal("1 Old", grid.GetComponentsInChildren<Transform>()[1].name);
	}
}
