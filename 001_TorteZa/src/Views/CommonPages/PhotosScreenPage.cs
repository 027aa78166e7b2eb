/*
 * Full-screen photo viewer on a black background, built once on the first size change into an
 * AbsoluteLayout that sits inside a PopupLayout. Lazy getters create the swipeable photo list, a
 * rating bar, a photo-number badge and a comments button, all bound to the PhotosScreenViewModel
 * held in BindingContext. That view model must be set before the first SizeChanged, because the
 * layout code casts it. Whether the photos belong to the current user decides between an empty bar
 * with an options popup (delete, make main) and a bar of eight rating buttons. List events feed
 * the view model or navigate to the owner's screen, and two back presses within 300 ms minimize
 * the app.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorteZa.ViewModels.CommonPages;
using Xamarin.Forms;
using TorteZa.ViewModels;
using TorteZa.ViewModels.UserPagePages;
using TorteZa.Views._Shared;
using TorteZa.Views._ListViews;
using TorteZa.DAL;
using TorteZa.Interfaces.Services;
using XLabs.Forms.Controls;

namespace TorteZa.Views.CommonPages
{
    public class PhotosScreenPage : ContentPage
    {
        /// <summary>
        /// Becomes the page's Content in InitControls and hosts the whole layout, so processPopup
        /// can overlay PopUp on top of everything.
        /// </summary>
        readonly PopupLayout _PopUpLayout = new PopupLayout();

        /// <summary>
        /// Assigned only at the end of InitControls; the options button that opens it is created
        /// there too.
        /// </summary>
        View PopUp;
        ContentButton _cbtnComments;
        int _countOfBackPressToIgnore;
        /// <summary>
        /// Guards InitControls so the layout is built only on the first SizeChanged; later size
        /// changes leave it as it is.
        /// </summary>
        bool IsFirstLoad = true;
        Label _labelPhotoCountControl;
        Label _lblCommentCount;
        PhotosListView _listPhotos;
        List<View> _pageControls;
        StackLayout _slCommentsControls;
        StackLayout _slPhotoIndexer;
        StackLayout _slRating;
        /// <summary>
        /// Static, so the double-press timing is shared by every instance of this page; MinValue
        /// makes the first press always count as a single press.
        /// </summary>
        static DateTime LastNavigatedBack = DateTime.MinValue;
        public PhotosScreenPage() 
        {
            BackgroundColor = Color.Black;
            // Layout is deferred to SizeChanged because Width and Height are not measured (-1)
            // when the constructor runs, and every bound below is computed from them.
            SizeChanged += (object sender, EventArgs args) => HandleSizeChanged();
        }
        public PhotosListView ListPhotos
        {
            get
            {
                if (_listPhotos == null)
                {
                    // Sizes are read from the page on first access; InitControls is the first
                    // caller, after a size change, so they hold the measured page size.
                    _listPhotos = new PhotosListView
                    {
                        SquareWidthMiddle = (int)Width,
                        SquareHeightMiddle = (int)Height,
                        DisplayWidth = (int)Width,
                        DisplayHeight = (int)Height,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                    };
                    // Both bindings resolve against the page's BindingContext, which the list
                    // inherits once it is added to the layout.
                    _listPhotos.SetBinding(PhotosListView.ItemsProperty, "Photos");
                    _listPhotos.SetBinding(PhotosListView.CurrentPhotoIndexTextProperty, "PhotoNumber");
                    // IndexChanged writes the current index back into the view model;
                    // ExitRequested navigates to the photo owner's screen.
                    _listPhotos.IndexChanged += _listPhotos_IndexChanged;
                    _listPhotos.ExitRequested += _listPhotos_ExitRequested;
                }
                return _listPhotos;
            }
        }
        public List<View> PageControls
        {
            get
            {
                if (_pageControls == null)
                {
                    // Order matters in the AbsoluteLayout: later children draw over earlier ones,
                    // so the photo list stays underneath the overlays. Reading SlRating here also
                    // requires BindingContext to be set.
                    _pageControls = new List<View>
                    {
                        ListPhotos,
                        SlRating,
                        SlPhotoIndexer,
                        SlCommentsControls,
                    };
                }
                return _pageControls;
            }
        }
        public StackLayout SlCommentsControls
        {
            get
            {
                if (_slCommentsControls == null)
                {
                    var CommentsImageSource = ImageSource.FromResource("TorteZa.Images.icons.cooment_new.png");
                    _cbtnComments = new ContentButton{ Content = new Image {
                        VerticalOptions = LayoutOptions.Center,
                        Source = CommentsImageSource,
                        AutomationId = "Soobschenia.png",
                    }};
                    // The command is bound on BtnImpl, the inner button of the ContentButton, not
                    // on the ContentButton itself.
                    _cbtnComments.BtnImpl.SetBinding(Button.CommandProperty, "CommentsCommand");
                    _slCommentsControls = new StackLayout
                    {
                        Children = { _cbtnComments } ,
                    };
                }
                return _slCommentsControls;
            }
        }

        public StackLayout SlPhotoIndexer
        {
            get
            {
                if (_slPhotoIndexer == null)
                {
                    var PhotoCountImageSource = ImageSource.FromResource("TorteZa.Images.FotoVMenu.png");
                    _labelPhotoCountControl = new Label{ TextColor = Color.White };
                    // Shows the same PhotoNumber that _listPhotos_IndexChanged writes to the view
                    // model, so the badge follows swiping.
                    _labelPhotoCountControl.SetBinding(Label.TextProperty, "PhotoNumber");
                    var slPhotoCount = new StackLayout
                    {
                        Children = { _labelPhotoCountControl } ,
                        Orientation = StackOrientation.Horizontal,
                        VerticalOptions = LayoutOptions.Center,
                        Padding = new Thickness (3.0, 3.0, 3.0, 3.0),
                        Spacing = 3.0,
                        BackgroundColor = new Color(0.0, 0.0, 0.0, 0.5),
                    };
                    _slPhotoIndexer = new StackLayout
                    {
                        Children = { slPhotoCount } ,
                    };
                }
                return _slPhotoIndexer;
            }
        }
        public StackLayout SlRating
        {
            get
            {
                if (_slRating == null)
                {
                    // Compares the viewed person's id with the Id in the menu's Me dictionary. For
                    // your own photos the bar stays an empty translucent strip, with no rating
                    // buttons.
                    if (((PhotosScreenViewModel)BindingContext).personId == (int)(MenuViewModel2.getMenu().Me["Id"]))
                    {
                        _slRating = new StackLayout();
                        _slRating.BackgroundColor = new Color(0.0, 0.0, 0.0, 0.5);
                    } else
                    {
                        // The cast applies to Math.Min before the integer divisions, giving a
                        // multiple of 4. For a 360x640 page: 360/8 = 45, 45/4 = 11, 11*4 = 44, so
                        // each button gets 39.
                        var squareSize = ((int)Math.Min(Width, Height) / 8 / 4) * 4;
                        ContentButton btnRating1 = new ContentButton 
                        { 
                            Content = new Image (){ Aspect = Aspect.AspectFill, HeightRequest = squareSize - 5 }, 
                            HeightRequest = squareSize - 5 ,
                            Padding = new Thickness (0.0, 0.0, 0.0, 0.0),
                        };
                        ContentButton btnRating2 = new ContentButton 
                        { 
                            Content = new Image (){ Aspect = Aspect.AspectFill, HeightRequest = squareSize - 5 }, 
                            HeightRequest = squareSize - 5 ,
                            Padding = new Thickness (0.0, 0.0, 0.0, 0.0),
                        };
                        ContentButton btnRating3 = new ContentButton 
                        { 
                            Content = new Image (){ Aspect = Aspect.AspectFill, HeightRequest = squareSize - 5 }, 
                            HeightRequest = squareSize - 5 ,
                            Padding = new Thickness (0.0, 0.0, 0.0, 0.0),
                        };
                        ContentButton btnRating4 = new ContentButton 
                        { 
                            Content = new Image (){ Aspect = Aspect.AspectFill, HeightRequest = squareSize - 5 }, 
                            HeightRequest = squareSize - 5 ,
                            Padding = new Thickness (0.0, 0.0, 0.0, 0.0),
                        };
                        ContentButton btnRating5 = new ContentButton 
                        { 
                            Content = new Image (){ Aspect = Aspect.AspectFill, HeightRequest = squareSize - 5 }, 
                            HeightRequest = squareSize - 5 ,
                            Padding = new Thickness (0.0, 0.0, 0.0, 0.0),
                        };
                        ContentButton btnRating10 = new ContentButton 
                        { 
                            Content = new Image (){ Aspect = Aspect.AspectFill, HeightRequest = squareSize - 5 }, 
                            HeightRequest = squareSize - 5 ,
                            Padding = new Thickness (0.0, 0.0, 0.0, 0.0),
                        };
                        // The 100 and 500 images use AspectFit, while the six smaller ratings use
                        // AspectFill.
                        ContentButton btnRating100 = new ContentButton 
                        { 
                            Content = new Image (){ Aspect = Aspect.AspectFit, HeightRequest = squareSize - 5 }, 
                            HeightRequest = squareSize - 5 ,
                            Padding = new Thickness (0.0, 0.0, 0.0, 0.0),
                        };
                        ContentButton btnRating500 = new ContentButton 
                        { 
                            Content = new Image (){ Aspect = Aspect.AspectFit, HeightRequest = squareSize - 5 }, 
                            HeightRequest = squareSize - 5 ,
                            Padding = new Thickness (0.0, 0.0, 0.0, 0.0),
                        };
                        ((Image)btnRating1.Content).Source = ImageSource.FromResource("TorteZa.Images.r1.png");
                        ((Image)btnRating1.Content).HeightRequest = squareSize - 5;
                        ((Image)btnRating2.Content).Source = ImageSource.FromResource("TorteZa.Images.r2.png");
                        ((Image)btnRating2.Content).HeightRequest = squareSize - 5;
                        ((Image)btnRating3.Content).Source = ImageSource.FromResource("TorteZa.Images.r3.png");
                        ((Image)btnRating3.Content).HeightRequest = squareSize - 5;
                        ((Image)btnRating4.Content).Source = ImageSource.FromResource("TorteZa.Images.r4.png");
                        ((Image)btnRating4.Content).HeightRequest = squareSize - 5;
                        ((Image)btnRating5.Content).Source = ImageSource.FromResource("TorteZa.Images.r5.png");
                        ((Image)btnRating5.Content).HeightRequest = squareSize - 5;
                        ((Image)btnRating10.Content).Source = ImageSource.FromResource("TorteZa.Images.r10.png");
                        ((Image)btnRating10.Content).HeightRequest = squareSize - 5;
                        ((Image)btnRating100.Content).Source = ImageSource.FromResource("TorteZa.Images.r100.png");
                        ((Image)btnRating100.Content).HeightRequest = squareSize - 5;
                        ((Image)btnRating500.Content).Source = ImageSource.FromResource("TorteZa.Images.r500.png");
                        ((Image)btnRating500.Content).HeightRequest = squareSize - 5;
                        var slRating = new StackLayout
                        {
                            Children = { btnRating1, btnRating2, btnRating3, btnRating4, btnRating5, btnRating10, btnRating100, btnRating500 } ,
                            Orientation = StackOrientation.Horizontal,
                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                            VerticalOptions = LayoutOptions.End,
                            Padding = new Thickness (0.0, 0.0, 0.0, 0.0),
                            Spacing = 5.0,
                            BackgroundColor = new Color(0.0, 0.0, 0.0, 0.5),
                        };
                        // The bindings follow the order of the children, so the Nth button is
                        // bound to RateCommand[N]. Reordering Children changes which rate each
                        // image sends.
                        var index = 0;
                        _slRating = slRating;
                        // Every child is cast to ContentButton, so only ContentButtons may go into
                        // this bar. With eight children, btnRating1 binds to RateCommand[0] and
                        // btnRating500 to RateCommand[7].
                        foreach (var child in slRating.Children)
                        {
                            ((ContentButton)child).BtnImpl.SetBinding(Button.CommandProperty, "RateCommand[" + (index++) + "]");
                        }
                    }
                }
                // Cached after the first call, so the own-photo or other-photo choice is fixed
                // even if BindingContext changes later.
                return _slRating;
            }
        }
        protected override bool OnBackButtonPressed()
        {
            TimeSpan ts = DateTime.Now - LastNavigatedBack;
            // A second press within 300 ms of the last recorded press minimizes the app instead of
            // navigating back.
            if (ts.TotalMilliseconds < 300)
            {
                DependencyService.Get<IMinimizeService>().Minimize();
                return true;
            }
            else {
                // The timestamp is updated only on presses that were not treated as a double
                // press.
                LastNavigatedBack = DateTime.Now;
                // Every branch returns true, so the platform's default back handling never runs;
                // navigation goes through MenuViewModel2 instead.
                if (MenuViewModel2.canNavigateBack())
                {
                    MenuViewModel2.navigateBack();
                    return true;
                }
                else
                {
                    DependencyService.Get<IMinimizeService>().Minimize();
                    return true;
                }
            }
        }
        void HandleSizeChanged()
        {
            // Runs on every size change, but InitControls returns early after the first, so bounds
            // set in absolute units keep the first measured size.
            InitControls();
        }
        private void InitControls()
        {
            if (!IsFirstLoad) { return; }
            IsFirstLoad = false;
            // Make list
            var slAll = new AbsoluteLayout();
            foreach (var control in PageControls)
            {
                slAll.Children.Add(control);
            }
            // Calc view parameters
            var squareSizeSmall = (int)Math.Min(Width, Height) / 8 / 4;
            var squareSizeBig = squareSizeSmall * 4;
            // Square size for rate bar
            if (Width > 0)
                foreach (var child in SlRating.Children)
                {
                    ((ContentButton)child).HeightRequest = Width / 8 - SlRating.Spacing;
                }
            // Layout bounds for photolist
            AbsoluteLayout.SetLayoutBounds(ListPhotos, new Rectangle(0.0, 0.0, Width, Height));
            // Layout for control panel
            AbsoluteLayout.SetLayoutBounds(SlRating, new Rectangle(0.0, Height - Width / 8, Width, Width / 8));
            // Layout bounds for photo indexer
            AbsoluteLayout.SetLayoutBounds(SlPhotoIndexer, new Rectangle(squareSizeSmall * 1, squareSizeSmall / 2, squareSizeBig * 2, squareSizeBig * 0.7));
            // Layout bounds for comment indexer
            var yPos = ((PhotosScreenViewModel)BindingContext).personId != (int)(MenuViewModel2.getMenu().Me["Id"]) ? Height - squareSizeSmall / 2 - squareSizeBig * 1.8 : Height - squareSizeSmall / 2 - squareSizeBig * 0.7;
            // For 360x640 this gives x = 360 - 11 - 44 = 305 and a 30.8-unit square.
            var prCommentIndexer = new Rectangle(Width - squareSizeSmall - squareSizeBig, yPos, squareSizeBig * 0.7, squareSizeBig * 0.7);
            _lblCommentCount = new MyLabel
            {
                HorizontalOptions = LayoutOptions.Center,
                TextColor = Color.Black,
            };
            _lblCommentCount.SetBinding(Label.TextProperty, "CommentCount");
            // Added after SlCommentsControls and given the same rectangle, so the count draws on
            // top of the comment icon.
            slAll.Children.Add(_lblCommentCount);
            AbsoluteLayout.SetLayoutBounds(_lblCommentCount, prCommentIndexer);
            AbsoluteLayout.SetLayoutBounds(SlCommentsControls, prCommentIndexer);
            _lblCommentCount.IsVisible = false;
            // Needs for fix bug about not reset(?) binding when page pushes in stack
            _lblCommentCount.IsVisible = true;
            // The icon side is squareSizeSmall * 1.5, which is 16.5 for a 360-wide page.
            var optionsMenu = new ContentButton { Content = new StackLayout { Children = { new Image { Source = ImageSource.FromResource("TorteZa.Images.icons.more_point.png"), WidthRequest = squareSizeSmall * 1.5, HeightRequest = squareSizeSmall * 1.5 }, }, }, };
            // Shown only for your own photos, using the same id comparison as SlRating, because
            // the popup actions change your own photos.
            optionsMenu.IsVisible = ((PhotosScreenViewModel)BindingContext).personId == (int)(MenuViewModel2.getMenu().Me["Id"]);
            optionsMenu.Clicked += (object sender, EventArgs args) => processPopup();
            slAll.Children.Add(optionsMenu);
            // Top-right corner; for 360x640 this is x = 327, y = 11, with a 22-unit square.
            var prOptionsMenu = new Rectangle(Width - squareSizeSmall - squareSizeBig / 2, squareSizeSmall, squareSizeSmall * 2, squareSizeSmall * 2);
            AbsoluteLayout.SetLayoutBounds(optionsMenu, prOptionsMenu);
            // Popup
            var btnPopupDelete = new Button
            {
                Text = "Удалить фото",
                BackgroundColor = Color.White,
                TextColor = Color.Black,
                FontSize = 12 * AppHelper.FontX,
            };
            // processPopup dismisses the popup here, because it is active while this button can be
            // tapped.
            btnPopupDelete.Clicked += (object sender, EventArgs args) => 
                {
                ((PhotosScreenViewModel)BindingContext).DeletePhoto();
                    processPopup();
                };
            var btnPopupMakeMainPhoto = new Button
            {
                Text = "Сделать главной",
                BackgroundColor = Color.White,
                TextColor = Color.Black,
                FontSize = 12 * AppHelper.FontX,
            };
            btnPopupMakeMainPhoto.Clicked += (object sender, EventArgs args) => 
                {
                    ((PhotosScreenViewModel)BindingContext).MakeMainPhoto();
                    processPopup();
               };
            // Both popup buttons fill the right half of the page. For 360x640, delete sits at y =
            // 44 and make-main at y = 92.4, each 44 high.
            var popupDeleteBounds = new Rectangle(Width / 2, squareSizeBig, Width / 2, squareSizeBig);
            AbsoluteLayout.SetLayoutBounds(btnPopupDelete, popupDeleteBounds);
            var popupMakeMainPhotoBounds = new Rectangle(Width / 2, 2.1 * squareSizeBig, Width / 2, squareSizeBig);
            AbsoluteLayout.SetLayoutBounds(btnPopupMakeMainPhoto, popupMakeMainPhotoBounds);
            // This transparent frame covers the whole popup and catches taps outside the buttons.
            // It is listed first, so the buttons draw above it and keep their own taps.
            var popupContetntFram = new Frame
            {
                BackgroundColor = Color.Transparent,
            };
            var popupContentLayout = new AbsoluteLayout
            {
                BackgroundColor = new Color(0.0, 0.0, 0.0, 0.5),
                WidthRequest = Width, 
                HeightRequest = Height - squareSizeBig,
                Padding = new Thickness (0.0, 0.0, 0.0, 0.0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                Children = { popupContetntFram, btnPopupDelete, btnPopupMakeMainPhoto } ,
            };
            var popupFramSize = new Rectangle(0.0, 0.0, Width, Height);
            AbsoluteLayout.SetLayoutBounds(popupContetntFram, popupFramSize);
            // Tapping anywhere outside the buttons closes the popup.
            popupContetntFram.GestureRecognizers.Add(new TapGestureRecognizer(view1 =>
                {
                    if (_PopUpLayout.IsPopupActive)
                    {
                        _PopUpLayout.DismissPopup();
                    }
                }
            ));
            // Only stored here; the popup appears when processPopup is called from the options
            // button.
            PopUp = popupContentLayout;
            _PopUpLayout.Content = slAll;
            // The page has no content until this line runs on the first size change.
            Content = _PopUpLayout;
        }
        void _listPhotos_ExitRequested(object sender, EventArgs e)
        {
            PhotosScreenViewModel vm = 
                (PhotosScreenViewModel) BindingContext;
            object screenParameter = 
                ViewModels.BaseViewModel.GetScreenParameter;
            // Ownership is checked against UserDAL.CurrentUserId here, while the layout code uses
            // the menu's Me["Id"].
            if (vm.userPhotosOwner.Id == UserDAL.CurrentUserId)
            {
                // Both branches pass typeof(PhotosScreenViewModel) and the current screen
                // parameter along with the target screen; only the target screen differs.
                BaseViewModel.Navigation.NavigateTo(MyScreenViewModel.getScreen(vm.userPhotosOwner), typeof(PhotosScreenViewModel), screenParameter);
            } else
            {
                BaseViewModel.Navigation.NavigateTo(PersonScreenViewModel.getScreen(vm.userPhotosOwner), typeof(PhotosScreenViewModel), screenParameter);
            }
        }
        /// <summary>
        /// Copies three values from the sending list into the view model, which updates the bound
        /// photo-number badge and comment-count label.
        /// </summary>
        void _listPhotos_IndexChanged(object sender, EventArgs e)
        {
            ((PhotosScreenViewModel)BindingContext).PhotoNumber = ((PhotosListView)sender).CurrentPhotoIndexText;
            ((PhotosScreenViewModel)BindingContext).CommentCount = ((PhotosListView)sender).CommentCount;
            ((PhotosScreenViewModel)BindingContext).PhotoId = ((PhotosListView)sender).CurrentPhotoId;
        }
        /// <summary>
        /// Toggles the popup. It is called by the options button and by both popup actions.
        /// </summary>
        private void processPopup()
        {
            if (_PopUpLayout.IsPopupActive)
            {
                _PopUpLayout.DismissPopup();
            }
            else
            {
                // The popup overlays the whole page from its origin, at the page's current Width
                // and Height.
                _PopUpLayout.ShowPopup(
                    PopUp,
                    Constraint.Constant(0),
                    Constraint.Constant(0),
                    Constraint.Constant(Width),
                    Constraint.Constant(Height)
                );
            }
        }
    }
}
