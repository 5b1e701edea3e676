/*
 * Drives the Android app end to end through the stubbed device in Host. Each test starts the
 * launcher activity, feeds it taps and photo picks through Host.Act, and waits for the lines it
 * expects on Host.Screen. A local stub server answers for any host name, and tests point every
 * WebRequest either at it or at a port nothing listens on by swapping the default proxy. The
 * screen indexes that See returns are chained, so each awaited line must come after the one before
 * it. The proxy, the culture and Host are process-wide, so each test that uses them sets them
 * again first.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Android;
using BackEnd;
using Xunit;

namespace OUTAndroid.Tests
{
	public class JobTests
	{
		/// <summary>
		/// Folder served by the stub server, found by climbing from the test binaries to the
		/// repository's stubs/site.
		/// </summary>
		static readonly string site = Path.GetFullPath (Path.Combine (AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/site"));
		/// <summary>
		/// Port the stub server listens on; requests go through it as a proxy, so site.example and
		/// other host names resolve here.
		/// </summary>
		static readonly int server = FreePort ();
		/// <summary>
		/// Port that was free when probed and is never opened again, so a proxy on it makes every
		/// request fail to connect.
		/// </summary>
		static readonly int closed = FreePort ();

		/// <summary>
		/// Runs once, before the first test in the class, so every test shares one server.
		/// </summary>
		static JobTests ()
		{
			Server.Server.Start (site, server);
		}

		/// <summary>
		/// Port 0 makes the OS pick an unused port; the listener is stopped at once, so only the
		/// number is kept.
		/// </summary>
		static int FreePort ()
		{
			var listener = new TcpListener (IPAddress.Loopback, 0);
			listener.Start ();
			var port = ((IPEndPoint) listener.LocalEndpoint).Port;
			listener.Stop ();
			return port;
		}

		/// <summary>
		/// WebClient and other WebRequest users take this proxy by default, so the app's downloads
		/// go wherever the test sends them.
		/// </summary>
		static void Proxy (int port)
		{
			WebRequest.DefaultWebProxy = new WebProxy ("http://127.0.0.1:" + port);
		}

		static void Launch (bool tablet, string culture, int proxy)
		{
			Proxy (proxy);
			// Setting the default culture reaches threads created afterwards, including the UI
			// thread Host.Start creates, so the app sees this language.
			CultureInfo.DefaultThreadCurrentCulture = new CultureInfo (culture);
			Host.Start (typeof (MainActivity).Assembly, tablet);
		}

		/// <summary>
		/// Polls up to 200 times at 100 ms, about 20 seconds, for the first screen line after index
		/// `after` that starts with the prefix, and returns its index. Nesting calls makes order
		/// part of the check: See("b", See("a")) passes only if a "b" line follows the first "a"
		/// line.
		/// </summary>
		static int See (string line, int after = -1)
		{
			for (var tries = 0; tries < 200; tries++, Thread.Sleep (100)) {
				lock (Host.Screen) {
					var index = Host.Screen.FindIndex (after + 1, l => l.StartsWith (line));
					if (index >= 0)
						return index;
				}
			}
			// Lists the whole screen in the message so a failing test shows what did appear.
			Assert.Fail ("not seen: " + line + "\n" + string.Join ("\n", Host.Screen));
			return -1;
		}

		/// <summary>
		/// Returns the index of the "progress dismissed" that follows the first page load, so later
		/// waits ignore the lines of startup.
		/// </summary>
		static int Site (bool tablet = false)
		{
			Launch (tablet, "en-GB", server);
			return See ("progress dismissed", See ("WebView loads http://site.example/"));
		}

		static string Photo (int width, int height)
		{
			// Always the same temp file, overwritten by each call with a blank JPEG of the given
			// size.
			var photo = Path.Combine (Path.GetTempPath (), "picked.jpg");
			new Bitmap (width, height).Save (photo, ImageFormat.Jpeg);
			return photo;
		}

		static string Pick (bool tablet, int width, int height, string popup)
		{
			var loaded = Site (tablet);
			var photo = Photo (width, height);
			Host.Act ("tap myapp://LoadImages");
			See ("activity started android.intent.action.CHOOSER Select photo image/*", loaded);
			Host.Act ("pick " + photo);
			var file = FileManager.PathTo ("downloaded.htm");
			// Waits in order for the popup line, then the WebView loading the saved
			// downloaded.htm, then the progress being dismissed; only then is the file read.
			See ("progress dismissed", See ("WebView loads file://" + file, See (popup, loaded)));
			return File.ReadAllText (file);
		}

		/// <summary>
		/// Takes the text after the first "base64," up to the next double quote, decodes it as an
		/// image and returns its pixel size.
		/// </summary>
		static Size PhotoIn (string page)
		{
			var base64 = page.Split (new [] { "base64," }, 2, StringSplitOptions.None) [1].Split ('"') [0];
			return new Bitmap (new MemoryStream (Convert.FromBase64String (base64))).Size;
		}

		[Fact]
		public void LaunchOnPhoneShowsTheAndroidSiteInPortrait ()
		{
			Launch (false, "en-GB", server);
			var progress = See ("progress Connection...");
			See ("orientation SensorPortrait");
			See ("progress dismissed", See ("WebView loads http://site.example/android.htm?lang=en", progress));
		}

		[Fact]
		public void LaunchOnTabletShowsTheTabletSiteInLandscapeAndSpanish ()
		{
			Launch (true, "es-ES", server);
			var progress = See ("progress Conexión...");
			See ("orientation SensorLandscape");
			See ("progress dismissed", See ("WebView loads http://site.example/tablet.htm?lang=es", progress));
		}

		[Fact]
		public void NoConnectionAtLaunchDismissesTheProgressAndSaysSo ()
		{
			Launch (false, "en-GB", closed);
			See ("dialog No Connection: Please, connect to the internet!", See ("progress dismissed", See ("progress Connection...")));
		}

		[Fact]
		public void PageThatCannotBeReachedShowsTheError ()
		{
			var loaded = Site ();
			Proxy (closed);
			Host.Act ("tap http://site.example/tablet.htm");
			var progress = See ("progress Connection...", loaded);
			See ("progress dismissed", See ("dialog Error: ", progress));
		}

		[Fact]
		public void OutsideLinkStartsTheBrowserAndSiteLinkLoadsInTheApp ()
		{
			var loaded = Site ();
			Host.Act ("tap http://www.example.org/");
			See ("activity started android.intent.action.VIEW http://www.example.org/", loaded);
			Host.Act ("tap http://site.example/tablet.htm");
			See ("progress dismissed", See ("WebView loads http://site.example/tablet.htm", loaded));
			// The site link must load inside the app, so only the outside link may have started an
			// activity.
			Assert.Single (Host.Screen, l => l.StartsWith ("activity started"));
		}

		[Fact]
		public void PickedPhotoIsScaledIntoThePhonePopup ()
		{
			// A 2048x1024 photo is expected at 1024x512 on a phone: both sides are halved and the
			// aspect ratio is kept.
			var page = Pick (false, 2048, 1024, "view added WebView fill_parentxwrap_content");
			Assert.Contains ("Android Phone, En", page);
			Assert.Contains ("alt=\"photo.jpg\"", page);
			Assert.Equal (new Size (1024, 512), PhotoIn (page));
		}

		[Fact]
		public void SmallPhotoKeepsItsSizeInTheCentredTabletPopup ()
		{
			// On a tablet an 800x600 photo is expected to keep its size, in a 500-wide popup
			// centred in its parent.
			var page = Pick (true, 800, 600, "view added WebView 500xwrap_content CenterInParent");
			Assert.Contains ("Android Tablet, En", page);
			Assert.Equal (new Size (800, 600), PhotoIn (page));
		}

		[Fact]
		public void BackingOutOfTheChooserOrPickingNoPhotoChangesNothing ()
		{
			var loaded = Site ();
			Host.Act ("tap myapp://LoadImages");
			var chooser = See ("activity started android.intent.action.CHOOSER", loaded);
			Host.Act ("cancel");
			Host.Act ("tap myapp://LoadImages");
			chooser = See ("activity started android.intent.action.CHOOSER", chooser);
			// A valid photo is left at the app's photo path first, so picking a file that does not
			// exist must still show no popup.
			File.Copy (Photo (640, 480), FileManager.PathTo (Const.photo), true);
			Host.Act ("pick " + Path.Combine (site, "missing.jpg"));
			Host.Act ("tap myapp://LoadImages");
			See ("activity started android.intent.action.CHOOSER", chooser);
			// Gives any popup that might still come one second to appear before the screen is
			// checked for it.
			Thread.Sleep (1000);
			Assert.DoesNotContain (Host.Screen, l => l.StartsWith ("view added WebView"));
		}

		[Fact]
		public void UploadPageThatCannotBeDownloadedIsReportedAsFailed ()
		{
			var loaded = Site ();
			Proxy (closed);
			Host.Act ("tap myapp://LoadImages");
			See ("activity started android.intent.action.CHOOSER", loaded);
			Host.Act ("pick " + Photo (640, 480));
			var activity = (MainActivity) Host.Activity;
			// Polls for up to 10 seconds, since the failure is flagged on another thread.
			for (var tries = 0; tries < 100 && !activity.loadImageFail; tries++)
				Thread.Sleep (100);
			Assert.True (activity.loadImageFail);
		}

		[Fact]
		public void ClosePopUpRemovesThePopup ()
		{
			Pick (false, 640, 480, "view added WebView");
			// Index of the last line at this moment, so the removal must come after the popup was
			// shown.
			var shown = Host.Screen.Count - 1;
			Host.Act ("tap myapp://closePopUp");
			See ("progress dismissed", See ("view removed WebView", shown));
		}

		[Fact]
		public void ImageHtmlIsDownloadedOrItsFailureReported ()
		{
			Proxy (server);
			DownloadManager.SaveConfig (File.ReadAllText (Path.Combine (site, "MIC_config_Telvovik/MIC_output_config_live.json")));
			// Cleared so the polling below can tell when the new download has arrived.
			DownloadManager.ImageHTML = null;
			Download.DownloadImageHTML ();
			for (var tries = 0; tries < 100 && DownloadManager.ImageHTML == null; tries++)
				Thread.Sleep (100);
			Assert.Equal (File.ReadAllText (Path.Combine (site, "upload.htm")), DownloadManager.ImageHTML);
			var failed = false;
			Download.ImageHTMLFail = () => failed = true;
			Proxy (closed);
			Download.DownloadImageHTML ();
			// Checked straight after the call, without polling, so the test expects the failure to
			// be reported before DownloadImageHTML returns.
			Assert.True (failed);
		}

		[Fact]
		public void RequestUrlJoinsItsParameters ()
		{
			// Arguments after the request type are taken as name, value pairs: the first is joined
			// with "?", the rest with "&", and with no pairs the URL is bare.
			Assert.Equal (Const.configserver + "?a=1&b=2", Download.createRequestURL (Const.REQUEST_TYPE_CONFIG, "a", "1", "b", "2"));
			Assert.Equal (Const.configserver, Download.createRequestURL (Const.REQUEST_TYPE_CONFIG));
		}
	}
}
