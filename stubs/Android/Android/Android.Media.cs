// Stand-in for Android.Media (Mono.Android): EXIF data that reads nothing, and ringtones that are
// written to the console instead of sounding.
using System;
using Android.Content;

namespace Android.Media
{
	public class ExifInterface : Java.Lang.Object
	{
		public const string TagOrientation = "Orientation";

		public ExifInterface(string filename)
		{
		}

		/// <summary>
		/// Always null: no tag is read from the file.
		/// </summary>
		public string GetAttribute(string tag) => null;
	}

	public enum RingtoneType
	{
		Notification = 2
	}

	public class Ringtone : Java.Lang.Object
	{
		readonly Net.Uri uri;

		internal Ringtone(Net.Uri uri)
		{
			this.uri = uri;
		}

		public void Play() => Console.WriteLine("ringtone: " + uri);
	}

	public static class RingtoneManager
	{
		public static Net.Uri GetDefaultUri(RingtoneType type) => Net.Uri.Parse("content://settings/system/" + type.ToString().ToLowerInvariant() + "_sound");

		public static Ringtone GetRingtone(Context context, Net.Uri ringtoneUri) => new Ringtone(ringtoneUri);
	}
}
