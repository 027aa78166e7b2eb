// Stands in for the app's /restpayment/ methods (PaymentDAL): gift, active search and paid photo
// rating, paid in лав (Cash) or moderation points (MP, 50 per лав) at the price of the code.
using static TorteZa.Server.Call;

namespace TorteZa.Server
{
    static class PaymentApi
    {
        public static readonly Dictionary<string, Func<Call, IResult>> Methods = new Dictionary<string, Func<Call, IResult>>(StringComparer.OrdinalIgnoreCase)
        {
            ["Gift"] = Gift,
            ["InActiveSearch"] = c => Pay(c, () =>
            {
                c.Me.ActiveSearch = true;
                c.Me.ActiveSearchAllRegions = c.Bool("isAllRegions");
                return "Ваша анкета размещена в активном поиске";
            }),
            ["PhotoRate"] = PhotoRate,
        };

        /// <summary>Price in лав by service code, as the client's PaymentScreenViewModel shows it.</summary>
        static readonly Dictionary<string, int> Prices = new Dictionary<string, int>
        {
            ["54660"] = 5, ["57176"] = 5, ["56777"] = 9, ["56578"] = 11, ["58810"] = 3, ["58850"] = 9, ["58100"] = 15, ["306951"] = 15, ["306961"] = 19,
        };

        /// <summary>Rating points by paid photo rating code, as the payment page titles them.</summary>
        static readonly Dictionary<string, int> RatePoints = new Dictionary<string, int> { ["58810"] = 10, ["58850"] = 100, ["58100"] = 500 };

        /// <summary>Charges the caller the price of code and runs the service, or says why not.</summary>
        static IResult Pay(Call c, Func<string> service)
        {
            var me = c.Me;
            if (!Prices.TryGetValue(c.Str("code") ?? "", out var price))
                return Text("Неизвестная услуга");
            if (c.Bool("isPayByLove"))
            {
                if (me.Cash < price)
                    return Text("Недостаточно средств: нужно " + price + " лав, на счёте " + me.Cash);
                me.Cash -= price;
                return Text(service() + ". Списано " + price + " лав");
            }
            if (me.MP < price * 50)
                return Text("Недостаточно средств: нужно " + price * 50 + " баллов модерации, на счёте " + me.MP);
            me.MP -= price * 50;
            return Text(service() + ". Списано " + price * 50 + " баллов модерации");
        }

        /// <summary>The recipient is told, without the sender when isAnonym.</summary>
        static IResult Gift(Call c)
        {
            var to = c.Target("toUserId");
            if (to == null)
                return Text("Пользователь не найден");
            return Pay(c, () =>
            {
                c.Store.Notify(to.Id, c.Bool("isAnonym") ? 0 : c.Me.Id, "gift", null, c.Str("text"));
                return "Подарок отправлен";
            });
        }

        static IResult PhotoRate(Call c)
        {
            var photo = PhotoApi.Find(c);
            if (photo == null)
                return Text("Фото не найдено");
            if (!RatePoints.TryGetValue(c.Str("code") ?? "", out var points))
                return Text("Неизвестная услуга");
            return Pay(c, () =>
            {
                photo.Points += points;
                c.Store.Notify(photo.OwnerId, c.Me.Id, "photorate", photo.Id, points.ToString());
                return "Фотография оценена на " + points + " баллов";
            });
        }
    }
}
