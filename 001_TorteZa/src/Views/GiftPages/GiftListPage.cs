/*
 * Shows a scrolling three-column grid of gift images for one recipient, and turns a tapped gift
 * into a send form inside the same layout. getPage keeps one static page: reparent swaps the
 * recipient and sets IsFirstLoad again, so the next HandleSizeChanged rebuilds the grid. Building
 * waits until Width is positive, because every size and position comes from Width and Height. The
 * send button reads the current user's JSON and opens the payment screen with a PaymentModel for
 * the tapped gift.
 */
using System;

using Xamarin.Forms;
using TorteZa.Models;
using XLabs.Forms.Controls;
using TorteZa.Models.PageModels;
using TorteZa.Views._Shared;
using Newtonsoft.Json.Linq;
using TorteZa.ViewModels;
using TorteZa.ViewModels.PaymentPages;
using TorteZa.DAL;

namespace TorteZa.Views.GiftPages {
    class GiftListPage : ContentPage {
        /// <summary>
        /// Each id selects the embedded resource "TorteZa.Images.Gifts.g{id}.png", so an id
        /// without a matching image shows an empty cell.
        /// </summary>
        public static int[] vGiftId = new int[] {
            74, 75, 76, 77, 78, 79, 80, 81, 82, 83, 84, 85, 86, 87, 88, 89, 90, 91, 92, 93,
            94, 95, 96, 97, 98, 99, 100, 101, 102, 103, 104, 105, 106, 107, 108, 109, 110, 111, 112, 113,
            114, 115, 116, 117, 118, 119, 120, 121, 122, 123, 124, 125, 126, 127, 128, 129, 130, 131, 132, 133,
            201, 202, 203, 204, 205, 206, 207, 208, 209, 210, 211, 212, 213, 214, 215, 216, 217, 218, 219, 220
        };

        /// <summary>
        /// Single shared instance handed out by getPage; a reused page gets the new recipient and
        /// builds the gift grid again.
        /// </summary>
        private static GiftListPage dsp;
        private UserV1 person;

        private bool IsFirstLoad = true;

        private GiftListPage(UserV1 person) {
            BackgroundColor = Color.White;
            // SizeChanged is what starts the first build, because a new page has no measured Width
            // yet.
            SizeChanged += (object sender, EventArgs args) => {
                this.HandleSizeChanged();
            };
            init(person);
        }

        /// <summary>
        /// If reparent throws, the shared instance is replaced by a freshly built page for the new
        /// recipient.
        /// </summary>
        public static GiftListPage getPage(UserV1 person) {
            if (dsp == null) {
                dsp = new GiftListPage(person);
            } else {
                try {
                    dsp.reparent(person);
                } catch (Exception) {
                    dsp = new GiftListPage(person);
                }
            }
            return dsp;
        }

        public void init(UserV1 person) {
            this.person = person;
        }

        public void reparent(UserV1 person) {
            init(person);
            // The detail view of a gift tapped for the previous recipient gives way to the grid.
            IsFirstLoad = true;
            HandleSizeChanged();
        }

        /// <summary>
        /// Pops this page with animation; returning true marks the back press as handled.
        /// </summary>
        protected override bool OnBackButtonPressed() {
            this.Navigation.PopAsync(true);
            return true;
        }

        /// <summary>
        /// Clears the grid from the shared layout and puts the form in its place, so a tapped gift
        /// leaves no other gifts visible. It returns the checkbox bounds, which the tap handler
        /// stores in its captured bounds1.
        /// </summary>
        Rectangle GestureInnerLogic(AbsoluteLayout abs, Image img, int id) {
            abs.Children.Clear();

            // Column width is a third of Width and the row unit is an eighth of the shorter side;
            // for 360×640 that gives 120 and 45.
            int widthRequest = (int)Width / 3;
            int squareSizeUp = (int)Math.Min(Width, Height) / 8;
            Rectangle bounds;

            Image giftImage = new Image() {
                Source = img.Source,
                HeightRequest = widthRequest - 10,
                WidthRequest = widthRequest - 10
            };
            int i = 0;
            // With i at 0 the top is 5, so the gift sits top-left as a 110×110 square at width
            // 360.
            Rectangle giftBounds = new Rectangle(5, i / 3 + 5, widthRequest - 10, widthRequest - 10);
            abs.Children.Add(giftImage);
            AbsoluteLayout.SetLayoutBounds(giftImage, giftBounds);

            // Uses BigImage when it is set and otherwise the no-photo path; a null person counts
            // as false for Gender. Cached copies stay valid for 5000 days.
            UriImageSource imageSource = new UriImageSource
            {
                CachingEnabled = true,
                CacheValidity = new TimeSpan(5000, 0, 0, 0),
                Uri = person != null && !String.IsNullOrEmpty(person.BigImage) ? new Uri(person.BigImage) :
              new Uri(Constant.ImagePathNoPhoto(person != null && person.Gender))
            };
            Image recipientImage = new Image() {
                Source = imageSource,
                HeightRequest = widthRequest - 10,
                WidthRequest = widthRequest - 10
            };
            // The recipient's photo goes in the third column, at x = 245 for width 360.
            Rectangle recipientBounds = new Rectangle(widthRequest * 2 + 5, i / 3 + 5, widthRequest - 10, widthRequest - 10);
            abs.Children.Add(recipientImage);
            AbsoluteLayout.SetLayoutBounds(recipientImage, recipientBounds);

            XLabs.Forms.Controls.CheckBox cbAnonim = new XLabs.Forms.Controls.CheckBox() {
                DefaultText = "Показывать только получателю"
            };

            {
                MyEntry entWish = new MyEntry() {
                    FontSize = 12,
                    FontAssetName = "8422.otf",
                    Placeholder = "Ваше пожелание",
                    BackgroundColor = Color.White,
                    TextColor = Color.FromRgb(67, 71, 47)
                };
                abs.Children.Add(entWish);
                // For 360×640 the entry runs from y 252.5 to 432.5, because (640 − 45) / 2 − 45 =
                // 252.5 and its height is 4 × 45 = 180.
                bounds = new Rectangle(0.083 * Width, (Height - squareSizeUp) / 2 - squareSizeUp, 0.83 * Width, squareSizeUp * 4);
                AbsoluteLayout.SetLayoutBounds(entWish, bounds);

                ContentButton btnSend = new ContentButton() {
                    Content = new MyLabel() {
                        FontAssetName = "8423.otf",
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                        Text = "Отправить",
                        BackgroundColor = Color.FromRgb(39, 43, 51)
                    }
                };
                abs.Children.Add(btnSend);
                // The button starts at 297.5 + 135 = 432.5, where the entry ends, and is one row
                // unit tall.
                bounds = new Rectangle(0.25 * Width, (Height - squareSizeUp) / 2 + 3 * squareSizeUp, 0.5 * Width, squareSizeUp);
                AbsoluteLayout.SetLayoutBounds(btnSend, bounds);
                // The command captures this form's entry, checkbox and id, so it sends the gift
                // that was tapped.
                btnSend.BtnImpl.Command = new Command(() => {
                    // Nothing happens on tap when no current user is loaded or no recipient is
                    // held.
                    JObject user = UserDAL.CurrentUser;
                    if (user != null && person != null) {
                        // Anonymity is fixed here; the checkbox decides whether all may see
                        // the gift.
                        PaymentModel model = new PaymentModel() {
                            code = "56777",
                            toUserId = person.Id,
                            fromUserCash = (int)user.GetValue("Cash"),
                            fromUserMP = (int)user.GetValue("MP"),
                            text = entWish.Text, //type your text message
                            isAnonym = false,
                            isShowAll = !cbAnonim.Checked,
                            giftId = id
                        };
                        // This page's type is passed along with the payment screen.
                        BaseViewModel.Navigation.NavigateTo(PaymentScreenViewModel.getScreen(model), this.GetType(), null);
                    }
                });
            }

            abs.Children.Add(cbAnonim);
            // The checkbox sits directly below the button, at 477.5 to 522.5 for 360×640.
            bounds = new Rectangle(0.25 * Width, (Height - squareSizeUp) / 2 + 4 * squareSizeUp, 0.5 * Width, squareSizeUp);
            AbsoluteLayout.SetLayoutBounds(cbAnonim, bounds);
            
            return bounds;
        }

        void HandleSizeChanged() {
            // Before the first layout Width is not positive, so building is skipped until a real
            // size arrives.
            if (Width > 0) {
                InitControls();
            }
        }

        void InitControls() {
            // Builds once per recipient; later size changes (e.g. rotation) keep that layout's
            // sizes.
            if (!IsFirstLoad)
                return;
            IsFirstLoad = false;

            AbsoluteLayout abs = new AbsoluteLayout() { BackgroundColor = Color.White };
            abs.Children.Clear();

            int widthRequest = (int)Width / 3;
            int i;
            // Each outer step is one row of three ids. The inner bound stops at the array end, so
            // 80 ids make 27 rows, and the last row holds only 219 and 220.
            for (i = 0; i < vGiftId.Length; i += 3) {
                for (int j = 0; j <= 2 && (i + j) < vGiftId.Length; j++) {
                    int id = vGiftId[i + j];
                    Image giftImage = new Image() {
                        Source = ImageSource.FromResource("TorteZa.Images.Gifts.g" + id + ".png"),
                        HeightRequest = widthRequest - 10,
                        WidthRequest = widthRequest - 10
                    };
                    // Cells are spaced by the column width with a 5-pixel inset on each side. i is
                    // a multiple of 3, so the integer product divides exactly: at width 360, the
                    // row starting at index 3 has its top at 125.
                    Rectangle bounds1 = new Rectangle(widthRequest * j + 5, widthRequest * i / 3 + 5, widthRequest - 10, widthRequest - 10);
                    abs.Children.Add(giftImage);
                    AbsoluteLayout.SetLayoutBounds(giftImage, bounds1);
                    
                    #region TapGestureRecognizer
                    // id is declared inside the loop, so each handler keeps its own gift id along
                    // with the shared abs.
                    TapGestureRecognizer gesture = new TapGestureRecognizer((view1, o) => {
                        bounds1 = GestureInnerLogic(abs, giftImage, id);
                    });
                    giftImage.GestureRecognizers.Add(gesture);
                    #endregion
                }
            }
            #region StackLayout

            // The scroll view wraps the layout so all 27 rows can be reached, and it replaces the
            // page's content on each rebuild.
            StackLayout stack = new StackLayout() {
                Orientation = StackOrientation.Vertical,
                Children = {
                    abs
                }
            };
            ScrollView scrollView = new ScrollView {
                Padding = new Thickness(0, 0, 0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = ScrollOrientation.Vertical,
                Content = stack
            };
            
            #endregion

            this.Content = scrollView;
        }
    }
}
