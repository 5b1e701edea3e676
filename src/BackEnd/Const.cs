/*
 * Shared constants: the config download address, the request-type keys that Download switches on,
 * and the stored photo file name.
 */
namespace BackEnd
{
    public static class Const
    {
		
		public const string configserver = "http://config.example/MIC_config_Telvovik/MIC_output_config_live.json";
		
		public const string REQUEST_TYPE_CONFIG= "config";
		public const string REQUEST_TYPE_WEB2 = "web2";
		
		public const string photo="photo.jpg";
    }
}
