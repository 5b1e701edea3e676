// Stands in for the Android device: starts the app's launcher activity, plays the user's actions and shows the screen as lines.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Webkit;

namespace Android
{
	public static class Host
	{
		public static readonly List<string> Screen = new List<string> ();
		internal static readonly List<WebView> Webs = new List<WebView> ();
		internal static Configuration Configuration;
		internal static Thread Ui;
		static BlockingCollection<Action> queue;
		public static Activity Activity;
		static TextWriter output = Console.Out;
		static DateTime shown;
		internal static bool Busy;

		static void Main (string[] args)
		{
			output = new StreamWriter (Console.OpenStandardOutput (), new UTF8Encoding (false)) { AutoFlush = true };
			Console.SetOut (Console.Error);
			Start (Assembly.LoadFrom (args [0]), args.Contains ("--tablet"));
			string line;
			while ((line = Console.ReadLine ()) != null) {
				Settle ();
				Act (line);
			}
			Settle ();
			Environment.Exit (0);
		}

		public static void Start (Assembly app, bool tablet)
		{
			Screen.Clear ();
			Webs.Clear ();
			Configuration = new Configuration { ScreenLayout = tablet ? ScreenLayout.SizeLarge : ScreenLayout.SizeNormal };
			var launcher = app.GetTypes ().First (t => t.GetCustomAttribute<ActivityAttribute> ()?.MainLauncher == true);
			var actions = queue = new BlockingCollection<Action> ();
			Ui = new Thread (() => {
				foreach (var action in actions.GetConsumingEnumerable ())
					action ();
			}) { IsBackground = true };
			Ui.Start ();
			Post (delegate {
				Activity = (Activity) Activator.CreateInstance (launcher);
				Activity.OnCreate (null);
			});
		}

		public static void Act (string line)
		{
			var words = line.Split (new [] { ' ' }, 2);
			Post (delegate {
				if (words [0] == "tap") {
					var web = Webs.Last (w => w.Parent != null);
					if (!web.Client.ShouldOverrideUrlLoading (web, words [1]))
						web.LoadUrl (words [1]);
				} else if (words [0] == "pick") {
					Activity.OnActivityResult (Activity.RequestCode, Result.Ok, new Intent { Data = Net.Uri.Parse ("file://" + Path.GetFullPath (words [1])) });
				} else if (words [0] == "cancel") {
					Activity.OnActivityResult (Activity.RequestCode, Result.Canceled, null);
				}
			});
		}

		internal static void Post (Action action)
		{
			queue.Add (action);
		}

		internal static void Show (string line)
		{
			lock (Screen) {
				Screen.Add (line);
				output.WriteLine (line);
				shown = DateTime.Now;
			}
		}

		static void Settle ()
		{
			while (queue.Count > 0 || DateTime.Now - shown < TimeSpan.FromSeconds (Busy ? 15 : 1.5))
				Thread.Sleep (100);
		}
	}
}
