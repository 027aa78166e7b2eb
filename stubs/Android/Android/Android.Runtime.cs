// Stand-in for Android.Runtime (Mono.Android): how a wrapper owns its Java handle.
namespace Android.Runtime
{
	public enum JniHandleOwnership
	{
		DoNotTransfer = 0
	}
}
