/*
 * Downloads the JSON config and the upload-page HTML with HTTP GET and passes each result to
 * DownloadManager. A public entry point calls doRequest with a request-type key. doRequest builds
 * the URL, calls GetResponse on the caller's thread, and, unless that throws a WebException,
 * starts a worker thread running processResponse. That thread buffers the body and routes it by
 * key to processConfig or processImageHTML. Every failure path ends in failedResponse, which
 * invokes configFailed or ImageHTMLFail, so those delegates must be assigned before a download
 * starts.
 */
using System;

using System.IO;
using System.Net;
using System.Text;

using System.Collections.Generic;

using System.Threading;

namespace BackEnd
{
    
	
	public static class Download
	{
		/// <summary>
		/// Invoked on a failed or empty config download; ConfigTH assigns it before each
		/// DownloadConfig call.
		/// </summary>
		public static Action configFailed;
		
		
		/// <summary>
		/// Invoked directly by failedResponse on an upload-page failure, so it must be set before
		/// DownloadImageHTML runs.
		/// </summary>
		public static Action ImageHTMLFail;
		
		
		/// <summary>
		/// The parameter is the array built in doRequest: the key at index 0 and the HttpWebRequest
		/// at index 1.
		/// </summary>
		private static void processResponse(object parameter)
        {
            
            object[] parameters = ((object[])parameter);
            string requestType = (string)parameters[0];
			
            HttpWebRequest request= (HttpWebRequest)parameters[1];
            
            try
            {
				
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
				// A non-OK status and any exception both end in failedResponse for the same key.
				if(response.StatusCode==HttpStatusCode.OK){
	                // Copies the body into memory so the processors can test Length and read from
	                // position 0.
	                Stream stream = CopyAndClose(response.GetResponseStream());
					// A null key is neither processed nor reported, and unknown keys fall through
					// the default case.
					if(requestType!=null){
	                	switch (requestType){
	                	    case Const.REQUEST_TYPE_CONFIG:
	                	        processConfig(stream);
	                	        break;
	                	    case Const.REQUEST_TYPE_WEB2:
	                	        processImageHTML(stream);
	                	        break;
	                	    default:
	                	        break;
	                		}
					}
					
				} else {
					
					failedResponse(requestType);
					
				}
			
	            
            } catch (Exception) {
				
				failedResponse(requestType);
				
				
                    
            }
			
        }
		
		private static void processConfig(Stream stream){
			
			
			// An empty body counts as a failed config download, so the caller is told through
			// configFailed instead of SaveConfig.
			if (stream != null && stream.Length!=0)
            {
				

                StreamReader reader = new StreamReader(stream);
                
                
                
                string json = reader.ReadToEnd();
				
				// SaveConfig also clears downloadingConfig, which ends the polling loop in
				// MainActivity.ConfigTH.
				DownloadManager.SaveConfig(json);
				stream.Close();
                
                
            }
			else
			{
				
				
				failedResponse(Const.REQUEST_TYPE_CONFIG);
				
			}
			
			
		}

		private static void processImageHTML(Stream stream){
            
            if (stream != null && stream.Length!=0)
            {
                StreamReader reader = new StreamReader(stream);
				string html=string.Empty;
                
                try {
                // Appends one character per read; a read error ends the loop and keeps the text
                // gathered so far.
                while (!reader.EndOfStream){
					
                    	html+=(char)reader.Read();
				
				}
				}
                catch{
                }

				DownloadManager.SaveImageHTML(html);
                    stream.Close();
                
                
                
            }
            else
            {
                
                
				failedResponse(Const.REQUEST_TYPE_WEB2);
                
            }
			
		}
		
		/// <summary>
		/// Reads inputStream in 256-byte chunks until Read returns 0, closes it, and rewinds the
		/// copy. Example: a 600-byte body takes reads of 256, 256 and 88 bytes.
		/// </summary>
		static Stream CopyAndClose(Stream inputStream)
		{
			const int readSize = 256;
			byte[] buffer = new byte[readSize];
			MemoryStream ms = new MemoryStream();
			
			int count = inputStream.Read(buffer, 0, readSize);
			while (count > 0)
			{
				ms.Write(buffer, 0, count);
				count = inputStream.Read(buffer, 0, readSize);
			}
			ms.Position = 0;
			inputStream.Close();
			return ms;
		}
		
		private static void failedResponse(string requestType){
			
			
			if(requestType == Const.REQUEST_TYPE_CONFIG){
				//No inet
				configFailed.Invoke();
				
			}else if(requestType == Const.REQUEST_TYPE_WEB2){
				ImageHTMLFail.Invoke();
			}
			
		}


        public static void DownloadConfig ()
		{
			
			
			doRequest(Const.REQUEST_TYPE_CONFIG);
			
		}
		
		public static void DownloadImageHTML ()
		{
			
			doRequest(Const.REQUEST_TYPE_WEB2);
			
		}
		
		
		
		
		private static void doRequest(string requestType, params string[] requestParams) {
			
			HttpWebRequest request= (HttpWebRequest) WebRequest.Create(createRequestURL(requestType));
			
			
			request.ContentType = "application/x-www-form-urlencoded";
			request.Method = "GET";
			
			// Both timeouts are in milliseconds, so each wait is capped at 10 seconds.
			request.Timeout = 10000;
            request.ReadWriteTimeout=10000;

            // A WebException reports the failure and returns before any worker thread starts.
            try{
            request.GetResponse();
            } catch(WebException){
				
				failedResponse(requestType);
                return;
            }
			Thread th = new Thread(new ParameterizedThreadStart(processResponse));
			th.Start(new Object[]{requestType,request,requestParams});
			
		}
		
		/// <summary>
		/// The base address is the config constant, or image_upload_url for web2, so web2 needs
		/// mainConfig loaded first.
		/// </summary>
		public static string createRequestURL(string requestType,params string[] requestParams) {
			var url = Const.configserver;
			if(requestType==Const.REQUEST_TYPE_WEB2){
				url=DownloadManager.mainConfig.image_upload_url;
			}
			
			var param=createRequestParams(requestParams);
			
			if(param.Length>0){
				url+="?"+param;
			} 
			
			return url;
		}
		
		/// <summary>
		/// Reads requestParams as alternating names and values and expects an even count. Example:
		/// ("a","1","b","2") builds "&amp;a=1&amp;b=2", then the leading '&amp;' is removed, giving
		/// "a=1&amp;b=2". Null or empty input gives an empty string.
		/// </summary>
		public static string createRequestParams(params string[] requestParams) {
			string query=string.Empty;
			if(requestParams!=null){
				int i=0;
				int sizes = requestParams.Length;
				while(i<sizes){
					query+="&"+requestParams[i++]+"="+requestParams[i++];
				}
			}
			if(query.Length>0){
				query=query.Remove(0,1);
			}
			return query;
		}
		
	}

}
