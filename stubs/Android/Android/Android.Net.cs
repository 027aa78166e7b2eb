// Stand-in for Android.Net.Uri (Mono.Android): a content address kept as its string.
namespace Android.Net
{
	public class Uri : Java.Lang.Object
	{
		readonly string uriString;

		Uri(string uriString)
		{
			this.uriString = uriString;
		}

		public static Uri Parse(string uriString) => new Uri(uriString);

		public override string ToString() => uriString;
	}
}
