// Stand-in for Android.OS (Mono.Android): the saved-state bundle and the platform version of
// the stand-in phone.
namespace Android.OS
{
	public class Bundle : Java.Lang.Object
	{
	}

	public enum BuildVersionCodes
	{
		P = 28
	}

	public static class Build
	{
		public static class VERSION
		{
			/// <summary>
			/// The stand-in phone runs Android 9 (API 28).
			/// </summary>
			public static BuildVersionCodes SdkInt => BuildVersionCodes.P;
		}
	}
}
