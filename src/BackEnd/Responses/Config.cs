/*
 * The shape of the JSON config that DownloadManager.SaveConfig deserializes with Newtonsoft.Json;
 * field names must match the JSON keys.
 */
using Newtonsoft.Json;

namespace BackEnd
{
    public class Responses
    {
        public Responses()
        {
        }
     
        
        public class Config
        {
            /// <summary>
            /// Address of the upload page, fetched by Download for web2 and by
            /// MainActivity.LoadWeb2.
            /// </summary>
            public string image_upload_url;

            public string server_url_iphone;
			
			public string server_url_ipad;
			
			/// <summary>
			/// The phone start page; WebClient also compares page hosts against it to keep
			/// navigation inside the app.
			/// </summary>
			public string server_url_android;
			
			public string server_url_androidtablet;
			
			public string ipad_rotate;
			
			public int ipad_choose_image_x;
			
			public int ipad_choose_image_y;
			
			/// <summary>
			/// Initializers like this 200 remain when the JSON omits the key, because the
			/// deserializer only sets the members it finds.
			/// </summary>
			public int ipad_choose_image_w = 200;
			
			public int ipad_choose_image_h = 200;
			
			
			public int ipad_choose_image_land_x;
			
			public int ipad_choose_image_land_y;
			
			public int ipad_choose_image_land_w = 200;
			
			public int ipad_choose_image_land_h = 200;
			
			
			
			
			public int popup_pad_x;
			
			public int popup_pad_y;
			
			public int popup_pad_mx = 200;
			
			public int popup_pad_my = 200;
			
			
			
			public int popup_pad_land_x;
			
			public int popup_pad_land_y;
			
			public int popup_pad_land_mx = 200;
			
			public int popup_pad_land_my = 200;
			
			
			public int popup_pho_x;
			
			public int popup_pho_y;
			
			public int popup_pho_mx = 200;
			
			public int popup_pho_my = 200;
        }


    }
}
