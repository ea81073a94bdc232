/*
 * Boots the client: it reads local config files from streaming assets, asks the config server for
 * the channel number and the latest code package version, and picks a package source (the bundled
 * copy, a cached copy under persistent data, or a remote download). The chosen bundle's assembly
 * is then loaded and its Main type is attached as a component. Every request runs as a coroutine
 * through Load, so callbacks can finish in any order. resconfigOver and remoteOver gate the
 * version check, while HasGetChannelId, bundle and allTseLoadOver together gate LoadCode, which
 * each of the three late callbacks attempts.
 */
using System;
using System.Text;
using System.IO;
using System.Collections;
using UnityEngine;


public class GameLoader : MonoBehaviour {

	public GameObject rootUICamera;
	private string[] clientVersion_pre;

	private string tagInEditor = string.Empty;

	private bool resconfigOver;
	private bool remoteOver;

	private string configUrl = string.Empty;
	private string platformStr = string.Empty;
	private string localUrl = string.Empty;
	private string verInFile = string.Empty;
	private string saveVer = string.Empty;
	private string remoteVer = string.Empty;
	private string downDllBaseUrl = string.Empty;

	private string cachepath;
	private string cacheUrl;
	private string dllCachePath = string.Empty;
	private string dllCacheUrl = string.Empty;

	private GameObject logo;
	/// <summary>
	/// The setter pushes text to the label at once when the tips window exists; otherwise the
	/// stored value is replayed by CreateGameTips.
	/// </summary>
	public string CurrShowTips
	{
		get{ return currShowTips;}
		set{
			currShowTips = value;
			ChangeTips(currShowTips);
		}
	}
	private string currShowTips = string.Empty;
	/// <summary>
	/// Sent as-is by GetPlatformIndex, so the request carries whatever value Start has stored by
	/// the time the config callback runs.
	/// </summary>
	private string channelId = "-1";
	private GameObject tips;
	private LoadingWindowData tipsMono;
	private Font userFont;

	private string dllName = ".dp";
	/// <summary>
	/// Loading starts here rather than in Start, so every request is already issued before the
	/// channel id is read.
	/// </summary>
	void Awake () {
		GlobeBriage.GetInst ().useDll = true;
		StartDll();
	}

	private void StartDll()
	{
		dllName = "a_jqft.dp";
		localUrl = Application.streamingAssetsPath;
		cacheUrl = string.Format ("file:///{0}{1}", Application.persistentDataPath,"/vercache");
		cachepath =  Path.Combine(Application.persistentDataPath,"vercache");
		dllCachePath = string.Format ("{0}/{1}", cachepath, dllName);
		dllCacheUrl = string.Format ("{0}/{1}", cacheUrl, dllName);
		GetLocalConfig();
		GetResConfig();
		StartCoroutine(showTip());
		LoadAllTse();
	}

	void Start()
	{
		channelId = TSAndroidPlugin.GetCurrentActivity().Call<string>("getChannelId");
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
	}

	private void GetPlatformIndex()
	{
		string url = string.Format("{0}gameres/channelnum.jsp?ids={1}",configUrl,channelId);
		Load(url, GetPlatformIndexCallBack);
	}

	/// <summary>
	/// Set when the channel request fails before the tips window exists; CreateGameTips then
	/// attaches the retry handler.
	/// </summary>
	private bool getPfError;

	/// <summary>
	/// On a request error a tap on the background retries. On success the body must parse to a
	/// nonzero int: "12" is accepted, while "", "abc" or "0" show the error tip with no retry
	/// handler. The raw text, not the parsed number, is stored as PlatformIndex.
	/// </summary>
	private void GetPlatformIndexCallBack(WWW www,bool isError)
	{
		if(isError)
		{
			CurrShowTips = "渠道號配置錯誤\n請聯繫客服";
			if(tipsMono == null)
			{
				Debug.LogError("tipsMono: null");
				if(tips != null)
				{
					tipsMono = tips.GetComponent<LoadingWindowData>();
				}
			}
			if(tipsMono != null && tipsMono.GameBg != null)
			{
				Debug.LogError ("注册重获取渠道号！");
				UIEventListener.Get(tipsMono.GameBg).onClick += OnReGetPfId;
			}else
			{
				getPfError = true;
			}
		}
		else
		{
			int id = 0;
			if(string.IsNullOrEmpty(www.text))
			{
				CurrShowTips = "渠道號配置錯誤\n請聯繫客服";
				return;
			}
			int.TryParse(www.text,out id);
			if(id == 0)
			{
				CurrShowTips = "渠道號配置錯誤\n請聯繫客服";
				return;
			}
			GlobeBriage.GetInst().PlatformIndex = www.text;
			HasGetChannelId = true;
			// LoadCode still waits for allTseLoadOver, so this call is only one of the possible
			// triggers.
			if(bundle != null)
			{
				LoadCode();
			}
		}
	}

	/// <summary>
	/// The handler removes itself before retrying, so repeated failures don't stack duplicate
	/// handlers on the background.
	/// </summary>
	private void OnReGetPfId(GameObject go)
	{
		if(tipsMono != null)
		{
			UIEventListener.Get(tipsMono.GameBg).onClick -= OnReGetPfId;
		}
		GetPlatformIndex();
	}
	
	private void GetLocalConfig()
	{
		CurrShowTips = "開始載入Config.txt";
		string url = string.Format("{0}/config.txt",localUrl);
		Load(url,InitConfigCallBack);
	}

	private void GetResConfig()
	{
		string url = string.Format("{0}/Resconfig.txt",localUrl);
		Load(url,GetResConfigCallBack);
	}

	private void GetRemoteDllInfo()
	{
		CurrShowTips = "獲取最新版本資訊";
		string content;
		// Any platform string other than "android", including an empty one, uses the "_A" keys.
		if(GlobeBriage.GetInst().platformStr.Equals("android"))
		{
			content = "version_dll|dll_url";
		}else
		{
			content = "version_dll_A|dll_url_A";
		}
		// Escaped because the keys are joined with '|' inside a query string.
		content = WWW.EscapeURL(content);
		string url = string.Format("{0}gameres/updateinfo.jsp?ids={1}",configUrl,content);
		Load(url, GetRemoteDllInfoCallBack);
	}

	#region CallBack
	private 	bool HasGetChannelId = false;
	private void InitConfigCallBack(WWW www,bool isError)
	{
		if(isError)
		{
			CurrShowTips = "設定檔載入出錯！";
			return;
		}
		string str = www.text;
		www.Dispose();
		string[] s = str.Replace("\r",string.Empty).Replace("\n",string.Empty).Split (';');
		configUrl = s[0];
		configUrl = string.Format("http://{0}/",configUrl);				
		if(s.Length == 2)
		{
			platformStr = s[1];
		}
		GlobeBriage.GetInst().configUrl = configUrl;
		GlobeBriage.GetInst().platformStr = platformStr;
		GetRemoteDllInfo();
		GetPlatformIndex();
	}

	/// <summary>
	/// The first line must be a version with at least three dot-separated parts; otherwise
	/// resconfigOver stays false and the version check never runs. The cache is cleared when no
	/// previous bundled version is stored or when it differs.
	/// </summary>
	private void GetResConfigCallBack(WWW www,bool isError)
	{
		if(isError)
		{
			CurrShowTips = "設定檔載入出錯！";
			return;
		}
		string[] configString = www.text.Split ('\n');
		verInFile = configString [0];
		var versionstring = verInFile.Split('.');
		if(versionstring.Length < 3){
			return;
		}
		clientVersion_pre = versionstring;
		if(PlayerPrefs.HasKey("lastVerInFile")) 
		{
			string lastver = PlayerPrefs.GetString("lastVerInFile");
			bool needDeleteCache = !lastver.Equals(verInFile);
			if(needDeleteCache)
			{
				DeleteCache();
			}
		}else
		{
			//本地没有版本号存储,此时打开游戏遇到的情况有两种：
			//a:为第一次运行游戏
			//s:本地文件被删除
			//权衡出来删除缓存文件
			DeleteCache();
		}

		// saveVer records the version of the package last written to the cache; on the first run
		// it is seeded with the bundled version.
		if(PlayerPrefs.HasKey("saveVer"))
		{
			saveVer = PlayerPrefs.GetString("saveVer");
		}else
		{
			saveVer = verInFile;
			PlayerPrefs.SetString("saveVer",saveVer);
		}
		GlobeBriage.GetInst().resTxtContent = www.text;
		resconfigOver = true;
		CheckFileLocalRemoteDllVer ();
	}

	/// <summary>
	/// Same deferred-retry role as getPfError, for the version request.
	/// </summary>
	private bool getVerError;

	private void GetRemoteDllInfoCallBack(WWW www,bool isError)
	{
		if(isError)
		{
			CurrShowTips = "版本資訊獲取失敗";
			if(tipsMono!= null)
			{
				UIEventListener.Get(tipsMono.GameBg).onClick += OnReGetVersionDLL;
			}else
			{
				getVerError = true;
			}
			return;
		}
		// The expected reply is a JSON object carrying both keys for this platform; missing keys
		// show an error tip without a retry handler.
		var decodeObj =  (Hashtable)JsonTest.jsonDecode(www.text);
		if(GlobeBriage.GetInst().platformStr.Equals("android"))
		{
			if((decodeObj != null) && (decodeObj.ContainsKey("version_dll"))&& (decodeObj.ContainsKey("dll_url")))
			{
				remoteVer = decodeObj["version_dll"].ToString();
				downDllBaseUrl = decodeObj["dll_url"].ToString();
				remoteOver = true;
				CheckFileLocalRemoteDllVer();
			}else
			{
				CurrShowTips = "版本資訊錯誤\n請聯繫客服";
				return;
			}
		}else
		{
			if((decodeObj != null) && (decodeObj.ContainsKey("version_dll_A"))&& (decodeObj.ContainsKey("dll_url_A")))
			{
				remoteVer = decodeObj["version_dll_A"].ToString();
				downDllBaseUrl = decodeObj["dll_url_A"].ToString();
				remoteOver = true;
				CheckFileLocalRemoteDllVer();
			}else
			{
				CurrShowTips = "版本資訊錯誤\n請聯繫客服";
				return;
			}
		}
	}
	private void OnReGetVersionDLL(GameObject go)
	{
		if(tipsMono!= null)
		{
			UIEventListener.Get(tipsMono.GameBg).onClick -= OnReGetVersionDLL;
		}
		GetRemoteDllInfo();
	}

	#endregion

	/// <summary>
	/// Removes the whole vercache folder, including any cached package.
	/// </summary>
	private void DeleteCache()
	{
		if(Directory.Exists(Application.persistentDataPath + "/vercache"))
		{								
			Directory.Delete(Application.persistentDataPath + "/vercache",true);								
		}
	}

	private void DeleteDll()
	{
		if(Directory.Exists(cachepath)&&File.Exists(dllCachePath)){
			File.Delete(dllCachePath);
		}
	}


	/// <summary>
	/// Runs once both remoteOver and resconfigOver are set; whichever callback finishes second
	/// triggers it. If the remote or bundled version has fewer than three parts, or their major or
	/// minor parts differ, the bundled package is used. Example: remote 1.2.5 and bundled 1.2.3
	/// count as newer, so needChangeRemoteVer becomes true; with saveVer 1.2.5 and the cached file
	/// present the cache is loaded, otherwise the package is downloaded. Only the third part of
	/// saveVer is compared.
	/// </summary>
	private void CheckFileLocalRemoteDllVer()
	{
		if(remoteOver&&resconfigOver)
		{
			var remoteStrArr = remoteVer.Split('.');
			var verInFileArr = verInFile.Split('.');
			var saveVerArr = saveVer.Split('.');
			if(remoteStrArr.Length < 3 || verInFileArr.Length < 3)
			{
				clientVersion_pre = verInFileArr;
				GlobeBriage.GetInst().needChangeRemoteVer = false;
				LoadDllFromStream();
				return;
			}
			int remoteFirst = int.Parse(remoteStrArr[0]);
			int remoteSecond = int.Parse(remoteStrArr[1]);
			int remoteThird = int.Parse(remoteStrArr[2]);
			int verInfileFirst = int.Parse(verInFileArr[0]);
			int verInfileSecond = int.Parse(verInFileArr[1]);
			int verInfileThird = int.Parse(verInFileArr[2]);
			// -1 never equals a parsed patch number, so a saveVer with fewer than three parts
			// forces a fresh load.
			int saveverFirst = -1;
			int saveverSecond = -1;
			int saveverThird = -1;
			if(saveVerArr.Length >= 3)
			{
				saveverFirst = int.Parse(saveVerArr[0]);
				saveverSecond = int.Parse(saveVerArr[1]);
				saveverThird = int.Parse(saveVerArr[2]);
			}
			if(!remoteFirst.Equals(verInfileFirst) || !remoteSecond.Equals(verInfileSecond)){
				DeleteCache();
				clientVersion_pre = verInFileArr;
				GlobeBriage.GetInst().needChangeRemoteVer = false;
				LoadDllFromStream();
				return;
			}
			if(remoteThird <= verInfileThird)
			{
				GlobeBriage.GetInst().needChangeRemoteVer = false;
				clientVersion_pre = verInFileArr;
				if(verInfileThird == saveverThird)
				{
					lock ("createPath") 
					{
						if (!Directory.Exists (cachepath)) 
						{
							LoadDllFromStream();
							return;
						}
					}
					lock (dllCachePath) 
					{
						if (!File.Exists (dllCachePath)) 
						{
							LoadDllFromStream();
							return;
						}
					}
					LoadDllFromCache();
				}else
				{
					// Removes the stale cached package so only a freshly written copy is cached.
					DeleteDll();
					LoadDllFromStream();
				}
			}else
			{
				GlobeBriage.GetInst().needChangeRemoteVer = true;
				clientVersion_pre = remoteStrArr;
				if(remoteThird == saveverThird)
				{
					lock ("createPath") 
					{
						if (!Directory.Exists (cachepath)) 
						{
							LoadDllFromRemote();
							return;
						}
					}
					lock (dllCachePath) 
					{
						if (!File.Exists (dllCachePath)) 
						{
							LoadDllFromRemote();
							return;
						}
					}
					LoadDllFromCache();
				}else
				{
					DeleteDll();
					LoadDllFromRemote();
				}
			}
		}
	}
	/// <summary>
	/// Loads from stream.
	/// </summary>
	private void LoadDllFromStream()
	{
		string url = string.Format("{0}/{1}",localUrl,dllName);
		Load(url, LoadDllFromStreamCallBack);
	}

	/// <summary>
	/// If the bundled package can't be read, the remote copy is fetched instead. saveVer changes
	/// only when the cache write succeeds, but the loaded bytes are used either way.
	/// </summary>
	private void LoadDllFromStreamCallBack(WWW ww,bool isError)
	{
		if(isError)
		{
			LoadDllFromRemote();
			return;
		}
		if(SaveToCache(dllCachePath, ww.bytes))
		{
			saveVer = verInFile;
			PlayerPrefs.SetString("saveVer",saveVer);
		}
		FixUpDll(ww);
	}

	/// <summary>
	/// Loads from remote.
	/// </summary>
	private void LoadDllFromRemote()
	{
		CurrShowTips = "正在升級到最新版本";
		string url = string.Format("{0}/{1}",downDllBaseUrl,dllName);
		Load(url, LoadDllFromRemoteCallBack);
	}

	/// <summary>
	/// A failed download ends here with a tip and no retry.
	/// </summary>
	private void LoadDllFromRemoteCallBack(WWW ww,bool isError)
	{
		if(isError)
		{
			CurrShowTips = "版本升級失敗！";
			return;
		}
		CurrShowTips = "正在存儲最新版本資訊";		
		if(SaveToCache(dllCachePath, ww.bytes))
		{
			saveVer = remoteVer;
			PlayerPrefs.SetString("saveVer",saveVer);
		}
		FixUpDll(ww);
	}

 	private void LoadDllFromCache()
	{
		Load(dllCacheUrl, LoadDllFromCacheCallBack);
	}

	/// <summary>
	/// If the cache read fails, the bundled copy is reloaded when it matches the remote version;
	/// otherwise the remote copy is downloaded.
	/// </summary>
	private void LoadDllFromCacheCallBack(WWW ww,bool isError)
	{
		if(isError)
		{
			if(remoteVer.Equals(verInFile))
			{
				LoadDllFromStream();
				return;
			}
			LoadDllFromRemote();
			return;
		}
		FixUpDll(ww);
	}

	/// <summary>
	/// dllCachePath is built from persistentDataPath, so it is an absolute path, and Path.Combine
	/// returns it unchanged. An existing file is replaced. Returns false when any exception occurs.
	/// </summary>
	public bool SaveToCache(string path, byte[] data)
	{
		lock ("save") 
		{
			try
			{
				string filepath = Path.Combine(cachepath, path);
				string dir = Path.GetDirectoryName (filepath);
				CreateDirectory (dir);
				if (File.Exists(filepath))
					File.Delete(filepath);
				using (FileStream fs = File.Create(filepath))
				{
					fs.Write (data, 0, data.Length);
					fs.Dispose();
				}  
			}catch(Exception e)
			{
				if (e.Message.Contains("Disk full"))
				{
					
				}
				return false;
			}
		}
		return true;
	}


	public void CreateDirectory(string outpath)
	{
		lock ("createPath") 
		{
			if (!Directory.Exists (outpath)) {
				Directory.CreateDirectory(outpath);
			}
		}
	}

	/// <summary>
	/// Every file and network read funnels through the bridge's coroutine, and the callback
	/// receives the WWW and an error flag.
	/// </summary>
	void Load(string url, Action<WWW,bool> callBack)
	{
		StartCoroutine(GlobeBriage.GetInst().WWWLoad(url, callBack));
	}

	private bool allTseLoadOver = false;
	private AssetBundle bundle = null;
	/// <summary>
	/// Keeps the bundle until the channel number is known; the channel callback calls LoadCode
	/// later if it arrives second.
	/// </summary>
	private void FixUpDll(WWW www)
	{
		bundle = www.assetBundle;
		if(HasGetChannelId)
		{
			LoadCode();
		}
	}

	/// <summary>
	/// The bundle's main asset is a TextAsset holding raw assembly bytes. On failure the cached
	/// package is deleted so the next launch fetches it again.
	/// </summary>
	void LoadCode()
	{
		if(allTseLoadOver){
			// Publishes whichever version array CheckFileLocalRemoteDllVer chose: remote when
			// newer, otherwise bundled.
			GlobeBriage.GetInst().clientVersion_update = clientVersion_pre;		
			CurrShowTips = "馬上進入遊戲";
			TextAsset txt = bundle == null ? null : bundle.mainAsset as TextAsset;
			if(txt == null)
			{
				DeleteDll();
				CurrShowTips = "資源初始化失敗，請重啟再試！";
				Debug.LogError("TextAsset Load Fail");
				return;
			}
			System.Reflection.Assembly assembly = System.Reflection.Assembly.Load(txt.bytes);
			Type gameLoadType = assembly.GetType ("Main");
			if (gameLoadType == null) 
			{
				DeleteDll();
				CurrShowTips = "資源初始化失敗，請重啟再試！";
				Debug.LogError("获取游戏入口Main 失败");
				return ;
			}	
			gameObject.AddComponent(gameLoadType);
		}
	}

	private void LoadAllTse()
	{
		string url = string.Format("{0}/setup/all.tse",localUrl);
		Load(url,LoadAllTseCallBack);
	}

	/// <summary>
	/// allTseLoadOver is set before the LoadCode attempt, and the font is taken from this bundle
	/// before the tips window that uses it is created.
	/// </summary>
	private void LoadAllTseCallBack(WWW ww,bool isError)
	{
		if(isError || ww.assetBundle == null)
		{
			CurrShowTips = "圖形資訊初始化失敗";
			return;
		}
		allTseLoadOver = true;
		userFont = ww.assetBundle.Load ("NotoSansHans-Regular") as Font;
		GlobeBriage.GetInst().ab = ww.assetBundle;
		GlobeBriage.GetInst().userFont = userFont;
		if(HasGetChannelId && bundle != null)
		{
			LoadCode();
		}
		CreateGameTips();
		StartCoroutine(hideTip());
	}

	/// <summary>
	/// Parents the tips window under the UI camera, attaches any retry handlers deferred while it
	/// didn't exist, then shows the latest tip.
	/// </summary>
	private void CreateGameTips()
	{
		UnityEngine.Object go =  Resources.Load("Res/ArtRes/UIRes/Public/Prefab/UI/GameTips");
		tips = GameObject.Instantiate(go) as GameObject;
		tips.transform.parent = rootUICamera.transform;
		tips.transform.position = Vector3.zero;
		tips.transform.localScale = Vector3.one;
		tipsMono = tips.GetComponent<LoadingWindowData>();
		tipsMono.tips.trueTypeFont = userFont;
		GlobeBriage.GetInst().loadingData = tipsMono;
		if(getPfError)
		{
			getPfError = false;
			UIEventListener.Get(tipsMono.GameBg).onClick += OnReGetPfId;
		}
		if(getVerError)
		{
			getVerError = false;
			UIEventListener.Get(tipsMono.GameBg).onClick += OnReGetVersionDLL;
		}
		ChangeTips(CurrShowTips);
	}

	/// <summary>
	/// Does nothing until CreateGameTips has set tipsMono.
	/// </summary>
	private void ChangeTips(string str)
	{
		if(tipsMono != null)
		{
			tipsMono.tips.text = str;
		}
	}

	/// <summary>
	/// The logo appears at once; the splash texture from streaming assets replaces its background
	/// only if it loads without error.
	/// </summary>
	public IEnumerator showTip() {
		logo = GameObject.Instantiate(Resources.Load<GameObject>("logoEff/TSHD_logo")) as GameObject;
		UITexture ui = logo.transform.FindChild("Anchor/InitBg").GetComponent<UITexture>();
		logo.transform.parent = rootUICamera.transform;
		logo.transform.localScale = Vector3.one;
		string path = Path.Combine(localUrl, "other/splash.png");
		WWW w= new WWW(path);
		yield return w;
		if(string.IsNullOrEmpty(w.error))
		{
			ui.mainTexture = w.texture;
		}
	}

	/// <summary>
	/// Keeps the logo visible for one more second after all.tse has loaded.
	/// </summary>
	public IEnumerator hideTip()
	{
		yield return new WaitForSeconds (1);
		GameObject.Destroy (logo);
		logo = null;
	}
}
