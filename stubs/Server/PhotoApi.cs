// Stands in for the app's /restphoto/ methods (PhotoDAL): a user's photos, upload, main photo,
// delete and free rating.
using Newtonsoft.Json.Linq;
using static TorteZa.Server.Call;

namespace TorteZa.Server
{
    static class PhotoApi
    {
        public static readonly Dictionary<string, Func<Call, IResult>> Methods = new Dictionary<string, Func<Call, IResult>>(StringComparer.OrdinalIgnoreCase)
        {
            ["GetUserPhotos"] = GetUserPhotos,
            ["UploadPhoto"] = UploadPhoto,
            ["MakeMainPhoto"] = c => Own(c, p =>
            {
                c.Me.Photo = p.Id;
                return "Фото сделано главным";
            }),
            ["DeletePhoto"] = c => Own(c, p =>
            {
                c.Store.Photos.Remove(p);
                c.Store.Comments.RemoveAll(x => x.PhotoId == p.Id);
                if (c.Me.Photo == p.Id)
                    c.Me.Photo = c.Store.Photos.LastOrDefault(x => x.OwnerId == c.Me.Id)?.Id;
                return "Фото удалено";
            }),
            ["PhotoRate"] = PhotoRate,
        };

        public static Photo Find(Call c) => c.Store.Photos.FirstOrDefault(p => p.Id == c.Str("photoId"));

        /// <summary>The main photo first, then the others in upload order.</summary>
        static IResult GetUserPhotos(Call c)
        {
            var main = c.Target("userId")?.Photo;
            var photos = c.Store.Photos.Where(p => p.OwnerId == c.Int("userId")).OrderByDescending(p => p.Id == main).ThenBy(p => p.Date);
            return Json(new JArray(photos.Select(p => new JObject
            {
                ["id"] = p.Id, ["FullSizeUrl"] = c.PhotoUrl(p.Id), ["commentCount"] = c.Store.Comments.Count(x => x.PhotoId == p.Id),
            })));
        }

        /// <summary>The multipart part "file" becomes the caller's photo, and the main one when there is none.</summary>
        static IResult UploadPhoto(Call c)
        {
            var file = c.Form?.Files["file"];
            if (file == null || file.Length == 0)
                return Json(new JObject { ["ID"] = "" });
            var data = new MemoryStream();
            file.CopyTo(data);
            var photo = new Photo { Id = Guid.NewGuid().ToString("N"), OwnerId = c.Me.Id, Data = data.ToArray() };
            c.Store.Photos.Add(photo);
            c.Me.Photo ??= photo.Id;
            return Json(new JObject { ["ID"] = photo.Id });
        }

        /// <summary>Runs act on the caller's own photo.</summary>
        static IResult Own(Call c, Func<Photo, string> act)
        {
            var photo = Find(c);
            if (photo == null)
                return Text("Фото не найдено");
            return Text(photo.OwnerId == c.Me.Id ? act(photo) : "Это не ваше фото");
        }

        /// <summary>Free ratings are 1 to 5; higher ones are paid (restpayment).</summary>
        static IResult PhotoRate(Call c)
        {
            var photo = Find(c);
            var rate = c.Int("rate");
            if (photo == null)
                return Text("Фото не найдено");
            if (rate < 1 || rate > 5)
                return Text("бесплатно можно поставить от 1 до 5");
            photo.Points += rate;
            return Text(rate + " принята");
        }
    }
}
