// Stands in for the data of the app's REST server: the model and an in-memory store, loaded at
// start from seed.json and the client's geo.json; what clients change lives as long as the process.
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace TorteZa.Server
{
    public class User
    {
        public int Id;
        public string Email, Password, Name;
        /// <summary>1 male, 2 female.</summary>
        public int Gender;
        public DateTime DateBirth, RegistrationDate, LastVisitDate;
        public int AccountStatus = 1;
        public int CountryId, RegionId, CityId;
        /// <summary>Last position sent by UpdateUserLocation; null when never sent.</summary>
        public double? Lat, Lon;
        /// <summary>Balance in лав, and moderation points (50 per лав).</summary>
        public int Cash, MP;
        /// <summary>Id of the main photo, or null.</summary>
        public string Photo;
        public bool ActiveSearch, ActiveSearchAllRegions;
        public string DeviceType, DeviceToken;
        /// <summary>Questionnaire answers by their user key (QuestHeight, PartnerAgeFrom…).</summary>
        public Dictionary<string, string> Quest = new Dictionary<string, string>();
        /// <summary>Seed only: the last visit this many minutes before the start.</summary>
        public double VisitedMinutesAgo { set { LastVisitDate = DateTime.Now.AddMinutes(-value); } }
    }

    /// <summary>Base of everything that happened at a time; seed.json gives the time as MinutesAgo.</summary>
    public class Dated
    {
        public DateTime Date = DateTime.Now;
        public double MinutesAgo { set { Date = DateTime.Now.AddMinutes(-value); } }
    }

    public class Photo : Dated
    {
        public string Id;
        public int OwnerId;
        /// <summary>Sum of the ratings given, free (1–5) and paid (10, 100, 500).</summary>
        public int Points;
        /// <summary>Uploaded JPEG; null for seed photos.</summary>
        public byte[] Data;
    }

    public class Comment : Dated
    {
        public int Id, AuthorId;
        public string PhotoId, Text;
    }

    public class Message : Dated
    {
        public int Id, FromId, ToId;
        public string Msg;
        public bool IsRead;
    }

    /// <summary>What someone (FromId, 0 = anonymous) did to OwnerId: Kind is visit, like, comment,
    /// gift, message or photorate; PhotoId and Text as the kind needs.</summary>
    public class Notification : Dated
    {
        public int Id, OwnerId, FromId;
        public string Kind, PhotoId, Text;
        public bool IsViewed;
    }

    /// <summary>A relation From → To: favourite, ban, profile view or dating rating (Liked).</summary>
    public class Link : Dated
    {
        public int From, To;
        public bool Liked;
    }

    /// <summary>A country, region or city of geo.json.</summary>
    public class GeoItem
    {
        public int Id;
        public string Name;
        public List<GeoItem> Regions, Cities;
    }

    public class Store
    {
        public List<User> Users = new List<User>();
        public List<Photo> Photos = new List<Photo>();
        public List<Comment> Comments = new List<Comment>();
        public List<Message> Messages = new List<Message>();
        public List<Notification> Notifications = new List<Notification>();
        public List<Link> Favorites = new List<Link>(), Bans = new List<Link>(), Views = new List<Link>(), Ratings = new List<Link>();
        /// <summary>Login ticket → user id.</summary>
        public Dictionary<string, int> Tickets = new Dictionary<string, int>();
        /// <summary>Credited top-up orders: order id → лав credited.</summary>
        public Dictionary<string, int> Topups = new Dictionary<string, int>();
        public List<GeoItem> Geo;

        public static Store Load()
        {
            var dir = AppContext.BaseDirectory;
            var store = JsonConvert.DeserializeObject<Store>(File.ReadAllText(Path.Combine(dir, "seed.json")));
            store.Geo = JsonConvert.DeserializeObject<List<GeoItem>>(File.ReadAllText(Path.Combine(dir, "geo.json")));
            foreach (var u in store.Users)
            {
                store.SetCity(u, u.CityId);
            }
            return store;
        }

        public User User(int id) => Users.FirstOrDefault(u => u.Id == id);

        /// <summary>Sets the city with its region and country from geo.json; an unknown city gets 0 for both.</summary>
        public void SetCity(User u, int cityId)
        {
            u.CityId = cityId;
            u.CountryId = u.RegionId = 0;
            foreach (var country in Geo)
                foreach (var region in country.Regions)
                    if (region.Cities.Any(c => c.Id == cityId))
                    {
                        u.CountryId = country.Id;
                        u.RegionId = region.Id;
                    }
        }

        public static int NextId<T>(List<T> items, Func<T, int> id) => items.Count == 0 ? 1 : items.Max(id) + 1;

        public static bool Has(List<Link> links, int from, int to) => links.Any(l => l.From == from && l.To == to);

        /// <summary>Adds the relation, or moves it to now when it exists.</summary>
        public static Link Set(List<Link> links, int from, int to)
        {
            links.RemoveAll(l => l.From == from && l.To == to);
            var link = new Link { From = from, To = to };
            links.Add(link);
            return link;
        }

        /// <summary>Tells owner what from did, unless it is the owner's own doing.</summary>
        public void Notify(int ownerId, int fromId, string kind, string photoId = null, string text = null)
        {
            if (ownerId == fromId)
                return;
            Notifications.Add(new Notification { Id = NextId(Notifications, n => n.Id), OwnerId = ownerId, FromId = fromId, Kind = kind, PhotoId = photoId, Text = text });
        }

        public static int Age(User u)
        {
            var today = DateTime.Today;
            var age = today.Year - u.DateBirth.Year;
            return u.DateBirth.Date > today.AddYears(-age) ? age - 1 : age;
        }

        public static bool IsOnline(User u) => u.LastVisitDate > DateTime.Now.AddMinutes(-10);

        /// <summary>Dates as the client reads them: user dates, ISO, and the Russian text of chat rows.</summary>
        public static string Ru(DateTime d) => d.ToString("dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture);
        public static string Iso(DateTime d) => d.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
        public static string RuText(DateTime d) => d.ToString("d MMMM yyyy HH:mm:ss", new CultureInfo("ru-RU"));

        /// <summary>Lowercase hex MD5 of the UTF-8 text, as the client's Util.SCrc.</summary>
        public static string Md5(string s) => Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(s)));

        public static IEnumerable<T> Page<T>(IEnumerable<T> items, int p, int size) => items.Skip(p * size).Take(size);
    }
}
