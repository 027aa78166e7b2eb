// Stand-in for Android.Resource (Mono.Android): ids of the platform's own resources.
namespace Android
{
	public sealed class Resource
	{
		public sealed class Layout
		{
			public const int SimpleSpinnerItem = 17367048;
		}
	}
}
