/*
 * Saves and restores a three-level scene hierarchy (groups under `all`, bodies under groups, parts
 * under bodies) plus each body's hinge joints, and shares the result online. Saving walks the
 * hierarchy into `SaveLoadUtils.sData` and calls `SaveLoadUtils.SaveData`; named systems are
 * copies of the `WORK` preference stored under their own key. Loading clears the area, waits a
 * frame, rebuilds bodies and parts from prefabs, and then wires hinges to bodies looked up by
 * scene path. Sharing runs three web requests in order (create record, upload snapshot, validate),
 * chained through the `internetStatus` string, with up to five attempts.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Text;
using System.Collections.Generic;

/// <summary>
/// Pairs a freshly added hinge with the scene path of the body it must connect to, so the link can
/// be resolved only after every body of the group exists.
/// </summary>
public class GOwithString {
	public HingeJoint Hinge;
	public string connectedBodyName;
}

public class SaveLoadAll : MonoBehaviour {
	
	public enum GameStatus
	{
		onPause,
		onPlay,
		New,
		Down,
		My,
		Hide,
		TouchToContinue,
		Share1,
		Share1moved,
		Share2,
		Share3,
		Share4,
		Share5,
		Share6,
		SaveIt,
		Load1,
		Load2
	}

	public GameObject all;
	public GameObject grd;
	public GameObject ngui;
	public GameObject pro;
	/// <summary>
	/// Prefabs searched by `NewPartFrom` when loading; each saved part name is mapped to one of
	/// these in `GKloadFromWork`.
	/// </summary>
	public GameObject partB1;
	public GameObject partB2;
	public GameObject partB3;
	public GameObject partB4;
	public GameObject partB5;
	public GameObject partB10;
	public GameObject partAN3;
	public GameObject partAN4;
	public GameObject partAN5;
	public GameObject partAN8;
	public GameObject partAN10;
	public GameObject partAO3;
	public GameObject partAO4;
	public GameObject partAO5;
	public GameObject partAO8;
	public GameObject partG30;
	public GameObject partG45;
	public GameObject partMotor1L;
	public GameObject partM1Rotor;
	public GameObject partR1pref;
	public GameObject partPIN0;
	public GameObject partPIN5;
	
	
	public UIInput myNameInput;
	private string tempMyName;

	public GameStatus gameStatus;
	public bool editMode;

	private GameObject hitobj;
	private GameObject turnTool;
	private GameObject explosion;
	private GameObject[] objectsToJoint;

	private Vector3 hitObjStartPos;
	private Vector3 posToInsert;
	private Quaternion rotToInsert;
	private Vector3 cameraStartPosition;
	private Vector3[] memPos;
	private Vector2 mouseStartPos=new Vector2();
	private Vector2 mousePos= new Vector2();
	
	private bool mouseOnIt;
	private bool mouseTurn;
	private bool magnetFound;
	private bool reqToPlay;
	private bool reqToPause;
	private bool panEnabled;
	private bool selBodyHasLinks;
	private bool goal=false;
	private bool finalGoal=false;
	private bool dragLogic=false;
	private bool guiFlag=false;
	private bool buttonsPress=false;

	/// <summary>
	/// Record id returned by the server in `addRec`; only a positive value counts as success, and
	/// it is then used to name the image and to validate the record.
	/// </summary>
	private int insertRecId;
	public int displayLinkButtons=0;
	
	private string platform;

	private string selBodyType;
	/// <summary>
	/// Progress marker for sharing: set to "ready", then to "addRec ok", "UploadPNG ok" and
	/// "validRec ok" as each step succeeds, or to "NO INTERNET" on a request error in `addRec`.
	/// </summary>
	private string internetStatus="start";


	private RaycastHit hit;
	private Ray ray;

	public Vector3[] memRot;
	private Color color;
	public GameObject pleaseWaitScreen;

	/// <summary>
	/// Set by `addRec` to "image" + record id + ".jpg", so it is only meaningful after a successful
	/// `addRec`.
	/// </summary>
	string imageFilename;
	Texture2D snapshotTexture;

	// Use this for initialization
	IEnumerator Start () {
		
		// Restores the author name and caches it, so `Update` sees no change until the user edits
		// the field.
		myNameInput.text = PlayerPrefs.GetString("MyName");
		tempMyName=myNameInput.text;

			// The work copy is rebuilt first so that `ZoomAllButton`, sent to the components on
			// this object, frames the loaded objects.
			yield return StartCoroutine(GKloadFromWork());
			
		SendMessage("ZoomAllButton");

	}
	
	
	
	void Update() {
		// Polls every frame and writes the preference only when the text differs from the cached
		// value.
		if(tempMyName!=myNameInput.text){
			tempMyName=myNameInput.text;
			PlayerPrefs.SetString("MyName", myNameInput.text);
		}
		
	 }
    
  
	
	
	public void OnButtonSave3DtoWork() {
		StartCoroutine(Save3DtoWork());
	}
	
	
	/// <summary>
	/// Saves the work copy, stores it under the current system's name, and captures a thumbnail
	/// with the grid and UI objects hidden, so only the 3D scene is in the picture; the thumbnail
	/// is written to disk and shown on the last device tab if it has a `UITexture`.
	/// </summary>
	IEnumerator Save3DtoWork() {
		GKsaveToWORK();
		
		Global.workSystemData=PlayerPrefs.GetString("WORK");
		PlayerPrefs.SetString(Global.workSystemName,Global.workSystemData);
		
		grd.SetActive(false);
		ngui.SetActive(false);
		pro.SetActive(false);
		
		// The objects must stay inactive until the snapshot coroutine finishes, because it reads
		// the screen at the end of the frame.
		yield return StartCoroutine(TakeSnapshot());

		Utils.SaveTexture(snapshotTexture, "texture"+Global.workSystemName);
		
		grd.SetActive(true);
		ngui.SetActive(true);
		pro.SetActive(true);
		
		if(Global.lastDeviceTab){
			UITexture uitex=Global.lastDeviceTab.GetComponentInChildren<UITexture>();
			if(uitex){
				uitex.mainTexture=snapshotTexture;
			}
		}
	}
	
	
	public void SaveAndMakeNewTab(){
		Debug.Log(">all.GetComponents<Transform>().Length>"+all.GetComponents<Transform>().Length);
		if(all.GetComponents<Transform>().Length>0){
			GKsaveToWORK();
			SendMessage("MakeNewTab");
		}
	}
	
	public void SaveAndGotoTutorial(){
		GKsaveToWORK();
		Application.LoadLevel(0);
	}

	/// <summary>
	/// Arrays are sized from each level's `childCount` and filled in child order, so one index per
	/// level (j, k, l, m) tracks the slot. Parts keep world position and rotation; joints keep
	/// axis, anchor, motor settings and only the name of the connected body, with "" when there is
	/// none.
	/// </summary>
	public void GKsaveToWORK(){
		
		SaveLoadUtils.sData.sGroup = new SData.GroupStruct[all.transform.childCount];
		
        int j = 0;
        foreach(Transform group in all.transform) {
            SaveLoadUtils.sData.sGroup[j].name = group.name;
            SaveLoadUtils.sData.sGroup[j].pos = group.transform.position;
            SaveLoadUtils.sData.sGroup[j].rot = group.transform.rotation;

            SaveLoadUtils.sData.sGroup[j].sBody = new SData.BodyStruct[group.transform.childCount];
            int k = 0;
            
			foreach(Transform body in group.transform) {
                SaveLoadUtils.sData.sGroup[j].sBody[k].name = body.name;
                SaveLoadUtils.sData.sGroup[j].sBody[k].pos = body.transform.position;
                SaveLoadUtils.sData.sGroup[j].sBody[k].rot = body.transform.rotation;

                SaveLoadUtils.sData.sGroup[j].sBody[k].sPart = new SData.PartStruct[body.transform.childCount];
                int l = 0;
                foreach(Transform part in body.transform) {
                    SaveLoadUtils.sData.sGroup[j].sBody[k].sPart[l].name = part.name;
                    SaveLoadUtils.sData.sGroup[j].sBody[k].sPart[l].pos = part.transform.position;
                    SaveLoadUtils.sData.sGroup[j].sBody[k].sPart[l].rot = part.transform.rotation;

                    l++;
                }

                HingeJoint[] hjl = body.gameObject.GetComponents<HingeJoint>();
                SaveLoadUtils.sData.sGroup[j].sBody[k].sHjoint = new SData.HingeJint[hjl.Length];
                int m = 0;
                foreach(HingeJoint hj in hjl) {
                    SaveLoadUtils.sData.sGroup[j].sBody[k].sHjoint[m].Haxis = hj.axis;
                    SaveLoadUtils.sData.sGroup[j].sBody[k].sHjoint[m].Hanchor = hj.anchor;
                    SaveLoadUtils.sData.sGroup[j].sBody[k].sHjoint[m].HconnectedBody = hj.connectedBody ? hj.connectedBody.name : "";
                    SaveLoadUtils.sData.sGroup[j].sBody[k].sHjoint[m].useMotor = hj.useMotor;
                    SaveLoadUtils.sData.sGroup[j].sBody[k].sHjoint[m].motor = hj.motor;
					Debug.Log("s:"+SaveLoadUtils.sData.sGroup[j].sBody[k].sHjoint[m].HconnectedBody);
					
                    m++;
                }
                k++;
            }
            j++;
        }

        SaveLoadUtils.SaveData();
		
	}
	
	void DestroyAllin3DArea(){
		// `Destroy` is deferred to the end of the frame, which is why `GKloadFromWork` yields once
		// after calling this.
		foreach(Transform group in all.transform)
			Destroy(group.gameObject);
	}
	
	
	IEnumerator LoadSystem(string name){
		Debug.Log("load:"+name);
		Global.workSystemData=PlayerPrefs.GetString(name);
		Global.workSystemName=name;
		
		PlayerPrefs.SetString("WORK",Global.workSystemData);
		
		yield return StartCoroutine(GKloadFromWork());
		SendMessage("UndoSaveOnlyMove");
		SendMessage("ZoomAllButton");
	}
	
	IEnumerator LoadSystemFromWORK(){
		yield return StartCoroutine(GKloadFromWork());
		SendMessage("UndoSaveOnlyMove");
		SendMessage("ZoomAllButton");
		pleaseWaitScreen.SetActive(false);
	}
	
	void DelSystem(string name){
		PlayerPrefs.DeleteKey(name);
	}
	
	/// <summary>
	/// Rebuilds the `all` hierarchy from the `WORK` preference; a value of "EMPTY" or an empty
	/// string leaves the area cleared. Every group, body and part is put on the "TD" layer.
	/// </summary>
	public IEnumerator GKloadFromWork(){
		
		
		this.DestroyAllin3DArea();
		yield return null;
		
		if (PlayerPrefs.GetString ("WORK") == "EMPTY" || PlayerPrefs.GetString ("WORK") == string.Empty) {
			Debug.Log ("EMPTY");
		} else {
		
			SaveLoadUtils.LoadData();
			foreach(SData.GroupStruct rGroup in SaveLoadUtils.sData.sGroup) {
			
				GameObject newGroup = new GameObject(rGroup.name);
	            newGroup.name = rGroup.name;
				newGroup.transform.parent = all.transform;
				newGroup.transform.position = rGroup.pos;
				newGroup.transform.rotation = rGroup.rot;
				Utils.changeLayer(newGroup, "TD");
				
				List<GOwithString> listOfGoWithString = new List<GOwithString>(); 
				foreach(SData.BodyStruct rBody in rGroup.sBody) {
					
					GameObject newBody = new GameObject(rBody.name);
		            newBody.name = rBody.name;
		            newBody.tag = "body";
					newBody.transform.parent = newGroup.transform;
					newBody.transform.position = rBody.pos;
		            newBody.transform.rotation = rBody.rot;
					Utils.changeLayer(newBody, "TD");
					
					
					CombineChildrenGK cc = newBody.AddComponent<CombineChildrenGK>();
					// Bodies are kinematic, so hinges hold them together without physics moving
					// them while editing.
					Rigidbody rb=  newBody.AddComponent<Rigidbody>();
					rb.isKinematic=true;

					foreach(SData.PartStruct rPart in rBody.sPart) {
						
						GameObject newPart;
						// Name-to-prefab lookup: "Part-G1" is built from the G45 prefab, and both
						// motor names come from the same motor prefab. An unknown name yields an
						// empty placeholder object. Part names are then reset to the saved name,
						// so a "Part-G1" keeps that name when saved again.
						if(rPart.name=="Part-B1")	{newPart=NewPartFrom(partB1, rPart.name);}
			            else if(rPart.name=="Part-B2")	{newPart=NewPartFrom(partB2, rPart.name);}
			            else if(rPart.name=="Part-B3")	{newPart=NewPartFrom(partB3, rPart.name);}
			            else if(rPart.name=="Part-B4")	{newPart=NewPartFrom(partB4, rPart.name);}
			            else if(rPart.name=="Part-B5")	{newPart=NewPartFrom(partB5, rPart.name);}
			            else if(rPart.name=="Part-B10")	{newPart=NewPartFrom(partB10, rPart.name);}
			            else if(rPart.name=="Part-AN3")	{newPart=NewPartFrom(partAN3, rPart.name);}
			            else if(rPart.name=="Part-AN4")	{newPart=NewPartFrom(partAN4, rPart.name);}
			            else if(rPart.name=="Part-AN5")	{newPart=NewPartFrom(partAN5, rPart.name);}
			            else if(rPart.name=="Part-AN8")	{newPart=NewPartFrom(partAN8, rPart.name);}
			            else if(rPart.name=="Part-AN10"){newPart=NewPartFrom(partAN10, rPart.name);}
			            else if(rPart.name=="Part-AO3")	{newPart=NewPartFrom(partAO3, rPart.name);}
			            else if(rPart.name=="Part-AO4")	{newPart=NewPartFrom(partAO4, rPart.name);}
			            else if(rPart.name=="Part-AO5")	{newPart=NewPartFrom(partAO5, rPart.name);}
			            else if(rPart.name=="Part-AO8")	{newPart=NewPartFrom(partAO8, rPart.name);}
			            else if(rPart.name=="Part-G1")	{newPart=NewPartFrom(partG45, "Part-G45");}
			            else if(rPart.name=="Part-G30")	{newPart=NewPartFrom(partG30, rPart.name);}
			            else if(rPart.name=="Part-G45")	{newPart=NewPartFrom(partG45, rPart.name);}
			            else if(rPart.name=="Part-MotorStator"){newPart=NewPartFrom(partMotor1L, rPart.name);}
			            else if(rPart.name=="Part-MotorRotor")	{newPart=NewPartFrom(partMotor1L, rPart.name);}
			            else if(rPart.name=="Part-Roda1")	{newPart=NewPartFrom(partR1pref, rPart.name);}
			            else if(rPart.name=="Part-PIN0")	{newPart=NewPartFrom(partPIN0, rPart.name);}
			            else if(rPart.name=="Part-PIN5")	{newPart=NewPartFrom(partPIN5, rPart.name);}
                        else{newPart=new GameObject("part type ["+rPart.name+"] not found");}
						if(newPart.name!="iii"){
							Utils.changeLayer(newPart, "TD");
							newPart.name = rPart.name;
							newPart.transform.parent = newBody.transform;
							newPart.transform.position = rPart.pos;
							newPart.transform.rotation = rPart.rot;
						}
						else {
							Debug.Log ("!!! part type ["+rPart.name+"] not found !!!");
						}
					}
					
					foreach(SData.HingeJint rHjoint in rBody.sHjoint) {
						
						HingeJoint newHJ=newBody.AddComponent<HingeJoint> ();
						newHJ.axis=rHjoint.Haxis;
						newHJ.anchor=rHjoint.Hanchor;
						newHJ.useMotor=rHjoint.useMotor;
						newHJ.motor=rHjoint.motor;
						
						GOwithString goWithString= new GOwithString();
						goWithString.Hinge=newHJ;
						
						// Connections are looked up only inside the same group, through a fixed
						// path that assumes `all` sits at "/Area TD/All". For example, group "G"
						// and body "Body1" give "/Area TD/All/G/Body1".
						goWithString.connectedBodyName="/Area TD/All/"+newGroup.name+"/"+rHjoint.HconnectedBody;
						
						listOfGoWithString.Add(goWithString);
					}

                }
				
				// Runs after all bodies of the group are created; a hinge whose body is not found
				// stays without a connected body.
				foreach(GOwithString gws in listOfGoWithString){
					string nameToFind=gws.connectedBodyName;
					GameObject conBody=GameObject.Find(nameToFind);
				
					if(conBody!=null){
						HingeJoint hj=gws.Hinge;
						hj.connectedBody=conBody.rigidbody;
					}
				}
            }
		}
		yield return new WaitForFixedUpdate();
		
	}
	
	/// <summary>
	/// Instantiates the whole prefab at the origin, collects its transforms (root included),
	/// schedules the copy for destruction, and returns the first object whose name matches exactly,
	/// or null.
	/// </summary>
	GameObject NewPartFrom(GameObject group, string name){
		Debug.Log(">>"+name);
		GameObject testObj=Instantiate(group, Vector3.zero, Quaternion.identity) as GameObject;
		Transform[] listChilds=testObj.GetComponentsInChildren<Transform>();
		Destroy(testObj);
		foreach(Transform child in listChilds){
			if(child.name==name)
				return child.gameObject;
		}
		return null;
	}
	
		
	public void UploadToServer(){
		StartCoroutine(shareIt());
		 
	 }
	
	
	/// <summary>
	/// Ends any running edit command, saves, and builds the record fields: the device's unique id
	/// as the name, the local time as text, the author from the input field, a fixed "Description",
	/// the device type and model, and the `WORK` data. The status is reset to "ready" only once,
	/// before the loop.
	/// </summary>
	IEnumerator shareIt() {
		ObjectHandling oh=this.gameObject.GetComponent<ObjectHandling>();
		oh.FinishCommand();
				
		GKsaveToWORK();
		
		string tempName=SystemInfo.deviceUniqueIdentifier;
        string tempDateTime = DateTime.Now.ToString();
		
		PlayerPrefs.SetString("MyName",myNameInput.text);
		string tempBy= PlayerPrefs.GetString("MyName");
		
		string tempDesc = "Description";
        string tempSysInfo = SystemInfo.deviceType+" "+SystemInfo.deviceModel;
		string data = PlayerPrefs.GetString("WORK");
		
		internetStatus="ready";
		
		// Each attempt starts again at `addRec`, so an attempt that follows a partial success
		// posts another record. The loop ends after five attempts or once validation succeeds. It
		// still waits two seconds after the successful attempt.
		for(int j=0;j<5 && internetStatus!="validRec ok";j++){
			Debug.Log("addRec");
			yield return StartCoroutine(addRec(tempName, tempDateTime, tempBy, tempDesc, tempSysInfo, "_im_", data));
			if(internetStatus=="addRec ok"){
				Debug.Log("UploadPNG");
				yield return StartCoroutine(UploadPNG(imageFilename));
				if(internetStatus=="UploadPNG ok"){
					Debug.Log("UploadPNG ok");
					yield return StartCoroutine(validRec(insertRecId));
					if(internetStatus=="validRec ok"){
						Debug.Log("validRec ok");
					}
				}
			}
			yield return new WaitForSeconds(2);
		}

		// atualizar a lista
		ListGridWeb lgw=this.gameObject.GetComponent<ListGridWeb>();
		// Refreshes the gallery list whether or not the upload succeeded.
		StartCoroutine(lgw.buildListFromPHP());
		
    }
	
	
	
	/// <summary>
	/// Posts the record with the image field set to the fixed text "_im_" and "Stars" to "0". The
	/// response body is parsed as the new record id, and only an id above zero advances the status.
	/// </summary>
	IEnumerator addRec (string sName, string sDateTime, string sBy, string sDesc, string sSysInfo, string sImage, string sData) {
        WWWForm form = new WWWForm();
		platform=Application.platform.ToString();
		
        form.AddField("action", "addRecData");
		
		form.AddField("Name", sName);
		form.AddField("DateTime", sDateTime);
		form.AddField("By", sBy);
        form.AddField("Desc", sDesc);
        form.AddField("SystemInfo", sSysInfo);
		form.AddField("Data", sData);
		form.AddField("Image", sImage);
		form.AddField("Platform", platform);
		form.AddField("Stars", "0");
		
        WWW w = new WWW("http://gallery.example/sharePHP/addRecData.php", form);
        yield return w;
        if (w.error != null) {
            internetStatus = "NO INTERNET";
        } else {
			Debug.Log(">>"+w.text);
			insertRecId=int.Parse(w.text);
			if(insertRecId>0){
				imageFilename="image"+insertRecId+".jpg";
				
				internetStatus="addRec ok";
			}
        }
	}
	
	
	/// <summary>
	/// Asks the server to validate the record id; only a response of exactly "ok" marks success,
	/// and errors are just logged.
	/// </summary>
	IEnumerator validRec (int id) {
		gameStatus=GameStatus.Share6;
		WWW hs_get = new WWW("http://gallery.example/sharePHP/validateID.php?id="+id);
		
		gameStatus=GameStatus.Share6;
		yield return hs_get;
		
		if (hs_get.error != null) {
            Debug.Log("There was an error: " + hs_get.error);
        } else {
				
			Debug.Log("Finished Uploading Screenshot rec="+hs_get.text);
			if(hs_get.text=="ok"){
				internetStatus="validRec ok";
				Debug.Log (">hs_get.text==ok>");
				
			}
        }
		
	}

	IEnumerator TakeSnapshot(){
        // Reading the screen is only valid once the frame has finished rendering, so the capture
        // waits for the end of the frame.
        yield return new WaitForEndOfFrame();
        int width = Screen.width;
        int height = Screen.height;
        Texture2D tex = new Texture2D(width, height, TextureFormat.RGB24, false);
		Debug.Log(">ReadPixels>");
        tex.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        tex.Apply();
		
		snapshotTexture = new Texture2D(5,5,TextureFormat.RGB24, false);
		
		// The full-screen capture is shrunk to 300×200 and then destroyed; only the small copy is
		// kept.
		snapshotTexture= ScaleTexture(tex,300,200);
		
		Destroy (tex);
    }
	
	/// <summary>
	/// Calls `Save3DtoWork` again, so the uploaded picture is a fresh snapshot taken with the UI
	/// hidden, and the local save and tab thumbnail are refreshed too. The bytes are PNG even
	/// though the file name ends in ".jpg".
	/// </summary>
	IEnumerator UploadPNG(string fileName) {
		
		gameStatus=GameStatus.Hide;
		snapshotTexture = new Texture2D(5,5,TextureFormat.RGB24, false);
		Debug.Log (">>TakeSnapshot");
		yield return StartCoroutine(Save3DtoWork());
		Debug.Log (">111>var bytes = snapshotTexture.EncodeToPNG ();");
        var bytes = snapshotTexture.EncodeToPNG ();
		
		gameStatus=GameStatus.Share5;
		
        WWWForm form = new WWWForm();
		form.AddField("action", "Upload Image");
        form.AddBinaryData("fileUpload", bytes, fileName, "image/png");
		
		gameStatus=GameStatus.Share5;
		string screenShotURL = "http://gallery.example/sharePHP/screenshot.php";
		
		WWW w = new WWW(screenShotURL, form);
        yield return w;
		
		if (w.error != null) {
            Debug.Log(w.error);
        } else {
			internetStatus="UploadPNG ok";
		}
    }
	
	
	/// <summary>
	/// Samples the source bilinearly in normalized coordinates. `incX` reduces to 1/`targetWidth`,
	/// so for 300×200, pixel index 301 maps to u = 1/300 and v = 1/200 (integer division gives row
	/// 1). The result is created with mipmaps.
	/// </summary>
	Texture2D ScaleTexture(Texture2D source,int targetWidth,int targetHeight) {
		Texture2D result=new Texture2D(targetWidth,targetHeight,source.format,true);
		Color[] rpixels=result.GetPixels(0);
		float incX=(1.0f / source.width)* ((float)source.width / targetWidth);
		float incY=(1.0f / source.height)* ((float)source.height / targetHeight);
		for(int px=0; px<rpixels.Length; px++) {
			rpixels[px] = source.GetPixelBilinear(incX*((float)px%targetWidth),
				incY*Mathf.Floor(px/targetWidth));
		}
		result.SetPixels(rpixels,0);
		result.Apply();
		return result;
	}
	
	
	/// <summary>
	/// Writes the name straight to preferences; `Update` also catches the same change on its next
	/// frame.
	/// </summary>
	public void MyNameInputChanged(){
		string inputString=myNameInput.text;
		Debug.Log(">inputString>"+inputString);
		PlayerPrefs.SetString("MyName", inputString);
	}
}
