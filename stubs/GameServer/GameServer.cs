// Stand-in for the game's resource server: version info and channel numbers from gameres.txt, other paths from its folder.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;

public class GameServer {
	public static HttpListener Start(int port, string dir)
	{
		var l = new HttpListener();
		l.Prefixes.Add("http://localhost:" + port + "/");
		l.Start();
		new Thread(() => {
			while (l.IsListening) {
				try { Serve(l.GetContext(), dir); } catch (Exception) { }
			}
		}) { IsBackground = true }.Start();
		return l;
	}

	static void Serve(HttpListenerContext c, string dir)
	{
		var res = File.ReadAllLines(Path.Combine(dir, "gameres.txt")).Select(s => s.Split('=', 2))
			.Where(a => a.Length == 2).ToDictionary(a => a[0], a => a[1]);
		string ids = c.Request.QueryString["ids"] ?? "", path = c.Request.Url.AbsolutePath.TrimStart('/'), file = Path.Combine(dir, path);
		byte[] body = null;
		if (path == "gameres/updateinfo.jsp") body = JsonSerializer.SerializeToUtf8Bytes(ids.Split('|').Where(res.ContainsKey).ToDictionary(k => k, k => res[k]));
		else if (path == "gameres/channelnum.jsp") body = res.ContainsKey(ids) ? Encoding.UTF8.GetBytes(res[ids]) : null;
		else if (File.Exists(file)) body = File.ReadAllBytes(file);
		if (body == null) c.Response.StatusCode = 404;
		else c.Response.OutputStream.Write(body);
		c.Response.Close();
	}

	static void Main(string[] args)
	{
		int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
		string dir = Path.GetFullPath(args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "../../.."));
		Start(port, dir);
		Console.WriteLine("Serving " + dir + " on http://localhost:" + port + "/");
		Thread.Sleep(Timeout.Infinite);
	}
}
