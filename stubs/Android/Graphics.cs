// Stands in for the Android device: bitmaps on Mono's System.Drawing, the locale, URLs and files of Java.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Drawing = System.Drawing;
using System.Drawing.Imaging;

namespace Android.Graphics
{
	public class Bitmap
	{
		internal Drawing.Bitmap Image;

		public enum CompressFormat
		{
			Jpeg
		}

		public int Width {
			get { return Image.Width; }
		}

		public int Height {
			get { return Image.Height; }
		}

		/// <summary>
		/// The format is ignored: this stub always writes JPEG and returns true, whereas Android
		/// uses the format it is given.
		/// </summary>
		public bool Compress (CompressFormat format, int quality, Stream stream)
		{
			var parameters = new EncoderParameters (1);
			parameters.Param [0] = new EncoderParameter (Encoder.Quality, (long) quality);
			Image.Save (stream, ImageCodecInfo.GetImageEncoders ().First (c => c.FormatID == ImageFormat.Jpeg.Guid), parameters);
			return true;
		}

		public void Recycle ()
		{
			Image.Dispose ();
		}

		public static Bitmap CreateBitmap (Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
		{
			var part = source.Image.Clone (new Drawing.Rectangle (x, y, width, height), source.Image.PixelFormat);
			return new Bitmap { Image = new Drawing.Bitmap (part, (int) Math.Round (width * m.ScaleX), (int) Math.Round (height * m.ScaleY)) };
		}
	}

	public static class BitmapFactory
	{
		public class Options
		{
			public bool InScaled { get; set; }
		}

		/// <summary>
		/// A file that cannot be decoded throws here, whereas Android's DecodeFile returns null.
		/// </summary>
		public static Bitmap DecodeFile (string pathName)
		{
			return new Bitmap { Image = new Drawing.Bitmap (new MemoryStream (File.ReadAllBytes (pathName))) };
		}

		public static Bitmap DecodeFile (string pathName, Options opts)
		{
			return DecodeFile (pathName);
		}
	}

	public class Matrix
	{
		internal float ScaleX = 1, ScaleY = 1;

		public bool PostScale (float sx, float sy)
		{
			ScaleX *= sx;
			ScaleY *= sy;
			return true;
		}
	}
}

namespace Java.Util
{
	public class Locale
	{
		public static Locale Default {
			get { return new Locale (); }
		}

		public string Language {
			get { return CultureInfo.CurrentCulture.TwoLetterISOLanguageName; }
		}
	}
}

namespace Java.Net
{
	public class URL
	{
		readonly Uri uri;

		public URL (string spec)
		{
			uri = new Uri (spec);
			if (!new [] { "http", "https", "ftp", "file", "jar" }.Contains (uri.Scheme))
				throw new UriFormatException ("unknown protocol: " + uri.Scheme);
		}

		public string Host {
			get { return uri.Host; }
		}
	}
}

namespace Java.IO
{
	public class FileOutputStream : FileStream
	{
		public FileOutputStream (string name) : base (name, FileMode.Create)
		{
		}
	}
}
