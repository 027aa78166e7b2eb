// Stand-in for Syncfusion SfAutoComplete's Android renderer (Syncfusion.SfAutoComplete.XForms.Droid).
using Android.Content;
using Android.Views;
using Android.Widget;
using Xamarin.Forms.Platform.Android;

namespace Syncfusion.SfAutoComplete.XForms.Droid
{
	/// <summary>
	/// The native autocomplete: a group holding the edit text the user types in.
	/// </summary>
	public class NativeAutoComplete : ViewGroup
	{
		public NativeAutoComplete(Context context) : base(context)
		{
			AutoEditText = new EditText(context);
			AddView(AutoEditText);
		}

		public EditText AutoEditText { get; }
	}

	public class SfAutoCompleteRenderer : ViewRenderer<SfAutoComplete, NativeAutoComplete>
	{
		protected override void OnElementChanged(ElementChangedEventArgs<SfAutoComplete> e)
		{
			if (e.NewElement != null && Control == null)
				SetNativeControl(new NativeAutoComplete(Context));
			base.OnElementChanged(e);
		}
	}
}
