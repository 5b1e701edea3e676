// Stands in for the Android device: activities, dialogs, intents, resources and the network state.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Xml.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Database;
using Android.OS;
using Android.Views;

namespace Android.App
{
	[AttributeUsage (AttributeTargets.Class)]
	public class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public bool MainLauncher { get; set; }
		public ConfigChanges ConfigurationChanges { get; set; }
	}

	public enum Result
	{
		Canceled = 0,
		Ok = -1
	}

	public class Activity : Context
	{
		readonly Dictionary<int, View> views = new Dictionary<int, View> ();
		internal int RequestCode;

		protected internal virtual void OnCreate (Bundle savedInstanceState)
		{
		}

		public virtual void OnConfigurationChanged (Configuration newConfig)
		{
		}

		protected internal virtual void OnActivityResult (int requestCode, Result resultCode, Intent data)
		{
		}

		public ScreenOrientation RequestedOrientation {
			set { Host.Show ("orientation " + value); }
		}

		public void SetContentView (int layoutResID)
		{
			var app = GetType ().Assembly;
			var resource = GetType ().Namespace + ".Resource+";
			var layout = app.GetType (resource + "Layout").GetFields ().First (f => (int) f.GetValue (null) == layoutResID).Name;
			XNamespace android = "http://schemas.android.com/apk/res/android";
			foreach (var element in XDocument.Load (app.GetManifestResourceStream (layout + ".axml")).Descendants ()) {
				var view = (View) Activator.CreateInstance (typeof (View).Assembly.GetTypes ().First (t => t.Name == element.Name.LocalName), this);
				element.AddAnnotation (view);
				view.Parent = element.Parent?.Annotation<ViewGroup> ();
				var id = (string) element.Attribute (android + "id");
				if (id != null)
					views [(int) app.GetType (resource + "Id").GetField (id.Substring (5)).GetValue (null)] = view;
			}
		}

		/// <summary>
		/// An id that no loaded layout registered throws KeyNotFoundException here, whereas
		/// Android's FindViewById returns null.
		/// </summary>
		public T FindViewById<T> (int id) where T : View
		{
			return (T) views [id];
		}

		public void RunOnUiThread (Action action)
		{
			if (Thread.CurrentThread == Host.Ui)
				action ();
			else
				Host.Post (action);
		}

		public void StartActivityForResult (Intent intent, int requestCode)
		{
			RequestCode = requestCode;
			StartActivity (intent);
		}

		/// <summary>
		/// In this stub ManagedQuery always gives null and ignores every argument, whereas
		/// Android's runs the query on the content provider and returns a cursor over the rows it
		/// finds.
		/// </summary>
		public ICursor ManagedQuery (Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
		{
			return null;
		}
	}

	public class AlertDialog
	{
		public class Builder
		{
			string title, message;

			public Builder (Context context)
			{
			}

			public Builder SetTitle (string title)
			{
				this.title = title;
				return this;
			}

			public Builder SetMessage (string message)
			{
				this.message = message;
				return this;
			}

			public AlertDialog Show ()
			{
				Host.Show ("dialog " + title + ": " + message);
				return new AlertDialog ();
			}
		}
	}

	public class ProgressDialog
	{
		string message;
		bool shown;

		public ProgressDialog (Context context)
		{
		}

		public void SetMessage (string message)
		{
			this.message = message;
		}

		/// <summary>
		/// The flag is ignored in this stub, whereas Android's ProgressDialog uses it to decide
		/// whether the back key can cancel the dialog.
		/// </summary>
		public void SetCancelable (bool flag)
		{
		}

		public void Show ()
		{
			if (!shown)
				Host.Show ("progress " + message);
			Host.Busy = shown = true;
		}

		public void Dismiss ()
		{
			if (shown)
				Host.Show ("progress dismissed");
			Host.Busy = shown = false;
		}
	}
}

namespace Android.Content
{
	public class Context
	{
		public const string ConnectivityService = "connectivity";
		public Resources Resources { get; } = new Resources ();
		public ContentResolver ContentResolver { get; } = new ContentResolver ();

		/// <summary>
		/// Any name other than ConnectivityService gives null in this stub, whereas Android returns
		/// the matching system service for each name it defines.
		/// </summary>
		public object GetSystemService (string name)
		{
			return name == ConnectivityService ? new Net.ConnectivityManager () : null;
		}

		public void StartActivity (Intent intent)
		{
			Host.Show ("activity started " + intent);
		}
	}

	public class ContentResolver
	{
		/// <summary>
		/// The URI's path is opened as a local file whatever its scheme, whereas Android resolves
		/// content URIs through their content provider.
		/// </summary>
		public Stream OpenInputStream (Net.Uri uri)
		{
			return File.OpenRead (uri.Path);
		}
	}

	public class Intent
	{
		public const string ActionView = "android.intent.action.VIEW";
		public const string ActionGetContent = "android.intent.action.GET_CONTENT";
		string title;

		public Intent ()
		{
		}

		public Intent (string action, Net.Uri uri)
		{
			Action = action;
			Data = uri;
		}

		public string Action { get; set; }
		public string Type { get; set; }
		public Net.Uri Data { get; set; }

		public Intent SetType (string type)
		{
			Type = type;
			return this;
		}

		public Intent SetAction (string action)
		{
			Action = action;
			return this;
		}

		public static Intent CreateChooser (Intent target, string title)
		{
			return new Intent ("android.intent.action.CHOOSER", null) { title = title, Type = target.Type };
		}

		public override string ToString ()
		{
			return Action + " " + (title != null ? title + " " + Type : Data?.ToString ());
		}
	}
}

namespace Android.Content.PM
{
	public enum ConfigChanges
	{
		Orientation = 128
	}

	public enum ScreenOrientation
	{
		SensorLandscape = 6,
		SensorPortrait = 7
	}
}

namespace Android.Content.Res
{
	public class Resources
	{
		public Configuration Configuration { get; } = Host.Configuration;
	}

	public class Configuration
	{
		public ScreenLayout ScreenLayout { get; set; }
	}

	[Flags]
	public enum ScreenLayout
	{
		SizeSmall = 1,
		SizeNormal = 2,
		SizeLarge = 3,
		SizeMask = 15
	}
}

namespace Android.OS
{
	public class Bundle
	{
	}
}

namespace Android.Runtime
{
	public static class ResourceIdManager
	{
		public static void UpdateIdValues ()
		{
		}
	}
}

namespace Android.Util
{
	static class Log
	{
	}
}

namespace Android.Net
{
	public class Uri
	{
		readonly string uri;

		Uri (string uri)
		{
			this.uri = uri;
		}

		public static Uri Parse (string uriString)
		{
			return new Uri (uriString);
		}

		public string Path {
			get { return new System.Uri (uri).LocalPath; }
		}

		public override string ToString ()
		{
			return uri;
		}
	}

	public class ConnectivityManager
	{
		public NetworkInfo ActiveNetworkInfo {
			get { return NetworkInterface.GetAllNetworkInterfaces ().Any (n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback) ? new NetworkInfo () : null; }
		}
	}

	public class NetworkInfo
	{
		/// <summary>
		/// Always true in this stub. Android's NetworkInfo reports the network's actual state.
		/// </summary>
		public bool IsConnectedOrConnecting {
			get { return true; }
		}
	}
}

namespace Android.Provider
{
	public static class MediaStore
	{
		public static class Images
		{
			public static class ImageColumns
			{
				public const string Data = "_data";
			}
		}
	}
}

namespace Android.Database
{
	public interface ICursor
	{
		int GetColumnIndexOrThrow (string columnName);
		bool MoveToFirst ();
		string GetString (int columnIndex);
	}
}
