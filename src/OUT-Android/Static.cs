/*
 * Reports whether an active network is connected or connecting; having no active network counts as
 * offline.
 */
using Android.Content;
using Android.Net;

namespace OUTAndroid
{
	public static class Static
	{
		public static bool IsOnline (Context context)
		{
			ConnectivityManager cm = (ConnectivityManager)context.GetSystemService (Context.ConnectivityService);
			NetworkInfo networkInfo = cm.ActiveNetworkInfo;
   
			return ((networkInfo != null) && networkInfo.IsConnectedOrConnecting);
			
		}
	}
}
