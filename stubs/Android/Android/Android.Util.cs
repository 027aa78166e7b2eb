// Stand-in for Android.Util (Mono.Android): display metrics, size units and attribute sets.
namespace Android.Util
{
	public class DisplayMetrics : Java.Lang.Object
	{
		public float Density { get; set; }
		public int WidthPixels { get; set; }
		public int HeightPixels { get; set; }
		public float Xdpi { get; set; }
	}

	public enum ComplexUnitType
	{
		Px = 0,
		Sp = 2
	}

	public interface IAttributeSet
	{
	}
}
