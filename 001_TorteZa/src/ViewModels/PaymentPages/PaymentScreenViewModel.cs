/*
 * Drives the paid-service and wallet top-up screen. A PaymentModel supplies the service code and
 * its arguments. The code picks the page title and description from static tables, which the
 * static constructor fills once, and PayBy sends the matching paid request by love or by MP. With
 * no code the screen is a wallet top-up: RunBuy opens a web payment or starts a store purchase.
 * The store's TopupCompleted message is checked, sent to the server and, on success, marked
 * consumed.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Input;
using TorteZa.DAL;
using TorteZa.Helpers;
using TorteZa.Interfaces;
using TorteZa.Models;
using TorteZa.Models.PageModels;
using TorteZa.ViewModels.CommonPages;
using Xamarin.Forms;

namespace TorteZa.ViewModels.PaymentPages
{
    public class PaymentScreenViewModel : PaymentsViewModel
    {
        /// <summary>
        /// Named service codes. The title, description and cost tables use the same codes as
        /// literals; the three AdvSearch codes, RemoveProfileAccept and RestoreProfile appear in
        /// none of the tables.
        /// </summary>
        public class PaymentCodes
        {
            public const string AdvSearch1 = "459511";
            public const string AdvSearch2 = "459513";
            public const string AdvSearch3 = "459517";
            public const string GiftAccept = "56777";
            public const string HiddenCap = "306951";
            public const string InActiveAccept = "56578";
            public const string MoveUpDatingFormAccept = "57176";
            public const string PhotoRate10 = "58810";
            public const string PhotoRate100 = "58100";
            public const string PhotoRate50 = "58850";
            public const string RemoveProfileAccept = "457765";
            public const string RestoreProfile = "56579";
            public const string SmsGreetingAccept = "54660";
            public const string Stickers = "306961";
        }

        private static readonly Dictionary<string, string> PaymentDescriptionsDictionary =
            new Dictionary<string, string>();

        private static readonly Dictionary<string, string> PaymentTitlesDictionary = new Dictionary<string, string>();

        /// <summary>
        /// Public cost for each service code, filled once by the static constructor; nine codes
        /// have an entry.
        /// </summary>
        public static Dictionary<string, int> PaymentCostDictionary = new Dictionary<string, int>();
        /// <summary>
        /// Most recent instance built by getScreen.
        /// </summary>
        private static PaymentScreenViewModel pvm;
        public string Code;
        public int FromUserCash;
        public int FromUserMP;
        public int GiftId;
        public bool IsAllRegions;
        public bool IsAnonym;
        public bool IsShowAll;
        public string PhotoId;
        public string Text;
        public int ToUserId;
        private ICommand _buyCommand;
        private int _indexBuyMethod;
        private int _indexBuyPackage;
        private bool _isPayByLove;
        private ICommand _menuCommand;
        private ICommand _payByLoveCommand;
        private ICommand _payByMPCommand;
        private ICommand _paymentCommand;

        /// <summary>
        /// Runs once before the type is first used. Each Fill method uses Add, so a code repeated
        /// within a table would throw and leave the type unusable.
        /// </summary>
        static PaymentScreenViewModel()
        {
            FillPaymentTitlesDictionary();
            FillPaymentDescriptionsDictionary();
            FillPaymentCostDictionary();
        }

        /// <summary>
        /// Copies the PaymentModel fields the screen uses and wires the commands, then subscribes
        /// to top-up results. The subscription lasts until getScreen replaces this instance.
        /// </summary>
        public PaymentScreenViewModel(PaymentModel model)
        {
            Code = model.code;
            ToUserId = model.toUserId;
            FromUserCash = model.fromUserCash;
            FromUserMP = model.fromUserMP;
            Text = model.text;
            IsAnonym = model.isAnonym;
            IsShowAll = model.isShowAll;
            IsAllRegions = model.isAllRegions;
            GiftId = model.giftId;
            PhotoId = model.photoId;
            // Every command except the menu command can always execute.
            _menuCommand = new Command(RunMenu, () => CanRunMenu);
            _payByLoveCommand = new Command(PayByLove, () => true);
            _payByMPCommand = new Command(PayByMP, () => true);
            _paymentCommand = new Command(RunPayment, () => true);
            _buyCommand = new Command(RunBuy, () => true);
            // Each new instance first has the platform service mark every pending purchase as
            // consumed.
            DependencyService.Get<IPlatformDependentServices>().markAllUnconsumedAsConsumed();

            MessagingCenter.Subscribe<MenuViewModel2, TopupResult>(this, "TopupCompleted",
                (sender, arg) =>
                {
                    // Ignores messages from any menu view model other than this instance's Menu,
                    // and any whose payload is not the signed-in user's id.
                    if (sender != Menu || UserDAL.CurrentUserId != int.Parse(arg.Payload))
                        return;

                    // Signature sent with the top-up: a CRC from Util.SCrc over the product and
                    // order ids set into fixed text.
                    var hash = Util.SCrc($"TOPUP_SALT_PREFIX_{arg.ProductId}-TOPUP_SALT_MIDDLE{arg.OrderId}TOPUP_SALT_SUFFIX");
                    UserDAL.TopupLoveAsync(
                        s =>
                        {
                            // Success is recognised only by this phrase in the server reply. Only
                            // on success is the user reloaded through the menu's callback and the
                            // order marked consumed; otherwise the order stays pending.
                            if (s.Contains("успешно пополнен"))
                            {
                                // A silent top-up updates the balance without showing a dialog.
                                if (!arg.Silent)
                                    Navigation.MessageBox("Результат", s);
                                UserDAL.GetUserByIdAsync(Menu.GetUserByIdCallback, UserDAL.CurrentUserId, true);
                                DependencyService.Get<IPlatformDependentServices>().markAsConsumed(arg.OrderId);
                            }
                            else
                            {
                                if (!arg.Silent)
                                    Navigation.MessageBox("Результат!", s);
                            }
                        },
                        arg.ProductId, arg.OrderId, hash);
                });
        }

        public ICommand BuyCommand
        {
            get { return _buyCommand; }
            set
            {
                if (_buyCommand == value)
                    return;
                _buyCommand = value;
                OnPropertyChanged();
            }
        }

        public bool CanRunMenu
        {
            get { return true; }
        }

        /// <summary>
        /// Selects the route RunBuy takes: 0 opens a web payment, 1 goes through the store, and any
        /// other value does nothing.
        /// </summary>
        public int IndexBuyMethod
        {
            get { return _indexBuyMethod; }
            set
            {
                if (_indexBuyMethod == value)
                    return;
                _indexBuyMethod = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Index into RunBuy's package list, so it must stay between 0 and 3.
        /// </summary>
        public int IndexBuyPackage
        {
            get { return _indexBuyPackage; }
            set
            {
                if (_indexBuyPackage == value)
                    return;
                _indexBuyPackage = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Chooses which currency RunPayment pays with.
        /// </summary>
        public bool IsPayByLove
        {
            get { return _isPayByLove; }
            set
            {
                if (_isPayByLove == value)
                    return;
                _isPayByLove = value;
                OnPropertyChanged();
            }
        }

        public ICommand MenuCommand
        {
            get { return _menuCommand; }
            set
            {
                if (_menuCommand == value)
                    return;
                _menuCommand = value;
                OnPropertyChanged();
            }
        }

        public string PageDescription
        {
            get
            {
                var stringBuilder = new StringBuilder();

                // A null code means a wallet top-up. A known code gives its description followed
                // by a line break; an unknown code returns a fixed notice asking the user to
                // report what they did, with no line break.
                if (Code == null)
                    stringBuilder.AppendLine("Пополнение кошелька");
                else if (PaymentDescriptionsDictionary.ContainsKey(Code))
                    stringBuilder.AppendLine(PaymentDescriptionsDictionary[Code]);
                else
                    return
                        "Нет описания для выбранной услуги. Сообщите пожалуйста разработчикам какие действия вы выполняли.";

                return stringBuilder.ToString();
            }
        }

        public string PageTitle
        {
            get
            {
                // A null code gives the top-up title, a known code its own title, and any other
                // code a generic payment title.
                if (Code == null)
                    return "Пополнение";
                if (PaymentTitlesDictionary.ContainsKey(Code)) return PaymentTitlesDictionary[Code];
                return "Оплата услуги";
            }
        }

        public ICommand PayByLoveCommand
        {
            get { return _payByLoveCommand; }
            set
            {
                if (_payByLoveCommand == value)
                    return;
                _payByLoveCommand = value;
                OnPropertyChanged();
            }
        }


        public ICommand PayByMPCommand
        {
            get { return _payByMPCommand; }
            set
            {
                if (_payByMPCommand == value)
                    return;
                _payByMPCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand PaymentCommand
        {
            get { return _paymentCommand; }
            set
            {
                if (_paymentCommand == value)
                    return;
                _paymentCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Unlike the gift picker, this builds a new instance on every call, so the model's values
        /// are always fresh; the static screen parameter is then set to that model.
        /// </summary>
        public static PaymentScreenViewModel getScreen(PaymentModel model)
        {
            if (pvm == null)
                pvm = new PaymentScreenViewModel(model);
            else
            {
                // Only the newest payment screen answers a top-up.
                MessagingCenter.Unsubscribe<MenuViewModel2, TopupResult>(pvm, "TopupCompleted");
                pvm = new PaymentScreenViewModel(model);
            }
            GetScreenParameter = model;
            return pvm;
        }

        /// <summary>
        /// Costs are keyed by service code; for example PhotoRate10 costs 3, PhotoRate50 costs 9
        /// and PhotoRate100 costs 15.
        /// </summary>
        private static void FillPaymentCostDictionary()
        {
            PaymentCostDictionary.Add("54660", 5);
            PaymentCostDictionary.Add("57176", 5);
            PaymentCostDictionary.Add("56777", 9);
            PaymentCostDictionary.Add("56578", 11);
            PaymentCostDictionary.Add("58810", 3);
            PaymentCostDictionary.Add("58850", 9);
            PaymentCostDictionary.Add("58100", 15);
            PaymentCostDictionary.Add("306951", 15);
            PaymentCostDictionary.Add("306961", 19);
        }

        private static void FillPaymentDescriptionsDictionary()
        {
            PaymentDescriptionsDictionary.Add("54660",
                "Ваш смс-привет будет опубликован на сайте в течении 5 минут после оплаты. \r\nТекст сообщения будет виден до тех пор, пока его не вытеснят новые сообщения, но не более 3-х дней с момента размещения. \r\nВнимание, коммерческие объявления и другие сообщения, нарушающие правила портала могут быть удалены без предупреждения.");
            PaymentDescriptionsDictionary.Add("57176",
                "Вы можете поднять анкету на первое место в результатах поиска прямо сейчас и существенно увеличить посещаемость Вашей страницы");
            PaymentDescriptionsDictionary.Add("56777",
                "Выбранный подарок будет отображен на странице пользователя.");
            PaymentDescriptionsDictionary.Add("56578",
                "Разместив свою анкету в активном поиске, Вы сможете поднять популярность и познакомиться с новыми интересными людьми. Вашу анкету увидят тысячи пользователей из Вашего региона.");
            PaymentDescriptionsDictionary.Add("58810",
                "Оценка фотографии на 10 баллов позволит добавить в копилку пользователя +10 очков и увеличит его рейтинг фото.\r\nПосле произведенной оплаты пользователю придет уведомления о том, что Вы оценили фотографию на 10 баллов. \r\nЭто выделит Вас из толпы поклонников и позволит обратить на Вас внимание.");
            PaymentDescriptionsDictionary.Add("58850",
                "Оценка фотографии на 100 баллов позволит добавить в копилку пользователя +10 очков и увеличит его рейтинг фото.\r\nПосле произведенной оплаты пользователю придет уведомления о том, что Вы оценили фотографию на 100 баллов. \r\nЭто выделит Вас из толпы поклонников и позволит обратить на Вас внимание.");
            PaymentDescriptionsDictionary.Add("58100",
                "Оценка фотографии на 500 баллов позволит добавить в копилку пользователя +10 очков и увеличит его рейтинг фото.\r\nПосле произведенной оплаты пользователю придет уведомления о том, что Вы оценили фотографию на 500 баллов. \r\nЭто выделит Вас из толпы поклонников и позволит обратить на Вас внимание.");
            PaymentDescriptionsDictionary.Add("306951",
                "Если вы хотите скрыть свое нахождение на сайте или пользоваться сайтом анонимно подключите услугу «шапка-невидимка».");
            PaymentDescriptionsDictionary.Add("306961",
                "Отправляйте любые наклейки любым пользователям без ограничений целый месяц!\r\nТакже все Ваши собеседники смогут отправлять вам наклейки, даже если сами они услугу не подключали.");
        }

        private static void FillPaymentTitlesDictionary()
        {
            PaymentTitlesDictionary.Add("54660", "Отправка смс привета");
            PaymentTitlesDictionary.Add("57176", "Поднятие анкеты");
            PaymentTitlesDictionary.Add("56777", "Отправить подарок");
            PaymentTitlesDictionary.Add("56578", "Попасть в активный поиск");
            PaymentTitlesDictionary.Add("58810", "Оценка 10");
            PaymentTitlesDictionary.Add("58850", "Оценка 100");
            PaymentTitlesDictionary.Add("58100", "Оценка 500");
            PaymentTitlesDictionary.Add("306951", "Шапка невидимка");
            PaymentTitlesDictionary.Add("306961", "Отправка стикеров");
        }

        /// <summary>
        /// This only starts the request. Navigation back to the last person screen happens at once,
        /// and the server's answer appears later in a message box.
        /// </summary>
        public virtual void RunPayment()
        {
            if (IsPayByLove)
                PayByLove();
            else
                PayByMP();
            // Read before navigating and passed along with this view model's type.
            var screenParameter = GetScreenParameter;
            Navigation.NavigateTo(MenuViewModel2.LastPersonViewModel, GetType(), screenParameter);
        }

        public void RunBuy()
        {
            // Package sizes chosen by IndexBuyPackage; for example, index 2 gives 50.
            var packages = new[] { 5, 20, 50, 100 };
            if (IndexBuyMethod == 0)
            {
                // Opens the web payment page for the chosen package in the external browser.
                Device.OpenUri(new Uri($"https://dating-site.example/Payment/RoboPay/{packages[IndexBuyPackage]}"));
            }
            else if (IndexBuyMethod == 1)
            {
                // A non-zero return from the platform service means the store purchase could not
                // be started, so the user is told the market is unavailable.
                if (DependencyService.Get<IPlatformDependentServices>()
                    .topupLovePackage(packages[IndexBuyPackage], UserDAL.CurrentUserId) != 0)
                {
                    Navigation.MessageBox("Переход к пополнению", "Маркет недоступен");
                }
            }
        }

        public void RunMenu()
        {
            Navigation.ShowMenu();
            MessagingCenter.Send(this, "MenuWasRun", new StringBuilder());
        }

        private void PayBy(bool isPayByLove)
        {
            // With no code there is nothing to pay for.
            if (Code == null)
                return;
            // Only GiftAccept, InActiveAccept and the three PhotoRate codes send a request; any
            // other code sends nothing, even one with a title and a cost. Each reply is shown
            // unchanged in a message box.
            if (Code.Equals("56777"))
            {
                PaymentDAL.GiftAsync(s => { Navigation.MessageBox("Результат", s); }, ToUserId, Text, GiftId, IsAnonym,
                    IsShowAll, isPayByLove, Code);
            }
            else if (Code.Equals("56578"))
            {
                PaymentDAL.InActiveSearchAsync(s => { Navigation.MessageBox("Результат", s); }, isPayByLove, Code,
                    IsAllRegions);
            }
            else if (Code.Equals("58810") || Code.Equals("58100") || Code.Equals("58850"))
            {
                PaymentDAL.PhotoRateAsync(s => { Navigation.MessageBox("Результат", s); }, isPayByLove, Code, PhotoId);
            }
        }

        /// <summary>
        /// PayByLove and PayByMP differ only in the flag they pass to PayBy.
        /// </summary>
        private void PayByLove()
        {
            PayBy(true);
        }

        private void PayByMP()
        {
            PayBy(false);
        }
    }
}
