// Stands in for the app's /restcomment/ methods (CommentDAL): a photo's comments, send and delete.
using Newtonsoft.Json.Linq;
using static TorteZa.Server.Call;

namespace TorteZa.Server
{
    static class CommentApi
    {
        public static readonly Dictionary<string, Func<Call, IResult>> Methods = new Dictionary<string, Func<Call, IResult>>(StringComparer.OrdinalIgnoreCase)
        {
            ["GetComments"] = GetComments,
            ["SendComment"] = SendComment,
            ["DeleteComment"] = DeleteComment,
        };

        static JObject ToJson(Call c, Comment x) => new JObject
        {
            ["Id"] = x.Id, ["PhotoId"] = x.PhotoId, ["AuthorId"] = x.AuthorId, ["Name"] = c.Store.User(x.AuthorId)?.Name ?? "",
            ["Date"] = Store.Ru(x.Date), ["Text"] = x.Text,
        };

        /// <summary>Skips the offset newest, takes the next count and returns them oldest first.</summary>
        static IResult GetComments(Call c)
        {
            var page = c.Store.Comments.Where(x => x.PhotoId == c.Str("photoId")).OrderByDescending(x => x.Date).ThenByDescending(x => x.Id)
                .Skip(c.Int("offset")).Take(c.Int("count")).Reverse();
            return Json(new JArray(page.Select(x => ToJson(c, x))));
        }

        /// <summary>Stores the caller's comment and tells the photo's owner.</summary>
        static IResult SendComment(Call c)
        {
            var photo = PhotoApi.Find(c);
            if (photo == null)
                return Text("Фото не найдено");
            var comment = new Comment { Id = Store.NextId(c.Store.Comments, x => x.Id), PhotoId = photo.Id, AuthorId = c.Me.Id, Text = c.Str("text") ?? "" };
            c.Store.Comments.Add(comment);
            c.Store.Notify(photo.OwnerId, c.Me.Id, "comment", photo.Id, comment.Text);
            return Json(ToJson(c, comment));
        }

        /// <summary>Only the author or the photo's owner may delete.</summary>
        static IResult DeleteComment(Call c)
        {
            var comment = c.Store.Comments.FirstOrDefault(x => x.Id == c.Int("commentId"));
            if (comment == null)
                return Text("Комментарий не найден");
            if (comment.AuthorId != c.Me.Id && c.Store.Photos.FirstOrDefault(p => p.Id == comment.PhotoId)?.OwnerId != c.Me.Id)
                return Text("У вас нет прав для удаления данного комментария");
            c.Store.Comments.Remove(comment);
            return Text("Комментарий удален");
        }
    }
}
