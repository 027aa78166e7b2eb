// Stands in for the app's /restmail/ methods (MailDAL): the inbox, one conversation, sending and
// the letter to support.
using Newtonsoft.Json.Linq;
using static TorteZa.Server.Call;

namespace TorteZa.Server
{
    static class MailApi
    {
        public static readonly Dictionary<string, Func<Call, IResult>> Methods = new Dictionary<string, Func<Call, IResult>>(StringComparer.OrdinalIgnoreCase)
        {
            ["Inbox"] = Inbox,
            ["GetMessages"] = GetMessages,
            ["SendMessage"] = SendMessage,
            ["WriteUs"] = c =>
            {
                Console.WriteLine("WriteUs [" + c.Str("topic") + "] " + c.Str("name") + " (" + c.Str("userId") + "): " + c.Str("text"));
                return Text("Ваше сообщение отправлено");
            },
        };

        static JObject ToJson(Message m) => new JObject
        {
            ["Id"] = m.Id, ["FromId"] = m.FromId, ["ToId"] = m.ToId, ["Msg"] = m.Msg, ["CreationDateString"] = Store.RuText(m.Date),
            ["CreationDate"] = Store.Iso(m.Date), ["IsRead"] = m.IsRead,
        };

        /// <summary>The caller's conversations, latest message first; mode online keeps those whose
        /// correspondent is online, unread those with unread messages.</summary>
        static IResult Inbox(Call c)
        {
            var me = c.Me.Id;
            var rows = c.Store.Messages.Where(m => m.FromId == me || m.ToId == me).GroupBy(m => m.FromId == me ? m.ToId : m.FromId)
                .Select(g => (User: c.Store.User(g.Key), Last: g.OrderBy(m => m.Date).Last(), Unread: g.Count(m => m.ToId == me && !m.IsRead)))
                .Where(r => r.User != null && (c.Str("mode") == "online" ? Store.IsOnline(r.User) : c.Str("mode") != "unread" || r.Unread > 0))
                .OrderByDescending(r => r.Last.Date).Skip(c.Int("offset")).Take(c.Int("count"));
            return Json(new JArray(rows.Select(r => new JObject
            {
                ["MailInfo"] = new JObject
                {
                    ["Key"] = new JObject
                    {
                        ["CorrespondentID"] = r.User.Id, ["CorrespondentAvatar"] = r.User.Photo == null ? "" : c.PhotoUrl(r.User.Photo),
                        ["CorrespondentName"] = r.User.Name, ["CorrespondentAge"] = Store.Age(r.User),
                        ["CorrespondentOnlineStatus"] = Store.IsOnline(r.User) ? " class=\"on\"" : "",
                        ["LastVisitCorrespondent"] = Store.Iso(r.User.LastVisitDate), ["IsCorrespondentMan"] = r.User.Gender == 1,
                    },
                    ["LastMessage"] = new JObject { ["Msg"] = r.Last.Msg, ["CreationDateString"] = Store.RuText(r.Last.Date) },
                    ["UCount"] = r.Unread,
                },
            })));
        }

        /// <summary>Marks the conversation read for the caller, then skips the offset newest
        /// messages, takes the next count and returns them oldest first.</summary>
        static IResult GetMessages(Call c)
        {
            int me = c.Me.Id, other = c.Int("correspondentId");
            var talk = c.Store.Messages.Where(m => m.FromId == me && m.ToId == other || m.FromId == other && m.ToId == me).ToList();
            foreach (var m in talk.Where(m => m.ToId == me))
                m.IsRead = true;
            var page = talk.OrderByDescending(m => m.Date).ThenByDescending(m => m.Id).Skip(c.Int("offset")).Take(c.Int("count")).Reverse();
            return Json(new JArray(page.Select(ToJson)));
        }

        /// <summary>From the caller (fromId is not trusted); tells the recipient.</summary>
        static IResult SendMessage(Call c)
        {
            var to = c.Target("toId");
            if (to == null)
                return Text("Пользователь не найден");
            var message = new Message { Id = Store.NextId(c.Store.Messages, m => m.Id), FromId = c.Me.Id, ToId = to.Id, Msg = c.Str("msg") ?? "" };
            c.Store.Messages.Add(message);
            c.Store.Notify(to.Id, c.Me.Id, "message", null, message.Msg);
            return Json(ToJson(message));
        }
    }
}
