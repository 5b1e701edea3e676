/*
 * Turns a file name into a path inside the app's Personal folder, where the photo and the
 * downloaded page are kept.
 */
using System;

using Android.Content;
using Android.Views;

using System.IO;

namespace BackEnd
{
	public static class FileManager
	{
		public static string PathTo (string file)
		{
			
			
			var dir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
			
			
			dir = Path.Combine(dir,file);
			
			return dir;
		}
	}
}
