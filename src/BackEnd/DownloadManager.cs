/*
 * Keeps the latest parsed config and upload-page HTML in static fields; SaveConfig also clears
 * downloadingConfig, the flag MainActivity polls.
 */
using Newtonsoft.Json;

namespace BackEnd
{
    public static class DownloadManager
    {
        public static bool downloadingConfig = false;
		
		public static Responses.Config mainConfig;
		
		public static string ImageHTML;

        public static void SaveConfig(string JSON)
        {   
            mainConfig = JsonConvert.DeserializeObject<Responses.Config>(JSON);
						
            downloadingConfig = false;
        }

		public static void SaveImageHTML (string toSave)
		{
			ImageHTML = toSave;
			
		}
    }
}
