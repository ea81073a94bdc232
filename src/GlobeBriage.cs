/*
 * Keeps the loader's shared state in a single lazily created instance and fetches a URL as a
 * coroutine, handing the finished WWW to a callback.
 */
using System;
using System.Collections;
using UnityEngine;

public class GlobeBriage {

	static GlobeBriage inst;
	public static GlobeBriage GetInst()
	{
		if(inst == null)
		{
			inst = new GlobeBriage();
		}
		return inst;
	}

	public bool useDll;
	public string PlatformIndex;
	public string configUrl;
	public string platformStr;
	public string resTxtContent;
	public bool needChangeRemoteVer;
	public string[] clientVersion_update;
	public AssetBundle ab;
	public Font userFont;
	public LoadingWindowData loadingData;

	public IEnumerator WWWLoad(string url, Action<WWW,bool> callBack)
	{
		WWW www = new WWW(url);
		yield return www;
		// The flag is true when the load failed, not when it succeeded.
		callBack(www, !string.IsNullOrEmpty(www.error));
	}
}
