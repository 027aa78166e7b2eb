// Stand-in for Android.Graphics and Android.Graphics.Drawables (Mono.Android): colours, bitmaps
// that know only their size, fonts with no file behind them, and drawables that keep what is set.
using System;
using System.IO;
using System.Threading.Tasks;
using Android.Content.Res;

namespace Android.Graphics
{
	public struct Color
	{
		public Color(int r, int g, int b) : this(r, g, b, 255)
		{
		}

		public Color(int r, int g, int b, int a)
		{
			R = (byte)r;
			G = (byte)g;
			B = (byte)b;
			A = (byte)a;
		}

		public byte R { get; }
		public byte G { get; }
		public byte B { get; }
		public byte A { get; }

		public static Color Black => new Color(0, 0, 0);
		public static Color Gray => new Color(0x88, 0x88, 0x88);
		public static Color White => new Color(255, 255, 255);

		public static Color Argb(int alpha, int red, int green, int blue) => new Color(red, green, blue, alpha);

		public static Color Rgb(int red, int green, int blue) => new Color(red, green, blue);

		/// <summary>
		/// Reads "#RRGGBB" or "#AARRGGBB".
		/// </summary>
		public static Color ParseColor(string colorString)
		{
			var argb = Convert.ToUInt32(colorString.TrimStart('#'), 16);
			if (colorString.Length == 7)
				argb |= 0xFF000000;
			return new Color((int)(argb >> 16) & 255, (int)(argb >> 8) & 255, (int)argb & 255, (int)(argb >> 24));
		}

		public override string ToString() => $"#{A:X2}{R:X2}{G:X2}{B:X2}";
	}

	public enum PaintFlags
	{
		UnderlineText = 8
	}

	public class Paint : Java.Lang.Object
	{
		public float TextSize { get; set; }

		/// <summary>
		/// A rough width with no font: half the text size per character.
		/// </summary>
		public float MeasureText(string text) => (text?.Length ?? 0) * TextSize / 2;
	}

	public class Rect : Java.Lang.Object
	{
		public int Top { get; set; }
		public int Bottom { get; set; }

		public void Set(int left, int top, int right, int bottom)
		{
			Top = top;
			Bottom = bottom;
		}
	}

	public class Matrix : Java.Lang.Object
	{
		/// <summary>
		/// The rotation in degrees set so far.
		/// </summary>
		public float Rotation { get; private set; }

		public bool PreRotate(float degrees)
		{
			Rotation += degrees;
			return true;
		}
	}

	/// <summary>
	/// A font; there is no file behind it.
	/// </summary>
	public class Typeface : Java.Lang.Object
	{
		public static Typeface CreateFromAsset(AssetManager mgr, string path) => new Typeface();
	}

	/// <summary>
	/// A picture that has a size and no pixels.
	/// </summary>
	public sealed class Bitmap : Java.Lang.Object
	{
		public Bitmap(int width, int height)
		{
			Width = width;
			Height = height;
		}

		public int Width { get; }

		public int Height { get; }

		/// <summary>
		/// A width × height part of the source; a quarter turn of the matrix swaps the sides.
		/// </summary>
		public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
			=> m != null && Math.Abs(m.Rotation) % 180 == 90 ? new Bitmap(height, width) : new Bitmap(width, height);

		/// <summary>
		/// Writes a picture with no pixels: just the JPEG header that carries the size.
		/// </summary>
		public bool Compress(CompressFormat format, int quality, Stream stream)
		{
			stream.Write(new byte[] { 0xFF, 0xD8, 0xFF, 0xC0, 0, 11, 8, (byte)(Height >> 8), (byte)Height, (byte)(Width >> 8), (byte)Width, 1, 1, 0x11, 0, 0xFF, 0xD9 });
			return true;
		}

		public sealed class CompressFormat : Java.Lang.Object
		{
			public static CompressFormat Jpeg { get; } = new CompressFormat();
		}

		public sealed class Config : Java.Lang.Object
		{
			public static Config Argb4444 { get; } = new Config();
		}
	}

	/// <summary>
	/// Decodes only the size of PNG and JPEG data; other data gives a 1 × 1 bitmap, no data gives null.
	/// </summary>
	public static class BitmapFactory
	{
		public static Bitmap DecodeByteArray(byte[] data, int offset, int length) => Decode(data.AsSpan(offset, length).ToArray(), null);

		public static Bitmap DecodeFile(string pathName, Options opts) => File.Exists(pathName) ? Decode(File.ReadAllBytes(pathName), opts) : null;

		public static Bitmap DecodeStream(Stream stream) => DecodeStream(stream, null, null);

		public static Bitmap DecodeStream(Stream stream, Rect outPadding, Options opts)
		{
			if (stream == null)
				return null;
			var buffer = new MemoryStream();
			stream.CopyTo(buffer);
			return Decode(buffer.ToArray(), opts);
		}

		public static Task<Bitmap> DecodeStreamAsync(Stream stream) => Task.FromResult(DecodeStream(stream));

		static Bitmap Decode(byte[] data, Options opts)
		{
			if (data.Length == 0)
				return null;
			var (width, height) = ReadSize(data);
			var sample = Math.Max(1, opts?.InSampleSize ?? 1);
			width = Math.Max(1, width / sample);
			height = Math.Max(1, height / sample);
			if (opts != null)
			{
				opts.OutWidth = width;
				opts.OutHeight = height;
				if (opts.InJustDecodeBounds)
					return null;
			}
			return new Bitmap(width, height);
		}

		static (int, int) ReadSize(byte[] d)
		{
			static int BigEndian(byte[] b, int i, int n)
			{
				var v = 0;
				for (var k = 0; k < n; k++)
					v = v << 8 | b[i + k];
				return v;
			}

			// PNG: the IHDR chunk follows the 8-byte signature.
			if (d.Length >= 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
				return (BigEndian(d, 16, 4), BigEndian(d, 20, 4));
			// JPEG: walk the segments up to a start-of-frame one.
			if (d.Length >= 4 && d[0] == 0xFF && d[1] == 0xD8)
			{
				var i = 2;
				while (i + 9 < d.Length && d[i] == 0xFF)
				{
					var marker = d[i + 1];
					if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
						return (BigEndian(d, i + 7, 2), BigEndian(d, i + 5, 2));
					i += 2 + BigEndian(d, i + 2, 2);
				}
			}
			return (1, 1);
		}

		public class Options : Java.Lang.Object
		{
			public bool InJustDecodeBounds { get; set; }
			public int InSampleSize { get; set; }
			public Bitmap.Config InPreferredConfig { get; set; }
			public bool InPurgeable { get; set; }
			public bool InInputShareable { get; set; }
			public int OutWidth { get; set; }
			public int OutHeight { get; set; }
		}
	}
}

namespace Android.Graphics.Drawables
{
	public class Drawable : Java.Lang.Object
	{
		/// <summary>
		/// The drawable resource it was loaded from (Resources.GetDrawable), else 0.
		/// </summary>
		public int ResourceId { get; internal set; }

		public Rect Bounds { get; } = new Rect();

		public void SetBounds(int left, int top, int right, int bottom) => Bounds.Set(left, top, right, bottom);
	}

	public class BitmapDrawable : Drawable
	{
		public BitmapDrawable(Bitmap bitmap)
		{
			Bitmap = bitmap;
		}

		public Bitmap Bitmap { get; }
	}

	public class PaintDrawable : Drawable
	{
		public PaintDrawable(Color color)
		{
			Color = color;
		}

		public Color Color { get; }
	}
}
