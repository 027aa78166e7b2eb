/*
 * Lays out the gift-sending form. Each control is created on first read of its property and bound
 * by name to the view model in BindingContext, from which commands, text, images and switch states
 * take their values. InitControls places the two pictures side by side at the top and stacks the
 * price, the wish, the two switch rows and the send button beneath them, each positioned from the
 * view above it. Sending is left to GiftSendCommand on the view model, and the page keeps no state
 * beyond its control fields.
 */
using System;
using TorteZa.Views._Shared;
using Xamarin.Forms;

namespace TorteZa.Views.GiftPages {
    /// <summary>
    /// Gift form of GiftSendScreenViewModel: the gift beside the recipient's photo, the price, a
    /// wish, the anonymity and privacy switches, and the send button that leads to payment. The
    /// header shows the recipient's name and last visit.
    /// </summary>
    public class GiftSendScreenPage2 : BaseScreenPage {
        private ContentButton _cbtnSend;
        private MyEntry _entryMessage;
        private Image _imageGift;
        private Image _imagePerson;
        private MyLabel _labelPrice;
        private CustomSwitch _switchAnonymous;
        private CustomSwitch _switchPrivate;

        /// <summary>
        /// Holds the recipient's image source for as long as the page lives, as set up in
        /// ImagePersonControl.
        /// </summary>
        private UriImageSource _uis;

        public GiftSendScreenPage2() {
            BackgroundColor = Color.White;
            IsPageTitleNameAndCity = true;
        }

        public ContentButton CbtnSendControl {
            get {
                if (_cbtnSend == null) {
                    var grid = new Grid { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand };
                    // The background image is added first, so the caption label is drawn over it.
                    grid.Children.Add(new Image { Source = ImageSource.FromResource("TorteZa.Images.icons.button.png"), Aspect = Aspect.Fill });
                    grid.Children.Add(new MyLabel {
                        FontAssetName = "8422.otf",
                        Text = "Отправить",
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                        TextColor = Color.FromRgb(251, 251, 252)
                    });

                    _cbtnSend = new ContentButton { Content = new ContentView { Content = grid } };
                    // A tap runs GiftSendCommand on the bound view model.
                    _cbtnSend.BtnImpl.SetBinding(Button.CommandProperty, "GiftSendCommand");
                }
                return _cbtnSend;
            }
        }

        public MyEntry EntryMessageControl {
            get {
                if (_entryMessage == null) {
                    _entryMessage = new MyEntry {
                        FontSize = 12,
                        FontAssetName = "8422.otf",
                        Placeholder = "Ваше пожелание",
                        BackgroundColor = Color.White,
                        TextColor = Color.FromRgb(67, 71, 47)
                    };
                    // Entry.Text binds two-way by default, so the wish typed here is written
                    // straight to Message.
                    _entryMessage.SetBinding(Entry.TextProperty, "Message");
                }
                return _entryMessage;
            }
        }

        public Image ImageGiftControl {
            get {
                if (_imageGift == null) {
                    _imageGift = new Image { Aspect = Aspect.AspectFit };
                    // GiftFilePathBig supplies the gift picture, which keeps its aspect within the
                    // square it gets in InitControls.
                    _imageGift.SetBinding(Image.SourceProperty, "GiftFilePathBig");
                }
                return _imageGift;
            }
        }

        public Image ImagePersonControl {
            get {
                if (_imagePerson == null) {
                    // Kept in a field so the bound source is not dropped.
                    _uis = new UriImageSource {
                        CachingEnabled = true,
                        CacheValidity = new TimeSpan(5000, 0, 0, 0)
                    };
                    // ImgFilePath supplies the recipient's photo URI, and with caching on, a
                    // repeated URI can be served from the image cache.
                    _uis.SetBinding(UriImageSource.UriProperty, "ImgFilePath");
                    _imagePerson = new Image { Source = _uis, Aspect = Aspect.AspectFit };
                }
                return _imagePerson;
            }
        }

        public MyLabel LabelPriceControl {
            get {
                if (_labelPrice == null) {
                    _labelPrice = new MyLabel {
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                        FontAssetName = "8422.otf",
                        TextColor = Color.Black
                    };
                    // PriceText is shown exactly as the view model gives it.
                    _labelPrice.SetBinding(Label.TextProperty, "PriceText");
                }
                return _labelPrice;
            }
        }

        /// <summary>
        /// Both switches are built by CreateSwitch and placed by CreateSwitchRow with a caption to
        /// their right.
        /// </summary>
        public CustomSwitch SwitchAnonymousControl => _switchAnonymous ?? (_switchAnonymous = CreateSwitch("IsAnonymous"));

        /// <summary>
        /// On: only the recipient sees the gift (the view model sends isShowAll = !IsPrivate).
        /// </summary>
        public CustomSwitch SwitchPrivateControl => _switchPrivate ?? (_switchPrivate = CreateSwitch("IsPrivate"));

        protected override void InitControls() {
            var rl = RelativeLayoutMainRegion;
            // Gift in the left third, recipient in the right third, as on GiftListPage.
            var side = (int)Width / 3 - 10;
            // Example with Width 360: side = 120 - 10 = 110, so the gift square starts at x 5 and
            // the photo at x 360 - 110 - 5 = 245, both at SquareSizeUp + TopMargin/2.
            var top = SquareSizeUp + TopMargin / 2;

            rl.Children.Add(ImageGiftControl,
                Constraint.Constant(5), Constraint.Constant(top),
                Constraint.Constant(side), Constraint.Constant(side));
            rl.Children.Add(ImagePersonControl,
                Constraint.Constant(Width - side - 5), Constraint.Constant(top),
                Constraint.Constant(side), Constraint.Constant(side));

            // Each following view is placed from the measured Y and Height of the one above, so a
            // taller price text pushes the wish, the switches and the button down. The price label
            // has no height constraint and takes the height of its text.
            rl.Children.Add(LabelPriceControl,
                Constraint.Constant(LeftMargin),
                Constraint.RelativeToView(ImageGiftControl, (p, x) => x.Y + x.Height + TopMargin / 2),
                Constraint.Constant(Width - 2 * LeftMargin));
            rl.Children.Add(EntryMessageControl,
                Constraint.Constant(LeftMargin),
                Constraint.RelativeToView(LabelPriceControl, (p, x) => x.Y + x.Height + TopMargin / 2),
                Constraint.Constant(Width - 2 * LeftMargin),
                Constraint.Constant(SquareSizeUp));

            var rowAnonymous = CreateSwitchRow(SwitchAnonymousControl, "Отправить анонимно");
            var rowPrivate = CreateSwitchRow(SwitchPrivateControl, "Показывать только получателю");
            rl.Children.Add(rowAnonymous,
                Constraint.Constant(LeftMargin),
                Constraint.RelativeToView(EntryMessageControl, (p, x) => x.Y + x.Height + TopMargin / 2),
                Constraint.Constant(Width - 2 * LeftMargin),
                Constraint.Constant(SquareSizeUp));
            // There is no gap between the two switch rows, while the send button gets a full
            // TopMargin above it.
            rl.Children.Add(rowPrivate,
                Constraint.Constant(LeftMargin),
                Constraint.RelativeToView(rowAnonymous, (p, x) => x.Y + x.Height),
                Constraint.Constant(Width - 2 * LeftMargin),
                Constraint.Constant(SquareSizeUp));

            // The region height does not follow these relative positions. It is fixed from top +
            // side + 8 squares and never smaller than the page.
            rl.Children.Add(CbtnSendControl,
                Constraint.Constant(LeftMargin),
                Constraint.RelativeToView(rowPrivate, (p, x) => x.Y + x.Height + TopMargin),
                Constraint.Constant(Width - 2 * LeftMargin),
                Constraint.Constant(SquareSizeUp));
            // Room for the rows above, with two squares left for the price text.
            rl.HeightRequest = Math.Max(top + side + 8 * SquareSizeUp, Height);

            base.InitControls();
        }

        /// <summary>
        /// IsToggled binds two-way by default, so each switch writes its flag to the view model.
        /// </summary>
        private CustomSwitch CreateSwitch(string propertyName) {
            var sw = new CustomSwitch();
            sw.SetBinding(Switch.IsToggledProperty, propertyName);
            return sw;
        }

        /// <summary>
        /// The auto column fits the switch, and the caption takes the remaining width.
        /// </summary>
        private View CreateSwitchRow(CustomSwitch sw, string caption) {
            var row = new Grid {
                ColumnDefinitions = {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                }
            };
            row.Children.Add(sw, 0, 0);
            row.Children.Add(new MyLabel {
                FontAssetName = "8423.otf",
                Text = caption,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.FromRgb(131, 132, 134)
            }, 1, 0);
            return row;
        }
    }
}
