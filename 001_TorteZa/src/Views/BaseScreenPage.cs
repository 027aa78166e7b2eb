/*
 * Builds a shared base for content pages with a header of a menu button, a title and, where the
 * view model supports it, favourite and ban buttons. The header is built once, the first time the
 * page has a non-zero size, and every element is sized from one square unit taken from the smaller
 * page side. The header RelativeLayout sits in a ScrollView, which becomes the page content either
 * directly or inside MainGrid, whose two rows the keyboard handlers resize when a soft keyboard
 * opens or closes. Subclasses set fields such as IsPageTitleNameAndCity, ListMessagesBase and
 * bottomMarginBase, and add their own controls in InitControls, which runs after the header
 * exists. The back button either navigates back through the static menu view model or minimizes
 * the app, and two quick presses always minimize.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorteZa.Helpers;
using TorteZa.Helpers.Converters;
using TorteZa.Views._Shared;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using static TorteZa.Constant;
using TorteZa.Interfaces;
using TorteZa.Interfaces.Services;
using TorteZa.ViewModels;
using TorteZa.ViewModels.ChatPages;
using TorteZa.ViewModels.CommonPages;
using TorteZa.ViewModels.GiftPages;
using TorteZa.ViewModels.UserPagePages;
using TorteZa.Views._ListViews;

namespace TorteZa.Views
{
    public class BaseScreenPage : ContentPage
    {
        /// <summary>
        /// Shared by every page instance: the time of the previous back press, used to spot two
        /// presses within 300 ms. MinValue means the very first press can never count as a double
        /// press.
        /// </summary>
        private static DateTime LastNavigatedBack = DateTime.MinValue;
        /// <summary>
        /// In the shown code this is only changed by OnKeyboardVisibilityChanged2, which adds 100
        /// each time the keyboard opens.
        /// </summary>
        public int Margin = 100;

        /// <summary>
        /// Zero-sized marker whose Y position shows where the header ends: SquareSizeUp normally,
        /// or lower while the ban panel is shown; the ban toggle and TitleChanged move it with
        /// LayoutTo.
        /// </summary>
        public BoxView bxTopBorder = new BoxView {WidthRequest = 0, HeightRequest = 0};
        /// <summary>
        /// In name-and-city mode its visibility is bound to IsOnline, and InitPage scales its
        /// height from SquareSizeUp.
        /// </summary>
        public Image imgIsOnline = new Image
            {Source = ImageSource.FromResource("TorteZa.Images.Onlain.png")};

        /// <summary>
        /// Plain title used when the page is not in name-and-city mode; InitPage places it, sets
        /// its text and enlarges it.
        /// </summary>
        public MyLabel LblNameControl = new MyLabel();
        public MyLabelBold LblTitleCity = new MyLabelBold {TextColor = Color.Black};
        /// <summary>
        /// Its CountedWidth drives the loop at the end of InitPage that shrinks the font until the
        /// name fits.
        /// </summary>
        public MyLabelBold LblTitleName = new MyLabelBold {TextColor = Color.Black, IsNeedToMeasure = true};

        /// <summary>
        /// Set by subclasses; when it is not null, OnKeyboardVisibilityChanged moves and resizes it
        /// and scrolls MessageListView or CommentListView lists to the end.
        /// </summary>
        public View ListMessagesBase;

        /// <summary>
        ///     Верхний регион экрана
        /// </summary>
        public Grid MainGrid;

        /// <summary>
        ///     Основной регион экрана - самый главный
        /// </summary>
        public RelativeLayout RelativeLayoutMainRegion;

        /// <summary>
        ///     Прокрутка основного региона
        /// </summary>
        public ScrollView ScrollMainRegion;

        /// <summary>
        ///     Стандартный размер квадратного элемента.
        /// </summary>
        public int SquareSizeUp ;

        /// <summary>
        /// One and a half squares, set in InitPage; a 44 square gives 66.
        /// </summary>
        public int SquareSizeUp2 ;

        /// <summary>
        ///     Контрол бана
        /// </summary>
        protected RelativeLayout _rltBan;

        /// <summary>
        /// Created by the RltBan getter; its source is bound to IsBanned.
        /// </summary>
        protected Image imgBanuser;

        /// <summary>
        /// Created in InitPage only when BindingContext is IFavoriteContainer; later InitPage calls
        /// refresh it only when it is not null.
        /// </summary>
        protected Image imgFavorite;

        /// <summary>
        /// The name/city/online header is built only when this is true and BindingContext is
        /// IPageTitleNameAndCityViewModel, so subclasses must set it before the first size change.
        /// </summary>
        protected bool IsPageTitleNameAndCity;

        /// <summary>
        ///     Лэйбл бана
        /// </summary>
        protected MyLabel lblBanuser;

        /// <summary>
        ///     Левый отступ экрана
        /// </summary>
        protected int LeftMargin = 10;

        /// <summary>
        ///     Высота ряда.
        /// </summary>
        protected int RowHeight = 40;

        /// <summary>
        ///     Верхний отступ экрана
        /// </summary>
        protected int TopMargin = 20;

        protected int TopMarginSmall = 2;

        /// <summary>
        /// Backing field for the menu button, which the getter builds on first access.
        /// </summary>
        private ContentButton _cbtnSettings;

        /// <summary>
        ///     Сколько надо выходов по кнопке назад.
        /// </summary>
        private int _countOfBackPressToIgnore = 1;

        private Frame _lblName;
        /// <summary>
        ///     Первичная инициализация.
        /// </summary>
        private bool IsFirstInit = true;

        // ReSharper disable FieldCanBeMadeReadOnly.Global
        public int bottomMarginBase;

        // ReSharper disable once InconsistentNaming

        private int count = 100;

        /// <summary>
        /// Set after each size-change InitPage; BaseScreenPage_TitleChanged uses it to skip a
        /// second InitPage right after a size change.
        /// </summary>
        private bool IsWasInit ;
       

        // ReSharper restore FieldCanBeMadeReadOnly.Global

        public BaseScreenPage()
        {
            // Layout waits for SizeChanged because Width and Height are only known then; any
            // exception thrown by HandleSizeChanged is discarded here.
            BackgroundColor = Color.White;
            SizeChanged += (sender, args) =>
            {
                try
                {
                    HandleSizeChanged();
                }
                catch (Exception e)
                {
                }
            };
            LblNameControl.Text = PageTitle;
        }

        /// <summary>
        ///     Кнопка "Меню"
        /// </summary>
        public ContentButton CbtnSettingsControl
        {
            get
            {
                if (_cbtnSettings != null) return _cbtnSettings;
                // A quarter of an eighth of the smaller side, truncated twice: 360x640 gives 360/8
                // = 45, then 45/4 = 11, so padding 11 and icon height 22. If the page has no
                // positive size yet, delta is 0, and that size stays because the button is cached.
                var delta = (int) (Math.Min(Width, Height) / 8) / 4;
                _cbtnSettings = new ContentButton
                {
                    Content = new Frame
                    {
                        Padding = new Thickness(delta, delta, delta, delta),
                        Content = new Image
                        {
                            Source = ImageSource.FromResource("TorteZa.Images.icons.menu.png"),
                            HeightRequest = 2 * delta
                        }
                    }
                };
                // The command is looked up by name on the binding context the button inherits, so
                // the view model must expose MenuCommand.
                _cbtnSettings.BtnImpl.SetBinding(Button.CommandProperty, "MenuCommand");
                return _cbtnSettings;
            }
        }

        /// <summary>
        /// Casts BindingContext, so a context that is not a BaseViewModel throws instead of
        /// returning null.
        /// </summary>
        public MenuViewModel2 Menu => ((BaseViewModel) BindingContext).Menu;

        /// <summary>
        /// For ITitle view models, InitPage replaces this with the view model's Title before the
        /// label is placed.
        /// </summary>
        public string PageTitle { get; set; }

        /// <summary>
        ///     Контрол бана
        /// </summary>
        public RelativeLayout RltBan
        {
            get
            {
                // Built once, on first access; BindingContext must implement IFavoriteContainer at
                // that moment or the cast below throws.
                if (_rltBan != null) return _rltBan;
                _rltBan = new RelativeLayout {BackgroundColor = Color.White, IsVisible = false};

                // The value read here only picks the first text and icon; the OneWay IsBanned
                // bindings set below replace them when the value changes.
                var isBanned = ((IFavoriteContainer) BindingContext).IsBanned;
                var imgComplainIcon = new Image {Source = ImageSource.FromResource("TorteZa.Images.icons.user_complain.png")};
                imgBanuser = new Image
                {
                    Source = isBanned
                        ? ImageSource.FromResource("TorteZa.Images.icons.user_unban.png")
                        : ImageSource.FromResource("TorteZa.Images.icons.user_ban.png")
                };
                var lblComplain = new MyLabel {TextColor = Color.Black, Text = "Пожаловаться"};
                lblBanuser = new MyLabel
                {
                    TextColor = Color.Black,
                    Text = isBanned ? "Убрать из черного списка" : "Добавить в черный список"
                };
                lblBanuser.SetBinding(Label.TextProperty, "IsBanned", BindingMode.OneWay,
                    new IsBannedToTextConverter());
                imgBanuser.SetBinding(Image.SourceProperty, "IsBanned", BindingMode.OneWay,
                    new IsBannedToImageConverter());
                var rlComplain = new RelativeLayout();
                // Each row has a half-square icon at the origin and a label to its right,
                // LeftMargin away, as wide as the page minus the icon X and two squares.
                rlComplain.Children.Add(imgComplainIcon,
                    Constraint.Constant(0), Constraint.Constant(0), Constraint.Constant(SquareSizeUp / 2),
                    Constraint.Constant(SquareSizeUp / 2));
                rlComplain.Children.Add(lblComplain,
                    Constraint.RelativeToView(imgComplainIcon, (p, x) => x.X + x.Width + LeftMargin),
                    Constraint.RelativeToView(imgComplainIcon, (p, x) => x.Y),
                    Constraint.RelativeToView(imgComplainIcon, (p, x) => Width - x.X - 2 * SquareSizeUp));
                var rlBan = new RelativeLayout();
                rlBan.Children.Add(imgBanuser,
                    Constraint.Constant(0), Constraint.Constant(0), Constraint.Constant(SquareSizeUp / 2),
                    Constraint.Constant(SquareSizeUp / 2));
                rlBan.Children.Add(lblBanuser,
                    Constraint.RelativeToView(imgBanuser, (p, x) => x.X + x.Width + LeftMargin),
                    Constraint.RelativeToView(imgBanuser, (p, x) => x.Y),
                    Constraint.RelativeToView(imgBanuser, (p, x) => Width - x.X - 2 * SquareSizeUp));
                var btnComplain = new ContentButton {Content = rlComplain};
                var btnBan = new ContentButton {Content = rlBan};
                btnBan.BtnImpl.SetBinding(Button.CommandProperty, "BanCommand");
                btnComplain.BtnImpl.SetBinding(Button.CommandProperty, "ComplainCommand");
                // Complain row at (2*LeftMargin, TopMargin); the ban row goes half a square plus
                // TopMargin below it.
                _rltBan.Children.Add(btnComplain, Constraint.Constant(2 * LeftMargin),
                    Constraint.Constant(TopMargin));

                _rltBan.Children.Add(btnBan, Constraint.Constant(2 * LeftMargin),
                    Constraint.RelativeToView(btnComplain, (p, x) => x.Y + SquareSizeUp / 2 + TopMargin));
                // With TopMargin 20 and a 44 square, the panel asks for 3*20 + 44 = 104.
                _rltBan.HeightRequest = 3 * TopMargin + SquareSizeUp;
                return _rltBan;
            }
        }

        /// <summary>
        /// Called once, at the end of the first full InitPage after Content is set, so overrides
        /// can use SquareSizeUp, LeftMargin and RelativeLayoutMainRegion.
        /// </summary>
        protected virtual void InitControls()
        {

        }

        /// <summary>
        /// Every path returns true, so the platform's own back handling never runs.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
 
            // Example: presses at 0 ms and 250 ms minimize on the second press, whatever the
            // navigation stack holds.
            if ((DateTime.Now - LastNavigatedBack).TotalMilliseconds < 300)
            {
                   DependencyService.Get<IMinimizeService>().Minimize();
                    return true;
            }
            // The timestamp is updated only when the press is not a double press.
            LastNavigatedBack = DateTime.Now;
           

            // Navigation state is static on MenuViewModel2, not on this page.
            if (MenuViewModel2.canNavigateBack())
            {
                MenuViewModel2.navigateBack();
                return true;
            }
  
            DependencyService.Get<IMinimizeService>().Minimize();
            return true;
        }

        /// <summary>
        ///     Пользователь открыл или закрыл клавиатуру.
        /// </summary>
        /// <param name="sender"> Пока не используется</param>
        /// <param name="height"> Высота клавиатуры</param>
        /// <param name="screen"> Высота экрана</param>
        /// <param name="isVisible"> Открыта ли клавиатура</param>
        public void OnKeyboardVisibilityChanged(object sender, int height, int screen, bool isVisible)
        {
         
            // Zero means a subclass has not set it; the default is 8/5 of the square in integer
            // maths, so 44 gives 70. If SquareSizeUp is still 0, it stays 0 and is worked out
            // again on the next call.
            if (bottomMarginBase == 0)
            {
                bottomMarginBase = SquareSizeUp * 8 / 5;
            }
            if (isVisible)
            {
                // height and screen come in the keyboard's units, so bottomMarginBase is converted
                // by screen/Height. Example: height 800, screen 2000, Height 640, margin 70: 800 +
                // 140000/640 = 1018.75.
                double normalHeight = height + bottomMarginBase * screen / Height;
                var newHeight2 = screen - normalHeight;
                var screenUpdated = Height;
                // newHeight2 + normalHeight equals screen, so this scales back to page units: 640
                // * 981.25 / 2000 = 314 for the top row, leaving 326 for the bottom row.
                double newHeight1 = screenUpdated * newHeight2 / (newHeight2 + normalHeight);
                var newHeightMyGrid2 = screenUpdated - newHeight1;
                if (ListMessagesBase != null)
                {
                    var bounds = ListMessagesBase.Bounds;
                    // Below a two-square header plus 10; with a 44 square Y is 98 and, for the
                    // example above, the height is 640 - 326 - 98 = 216.
                    bounds.Y = SquareSizeUp * 2 + 10;
                    bounds.Height = Height - newHeightMyGrid2 - bounds.Y;
                    ListMessagesBase.Layout(bounds);
                    // Layout applies the bounds at once; LayoutTo also animates to the same
                    // bounds.
                    ListMessagesBase.LayoutTo(bounds);
                    if (ListMessagesBase is MessageListView)
                        (ListMessagesBase as MessageListView).ScrollToEnd();
                    else if (ListMessagesBase is CommentListView)
                        (ListMessagesBase as CommentListView).ScrollToEnd();
                }
                // MainGrid exists only on pages that are not IPageWithoutEditor and only after
                // InitPage has run; otherwise this throws.
                MainGrid.RowDefinitions.Clear();
                MainGrid.RowDefinitions.Add(new RowDefinition {Height = new GridLength(newHeight1)});
                MainGrid.RowDefinitions.Add(new RowDefinition {Height = new GridLength(newHeightMyGrid2)});
                MainGrid.ForceLayout();
            }
            else
            {
                // Closed keyboard: a 640 page with margin 70 gets rows of 570 and 70.
                MainGrid.RowDefinitions.Clear();
                MainGrid.RowDefinitions.Add(new RowDefinition {Height = new GridLength(Height - bottomMarginBase)});
                MainGrid.RowDefinitions.Add(new RowDefinition {Height = new GridLength(bottomMarginBase)});
                MainGrid.ForceLayout();
            }
        }

        /// <summary>
        /// Variant for editor pages: sender must be a MyEditor, and the raw keyboard height and
        /// screen values are used as row heights without conversion.
        /// </summary>
        public void OnKeyboardVisibilityChanged2(object sender, int height, int screen, bool isVisible)
        {
            if (isVisible)
            //Тут должен быть Editor
            {
                var myGridBounds = MainGrid.Bounds;

                var element = (MyEditor) sender;
                element.FireFocusRequest();

                // The scroll is not awaited, so the grid changes below run straight away.
                ScrollMainRegion.ScrollToAsync(element, ScrollToPosition.MakeVisible, false);

                myGridBounds.Y = 0;
                myGridBounds.Height = ScrollMainRegion.Height;
                MainGrid.Layout(myGridBounds);
                MainGrid.LayoutTo(myGridBounds);
                MainGrid.RowDefinitions.Clear();
                MainGrid.RowDefinitions.Add(new RowDefinition {Height = new GridLength(screen - height)});
                MainGrid.RowDefinitions.Add(new RowDefinition {Height = new GridLength(height)});
                MainGrid.ForceLayout();
                Margin += 100;
            }
            else
            {
                var myGridBounds = MainGrid.Bounds;
                // On close the grid takes the scroll content's height, and the keyboard row
                // collapses to 0.
                myGridBounds.Height = ScrollMainRegion.Content.Height;
                myGridBounds.Y = 0;
                MainGrid.Layout(myGridBounds);
                MainGrid.LayoutTo(myGridBounds);
                MainGrid.RowDefinitions.Clear();
                MainGrid.RowDefinitions.Add(new RowDefinition {Height = new GridLength(Height)});
                MainGrid.RowDefinitions.Add(new RowDefinition {Height = new GridLength(0)});
                MainGrid.ForceLayout();
            }
        }

        private void InitPage()
        {
            // SizeChanged can report a zero size; nothing is built until both sides are positive.
            if (Width == 0 || Height == 0) return;
            // Only the first measured size builds the header; later calls just refresh the
            // favourite icon and return, so the layout keeps the sizes of that first pass.
            if (IsFirstInit)
            {
                IsFirstInit = false;
                NavigationPage.SetHasNavigationBar(this, false);
                SetBinding(NavigationPage.BarBackgroundColorProperty,
                    new Binding("Color") {Source = new RuntimeResourceWrapper<Color>(GreenColor)});
            }
            else
            {
                if (imgFavorite != null)
                {
                    // imgFavorite is created only for IFavoriteContainer contexts, so this cast
                    // holds as long as the binding context keeps that type.
                    var isFavorite = ((IFavoriteContainer) BindingContext).IsFavorite;
                    imgFavorite.Source = isFavorite
                        ? ImageSource.FromResource("TorteZa.Images.icons.favorite.png")
                        : ImageSource.FromResource("TorteZa.Images.icons.FavoriteNotActive.png");
                }
                return;
            }

            try
            {
                var delta = (int) (Math.Min(Width, Height) / 8) / 4;
                // 360 wide gives delta 11 and a square of 44.
                SquareSizeUp = delta * 4;
                SquareSizeUp2 = (int) (SquareSizeUp*1.5);
                // RowHeight is at least 40: a 44 square gives 39, so 40 stays.
                RowHeight = Math.Max(RowHeight, (int) (0.9*SquareSizeUp));
                LeftMargin = SquareSizeUp/4;
                LblTitleName.FontSize = LblTitleCity.FontSize*1.2;
                // Chat and gift pages nudge the menu button down, indent and left-align the title,
                // and show the last visit in place of the city.
                var isChatPage = BindingContext is ChatTelerikScreenViewModel ||
                                 BindingContext is GiftSendScreenViewModel;
                // Favourite-capable view models get the favourite button, the ban toggle and the
                // ban panel.
                var isHasBan = BindingContext is IFavoriteContainer;

                var rl = new RelativeLayout {VerticalOptions = LayoutOptions.FillAndExpand};
                double topMargin = 0;
                if (isChatPage) topMargin = 0.125*SquareSizeUp; //Нужно для коррекции отображения ника
                rl.Children.Add(CbtnSettingsControl, //! Меленькая кнопка вызова меню
                    Constraint.Constant(LeftMargin), Constraint.Constant(topMargin),
                    Constraint.Constant(SquareSizeUp),
                    Constraint.Constant(SquareSizeUp));
                // Subscribing lets title changes hide the ban panel and reset the marker.
                if (BindingContext is IPageTitleNameAndCityViewModel && IsPageTitleNameAndCity)
                {
                    ((IPageTitleNameAndCityViewModel) BindingContext).TitleChanged += BaseScreenPage_TitleChanged;
                    LblTitleName.SetBinding(Label.TextProperty, "TitleName");

                    LblTitleCity.SetBinding(Label.TextProperty, "TitleCity");


                    imgIsOnline.SetBinding(IsVisibleProperty, "IsOnline");
                    // TitleName may still be null when the header is built; the value only picks
                    // a flag and does not change the layout here.
                    var isWithTitleCity = !string.IsNullOrEmpty(((IPageTitleNameAndCityViewModel) BindingContext).TitleName);
                    var slTitleName = new StackLayout {Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Start
          };
                    slTitleName.Children.Add(imgIsOnline);
                    slTitleName.Children.Add(LblTitleName);
                    imgIsOnline.HeightRequest = SquareSizeUp/6/AppHelper.FontX;
                    var offset = SquareSizeUp;
                    var iChatPageOffset = (isChatPage)? LeftMargin : 0;
                    // The name spans from one square in to one square from the right: 360 - 44 -
                    // 44 = 272 wide.
                    rl.Children.Add(slTitleName, //заголовок - ник
                        Constraint.Constant(SquareSizeUp + iChatPageOffset), Constraint.Constant(RowHeight/5), Constraint.Constant(Width - SquareSizeUp - offset),
                        Constraint.Constant(SquareSizeUp));
                    // The city row, together with the chat-page tweaks inside this block, is added
                    // only if TitleCity is not null at build time; a value set later adds no row.
                    if (((IPageTitleNameAndCityViewModel)BindingContext).TitleCity != null)
                    {
                    var slTitleCity = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.Center};
                    slTitleCity.Children.Add(LblTitleCity);
                        rl.Children.Add(slTitleCity, //заголовок - город, последний онлайн.
                        Constraint.Constant(SquareSizeUp+ iChatPageOffset), Constraint.Constant(SquareSizeUp*0.6), Constraint.Constant(Width - SquareSizeUp - offset),
                        Constraint.Constant(SquareSizeUp));
                    if (isChatPage)
                    {
                        slTitleName.HorizontalOptions = LayoutOptions.Start;
                        slTitleCity.HorizontalOptions = LayoutOptions.Start;
                        // A second SetBinding on the same property replaces the TitleCity binding
                        // set above.
                        LblTitleCity.FontSize *= 0.8;
                        LblTitleCity.SetBinding(Label.TextProperty, "LastCorrespondentVisit");
                    }
                        }
                }
                else
                {
                    // PageTitle's length centres the label, roughly a quarter square per
                    // character; a null title counts as empty. Example: width 360, square 44,
                    // title of 8 characters gives an X of 180 - 44 = 136.
                    if ((BindingContext != null) && (BindingContext is ITitle))
                        PageTitle = ((ITitle) BindingContext).Title;
                    rl.Children.Add(LblNameControl, //Меняющийся заголовок (небольшой)
                        Constraint.Constant(Width/2 - (SquareSizeUp*(PageTitle?.Length ?? 0))/8.0), Constraint.Constant(RowHeight/3),
                        Constraint.Constant(5*SquareSizeUp),
                        Constraint.Constant(SquareSizeUp));
                    LblNameControl.Text = PageTitle;
                    // The full build runs once, so this enlargement is applied once.
                    LblNameControl.FontSize *= 1.2;
                }
                rl.BackgroundColor = Color.Blue;
                rl.HeightRequest = SquareSizeUp;
                // Subclasses add their own content to this same layout.
                RelativeLayoutMainRegion = rl;
                RelativeLayoutMainRegion.BackgroundColor = Color.White;
                // Favourite button two squares from the right edge and ban toggle one square from
                // it, both half a square and RowHeight/4 down.
                if (isHasBan)
                {
                    var isFavorite = ((IFavoriteContainer) BindingContext).IsFavorite;
                    imgFavorite = new Image();
                    imgFavorite.Source = isFavorite
                        ? ImageSource.FromResource("TorteZa.Images.icons.favorite.png")
                        : ImageSource.FromResource("TorteZa.Images.icons.FavoriteNotActive.png");

                    var contentButton = new ContentButton {Content = imgFavorite};

                    var image = new Image();
                    image.SetBinding(Image.SourceProperty, "IsBanned", BindingMode.Default,
                        new IsBannedToSourceConverter());
                    var contentButton2 = new ContentButton {Content = image};
                    rl.Children.Add(contentButton, // кнопка "Избранное"
                        Constraint.Constant(Width - SquareSizeUp*2), Constraint.Constant(RowHeight/4),
                        Constraint.Constant(SquareSizeUp/2),
                        Constraint.Constant(SquareSizeUp/2));
                    rl.Children.Add(contentButton2, // кнопка "Нелюбимое"
                        Constraint.Constant(Width - SquareSizeUp), Constraint.Constant(RowHeight/4),
                        Constraint.Constant(SquareSizeUp/2),
                        Constraint.Constant(SquareSizeUp/2));
                    // Opening adds the panel under the menu button and moves the marker down by
                    // its height; closing removes it and puts the marker back at SquareSizeUp.
                    contentButton2.BtnImpl.Clicked += (sender, args) =>
                    {
                        if (RltBan.IsVisible)
                        {
                            RltBan.IsVisible = false;
                            rl.Children.Remove(RltBan);
                            bxTopBorder.LayoutTo(new Rectangle(0, SquareSizeUp, 0, 0));
                        }
                        else
                        {
                            RltBan.IsVisible = true;
                            rl.Children.Add(RltBan,
                                Constraint.Constant(0),
                                Constraint.RelativeToView(CbtnSettingsControl, (p, x) => x.Y + x.Height));
                            bxTopBorder.LayoutTo(new Rectangle(0, SquareSizeUp + RltBan.HeightRequest, 0, 0));
                        }
                    };
                    contentButton.BtnImpl.Clicked += btnFavorite_Clicked;
                    // Reading RltBan here builds the panel, after SquareSizeUp and LeftMargin are
                    // set. The marker's first constraint includes the hidden panel's height; the
                    // toggle and TitleChanged later move it with LayoutTo.
                    var isVisibleHeight = SquareSizeUp + RltBan.HeightRequest;
                    rl.Children.Add(bxTopBorder,
                        Constraint.Constant(0),
                        Constraint.Constant(isVisibleHeight));
                    RltBan.WidthRequest = Width;
                }
                else rl.Children.Add(bxTopBorder,
                         Constraint.Constant(0),
                         Constraint.Constant(SquareSizeUp));
                // The ScrollView holds only the header layout; subclasses fill that layout in
                // InitControls.
                ScrollMainRegion = new ScrollView
                {
                    Padding = new Thickness(0, 0, 0, 0),
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill,
                    Orientation = ScrollOrientation.Vertical,
                    Content = RelativeLayoutMainRegion,
                    BackgroundColor = Color.FromRgb(39, 43, 51),
                };
                // Pages marked IPageWithoutEditor get no MainGrid, so the keyboard handlers cannot
                // be used on them.
                if (this is IPageWithoutEditor) Content = ScrollMainRegion;
                else
                {
                    MainGrid = new Grid();
                    MainGrid.Children.Add(ScrollMainRegion, 0, 0);
                    Content = MainGrid;
                }
                InitControls();
                // Up to 10 passes shrink the name by 0.9 until its width over Density fits Width
                // minus two squares, so the smallest size is about 0.35 of the start.
                int i = 10;
                while (i > 0)
                {
                    i--;
                    if (LblTitleName.CountedWidth/AppHelper.Density <= Width - 2*SquareSizeUp) break;
                    LblTitleName.FontSize *= 0.9;
                }
            }
            catch (Exception e)
            {
                // Only the message is logged, and the page keeps whatever was built before the
                // exception.
                Logger.ShowError("InitPage", e.Message);
            }
        }

        private void HandleSizeChanged()
        {
            // IsWasInit is set even when InitPage returned early.
            InitPage();
            IsWasInit = true;
        }

        private void BaseScreenPage_TitleChanged(object sender, EventArgs e)
        {
            // With no size change since the last title change, InitPage runs here, which after the
            // first build only refreshes the favourite icon.
            if (!IsWasInit)
            {
                InitPage();

            }
            // Cleared so the next title change without a size change calls InitPage.
            IsWasInit = false;

            // Nothing is built yet; the RltBan access below would otherwise build the panel early.
            if (RelativeLayoutMainRegion == null) return;
            RltBan.IsVisible = false;
            RelativeLayoutMainRegion.Children.Remove(RltBan);
            bxTopBorder.LayoutTo(new Rectangle(0, SquareSizeUp, 0, 0));
        }

        private void btnFavorite_Clicked(object sender, EventArgs e)
        {
            // The icon is chosen from the inverted value read before RunAddRemoveFavorites, not
            // from IsFavorite read again after it.
            var wasFavorite = ((IFavoriteContainer) BindingContext).IsFavorite;
            ((IFavoriteContainer) BindingContext).RunAddRemoveFavorites();
            imgFavorite.Source = (!wasFavorite)
                ? ImageSource.FromResource("TorteZa.Images.icons.favorite.png")
                : ImageSource.FromResource("TorteZa.Images.icons.FavoriteNotActive.png");
        }
    }
}
