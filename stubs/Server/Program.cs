// Stands in for the app's REST server (https://app.example/rest{user,photo,comment,mail,payment}/…),
// which can't be had: an ASP.NET Core minimal API over the in-memory Store (shared/DESIGN.md §4).
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace TorteZa.Server
{
    public static class Program
    {
        /// <summary>A test may hold a request until the task returned for it ends; null holds none.</summary>
        public static Func<HttpRequest, Task> Hold;

        /// <summary>Methods that need no signed-in caller.</summary>
        static readonly HashSet<string> Anonymous = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "login", "Registration", "LogMobileError" };

        public static void Main(string[] args)
        {
            var i = Array.IndexOf(args, "--urls");
            var app = Start(i >= 0 && i + 1 < args.Length ? args[i + 1] : "http://127.0.0.1:5080");
            Console.WriteLine("TorteZa server on " + string.Join(", ", app.Urls));
            app.WaitForShutdown();
        }

        /// <summary>Starts the server on url ("http://127.0.0.1:0" picks a free port; read it from
        /// app.Urls) with a fresh store loaded from seed.json.</summary>
        public static WebApplication Start(string url)
        {
            var builder = WebApplication.CreateBuilder();
            builder.WebHost.UseUrls(url);
            builder.Logging.ClearProviders();
            var app = builder.Build();
            var store = Store.Load();

            MapArea(app, store, "restuser", UserApi.Methods);
            MapArea(app, store, "restphoto", PhotoApi.Methods);
            MapArea(app, store, "restcomment", CommentApi.Methods);
            MapArea(app, store, "restmail", MailApi.Methods);
            MapArea(app, store, "restpayment", PaymentApi.Methods);
            // Uploaded photos; FullSizeUrl points here. Seed photos have no image data.
            app.MapGet("/photos/{id}.jpg", (string id) =>
            {
                Photo photo;
                lock (store)
                    photo = store.Photos.FirstOrDefault(p => p.Id == id);
                return photo?.Data == null ? Results.NotFound() : Results.Bytes(photo.Data, "image/jpeg");
            });
            app.StartAsync().GetAwaiter().GetResult();
            return app;
        }

        /// <summary>Answers /{area}/{method} with the method of that name, any casing, GET or POST.
        /// The caller is the user of the cookie "ticket"; without one only Anonymous methods run,
        /// others get 401. Every call of a signed-in user counts as a visit.</summary>
        static void MapArea(WebApplication app, Store store, string area, Dictionary<string, Func<Call, IResult>> methods)
        {
            app.Map("/" + area + "/{method}", async (HttpContext http, string method) =>
            {
                if (!methods.TryGetValue(method, out var handler))
                    return Results.NotFound();
                await (Hold?.Invoke(http.Request) ?? Task.CompletedTask);
                var call = new Call { Http = http, Store = store };
                if (http.Request.HasFormContentType)
                    call.Form = await http.Request.ReadFormAsync();
                lock (store)
                {
                    var ticket = http.Request.Cookies["ticket"];
                    if (ticket != null && store.Tickets.TryGetValue(ticket, out var id))
                        call.Me = store.User(id);
                    if (call.Me == null && !Anonymous.Contains(method))
                        return Results.StatusCode(401);
                    if (call.Me != null)
                        call.Me.LastVisitDate = DateTime.Now;
                    return handler(call);
                }
            });
        }
    }

    /// <summary>One request: the caller, its parameters (query or form) and the answers.</summary>
    public class Call
    {
        public HttpContext Http;
        public IFormCollection Form;
        public Store Store;
        /// <summary>The signed-in caller, or null.</summary>
        public User Me;

        public string Str(string name)
        {
            string value = Http.Request.Query[name];
            return value ?? (Form == null ? null : (string)Form[name]);
        }

        public int Int(string name) => int.TryParse(Str(name), out var i) ? i : 0;

        public double Double(string name) => double.TryParse(Str(name), NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : 0;

        /// <summary>true/True/1.</summary>
        public bool Bool(string name) => Str(name) is string s && (s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase));

        /// <summary>The address this server was reached at, for absolute photo URLs.</summary>
        public string BaseUrl => Http.Request.Scheme + "://" + Http.Request.Host;

        public string PhotoUrl(string photoId) => BaseUrl + "/photos/" + photoId + ".jpg";

        public static IResult Text(string text) => Results.Text(text, "text/plain; charset=utf-8");

        public static IResult Json(JToken json) => Results.Text(json.ToString(Newtonsoft.Json.Formatting.None), "application/json; charset=utf-8");

        /// <summary>The user named by the parameter, or null.</summary>
        public User Target(string name) => Store.User(Int(name));
    }
}
