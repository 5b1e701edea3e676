// Stands in for the Android device: views, layouts and the WebView, which fetches pages with System.Net.WebClient.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;

namespace Android.Views
{
	public class View
	{
		public View (Context context)
		{
		}

		public ViewGroup Parent { get; internal set; }
	}

	public class ViewGroup : View
	{
		public ViewGroup (Context context) : base (context)
		{
		}

		public void AddView (View child, LayoutParams @params)
		{
			if (child.Parent != null)
				throw new InvalidOperationException ("The specified child already has a parent.");
			child.Parent = this;
			Host.Show ("view added " + child.GetType ().Name + " " + @params);
		}

		/// <summary>
		/// This stub clears the parent of any view and reports it as removed, even a view that is
		/// not a child of this group, whereas Android's RemoveView leaves a view that is not its
		/// child alone.
		/// </summary>
		public void RemoveView (View view)
		{
			view.Parent = null;
			Host.Show ("view removed " + view.GetType ().Name);
		}

		public class LayoutParams
		{
			public const int FillParent = -1;
			public const int WrapContent = -2;

			public LayoutParams (int width, int height)
			{
				Width = width;
				Height = height;
			}

			public int Width { get; set; }
			public int Height { get; set; }

			public override string ToString ()
			{
				return Size (Width) + "x" + Size (Height);
			}

			static string Size (int size)
			{
				return size == FillParent ? "fill_parent" : size == WrapContent ? "wrap_content" : size.ToString ();
			}
		}
	}
}

namespace Android.Widget
{
	public class ImageView : View
	{
		public ImageView (Context context) : base (context)
		{
		}
	}

	public enum LayoutRules
	{
		CenterInParent = 13
	}

	public class RelativeLayout : ViewGroup
	{
		public RelativeLayout (Context context) : base (context)
		{
		}

		public new class LayoutParams : ViewGroup.LayoutParams
		{
			string rules = string.Empty;

			public LayoutParams (int w, int h) : base (w, h)
			{
			}

			public void AddRule (LayoutRules verb)
			{
				rules += " " + verb;
			}

			public override string ToString ()
			{
				return base.ToString () + rules;
			}
		}
	}
}

namespace Android.Webkit
{
	public enum ClientError
	{
		HostLookup = -2,
		Connect = -6
	}

	public class WebSettings
	{
		/// <summary>
		/// Setting this has no effect in this stub, which only downloads pages and runs no scripts,
		/// whereas Android's WebView turns JavaScript on or off.
		/// </summary>
		public bool JavaScriptEnabled { get; set; }
	}

	public class WebViewClient
	{
		public virtual bool ShouldOverrideUrlLoading (WebView view, string url)
		{
			return false;
		}

		public virtual void OnReceivedError (WebView view, ClientError errorCode, string description, string failingUrl)
		{
		}

		public virtual void OnPageFinished (WebView view, string url)
		{
		}

		public virtual void OnPageStarted (WebView view, string url, Bitmap favicon)
		{
		}
	}

	public class WebView : View
	{
		readonly List<string> history = new List<string> ();
		int loading;

		public WebView (Context context) : base (context)
		{
			Host.Webs.Add (this);
		}

		public WebSettings Settings { get; } = new WebSettings ();
		internal WebViewClient Client { get; private set; } = new WebViewClient ();

		public void SetWebViewClient (WebViewClient client)
		{
			Client = client;
		}

		public void LoadUrl (string url)
		{
			history.Add (url);
			Load (url);
		}

		public void StopLoading ()
		{
			loading++;
		}

		public bool CanGoBack ()
		{
			return history.Count > 1;
		}

		public void GoBack ()
		{
			history.RemoveAt (history.Count - 1);
			Load (history.Last ());
		}

		void Load (string url)
		{
			var load = ++loading;
			Host.Post (delegate {
				Host.Show ("WebView loads " + url);
				Client.OnPageStarted (this, url, null);
				if (load != loading)
					return;
				try {
					new System.Net.WebClient ().DownloadData (url);
				} catch (WebException e) when (e.Response != null) {
				} catch (Exception e) {
					Client.OnReceivedError (this, (e as WebException)?.Status == WebExceptionStatus.NameResolutionFailure ? ClientError.HostLookup : ClientError.Connect, e.Message, url);
				}
				if (load == loading)
					Client.OnPageFinished (this, url);
			});
		}
	}
}
