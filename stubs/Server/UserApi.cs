// Stands in for the app's /restuser/ methods (UserDAL): sign-in and registration, profiles, the
// lists of people, likes, favourites, bans, notifications, questionnaire, device token, error log
// and top-up.
using System.Globalization;
using Newtonsoft.Json.Linq;
using static TorteZa.Server.Call;

namespace TorteZa.Server
{
    static class UserApi
    {
        public static readonly Dictionary<string, Func<Call, IResult>> Methods = new Dictionary<string, Func<Call, IResult>>(StringComparer.OrdinalIgnoreCase)
        {
            ["login"] = Login,
            ["Registration"] = Registration,
            ["GetUserByIdJSON"] = GetUserById,
            ["GetNewCount"] = c => Text(c.Store.Messages.Count(m => m.ToId == c.Me.Id && !m.IsRead) + "_" + c.Store.Notifications.Count(n => n.OwnerId == c.Me.Id && !n.IsViewed)),
            ["UpdateUserLocation"] = c => { c.Me.Lat = c.Double("x"); c.Me.Lon = c.Double("y"); return Ok; },
            ["GetNearUsers"] = GetNearUsers,
            ["GetOnlineUsers"] = c => List(c, Store.Page(Others(c).Where(u => Store.IsOnline(u) && (c.Int("cityId") == 0 || u.CityId == c.Int("cityId")) && (c.Int("gender") == 0 || u.Gender == c.Int("gender"))).OrderByDescending(u => u.LastVisitDate), c.Int("p"), Size(c))),
            ["GetActiveSearchUsers"] = c => List(c, c.Store.Users.Where(u => u.ActiveSearch && (u.ActiveSearchAllRegions || u.RegionId == c.Me.RegionId))),
            ["GetBeautyUsers"] = c => Top(c, c.Store.Users.Where(u => u.Photo != null), u => c.Store.Photos.Where(p => p.OwnerId == u.Id).Sum(p => p.Points)),
            ["GetPopularUsers"] = c => Top(c, c.Store.Users, u => c.Store.Ratings.Count(r => r.To == u.Id && r.Liked)),
            ["GetFavoriteUsers"] = c => List(c, Store.Page(Linked(c, c.Store.Favorites, true), c.Int("p"), Size(c))),
            ["GetGuestUsers"] = c => List(c, Store.Page(Linked(c, c.Store.Views, false), c.Int("p"), Size(c))),
            ["GetSeenUsers"] = c => List(c, Store.Page(Linked(c, c.Store.Views, true), c.Int("p"), Size(c))),
            ["GetRecomendedUsers"] = GetRecomendedUsers,
            ["SearchUsers"] = SearchUsers,
            ["ViewUserDating"] = ViewUserDating,
            ["ViewUser"] = ViewUser,
            ["AddUserToFavorites"] = c => Act(c, u => Store.Set(c.Store.Favorites, c.Me.Id, u.Id), "Добавлен в избранные"),
            ["RemoveUserFromFavorites"] = c => Act(c, u => c.Store.Favorites.RemoveAll(l => l.From == c.Me.Id && l.To == u.Id), "Удален из избранных"),
            ["BanUser"] = c => Act(c, u => Store.Set(c.Store.Bans, c.Me.Id, u.Id), "Забанен"),
            ["UnbanUser"] = c => Act(c, u => c.Store.Bans.RemoveAll(l => l.From == c.Me.Id && l.To == u.Id), "Разбанен"),
            ["GetUserNotifications"] = GetUserNotifications,
            ["SaveDateForm1"] = SaveDateForm1,
            ["SaveDateForm2"] = c => SaveQuest(c, Form2),
            ["SaveDateForm3"] = c => SaveQuest(c, Form3),
            ["LogMobileError"] = c => { Console.WriteLine("LogMobileError (" + (c.Me?.Id ?? 0) + "): " + c.Str("message")); return Ok; },
            ["UpdateUserMobileInfo"] = c => { c.Me.DeviceType = c.Str("type"); c.Me.DeviceToken = c.Str("key"); return Ok; },
            ["TopupLove"] = TopupLove,
        };

        /// <summary>Questionnaire form fields → user keys.</summary>
        static readonly Dictionary<string, string> Form2 = new Dictionary<string, string>
        {
            ["height"] = "QuestHeight", ["weight"] = "QuestWeight", ["nationality"] = "QuestNationality", ["body"] = "QuestAppearanceBody",
            ["hairColor"] = "QuestAppearanceHairColor", ["eyeColor"] = "QuestAppearanceEyeColor", ["religion"] = "QuestReligion",
            ["religionRelation"] = "QuestReligionRelation", ["education"] = "QuestEducation", ["languages"] = "QuestLanguages",
            ["tatarLanguageSkill"] = "QuestTatarLanguageSkill", ["business"] = "QuestBusiness", ["financialStatus"] = "QuestFinancialStatus",
            ["profStatus"] = "QuestProfStatus", ["married"] = "QuestMarried", ["childs"] = "QuestChilds", ["houseType"] = "QuestHouseType",
            ["transport"] = "QuestTransport", ["cottage"] = "QuestCottage", ["sexExperience"] = "QuestSexExperience", ["smoke"] = "QuestSmoke",
            ["alchohol"] = "QuestAlcohol", ["traveling"] = "QuestTraveling", ["immigration"] = "QuestImigration",
        };

        static readonly Dictionary<string, string> Form3 = new Dictionary<string, string>
        {
            ["userQuestMeetingFor"] = "QuestMeetingFor", ["userPartnerLookingFor"] = "PartnerLookingFor", ["userPartnerAgeFrom"] = "PartnerAgeFrom",
            ["userPartnerAgeTo"] = "PartnerAgeTo", ["userPartnerHeightFrom"] = "PartnerHeightFrom", ["userPartnerHeightTo"] = "PartnerHeightTo",
        };

        /// <summary>Google Play packages → лав credited.</summary>
        static readonly Dictionary<string, int> Packages = new Dictionary<string, int> { ["love5"] = 5, ["love20"] = 20, ["love50"] = 55, ["love100"] = 115 };

        /// <summary>The answer of calls whose reply the client ignores, and of the questionnaire saves.</summary>
        static IResult Ok => Text("\"ok\"");

        /// <summary>A user as the client's UserV1 reads it; the flags are relative to the caller, the
        /// balance only for the caller.</summary>
        public static JObject ToJson(Call c, User u, double? range = null)
        {
            var o = new JObject
            {
                ["Id"] = u.Id, ["Name"] = u.Name, ["LastVisitDate"] = Store.Ru(u.LastVisitDate), ["DateBirth"] = Store.Ru(u.DateBirth),
                ["Age"] = Store.Age(u), ["PhotoCount"] = c.Store.Photos.Count(p => p.OwnerId == u.Id), ["AccountStatus"] = u.AccountStatus,
                ["Location"] = u.CountryId + "_" + u.RegionId + "_" + u.CityId, ["Gender"] = u.Gender, ["Photo"] = u.Photo,
                ["IsFavorite"] = Store.Has(c.Store.Favorites, c.Me.Id, u.Id), ["IsBaned"] = Store.Has(c.Store.Bans, c.Me.Id, u.Id),
            };
            foreach (var q in u.Quest)
                o[q.Key] = q.Value;
            if (range != null)
                o["Range"] = Math.Round(range.Value);
            if (u == c.Me)
            {
                o["Cash"] = u.Cash;
                o["MP"] = u.MP;
                o["RegistrationDate"] = Store.Ru(u.RegistrationDate);
            }
            return o;
        }

        static IResult List(Call c, IEnumerable<User> users) => Json(new JArray(users.Select(u => ToJson(c, u))));

        /// <summary>Active users other than the caller.</summary>
        static IEnumerable<User> Others(Call c) => c.Store.Users.Where(u => u != c.Me && u.AccountStatus == 1);

        static int Size(Call c) => c.Int("pageSize") > 0 ? c.Int("pageSize") : 20;

        /// <summary>0 means no bound.</summary>
        static bool AgeIn(User u, int from, int to) => (from == 0 || Store.Age(u) >= from) && (to == 0 || Store.Age(u) <= to);

        /// <summary>The other ends of the caller's relations (fromMe) or of those towards the caller, newest first.</summary>
        static IEnumerable<User> Linked(Call c, List<Link> links, bool fromMe) =>
            links.Where(l => (fromMe ? l.From : l.To) == c.Me.Id).OrderByDescending(l => l.Date).Select(l => c.Store.User(fromMe ? l.To : l.From)).Where(u => u != null);

        static IResult Act(Call c, Action<User> act, string done)
        {
            var u = c.Target("id");
            if (u == null)
                return Text("Пользователь не найден");
            act(u);
            return Text(done);
        }

        static IResult Login(Call c)
        {
            var email = c.Str("email")?.Trim();
            var user = c.Store.Users.FirstOrDefault(u => string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase) && u.Password == c.Str("password"));
            return user == null ? Json(new JObject { ["status"] = "0" }) : SignIn(c, user);
        }

        static IResult Registration(Call c)
        {
            var email = c.Str("email")?.Trim();
            if (c.Store.Users.Any(u => string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase)))
                return Text("Пользователь с таким email уже существует");
            var user = new User
            {
                Id = Store.NextId(c.Store.Users, u => u.Id), Email = email, Password = c.Str("password"), Name = c.Str("name"), Gender = c.Int("gender"),
                DateBirth = new DateTime(c.Int("year"), c.Int("month"), c.Int("day")), RegistrationDate = DateTime.Now, LastVisitDate = DateTime.Now,
            };
            c.Store.SetCity(user, c.Int("cityId"));
            c.Store.Users.Add(user);
            return SignIn(c, user);
        }

        /// <summary>A new ticket for the user, with the user's own profile.</summary>
        static IResult SignIn(Call c, User user)
        {
            var ticket = Guid.NewGuid().ToString("N");
            c.Store.Tickets[ticket] = user.Id;
            c.Me = user;
            user.LastVisitDate = DateTime.Now;
            return Json(new JObject { ["status"] = "1", ["ticket"] = ticket, ["user"] = ToJson(c, user) });
        }

        /// <summary>An unknown id gives a valid user with AccountStatus 0 ("Пользователь удален").</summary>
        static IResult GetUserById(Call c)
        {
            var u = c.Target("id");
            return Json(u != null ? ToJson(c, u) : new JObject
            {
                ["Id"] = c.Int("id"), ["Name"] = "", ["LastVisitDate"] = Store.Ru(DateTime.MinValue), ["Age"] = 0, ["PhotoCount"] = 0,
                ["AccountStatus"] = 0, ["Location"] = "0_0_0", ["Gender"] = 1,
            });
        }

        /// <summary>Users whose position is known, nearest to x (latitude), y (longitude) first, with Range in metres.</summary>
        static IResult GetNearUsers(Call c)
        {
            double lat = c.Double("x") * Math.PI / 180, lon = c.Double("y") * Math.PI / 180;
            var near = Others(c).Where(u => u.Lat != null).Select(u =>
            {
                double lat2 = u.Lat.Value * Math.PI / 180, lon2 = u.Lon.Value * Math.PI / 180;
                var h = Math.Pow(Math.Sin((lat2 - lat) / 2), 2) + Math.Cos(lat) * Math.Cos(lat2) * Math.Pow(Math.Sin((lon2 - lon) / 2), 2);
                return (User: u, Range: 2 * 6371000 * Math.Asin(Math.Sqrt(h)));
            }).OrderBy(t => t.Range);
            return Json(new JArray(Store.Page(near, c.Int("p"), Size(c)).Select(t => ToJson(c, t.User, t.Range))));
        }

        /// <summary>Guys and girls by score, 10 of each per page; inMyRegion and inMyAgeCategory
        /// (within 5 years) narrow them to the caller's.</summary>
        static IResult Top(Call c, IEnumerable<User> users, Func<User, int> score)
        {
            var ranked = users.Where(u => u.AccountStatus == 1 && (!c.Bool("inMyRegion") || u.RegionId == c.Me.RegionId)
                && (!c.Bool("inMyAgeCategory") || Math.Abs(Store.Age(u) - Store.Age(c.Me)) <= 5)).OrderByDescending(score).ThenBy(u => u.Id).ToList();
            return Json(new JObject
            {
                ["Guys"] = new JArray(Store.Page(ranked.Where(u => u.Gender == 1), c.Int("p"), 10).Select(u => ToJson(c, u))),
                ["Girls"] = new JArray(Store.Page(ranked.Where(u => u.Gender == 2), c.Int("p"), 10).Select(u => ToJson(c, u))),
            });
        }

        /// <summary>The next 10 for the dating carousel: the opposite gender unless one is given,
        /// without users the caller rated, and without bans either way.</summary>
        static IResult GetRecomendedUsers(Call c)
        {
            var s = c.Store;
            var gender = c.Int("gender") > 0 ? c.Int("gender") : 3 - c.Me.Gender;
            return List(c, Others(c).Where(u => u.Gender == gender && AgeIn(u, c.Int("ageFrom"), c.Int("ageTo")) && (c.Int("cityId") == 0 || u.CityId == c.Int("cityId"))
                && !Store.Has(s.Ratings, c.Me.Id, u.Id) && !Store.Has(s.Bans, c.Me.Id, u.Id) && !Store.Has(s.Bans, u.Id, c.Me.Id))
                .OrderByDescending(u => u.LastVisitDate).Take(10));
        }

        /// <summary>20 a page, recently active first; 0 means any for gender, ages and places.</summary>
        static IResult SearchUsers(Call c)
        {
            int gender = c.Int("Gender"), country = c.Int("CountryID"), region = c.Int("RegionID"), city = c.Int("CityID");
            var found = Others(c).Where(u => (gender == 0 || u.Gender == gender) && AgeIn(u, c.Int("AgeFrom"), c.Int("AgeTo"))
                && (country == 0 || u.CountryId == country) && (region == 0 || u.RegionId == region) && (city == 0 || u.CityId == city)
                && (!c.Bool("IsOnline") || Store.IsOnline(u)) && (!c.Bool("OnlyWithPhoto") || u.Photo != null));
            return List(c, Store.Page(found.OrderByDescending(u => u.LastVisitDate), c.Int("p"), 20));
        }

        /// <summary>Like (isLiked=1) or skip in the carousel; a like tells the user.</summary>
        static IResult ViewUserDating(Call c)
        {
            var u = c.Target("userId");
            if (u != null)
            {
                Store.Set(c.Store.Ratings, c.Me.Id, u.Id).Liked = c.Bool("isLiked");
                if (c.Bool("isLiked"))
                    c.Store.Notify(u.Id, c.Me.Id, "like");
            }
            return Ok;
        }

        /// <summary>A profile view: feeds guests and seen, and tells the user (one unseen visit per visitor).</summary>
        static IResult ViewUser(Call c)
        {
            var u = c.Target("userId");
            if (u != null && u != c.Me)
            {
                Store.Set(c.Store.Views, c.Me.Id, u.Id);
                c.Store.Notifications.RemoveAll(n => n.Kind == "visit" && n.OwnerId == u.Id && n.FromId == c.Me.Id && !n.IsViewed);
                c.Store.Notify(u.Id, c.Me.Id, "visit");
            }
            return Ok;
        }

        /// <summary>The caller's notifications, newest first; p is 1-based (0 and 1 give the first
        /// page). Returned ones count as seen.</summary>
        static IResult GetUserNotifications(Call c)
        {
            var page = Store.Page(c.Store.Notifications.Where(n => n.OwnerId == c.Me.Id).OrderByDescending(n => n.Date).ThenByDescending(n => n.Id),
                Math.Max(c.Int("p") - 1, 0), Size(c)).ToList();
            var json = new JArray(page.Select(n => NotificationJson(c, n)));
            page.ForEach(n => n.IsViewed = true);
            return Json(json);
        }

        static JObject NotificationJson(Call c, Notification n)
        {
            var from = c.Store.User(n.FromId);
            var who = from == null ? "" : "<ua_" + from.Id + ">" + from.Name + "</ua> ";
            var a = from?.Gender == 2 ? "а" : "";
            var description = n.Kind switch
            {
                "visit" => who + "посетил" + a + " вашу анкету",
                "like" => who + "хочет с вами познакомиться",
                "comment" => who + "оставил" + a + " комментарий к вашей фотографии",
                "gift" => from == null ? "Вам подарили подарок" : who + "подарил" + a + " вам подарок",
                "message" => who + "написал" + a + " вам сообщение",
                "photorate" => who + "оценил" + a + " вашу фотографию на " + n.Text + " баллов",
                _ => "",
            };
            return new JObject
            {
                ["ID"] = n.Id, ["OwnerId"] = n.OwnerId, ["FromId"] = n.FromId, ["FromId2"] = 0, ["Link"] = "", ["CreatedDate"] = Store.Iso(n.Date),
                ["IsViewed"] = n.IsViewed, ["Image1"] = c.PhotoUrl(from?.Photo ?? "no_photo"), ["Image2"] = n.PhotoId == null ? "" : c.PhotoUrl(n.PhotoId),
                ["RemoveKey1"] = n.PhotoId ?? "", ["RemoveKey2"] = "", ["RemoveKey3"] = 0, ["Description"] = description,
                ["BottomDescription"] = n.Kind == "photorate" ? "" : n.Text ?? "",
            };
        }

        /// <summary>Name, birth date (yyyy-MM-dd, whatever the phone's culture), place and about-me.</summary>
        static IResult SaveDateForm1(Call c)
        {
            var me = c.Me;
            me.Name = c.Str("name");
            if (DateTime.TryParse(c.Str("birthDate"), CultureInfo.InvariantCulture, DateTimeStyles.None, out var birth))
                me.DateBirth = birth;
            me.CountryId = c.Int("countryId");
            me.RegionId = c.Int("regionId");
            me.CityId = c.Int("cityId");
            me.Quest["QuestAboutme"] = c.Str("aboutMe") ?? "";
            return Ok;
        }

        static IResult SaveQuest(Call c, Dictionary<string, string> keys)
        {
            foreach (var k in keys)
                c.Me.Quest[k.Value] = c.Str(k.Key) ?? "";
            return Ok;
        }

        /// <summary>Credits a Google Play package once per order when code is the client's Util.SCrc
        /// of product and order; a repeated order gets the same answer without a second credit.</summary>
        static IResult TopupLove(Call c)
        {
            string productId = c.Str("productId"), orderId = c.Str("orderId");
            if (c.Str("code") != Store.Md5($"TOPUP_SALT_PREFIX_{productId}-TOPUP_SALT_MIDDLE{orderId}TOPUP_SALT_SUFFIX"))
                return Text("Неверная подпись платежа");
            if (!Packages.TryGetValue(productId, out var love))
                return Text("Неизвестный пакет " + productId);
            if (c.Store.Topups.TryAdd(orderId, love))
                c.Me.Cash += love;
            return Text("Счёт успешно пополнен на " + c.Store.Topups[orderId] + " лав");
        }
    }
}
