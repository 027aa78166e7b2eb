namespace TorteZa.Views._Shared
{
    using Xamarin.Forms;

    /// <summary>
    /// The my picker. Only its renderer differs from a plain Picker.
    /// </summary>
    public class MyPicker : Picker
    {
    }
}
