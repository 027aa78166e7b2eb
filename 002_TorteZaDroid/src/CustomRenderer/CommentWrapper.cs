using TorteZa.Models.ElraTor;

namespace TorteZa.Droid.CustomRenderer
{
    /// <summary>
    /// Java.Lang.Object wrapper, so a managed Comment can be held as an item of the native adapter.
    /// </summary>
    public class CommentWrapper : Java.Lang.Object
    {
        public Comment msg;

        public CommentWrapper(Comment msg)
        {
            this.msg = msg;
        }
    }
}
