// Stands in for the app's web servers: serves a folder by URL path for any host name, also when asked as an HTTP proxy.
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace Server
{
	public static class Server
	{
		static void Main (string[] args)
		{
			Start (args [0], int.Parse (args [1]));
			Thread.Sleep (Timeout.Infinite);
		}

		public static void Start (string root, int port)
		{
			var listener = new HttpListener ();
			listener.Prefixes.Add ("http://*:" + port + "/");
			listener.Start ();
			new Thread (() => {
				while (true)
					Answer (listener.GetContext (), root);
			}) { IsBackground = true }.Start ();
		}

		static void Answer (HttpListenerContext context, string root)
		{
			var path = Path.Combine (root, Uri.UnescapeDataString (context.Request.Url.AbsolutePath).Substring (1));
			if (File.Exists (path)) {
				var bytes = File.ReadAllBytes (path);
				context.Response.ContentLength64 = bytes.Length;
				context.Response.OutputStream.Write (bytes, 0, bytes.Length);
			} else {
				context.Response.StatusCode = 404;
			}
			context.Response.Close ();
		}
	}
}
