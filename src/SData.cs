/*
 * The device as XmlSerializer stores it: groups hold bodies, and bodies hold parts and hinges,
 * while groups, bodies and parts each carry a name, position and rotation. A hinge names its
 * connected body by string, not by reference.
 */
using UnityEngine;

// the device in the 3D area, as GKsaveToWORK fills it
public class SData {
	public struct GroupStruct {
		public string name;
		public Vector3 pos;
		public Quaternion rot;
		public BodyStruct[] sBody;
	}

	public struct BodyStruct {
		public string name;
		public Vector3 pos;
		public Quaternion rot;
		public PartStruct[] sPart;
		public HingeJint[] sHjoint;
	}

	public struct PartStruct {
		public string name;
		public Vector3 pos;
		public Quaternion rot;
	}

	public struct HingeJint {
		public Vector3 Haxis;
		public Vector3 Hanchor;
		public string HconnectedBody;
		public bool useMotor;
		public JointMotor motor;
	}

	public GroupStruct[] sGroup;
}
