/*
 * Runs the app's Android screen: a main WebView showing the configured start page, plus a second
 * WebView popup for uploading a photo. OnCreate picks the language and orientation. GetConfig then
 * starts a background thread that calls Download.DownloadConfig and polls downloadingConfig until
 * SaveConfig clears it, after which ShowSites loads the phone or tablet address. WebClient treats
 * URLs that Java.Net.URL cannot parse as app commands, such as opening the photo picker. A chosen
 * photo is copied, shrunk and embedded as Base64 in the downloaded upload page shown in web2,
 * which WebClient2 removes when a closePopUp URL starts.
 */
using System;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Webkit;
using Android.Net;
using Android.Util;

using BackEnd;

namespace OUTAndroid
{
	/// <summary>
	/// Because orientation changes are declared as handled, Android calls OnConfigurationChanged on
	/// rotation instead of recreating the activity, so the fields and WebViews keep their state.
	/// </summary>
	[Activity (Label = "PELRODOR Spain", MainLauncher = true,ConfigurationChanges=ConfigChanges.Orientation)]
	public class MainActivity : Activity
	{
		WebView web;
		public WebView web2;
		/// <summary>
		/// Index into the Texts arrays; GetLanguage sets it before any text is shown.
		/// </summary>
		public int language;
		/// <summary>
		/// The config polling thread; GetConfigFailed aborts it so that it never reaches ShowSites.
		/// </summary>
		System.Threading.Thread getConfig;
		global::Android.App.ProgressDialog LoadingView;
		ImageView imageNoConnection;
		RelativeLayout view;
		/// <summary>
		/// Set on the UI thread by ImageHTMLFailed when the upload page cannot be fetched.
		/// </summary>
		public bool loadImageFail;

		/// <summary>
		/// Small and normal screen sizes count as phone, and larger ones as tablet. The choice
		/// drives orientation, start page, popup width and DeviceName.
		/// </summary>
		public bool UserInterfaceIdiomIsPhone {
			get {
				var screenSize = Resources.Configuration.ScreenLayout & Android.Content.Res.ScreenLayout.SizeMask;
				return (screenSize == Android.Content.Res.ScreenLayout.SizeSmall
				|| screenSize == Android.Content.Res.ScreenLayout.SizeNormal);
				
			}
			
		}
		
		
		public MainActivity ()
		{

		}

		

		public override void OnConfigurationChanged (global::Android.Content.Res.Configuration newConfig)
		{

			 

			base.OnConfigurationChanged (newConfig);

		}




		protected override void OnCreate (Bundle bundle)
		{
            
			base.OnCreate (bundle);

			// Set our view from the "main" layout resource
			SetContentView (Resource.Layout.Main);

			// Phones are locked to sensor portrait and tablets to sensor landscape.
			if (UserInterfaceIdiomIsPhone) {			
				RequestedOrientation = ScreenOrientation.SensorPortrait;
			} else {
				RequestedOrientation = ScreenOrientation.SensorLandscape;
			}

			web = FindViewById<WebView> (Resource.Id.web);
			web.Settings.JavaScriptEnabled=true;

			view = FindViewById<global::Android.Widget.RelativeLayout> (Resource.Id.view);



			// Must run before GetConfig, which reads a Texts array with language.
			GetLanguage();
			
			AddPlaceHolder();
			GetConfig ();



			// No page loads before ShowSites, which runs only after the config arrives, so this
			// client's reads of mainConfig come after it is set.
			WebClient webC=new WebClient(this);
			web.SetWebViewClient(webC);
        

		}

		/// <summary>
		/// Called by WebClient on a load error. When online it shows the description in a dialog;
		/// otherwise it shows the no-connection dialog.
		/// </summary>
		public void Error (string desc)
		{
			
			if (Static.IsOnline (this)) {
				// ShowMessage
				AlertDialog.Builder dialog = new AlertDialog.Builder(this);


				dialog.SetTitle(Texts.Error[language]);
				dialog.SetMessage(desc);


				dialog.Show();
			} else {
				NoConnection();
			}
		}
		
		/// <summary>
		/// Language code "es" gives 2, "ca" gives 1, and any other code gives 0.
		/// </summary>
		private void GetLanguage ()
		{
			var lang = Java.Util.Locale.Default.Language;
			
			if (lang.Equals("es"))
				language = 2;
			else if (lang.Equals("ca"))
				language = 1;
			else
				language = 0;
		}

		public void GetConfig ()
		{
			AddLoadingMessage(BackEnd.Texts.Connecting [language]);
			getConfig = new System.Threading.Thread (ConfigTH);
			getConfig.Start ();
		}
		
		/// <summary>
		/// Runs on a background thread. The callback is assigned before DownloadConfig because
		/// doRequest can report a failure synchronously.
		/// </summary>
		public void ConfigTH ()
		{
			
			BackEnd.DownloadManager.downloadingConfig = true;
			BackEnd.Download.configFailed = GetConfigFailed;
			BackEnd.Download.DownloadConfig ();
			
			
			// Polls every 25 ms until SaveConfig clears the flag. Failures leave the flag set;
			// GetConfigFailed ends this thread instead.
			while (BackEnd.DownloadManager.downloadingConfig) {
				System.Threading.Thread.Sleep (25);
			}
			
			// RemovePlaceHolder posts its own work to the UI thread, so it can be called from this
			// background thread.
			RemovePlaceHolder ();
			
			// Dialog and WebView calls must run on the UI thread, so the final steps are posted
			// there.
			InvokeOnMainThread (delegate {
				RemoveLoadingMessage ();
				
				ShowSites ();
			});
		}

		/// <summary>
		/// Download can call this on the polling thread or on its worker thread, so all UI work is
		/// posted to the UI thread.
		/// </summary>
		void GetConfigFailed ()
		{
			InvokeOnMainThread (delegate {
				getConfig.Abort ();
				RemoveLoadingMessage ();
				
				NoConnection ();
			});
		}

		void InvokeOnMainThread (System.Action toDo)
		{
			RunOnUiThread (toDo);
		}

		public void AddLoadingMessage (string message)
		{

			// The dialog is created once and reused. Its text is always Connecting2, whatever
			// message is passed, and the user cannot cancel it.
			if (LoadingView == null) {
				
				LoadingView = new global::Android.App.ProgressDialog(this);
				
				LoadingView.SetMessage(Texts.Connecting2[language]);
				LoadingView.SetCancelable(false);
			}

			LoadingView.Show ();
			

		}

		public void RemoveLoadingMessage ()
		{
			// Exceptions from Dismiss are swallowed, including the null dialog before the first
			// AddLoadingMessage.
			try {
				LoadingView.Dismiss ();
			} catch {
				// do nothing
			}
		}

		public void AddPlaceHolder ()
		{

			// The ImageView is created once and added with a 0 by 0 size. Adding it again while it
			// already has a parent throws, and the catch ignores that.
			if (imageNoConnection == null) {
				imageNoConnection = new ImageView (this);
			}


			try {
				var layoutparams = new RelativeLayout.LayoutParams (0, 0);

				view.AddView (imageNoConnection, layoutparams);

			} catch {
				//do nothing
			}
		}

		public void RemovePlaceHolder ()
		{
			// Only steps the main WebView back one page when it has history; the ImageView added
			// by AddPlaceHolder stays in place.
			InvokeOnMainThread (delegate {
				if(this.web.CanGoBack()){
					
					this.web.GoBack();
				} 

			});
		}

		void NoConnection ()
		{
			// Adds the placeholder again, then shows the localized no-connection dialog.
			AddPlaceHolder();
			// ShowMessage
			AlertDialog.Builder dialog = new AlertDialog.Builder(this);
			
			
			dialog.SetTitle(Texts.Connecting[language]);
			dialog.SetMessage(Texts.NoConnectionText[language]);
			dialog.Show();

		}

		void CheckConnection ()
		{
			if (Static.IsOnline (this))
				ShowSites ();
			else
				NoConnection ();
		}

		private void ShowSites(){
			RemovePlaceHolder ();
			
			// Does nothing until mainConfig is loaded. The lang value is LanguageName in lower
			// case, for example "?lang=ca" for language 1.
			if (DownloadManager.mainConfig != null){
				
				if(UserInterfaceIdiomIsPhone){
				this.web.LoadUrl(DownloadManager.mainConfig.server_url_android+"?lang="+this.LanguageName().ToLower());
				} else {
					this.web.LoadUrl(DownloadManager.mainConfig.server_url_androidtablet+"?lang="+this.LanguageName().ToLower());
				}
				
			}
			
		}

		/// <summary>
		/// Both WebViewClients call this when a page finishes, which closes the loading dialog.
		/// </summary>
		public void LoadFinished(){
			this.RemoveLoadingMessage();
		}
		
		/// <summary>
		/// Decodes the stored photo, re-encodes it as JPEG at quality 100, and returns the bytes as
		/// Base64 for the upload page.
		/// </summary>
		public string ImageToBASE64 ()
		{

			var path = FileManager.PathTo(Const.photo);
			
			
			Bitmap bitmap = BitmapFactory.DecodeFile (path);
			
			var imgstream = new System.IO.MemoryStream ();
			
			bitmap.Compress (Bitmap.CompressFormat.Jpeg, 100, imgstream);
			
			return Convert.ToBase64String (imgstream.ToArray ());
			
		}

		public string ImageName(){
			return Const.photo;
		}
		
		public string LanguageName ()
		{
			switch (language) {
			case 0:
				return "En";
			case 1:
				return "Ca";
			// Any value other than 0 or 1 maps to "Es".
			default:
				return "Es";
			}
		}

		public string DeviceName ()
		{
			if (UserInterfaceIdiomIsPhone) {
				return "Android Phone";
			} else
				return "Android Tablet";
		}
        
        /// <summary>
        /// Blocks a second picker while one is pending; OnActivityResult clears it.
        /// </summary>
        private bool alreadyCalled = false;

        public void ChoosePhotoStart(){
			if (!alreadyCalled) {
                alreadyCalled = true;



                Intent intent = new Intent();
                intent.SetType("image/*");
                intent.SetAction(Intent.ActionGetContent);
                // Uses request code 0; OnActivityResult handles every result without checking the
                // code.
                StartActivityForResult(Intent.CreateChooser(intent, "Select photo"), 0);
            }
        }
        
       
        string webbHolder;
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            
            
            // Cleared on every result, including a cancel, so the picker can be opened again.
            alreadyCalled = false;
            
            base.OnActivityResult(requestCode, resultCode, data);
            
            if (resultCode == Result.Ok) // ok
            {
                
                // The upload page is fetched only when CopyImage reports success.
                if (CopyImage(data.Data))
					this.PhotoChosen();
            
            } else {
                this.PhotoNotChosen();

            }
			
		}
		
		void PhotoChosen ()
		{
			this.LoadWeb2();
		}
		
		/// <summary>
		/// Fills the placeholders in downloaded.htm with the device name, photo Base64, photo file
		/// name and language code, and writes the file back in place. It then shows the file in a
		/// new web2 popup. LoadWeb2 must have written the file first.
		/// </summary>
		void LoadPhotoChoseUrl(){
			string fileUrl = BackEnd.FileManager.PathTo ("downloaded.htm");
			string fileContents = System.IO.File.ReadAllText (fileUrl);
			
			fileContents = fileContents.Replace ("@@MICAppVersion@@", DeviceName ());
			fileContents = fileContents.Replace ("@@MICBase64@@", ImageToBASE64 ());
			fileContents = fileContents.Replace ("@@MICBase64Name@@", ImageName ());
			fileContents = fileContents.Replace("@@MICLanguage@@", LanguageName());
			
			
			
			
			System.IO.File.WriteAllText(fileUrl, fileContents);


			this.RunOnUiThread (delegate {

				
                web2 = new WebView(this);
                
                web2.Settings.JavaScriptEnabled = true;
                
                RelativeLayout.LayoutParams param;
                
                // Tablets get a 500-pixel-wide popup centered in the layout; phones get a
                // full-width one.
                if (!UserInterfaceIdiomIsPhone) {
                    param =new RelativeLayout.LayoutParams(500,ViewGroup.LayoutParams.WrapContent);
                    param.AddRule(LayoutRules.CenterInParent);
                } else {
                    param = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.FillParent,ViewGroup.LayoutParams.WrapContent);
                    
                }
                
                
                
                
                WebClient2 webC2=new WebClient2(this);
                web2.SetWebViewClient(webC2);
                
				web2.LoadUrl("file://"+BackEnd.FileManager.PathTo ("downloaded.htm"));
                
				view.AddView(web2,param);
				
                
                
            });
			
			
			
		}
		
		/// <summary>
		/// Fetches the upload page from image_upload_url asynchronously as UTF-8. The completion
		/// handler saves it to downloaded.htm and then calls LoadPhotoChoseUrl. mainConfig must
		/// already be loaded.
		/// </summary>
		void LoadWeb2(){
			string urlServer = BackEnd.DownloadManager.mainConfig.image_upload_url;

			System.Net.WebClient wc= new System.Net.WebClient();
			wc.DownloadStringCompleted += (s, e) => {

                var downloaded= string.Empty;
				bool tryAgain = true;

				// On a download error it sets loadImageFail and stops, so no popup is shown.
				if (e.Error != null) {
					ImageHTMLFailed ();
					return;
				}



				// Retries reading e.Result every 10 ms until the read does not throw.
				while (tryAgain) {
					
					tryAgain = false;
				
					try {
                        
						downloaded = e.Result;


					} catch {
                        
						tryAgain = true;
					System.Threading.Thread.Sleep(10);
                    }
                    
                }

				var path = FileManager.PathTo("downloaded.htm");
                
                
				System.IO.File.WriteAllText (path, downloaded);
				
				this.LoadPhotoChoseUrl();
                
            };
			wc.Encoding = System.Text.Encoding.UTF8;
			wc.DownloadStringAsync (new System.Uri (urlServer));
			
			
		}

		/// <summary>
		/// Records the failure in loadImageFail without showing a dialog.
		/// </summary>
		void ImageHTMLFailed ()
		{
			InvokeOnMainThread (delegate {
				
				loadImageFail=true;
				
			});
		}
        
        /// <summary>
        /// WebClient2 calls this when the popup starts a closePopUp URL.
        /// </summary>
        public void RemoveWeb2(){
			
            view.RemoveView(web2);
		}
        
        
        void PhotoNotChosen(){
            
        }
        
        /// <summary>
        /// Asks the content provider for the Data column of the first row, which holds the file
        /// path for the content URI.
        /// </summary>
        string getRealPathFromURI (Android.Net.Uri contentUri)
		{
			string [] proj = { Android.Provider.MediaStore.Images.ImageColumns.Data };
			Android.Database.ICursor cursor = this.ManagedQuery (contentUri, proj, null, null, null);
			int column_index = cursor.GetColumnIndexOrThrow (Android.Provider.MediaStore.Images.ImageColumns.Data);
			cursor.MoveToFirst ();
			
			return cursor.GetString (column_index);
			
		}
        
        /// <summary>
        /// First copies from the provider's file path. If that or the resize throws, it streams the
        /// content URI into the photo file instead. Returns false only when both attempts fail.
        /// Either success overwrites the photo and resizes it.
        /// </summary>
        public bool CopyImage(Android.Net.Uri uri){
            try{
                
                
                string realpath = this.getRealPathFromURI (uri);

				var destFilename = FileManager.PathTo(Const.photo);

				System.IO.File.Copy(realpath, destFilename,true);
                
                Resize();
            }catch(Exception e) {
                try {
                    System.IO.Stream inputStream = this.ContentResolver.OpenInputStream (uri);
                    
                    
					var destFilename = BackEnd.FileManager.PathTo (Const.photo);

                    Java.IO.FileOutputStream os = new Java.IO.FileOutputStream (destFilename);
                    int count = 0;
                    byte[] buffer = new byte[1024];
                    
                    count = inputStream.Read (buffer, 0,1024);
                    
                    // Stream.Read returns 0 at end of stream, which ends the 1024-byte copy loop.
                    while(count!=0){
                        os.Write(buffer,0,count);
                        count = inputStream.Read (buffer, 0,1024);
                    }
                    
                    inputStream.Close ();
                    os.Close ();
                    
                    
                    Resize();
                }catch( Exception ec){
                    Console.Write(ec.ToString());
                    Console.Write(e.ToString());
                    return false;
                    }
                
                Console.Write(e.ToString());
            } 
            
            
            
            return true;
		}
        
        /// <summary>
        /// Fits the stored photo within 1024 by 768, keeps its aspect ratio, and saves it over the
        /// same file as JPEG at quality 70. Example: 3000 by 1500 gives ratios 2.93 and 1.95, so
        /// width decides and the result is 1024 by 512. 1000 by 1000 gives 0.98 and 1.30, so the
        /// result is 768 by 768. Smaller images keep their size but are still re-encoded.
        /// </summary>
        public void Resize(){
            
			// InScaled false decodes at the file's pixel size, without density scaling.
			var bmpOptions = new BitmapFactory.Options {InScaled = false};
            
			var file = FileManager.PathTo(Const.photo);

			var bitmap = BitmapFactory.DecodeFile (file, bmpOptions);
            
            float imgWidth = bitmap.Width;
            float imgHeight = bitmap.Height;
            
            
            
			if (1024 < imgWidth || 768 < imgHeight) {
				float ratioW = bitmap.Width / 1024f;
				float ratioH = bitmap.Height / 768f;
				
				if (ratioW > ratioH) {
					imgHeight = imgHeight * 1024f / imgWidth;
					imgWidth = 1024f;
				} else {
					imgWidth = 768f * imgWidth / imgHeight;
					imgHeight = 768f;
				}
			}
            
            
			var newscaled = getResizedBitmap (bitmap, imgHeight, imgWidth);
            

            // FileMode.Create truncates the original file before the new JPEG is written.
            using (var fs = new System.IO.FileStream(file,System.IO.FileMode.Create))
            {
                
                try {
					newscaled.Compress (Bitmap.CompressFormat.Jpeg, 70, fs);
                } catch {
                }
                
                bitmap.Recycle();
                newscaled.Recycle();
                
                fs.Close ();
                
                
            }
            
            
            
		}
        
        /// <summary>
        /// Scales by target size over source size on each axis. Example: 3000 by 1500 to 1024 by
        /// 512 uses about 0.341 on both axes. The height argument comes before the width.
        /// </summary>
        public Bitmap getResizedBitmap(Bitmap bm, float newHeight, float newWidth) {
            
            
			int width = bm.Width;
			int height = bm.Height;
            
			
			float scaleWidth = newWidth / width;
			
			float scaleHeight = newHeight / height;
			
			
			
			Matrix matrix=new Matrix();
			
			matrix.PostScale(scaleWidth, scaleHeight);
			
			
			
			// RECREATE THE NEW BITMAP
			
			Bitmap resizedBitmap = Bitmap.CreateBitmap(bm, 0, 0, width, height, matrix, false);
			
			return resizedBitmap;
			
		}

	}


/// <summary>
/// Handles navigation in the main WebView. It needs mainConfig loaded, because URL overrides and
/// page starts parse server_url_android.
/// </summary>
public class WebClient : Android.Webkit.WebViewClient
{
	public MainActivity context;
	
	public string LastUrl=string.Empty;
	
	public WebClient (MainActivity cont)
	{
		this.context = cont;
	}
	
	/// <summary>
	/// A URL that Java.Net.URL rejects, such as one with an unknown scheme, is treated as an app
	/// command: /LoadImages opens the photo picker, myapp closes the loading dialog, and loading
	/// stops. URLs that parse get the default handling.
	/// </summary>
	public override bool ShouldOverrideUrlLoading (WebView view, string url)
	{
		
		var url1 = new Java.Net.URL(BackEnd.DownloadManager.mainConfig.server_url_android);
		
		try {
			
			var url2 = new Java.Net.URL (url);
			
		} catch {
			
			if(url.IndexOf("/LoadImages")>-1){
				context.ChoosePhotoStart();
			}
			
			if(url.IndexOf("myapp")>-1){
				context.RemoveLoadingMessage();
			}
			
			view.StopLoading();
			return true;
		}
		return base.ShouldOverrideUrlLoading (view, url);
	}
	
	public override void OnReceivedError (WebView view, Android.Webkit.ClientError errorCode, string description, string failingUrl)
	{
		
		// The activity shows the error, or the no-connection dialog when offline.
		context.Error(description);
		
		base.OnReceivedError (view, errorCode, description, failingUrl);
	}
	
	public override void OnPageFinished (Android.Webkit.WebView view, string url)
	{
		
		context.LoadFinished();
		
		
		LastUrl=url;
		
		base.OnPageFinished (view, url);
	}
	
	public override void OnPageStarted (Android.Webkit.WebView view, string url, Bitmap favicon)
	{
		
		var url1 = new Java.Net.URL(BackEnd.DownloadManager.mainConfig.server_url_android);

		// A URL on another host, unless it contains myapp, opens in an external app through
		// ACTION_VIEW while the WebView stops and steps back. Same-host pages show the loading
		// dialog.
		if(url1.Host!=new Java.Net.URL (url).Host && url.IndexOf("myapp")<0){
				var i = new Intent(Intent.ActionView, Android.Net.Uri.Parse(url));
				 view.StopLoading();
				 
				 if(view.CanGoBack()) {
				 	view.GoBack();
                    }
				context.StartActivity(i);
				
				return;
			}

		
		context.AddLoadingMessage (BackEnd.Texts.Connecting [context.language]);
		base.OnPageStarted (view, url, favicon);
	}
	
}

/// <summary>
/// Handles the photo upload popup. Each page start shows the loading dialog, and a URL containing
/// closePopUp removes the popup.
/// </summary>
public class WebClient2 : Android.Webkit.WebViewClient
{
    public MainActivity context;
    
    public WebClient2 (MainActivity cont)
    {
        this.context = cont;
    }
    
    public override void OnPageFinished (Android.Webkit.WebView view, string url)
    {
        
        context.LoadFinished();
        
        
        
        base.OnPageFinished (view, url);
    }
    
    public override void OnPageStarted (Android.Webkit.WebView view, string url, Bitmap favicon)
    {
        // The dialog is shown before the closePopUp check, so the removal branch must dismiss it
        // again.
        context.AddLoadingMessage (BackEnd.Texts.Connecting [context.language]);
		
		
		// if text contains closePopUp
        if(url.IndexOf("closePopUp")>-1){
            context.RemoveWeb2();
            context.RemoveLoadingMessage();
            
            return;
        }
        
        base.OnPageStarted (view, url, favicon);
    }
}



}
