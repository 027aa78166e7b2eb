using TorteZa.Models.ElraTor;

namespace TorteZa.Droid.CustomRenderer
{
    /// <summary>
    /// Java.Lang.Object wrapper, so a managed Comment can be held as an item of the native adapter.
    /// </summary>
    public class CommentWrapper : Java.Lang.Object
    {
        public Comment comment;

        public CommentWrapper(Comment comment)
        {
            this.comment = comment;
        }
    }
}
