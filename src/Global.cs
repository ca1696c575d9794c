/*
 * Static state: the current device's PlayerPrefs key, its saved data and its tab.
 */
using UnityEngine;

public class Global {
	public static string workSystemData;
	public static string workSystemName = "Device1";
	public static GameObject lastDeviceTab;
}
