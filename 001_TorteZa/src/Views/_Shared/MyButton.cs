namespace TorteZa.Views._Shared
{
    using Xamarin.Forms;

    /// <summary>
    /// The button whose renderer re-sets its text on every state change and passes native clicks
    /// to SendClicked.
    /// </summary>
    public class MyButton : Button
    {
    }
}
