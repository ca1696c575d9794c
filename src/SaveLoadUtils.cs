/*
 * Keeps the device in the static sData and turns it into XML under the PlayerPrefs key WORK, or
 * back; LoadData replaces sData with a new object.
 */
using UnityEngine;
using System.IO;
using System.Xml.Serialization;

public class SaveLoadUtils {
	public static SData sData = new SData();
	static XmlSerializer serializer = new XmlSerializer(typeof(SData));

	public static void SaveData() {
		StringWriter writer = new StringWriter();
		serializer.Serialize(writer, sData);
		PlayerPrefs.SetString("WORK", writer.ToString());
	}

	public static void LoadData() {
		sData = (SData)serializer.Deserialize(new StringReader(PlayerPrefs.GetString("WORK")));
	}
}
