/*
 * Runs the boot scene against the local HTTP server and inspects what it leaves behind:
 * GlobeBriage fields, the GameLoader tip, the cached bundle, saved PlayerPrefs and the captured
 * console. Console output goes to a StringWriter, so the line logged by the bundled Main script
 * shows the downloaded or cached code ran. Test parallelism is off because the tests share static
 * state: the GlobeBriage instance, the engine's object, behaviour and coroutine lists, Application
 * paths, environment variables and Console.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test does the host's part: its own data and persistent folders, the server stand-in on a free port, the frames.
public class SceneTests : IDisposable {
	static string src = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../src"));
	string dir = Directory.CreateTempSubdirectory().FullName, srv, stream, cache;
	int port;
	HttpListener server;
	StringWriter log = new StringWriter();
	GameObject scene;

	public SceneTests()
	{
		foreach (string f in Directory.GetFiles(src, "*", SearchOption.AllDirectories)) {
			if (!f.Contains("/Resources/") && !f.Contains("/StreamingAssets/")) continue;
			Directory.CreateDirectory(Path.GetDirectoryName(dir + f.Substring(src.Length)));
			File.Copy(f, dir + f.Substring(src.Length));
		}
		// Port 0 makes the system choose a free port, which is read back and released so
		// GameServer can listen on it.
		var l = new TcpListener(IPAddress.Loopback, 0);
		l.Start();
		port = ((IPEndPoint)l.LocalEndpoint).Port;
		l.Stop();
		Application.dataPath = dir;
		Application.persistentDataPath = Directory.CreateDirectory(dir + "/p").FullName;
		// Creating srv/dl and taking its parent makes the server root and its download folder in
		// one call.
		srv = Directory.CreateDirectory(dir + "/srv/dl").Parent.FullName;
		stream = dir + "/StreamingAssets/a_jqft.dp";
		cache = dir + "/p/vercache/a_jqft.dp";
		File.WriteAllText(dir + "/StreamingAssets/config.txt", "localhost:" + port + ";android");
		Res("version_dll=1.0.0\ndll_url=http://localhost:" + port + "/dl");
		// The Android activity's Call reads the variable named after the method, so this supplies
		// channel 1001 to a getChannelId call.
		Environment.SetEnvironmentVariable("getChannelId", "1001");
		// Clears the singleton by reflection so one test's fields cannot leak into the next.
		typeof(GlobeBriage).GetField("inst", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		Console.SetOut(log);
	}

	public void Dispose()
	{
		// The UI root is a separate GameObject, not a child of the scene, so both are destroyed;
		// that removes them from the engine's static lists and drops their behaviours and
		// coroutines before the next test.
		UnityEngine.Object.Destroy(scene.GetComponent<GameLoader>()?.rootUICamera);
		UnityEngine.Object.Destroy(scene);
		server?.Stop();
		Directory.Delete(dir, true);
	}

	void Res(string keys) { File.WriteAllText(srv + "/gameres.txt", keys + "\n1001=1\n"); }
	void Serve() { server = GameServer.Start(port, srv); }
	void Frames(int n) { for (int i = 0; i < n; i++) MonoBehaviour.Frame(); }
	/// <summary>
	/// The assertions after Boot rely on the load finishing within these five frames.
	/// </summary>
	void Boot() { scene = Player.Scene("GameLoader"); Frames(5); }
	string Tip { get { return scene.GetComponent<GameLoader>().CurrShowTips; } }
	bool MainStarted { get { return log.ToString().Contains("Main started"); } }

	// A code bundle of one entry.
	static void Bundle(string path, string entry, string from)
	{
		File.Delete(path);
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		using (var z = ZipFile.Open(path, ZipArchiveMode.Create)) z.CreateEntryFromFile(from, entry);
	}
	/// <summary>
	/// Packs the assembly holding GameLoader as Main.bytes, a code entry whose loading does not
	/// start Main, as the tests rely on.
	/// </summary>
	static void NoMain(string path) { Bundle(path, "Main.bytes", typeof(GameLoader).Assembly.Location); }

	[Fact]
	public void Boot_on_good_input_starts_Main()
	{
		Serve();
		Boot();
		var g = GlobeBriage.GetInst();
		Assert.Equal("http://localhost:" + port + "/", g.configUrl);
		Assert.Equal("android", g.platformStr);
		Assert.Equal("1", g.PlatformIndex);
		Assert.Equal("1.0.0\n", g.resTxtContent);
		// The version string is split on dots: 1.0.0 gives 1, 0, 0.
		Assert.Equal(new[] { "1", "0", "0" }, g.clientVersion_update);
		Assert.Equal("NotoSansHans-Regular", g.userFont.name);
		Assert.NotNull(g.ab);
		Assert.Equal("馬上進入遊戲", g.loadingData.tips.text);
		Assert.True(File.Exists(cache));
		Assert.Equal("1.0.0", PlayerPrefs.GetString("saveVer"));
		Assert.True(MainStarted);
	}

	[Fact]
	public void Another_platform_reads_the_A_keys()
	{
		File.WriteAllText(dir + "/StreamingAssets/config.txt", "localhost:" + port);
		Res("version_dll_A=1.0.0\ndll_url_A=http://localhost:" + port + "/dl");
		Serve();
		Boot();
		Assert.True(MainStarted);
	}

	[Fact]
	public void Newer_server_version_loads_the_bundle_from_dll_url()
	{
		File.Copy(stream, srv + "/dl/a_jqft.dp");
		// The server holds the real bundle and the local copy is replaced by one without Main, so
		// Main starting proves the 1.0.1 download was used.
		NoMain(stream);
		Res("version_dll=1.0.1\ndll_url=http://localhost:" + port + "/dl");
		Serve();
		Boot();
		Assert.True(MainStarted);
		Assert.Equal(File.ReadAllBytes(srv + "/dl/a_jqft.dp"), File.ReadAllBytes(cache));
		Assert.Equal("1.0.1", PlayerPrefs.GetString("saveVer"));
		Assert.True(GlobeBriage.GetInst().needChangeRemoteVer);
		Assert.Equal(new[] { "1", "0", "1" }, GlobeBriage.GetInst().clientVersion_update);
	}

	[Theory]
	[InlineData("1.0.0", true)]
	[InlineData("2.0.0", false)]
	public void Cache_is_used_on_the_same_version_and_deleted_on_another_major(string remote, bool cacheUsed)
	{
		PlayerPrefs.SetString("lastVerInFile", "1.0.0");
		PlayerPrefs.SetString("saveVer", "1.0.0");
		Directory.CreateDirectory(Path.GetDirectoryName(cache));
		// For 1.0.0 the real bundle sits in the cache and the streaming copy lacks Main; for 2.0.0
		// the cache lacks Main and the streaming copy is intact, so either way Main starting shows
		// which one was taken.
		if (cacheUsed) File.Move(stream, cache);
		NoMain(cacheUsed ? stream : cache);
		Res("version_dll=" + remote + "\ndll_url=http://localhost:" + port + "/dl");
		Serve();
		Boot();
		Assert.True(MainStarted);
	}

	[Fact]
	public void Unknown_channel_shows_an_error_and_a_tap_retries()
	{
		Environment.SetEnvironmentVariable("getChannelId", "999");
		Serve();
		Boot();
		Assert.Equal("渠道號配置錯誤\n請聯繫客服", Tip);
		Assert.False(MainStarted);
		// The server rereads gameres.txt on every request, so adding 999=2 here lets the retry
		// succeed and set PlatformIndex to 2.
		Res("version_dll=1.0.0\ndll_url=x\n999=2");
		Player.Tap("Bg");
		Frames(5);
		Assert.Equal("2", GlobeBriage.GetInst().PlatformIndex);
		Assert.True(MainStarted);
	}

	[Fact]
	public void Server_down_shows_the_errors_and_a_tap_retries_both()
	{
		// Nothing listens on the port yet, so both the version and channel requests fail.
		Boot();
		Assert.Contains("Tips: 版本資訊獲取失敗", log.ToString());
		Assert.Equal("渠道號配置錯誤\n請聯繫客服", Tip);
		Serve();
		Player.Tap("Bg");
		Frames(5);
		Assert.True(MainStarted);
	}

	[Fact]
	public void Version_info_without_its_keys_is_an_error()
	{
		// Without version_dll the version response lacks the key the loader looks for.
		Res("dll_url=x");
		Serve();
		Boot();
		Assert.Equal("版本資訊錯誤\n請聯繫客服", Tip);
	}

	[Theory]
	[InlineData("Main.bytes")]
	[InlineData("Main.png")]
	public void Code_bundle_without_Main_or_TextAsset_is_deleted(string entry)
	{
		// A bundle whose only entry is a PNG holds a Texture2D instead of a TextAsset.
		if (entry.EndsWith(".png")) Bundle(stream, entry, dir + "/StreamingAssets/other/splash.png");
		else NoMain(stream);
		Serve();
		Boot();
		Assert.Equal("資源初始化失敗，請重啟再試！", Tip);
		Assert.False(File.Exists(cache));
	}

	[Fact]
	public void Splash_logo_shows_and_goes_a_second_after_the_UI_bundle()
	{
		Serve();
		Boot();
		var logo = GameObject.Find("TSHD_logo");
		Assert.Equal("splash", logo.transform.FindChild("Anchor/InitBg").GetComponent<UITexture>().mainTexture.name);
		// WaitForSeconds is checked against the clock at each frame, so the test sleeps past one
		// second before running one more frame.
		Thread.Sleep(1100);
		Frames(1);
		Assert.Null(GameObject.Find("TSHD_logo"));
	}

	[Fact]
	public void Missing_UI_bundle_shows_an_error()
	{
		File.Delete(dir + "/StreamingAssets/setup/all.tse");
		Serve();
		Boot();
		Assert.Equal("圖形資訊初始化失敗", Tip);
		Assert.False(MainStarted);
	}

	[Fact]
	public void MiniLoader_draws_background_logo_and_tip()
	{
		scene = Player.Scene("miniLoader");
		Frames(1);
		scene.GetComponent<miniLoader>().setTip("載入中");
		Frames(1);
		Assert.Contains("GUI.DrawTexture (0, 0, 960, 640) black", log.ToString());
		// The logo rect is centred on the 960 by 640 screen: (960 - 240) / 2 = 360 and (640 - 120)
		// / 2 = 260; the tip's y of 610 is 640 minus its 30 height.
		Assert.Contains("GUI.DrawTexture (360, 260, 240, 120) splash", log.ToString());
		Assert.Contains("GUI.Label (0, 610, 960, 30) 載入中", log.ToString());
	}
}
