/*
 * Builds a photo upload screen whose controls are created lazily and bound by name to properties
 * and commands of the binding context, such as SelectCommand, TakeCommand, GeoCommand and
 * ImageSource. The first non-zero size change builds all controls into one AbsoluteLayout. Every
 * later size change only recomputes their bounds from a unit derived from the shorter side of the
 * page. The back button is handled fully here: a second press within 300 ms minimizes the app,
 * otherwise menu navigation goes back if it can, and the app is minimized if it can't.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;

namespace TorteZa.Views.CommonPages
{
    public class UploadScreenPage : ContentPage
    {
        /// <summary>
        /// Placed last in the BtnSelect stack, where its Source is bound to ImageSource when that
        /// stack is first built; it has a half-opaque black background.
        /// </summary>
        private readonly Image image = new Image { BackgroundColor = new Color(0, 0, 0, 0.5) };
        private StackLayout _btnSelect;
        /// <summary>
        /// Static, so the 300 ms double-press window is shared by every instance of this page;
        /// MinValue means the first press is never taken as a double press.
        /// </summary>
        private static DateTime LastNavigatedBack = DateTime.MinValue;
        private TorteZa.Views._Shared.ContentButton _cbtnSettings;
        private int _countOfBackPressToIgnore = 1;
        private Image _imgNavigation;
        private Frame _lblMessages;
        private List<View> _pageControls;

        /// <summary>
        /// Cleared after the first non-zero size change, so InitControls builds the layout only
        /// once.
        /// </summary>
        private bool IsFirstInit = true;

        public UploadScreenPage()
        {
            BackgroundColor = Color.FromRgb(239, 235, 216);
            // The controls depend on the page size, so building and layout wait for SizeChanged
            // instead of running here.
            SizeChanged += (sender, args) => HandleSizeChanged();
        }

        public StackLayout BtnSelect
        {
            get
            {
                // Built once, on first access; the order of Children is the top-to-bottom order on
                // screen.
                if (_btnSelect == null)
                {
                    image.SetBinding(Image.SourceProperty, "ImageSource");

                    var btnSelect = new Button
                    {
                        Text = "Добавить из библиотеки"
                    };
                    btnSelect.SetBinding(Button.CommandProperty, "SelectCommand");

                    var btnTake = new Button
                    {
                        Text = "Сделать новое фото"
                    };
                    btnTake.SetBinding(Button.CommandProperty, "TakeCommand");

                    var btnGetCoords = new Button
                    {
                        Text = "Получить координаты"
                    };
                    btnGetCoords.SetBinding(Button.CommandProperty, "GeoCommand");

                    var lblMessage = new TorteZa.Views._Shared.MyLabel
                    {
                        HorizontalTextAlignment = TextAlignment.Start,
                        VerticalTextAlignment = TextAlignment.Center,
                        FontAssetName = "8423.otf"
                    };
                    lblMessage.SetBinding(Label.TextProperty, "PositionStatus");

                    var lbLat = new TorteZa.Views._Shared.MyLabel
                    {
                        HorizontalTextAlignment = TextAlignment.Start,
                        VerticalTextAlignment = TextAlignment.Center,
                        FontAssetName = "8423.otf"
                    };
                    lbLat.SetBinding(Label.TextProperty, "PositionLatitude");

                    var lbLong = new TorteZa.Views._Shared.MyLabel
                    {
                        HorizontalTextAlignment = TextAlignment.Start,
                        VerticalTextAlignment = TextAlignment.Center,
                        FontAssetName = "8423.otf"
                    };
                    lbLong.SetBinding(Label.TextProperty, "PositionLongitude");

                    _btnSelect = new StackLayout
                    {
                        Children = {
                            btnSelect,
                            btnTake,
                            lblMessage,
                            lbLat,
                            lbLong,
                            btnGetCoords,
                            image
                        },
                        VerticalOptions = LayoutOptions.Center
                    };
                }

                return _btnSelect;
            }
        }

        public TorteZa.Views._Shared.ContentButton CbtnSettingsControl
        {
            get
            {
                if (_cbtnSettings == null)
                {
                    // The page size is read only once, on first access, so later size changes move
                    // this button but never resize its picture or padding. For a shorter side of
                    // 375, quarterSize is 375/8/4 = 11, which gives a 22-high image plus 11
                    // padding on each side, 44 in all, the same as levelSize in HandleSizeChanged.
                    var minSize = (int) Math.Min(Width, Height);
                    var quarterSize = minSize/8/4;

                    var contentCbtnSettings = new Frame
                    {
                        Content = new Image
                        {
                            Source =
                                ImageSource.FromResource(
                                    "TorteZa.Images.Nastroiki.png"),
                            HeightRequest = 2*quarterSize
                        },
                        Padding = new Thickness(quarterSize, quarterSize, quarterSize, quarterSize)
                    };

                    _cbtnSettings = new TorteZa.Views._Shared.ContentButton
                    {
                        Content = contentCbtnSettings
                    };
                    _cbtnSettings.BtnImpl.SetBinding(Button.CommandProperty, "MenuCommand");
                }

                return _cbtnSettings;
            }
        }

        public Image ImgNavigationControl
        {
            get
            {
                if (_imgNavigation == null)
                {
                    _imgNavigation = new Image
                    {
                        Source = ImageSource.FromResource("TorteZa.Images.NavLine.png"),
                        Aspect = Aspect.Fill
                    };
                }

                return _imgNavigation;
            }
        }

        public Frame LblMessagesControl
        {
            get
            {
                if (_lblMessages == null)
                {
                    var lblTitle = new TorteZa.Views._Shared.MyLabel
                    {
                       HorizontalTextAlignment = TextAlignment.Start,
                        VerticalTextAlignment = TextAlignment.Center,
                        FontAssetName = "8423.otf"
                    };
                    lblTitle.SetBinding(Label.TextProperty, "PageTitle");

                    _lblMessages = new Frame
                    {
                        Content = lblTitle,
                        Padding = new Thickness(0, 0, 2, 0)
                    };
                }

                return _lblMessages;
            }
        }

        public List<View> PageControls
        {
            get
            {
                // The list order is the order in which InitControls adds the views, so later items
                // draw over earlier ones and the settings button and title sit on top of the
                // navigation strip.
                if (_pageControls == null)
                {
                    _pageControls = new List<View>
                        {
                            ImgNavigationControl,
                            CbtnSettingsControl,
                            LblMessagesControl,
                            BtnSelect
                        };
                }

                return _pageControls;
            }
        }

        /// <summary>
        /// Returns true on every path, so the platform's default back handling never runs for this
        /// page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // нажатие кнопки выхода дважды подряд приведет к сворачиванию приложения
            if ((DateTime.Now - LastNavigatedBack).TotalMilliseconds < 300)
            {
                DependencyService.Get<TorteZa.Interfaces.Services.IMinimizeService>().Minimize();
                return true;
            }

            // Recorded before navigating, so a second press within 300 ms minimizes the app
            // instead of going back again.
            LastNavigatedBack = DateTime.Now;
            if (TorteZa.ViewModels.CommonPages.MenuViewModel2.canNavigateBack())
            {
                TorteZa.ViewModels.CommonPages.MenuViewModel2.navigateBack();
                return true;
            }

            DependencyService.Get<TorteZa.Interfaces.Services.IMinimizeService>().Minimize();

            return true;
        }

        private void HandleSizeChanged()
        {
            var minSize = Math.Min(Width, Height);

            // A zero size would give a levelSize of 0 and zero-sized settings artwork, so building
            // and layout wait for a real size.
            if (minSize == 0)
                return;

            // The cast applies to minSize alone, and integer division then floors the result to a
            // multiple of 4: 375.5 becomes 375, 375/8 = 46, 46/4 = 11, 11*4 = 44.
            var levelSize = (int) minSize/8/4*4;

            if (IsFirstInit)
            {
                InitControls();
                IsFirstInit = false;
            }

            BackgroundColor = Color.FromRgb(239, 235, 216);
            // With a levelSize of 44 on a 375-wide page, the navigation strip is 375x44 at the top
            // and the settings button is 44x44 at 0,0. The title starts at x 44 and is 132 wide,
            // and the select stack starts at y 88 and fills the rest of the height.
            var rect = new Rectangle(0, 0, Width, levelSize);
            AbsoluteLayout.SetLayoutBounds(ImgNavigationControl, rect);
            rect = new Rectangle(0, 0, levelSize, levelSize);
            AbsoluteLayout.SetLayoutBounds(CbtnSettingsControl, rect);
            rect = new Rectangle(levelSize, 0, levelSize*3, levelSize);
            AbsoluteLayout.SetLayoutBounds(LblMessagesControl, rect);
            AbsoluteLayout.SetLayoutBounds(BtnSelect, new Rectangle(0, levelSize*2, Width, Height - levelSize * 2	));
        }

        private void InitControls()
        {
            var absoluteLayout = new AbsoluteLayout();

            foreach (var pageControl in PageControls)
            {
                absoluteLayout.Children.Add(pageControl);
            }

            // Until this runs the page has no content, so nothing is shown before the first
            // non-zero size change.
            Content = absoluteLayout;
        }
    }
}
