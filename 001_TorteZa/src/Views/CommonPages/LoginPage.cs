/*
 * Builds a login screen in code: property getters create each control on first read, bind it by
 * name to a view model and cache it, and HandleSizeChanged places them on an AbsoluteLayout with
 * rectangles scaled from the page size. The constructor hooks SizeChanged, and OnAppearing assigns
 * LoginViewModel.getScreen() as BindingContext when none is set. The first HandleSizeChanged call
 * runs InitControls, which reads PageControls and so forces every getter to build its control
 * before any bounds are set. OnDisappearing clears the cached instances and the two flags, so the
 * next appearance repeats this sequence. The first back press is swallowed.
 */
using System.Collections.Generic;
using TorteZa.ViewModels.CommonPages;
using Xamarin.Forms;
using TorteZa.ViewModels;
using XLabs.Platform.Services.Geolocation;
using XLabs.Ioc;
using TorteZa.Views._Shared;
using Newtonsoft.Json;
using System.Net.Http;
using System.Net.Http.Headers;

namespace TorteZa.Views.CommonPages
{
    public class LoginPage : ContentPage
    {
        #region Private Fields

        private MyLabel lblName = new MyLabel() { Text = "Логин / Электронная почта", VerticalTextAlignment = TextAlignment.Center, TextColor = Constant.GreenColor };
        private MyLabel lblPass = new MyLabel() { Text = "Пароль", VerticalTextAlignment = TextAlignment.Center, TextColor = Constant.GreenColor };
        private MyLabel lblSmile = new MyLabel() { Text = " :-(", TextColor = Color.White, HorizontalTextAlignment = TextAlignment.Start };
        private ContentButton _cbtnEnter;
        private ContentButton _cbtnRegistration;
        private ContentButton _cbtnForgottenPassword;
        private Entry _entPassword;
        private Entry _entUsername;
        private Frame _framePassword;
        private Frame _frameUsername;
        private Image _imgBackground;
        private Image _imgLogo;
        private ImageSource _is;
        private ImageSource _isL;
        private List<View> _pageControls;

        /// <summary>
        /// Back presses still to swallow before the default back navigation runs. It starts at 1
        /// and is only ever decremented, and OnDisappearing does not reset it, so once one press
        /// has been swallowed every later press on this instance passes through.
        /// </summary>
        private int _countOfBackPressToIgnore = 1;
        /// <summary>
        /// Stays true until HandleSizeChanged has seen a positive Width and Height. While it is
        /// true, each size change repositions the controls. After that, later size changes leave
        /// the controls where they are until OnDisappearing sets it back.
        /// </summary>
        private bool isFirstChange = true;
        /// <summary>
        /// Gates InitControls so the AbsoluteLayout is built and assigned to Content once per
        /// appearance of the page.
        /// </summary>
        private bool IsFirstInit = true;

        #endregion Private Fields

        #region Public Constructors

        public LoginPage()
        {

            // Placement depends on the measured page size, so it runs from SizeChanged. Before the
            // first layout pass Width and Height are not yet positive.
            SizeChanged += (_, args) => { HandleSizeChanged(); };
        }

        #endregion Public Constructors

        #region Properties

        /// <summary>
        /// On first read this builds a one-cell grid holding a stretched button image with a label
        /// drawn over it, and wraps the grid in a ContentButton. Later reads return the same
        /// instance until OnDisappearing clears the field.
        /// </summary>
        public ContentButton CbtnEnter
        {
            get
            {
                if (_cbtnEnter == null)
                {
                    var grid1 = new Grid()
                    {
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalOptions = LayoutOptions.FillAndExpand
                    };
                    grid1.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                    grid1.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                    grid1.Children.Add(new Image() { Source = ImageSource.FromResource("TorteZa.Images.icons.button.png"), Aspect = Aspect.Fill });
                    grid1.Children.Add(new MyLabel { FontAssetName = "8422.otf", Text = "Войти", 
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center, TextColor = Color.FromRgb(251,251,252) });
                    _cbtnEnter = new ContentButton
                    {
                        Content = new ContentView() { Content = grid1 }
                    };
                    // The path is resolved against whatever BindingContext the page has, so the
                    // command stays unset until OnAppearing assigns the view model.
                    _cbtnEnter.BtnImpl.SetBinding(Button.CommandProperty, "EnterCommand");
                }
                return _cbtnEnter;
            }
        }


        /// <summary>
        /// Same construction as CbtnEnter, but with a different caption and an AutomationId on the
        /// label. The inner button binds to RegistrationCommand.
        /// </summary>
        public ContentButton CbtnRegistration
        {
            get
            {
                if (_cbtnRegistration == null)
                {
                    var grid1 = new Grid()
                    {
                                VerticalOptions = LayoutOptions.FillAndExpand,
                                HorizontalOptions = LayoutOptions.FillAndExpand
                    };
                    grid1.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                    grid1.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                    grid1.Children.Add(new Image() { Source = ImageSource.FromResource("TorteZa.Images.icons.button.png"), Aspect = Aspect.Fill });
                    grid1.Children.Add(new MyLabel {  FontAssetName = "8422.otf", Text = "Зарегистрироваться", 
                        HorizontalTextAlignment = TextAlignment.Center, 
                        VerticalTextAlignment = TextAlignment.Center, TextColor = Color.FromRgb(251,251,252), AutomationId = "btnRegistration" });

                    _cbtnRegistration = new ContentButton
                    {
                        Content = new ContentView() { Content = grid1 }
                    };
                    _cbtnRegistration.BtnImpl.SetBinding(Button.CommandProperty, "RegistrationCommand");
                }

                return _cbtnRegistration;
            }
        }

        /// <summary>
        /// An underlined label with no background image serves as a link-style button, and its
        /// inner button binds to RemindPasswordCommand.
        /// </summary>
        public ContentButton CbtnForgottenPassword
        {
            get
            {
                if (_cbtnForgottenPassword == null)
                {
                    var lblForgottenPassword = new MyLabel
                    {
                                FontSize = 12,
                                Text = "Забыли пароль?",
                                IsUnderlined = true,
                                HorizontalTextAlignment = TextAlignment.End,
                                VerticalTextAlignment = TextAlignment.Center, TextColor = Color.White
                    };

                    _cbtnForgottenPassword = new ContentButton
                    {
                        Content = lblForgottenPassword
                    };
                    _cbtnForgottenPassword.BtnImpl.SetBinding(Button.CommandProperty, "RemindPasswordCommand");
                }

                return _cbtnForgottenPassword;
            }
        }

        public Frame FramePassword
        {
            get
            {
                if (_framePassword == null)
                {
                    // Entry.Text binds two-way by default, so typing writes straight into the view
                    // model's Password property.
                    _entPassword = new MyEntry()
                    {
                        FontSize = 12,
                        FontAssetName = "8422.otf",
                        IsPassword = true,
                        BackgroundColor = Color.White,
                        TextColor = Color.FromRgb(67, 71, 47),
                        Text = "",

                        VerticalOptions = LayoutOptions.Center
                    };
                    _entPassword.SetBinding(Entry.TextProperty, "Password");

                    // Pressing the keyboard's completion key in the password field calls RunEnter
                    // directly, without going through EnterCommand. The cast requires
                    // BindingContext to be a LoginViewModel when the event fires.
                    _entPassword.Completed += (sender, e) => { ((LoginViewModel)BindingContext).RunEnter(); };

                    _framePassword =
                        new Frame()
                        {
                            Padding = new Thickness(5, 5, 5, 5),
                            OutlineColor = Color.Yellow,
                            Content = _entPassword,
                            VerticalOptions = LayoutOptions.Fill,
                            BackgroundColor = Color.White
                        };
                }
                return _framePassword;
            }
        }

        /// <summary>
        /// Built like FramePassword, but without masking or a Completed handler, and bound to the
        /// view model's Login property.
        /// </summary>
        public Frame FrameUsername
        {
            get
            {
                if (_frameUsername == null)
                {
                    _entUsername = new MyEntry()
                    {
                        FontSize = 12,
                        FontAssetName = "8422.otf",
                        BackgroundColor = Color.White,
                        TextColor = Color.FromRgb(67, 71, 47),
                        Text = "",
                        VerticalOptions = LayoutOptions.Center
                    };

                    _entUsername.SetBinding(Entry.TextProperty, "Login");

                    _frameUsername =
                        new Frame()
                        {
                            Padding = new Thickness(5, 5, 5, 5),
                            OutlineColor = Color.Yellow,
                            Content = _entUsername,
                            VerticalOptions = LayoutOptions.Fill,
                            BackgroundColor = Color.White
                        };
                }
                return _frameUsername;
            }
        }

        public Image ImgBackgroundControl
        {
            get
            {
                if (_imgBackground == null)
                {
                    _is = ImageSource.FromResource("TorteZa.Images.LoginBackground.png");
                    _imgBackground = new Image() { Source = _is, Aspect = Aspect.AspectFill };
                }
                return _imgBackground;
            }
        }

        public Image ImgLogoControl
        {
            get
            {
                if (_imgLogo == null)
                {
                    _isL = ImageSource.FromResource("TorteZa.Images.WideLogoSmall.png");
                    _imgLogo = new Image() { Source = _isL, Aspect = Aspect.AspectFit };
                }
                return _imgLogo;
            }
        }

        /// <summary>
        /// Children are added to the layout in this order, so later entries draw over earlier ones.
        /// The background comes first, which puts every other control on top of it. Reading this
        /// list is what forces each lazy getter to build its control.
        /// </summary>
        public List<View> PageControls
        {
            get
            {
                if (_pageControls == null)
                {
                    _pageControls = new List<View>() { ImgBackgroundControl,
                      FrameUsername,
                      FramePassword,
                       CbtnForgottenPassword,
                        CbtnEnter,
                        CbtnRegistration,
                        lblPass,
                        lblName,
                        lblSmile
                    };
                }

                return _pageControls;
            }
        }

        #endregion Properties

        #region Protected Methods

        /// <summary>
        /// Recreates the background image if OnDisappearing released it. A page shown again after
        /// OnDisappearing gets its view model back and its controls built and placed anew.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (_imgBackground == null)
            {
                _is = ImageSource.FromResource("TorteZa.Images.LoginBackground.png");
                _imgBackground = new Image() { Source = _is, Aspect = Aspect.AspectFill };
            }
            // BindingContext is null on first show and after OnDisappearing. Calling
            // HandleSizeChanged here builds and places the controls straight away instead of
            // waiting for a SizeChanged event.
            if (BindingContext == null)
            {
                BindingContext = LoginViewModel.getScreen();
                HandleSizeChanged();
            }
        }

        protected override bool OnBackButtonPressed()
        {
            if (_countOfBackPressToIgnore > 0)
            {
                _countOfBackPressToIgnore--;
                // Returning true marks the press as handled, so the platform does not navigate
                // back.
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Drops the cached controls and image sources so the lazy getters build new instances the
        /// next time they are read. Clearing BindingContext detaches the command and text bindings
        /// from the view model. The list goes too, so the PageControls getter lists the new
        /// controls, and the flags are reset so that they are built and placed again when the page
        /// is shown again.
        /// </summary>
        protected override void OnDisappearing()
        {
            _imgBackground = null;
            _is = null;
            Content = null;
            BindingContext = null;
            _imgLogo = null;
            _isL = null;
            _entUsername = null;
            _frameUsername = null;
            _entPassword = null;
            _framePassword = null;
            _cbtnEnter = null;
            _cbtnForgottenPassword = null;
            _pageControls = null;
            IsFirstInit = true;
            isFirstChange = true;
            base.OnDisappearing();
        }

        #endregion Protected Methods

        #region Private Methods

        /// <summary>
        /// Lays out the controls against a 1440 x 2464 portrait reference. On a page whose
        /// height-to-width ratio is below the reference ratio of about 1.711, the controls are
        /// confined to a centered column as wide as a reference-shaped screen of this height.
        /// Example: for a 1000 x 1200 page, 1.2 &lt; 1.711, so controlWidth = 1440 * 1200 / 2464 ≈
        /// 701.3 and delta ≈ 149.4.
        /// </summary>
        private void HandleSizeChanged()
        {
            if (IsFirstInit)
            {
                this.InitControls();
                this.IsFirstInit = false;
            }
            // Calls made before the page has a positive size still run the layout but leave the
            // flag set. The next SizeChanged therefore places the controls again, and only a
            // measured size ends repositioning.
            if (!isFirstChange)
            {
                return;
            }
            if (this.Width > 0 && this.Height > 0)
            {
                this.isFirstChange = false;
            }

            var baseWidth = 1440d;
            var baseHeight = 2464d;
            var controlWidth = this.Width;
            var ratio = baseHeight / baseWidth;
            if (ratio > this.Height / this.Width)
            {
                controlWidth = baseWidth * this.Height / baseHeight;
            }
            // Left margin that centers the column. It is zero when the page is at least as tall,
            // relative to its width, as the reference, because controlWidth then stays equal to
            // Width.
            var delta = (this.Width - controlWidth) * 0.5;
            var r = new Rectangle(0, 0, this.Width, this.Height);
            AbsoluteLayout.SetLayoutBounds(this.ImgBackgroundControl, r);
            // Every row is one unit high (0.065 * Height + 4), and this same amount is subtracted
            // from each row's Y, shifting the whole stack up by one row. For Height 1200 it is 82,
            // so lblName sits at y = 252 - 82 = 170 and FrameUsername at y = 324 - 82 = 242.
            var topDelta = ((0.065) * this.Height + 4);
            // Each row starts 8.3 % of the column width in from the column's edge and spans 83 %
            // of it. With the 701.3 example that gives x ≈ 149.4 + 58.2 = 207.6 and width ≈ 582.1.
            r = new Rectangle(delta + (0.083 * controlWidth), (0.21 * this.Height) - topDelta, (0.83) * controlWidth, (0.065) * this.Height + 4);
            AbsoluteLayout.SetLayoutBounds(this.lblName, r);
            r = new Rectangle(delta + (0.083 * controlWidth), (0.27 * this.Height) - topDelta, (0.83) * controlWidth, (0.065) * this.Height + 4);
            AbsoluteLayout.SetLayoutBounds(this.FrameUsername, r);
            r = new Rectangle(delta + (0.083 * controlWidth), (0.34 * this.Height) - topDelta, (0.83) * controlWidth, (0.065) * this.Height + 4);
            AbsoluteLayout.SetLayoutBounds(this.lblPass, r);
            // The extra 4 and 8 pixels on the later rows add a small fixed gap on top of the
            // proportional spacing. This keeps rows from touching on short screens, where 0.065 *
            // Height is small.
            r = new Rectangle(delta + (0.083 * controlWidth), (0.39 * this.Height) + 4 - topDelta, (0.83) * controlWidth, (0.065) * this.Height + 4);
            AbsoluteLayout.SetLayoutBounds(this.FramePassword, r);
            r = new Rectangle(delta + (0.083 * controlWidth), (0.49 * this.Height) + 8 - topDelta, (0.83) * controlWidth, (0.065) * this.Height + 4);
            AbsoluteLayout.SetLayoutBounds(this.CbtnEnter, r);
            r = new Rectangle(delta + (0.083 * controlWidth), (0.59 * this.Height) + 8 - topDelta, (0.83) * controlWidth, (0.065) * this.Height + 4);
            AbsoluteLayout.SetLayoutBounds(this.CbtnRegistration, r);
            // The link spans from the page center minus 0.3 * controlWidth to the center plus 0.1
            // * controlWidth, so it sits left of center. It is placed near the bottom at 0.92 *
            // Height + 8 and is not shifted by topDelta. For Height 1200 its top is at 1112 and
            // its height is 43.6.
            AbsoluteLayout.SetLayoutBounds(this.CbtnForgottenPassword, new Rectangle(this.Width / 2 - (0.3) * controlWidth, (0.92) * this.Height + 8, (0.4) * controlWidth, (0.033) * this.Height + 4));
        }

        /// <summary>
        /// Creates a fresh AbsoluteLayout, fills it from the cached PageControls list and makes it
        /// the page content. The bounds are set afterwards by HandleSizeChanged.
        /// </summary>
        private void InitControls()
        {
            var absLayout = new AbsoluteLayout();
            foreach (var control in PageControls)
            {
                absLayout.Children.Add(control);
            }

            Content = absLayout;
        }
        #endregion Private Methods
    }
}
