/*
 * Fetches the current Android activity through Unity's UnityPlayer class for calls into Java.
 */
using UnityEngine;

public class TSAndroidPlugin {
	public static AndroidJavaObject GetCurrentActivity()
	{
		AndroidJavaClass player = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		return player.GetStatic<AndroidJavaObject>("currentActivity");
	}
}
