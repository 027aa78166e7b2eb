/*
 * Shows one member's profile page: a square photo carousel with previous, next and like buttons,
 * gift and message buttons under it, and a date form below them. The constructor builds the
 * controls and subscribes to view-model messages. InitControls runs once the page has its size; it
 * lays everything out in rlDateForm and then requests the user by id. GetUserCallback parses the
 * reply and hands it to UserReparented, which on the main thread binds the photos, creates or
 * updates the date form, sizes the regions and calls base.InitControls. BindingContext is cast to
 * PersonScreenViewModel, IDateFormContainer and IPhotosCarouselContainer, so it must support all
 * three.
 */
using System;
using System.Linq;
using Xamarin.Forms;

namespace TorteZa.Views.UserPages
{
    public class PersonScreenPage2 : BaseScreenPage, Interfaces.IPageWithoutEditor
    {
        #region buttons
        /// <summary>
        /// imgGift and imgButton2 load the same resource because they are only backgrounds; lblGift
        /// and lblMessage are laid over them in InitControls to give each button its text.
        /// </summary>
        public Image imgGift = new Image() { Source = ImageSource.FromResource("TorteZa.Images.icons.button.png") };
        public Image imgButton2 = new Image() { Source = ImageSource.FromResource("TorteZa.Images.icons.button.png") };
        public Image imgLeft = new Image() { Source = ImageSource.FromResource("TorteZa.Images.icons.left.png") };
        public Image imgLike = new Image() { Source = ImageSource.FromResource("TorteZa.Images.icons.like.png") };
        public Image imgLike2 = new Image() { Source = ImageSource.FromResource("TorteZa.Images.icons.like2.png") };
        public Image imgPhotoNumber = new Image() { Source = ImageSource.FromResource("TorteZa.Images.FotoVMenu.png"), HorizontalOptions = LayoutOptions.StartAndExpand };
        public Image imgRight = new Image() { Source = ImageSource.FromResource("TorteZa.Images.icons.right.png") };

        /// <summary>
        /// The buttons are created in the constructor, since their content and visibility depend on
        /// the images and on ListPhotos.
        /// </summary>
        public Views._Shared.ContentButton btnGift;
        public Views._Shared.ContentButton btnLeft;
        public Views._Shared.ContentButton btnLike;
        public Views._Shared.ContentButton btnMessage;
        public Views._Shared.ContentButton btnRight;

        /// <summary>
        /// These labels carry no command; clicks go to the ContentButton underneath.
        /// </summary>
        public Views._Shared.MyLabel lblGift = new Views._Shared.MyLabel() { HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center, TextColor = Color.White, Text = "Подарить подарок" };
        public Views._Shared.MyLabel lblMessage = new Views._Shared.MyLabel() { HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center, TextColor = Color.White, Text = "Написать сообщение" };
        /// <summary>
        /// Its text comes from the view model's PhotoNumber, which _listPhotos_IndexChanged keeps
        /// current.
        /// </summary>
        public Label lblPhotoCount = new Label() { HorizontalTextAlignment = TextAlignment.Start, VerticalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.StartAndExpand, TextColor = Color.Black };

        public Views._ListViews.PhotosListView ListPhotos;
        #endregion

        /// <summary>
        /// Created on the first user load and reused afterwards; later loads only replace its User.
        /// </summary>
        private Views._UserControls.DateFormTabbed dateForm;
        /// <summary>
        /// Built in InitControls, so UserReparented can only run after InitControls has run once.
        /// </summary>
        private RelativeLayout rlDateForm;

        public PersonScreenPage2()
        {
            var reviewService = Xamarin.Forms.DependencyService.Get<Interfaces.IReviewService>();
            reviewService.Review();
            IsPageTitleNameAndCity = true;

            // The reply goes through GetUserCallback like the first load, so the page data is
            // rebuilt from a fresh request rather than from the sender's copy.
            MessagingCenter.Subscribe<ViewModels.UserPagePages.PersonScreenViewModel>(this, "PersonWasReparented", s =>
            {
                DAL.UserDAL.GetUserByIdAsync(GetUserCallback, s.person.Id, false);
            });

            MessagingCenter.Subscribe<ViewModels.UserPagePages.PersonScreenViewModel>(this, "PhotoUpdated", s =>
            {
                // Like state is kept in two places, the button image and IsShowLike, and each
                // handler below changes both together; UserReparented resets them the same way.
                btnLike.Content = imgLike;
                ((ViewModels.UserPagePages.PersonScreenViewModel)BindingContext).IsShowLike = true;
            });

            MessagingCenter.Subscribe<ViewModels.UserPagePages.PersonScreenViewModel>(this, "LikeClicked", s =>
            {
                btnLike.Content = imgLike2;
                ((ViewModels.UserPagePages.PersonScreenViewModel)BindingContext).IsShowLike = false;
            });

            // The sizes are set in InitControls, once the page has its size.
            ListPhotos = new Views._ListViews.PhotosListView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                IsFit = true
            };

            // Copies the list's index text into PhotoNumber, which feeds lblPhotoCount.
            ListPhotos.IndexChanged += _listPhotos_IndexChanged;

            ListPhotos.ItemSelected2 += (sender, e) =>
            {
                var photosContainer = ((Interfaces.IPhotosCarouselContainer)BindingContext);
                // Selecting a photo starts the photo run only when the container allows it.
                if (photosContainer.CanRunPhotos)
                    photosContainer.RunPhotos();
            };


            lblPhotoCount.SetBinding(Label.TextProperty, "PhotoNumber");


            #region buttons
            // ListPhotos has no items yet at this point, so these initial visibilities are
            // refreshed by ListPhotos_IndexChanged and after each user load.
            btnLeft = new Views._Shared.ContentButton { Content = imgLeft, IsVisible = ListPhotos.IsHavePrevious };
            btnLike = new Views._Shared.ContentButton { Content = imgLike };
            btnRight = new Views._Shared.ContentButton { Content = imgRight, IsVisible = ListPhotos.IsHaveNext };

            btnLeft.BtnImpl.Clicked += (object sender, System.EventArgs args) =>
            {
                ListPhotos.FireScrollPrevious();
            };

            btnRight.BtnImpl.Clicked += (object sender, System.EventArgs args) =>
            {
                ListPhotos.FireScrollNext();
            };

            ListPhotos.IndexChanged2 += ListPhotos_IndexChanged;

            btnGift = new Views._Shared.ContentButton { Content = imgGift };
            btnMessage = new Views._Shared.ContentButton { Content = imgButton2 };

            // The commands resolve by name on BindingContext, so the view model needs GiftCommand,
            // ChatCommand and LikeCommand.
            btnGift.BtnImpl.SetBinding(Button.CommandProperty, "GiftCommand");

            btnMessage.BtnImpl.SetBinding(Button.CommandProperty, "ChatCommand");

            btnLike.BtnImpl.SetBinding(Button.CommandProperty, "LikeCommand");
            
            #endregion
        }
        
        /// <summary>
        /// Runs on the main thread because it is reached from the asynchronous DAL callback and
        /// changes controls.
        /// </summary>
        private void UserReparented(Models.UserV1 user)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // A reply asked for an earlier member, coming after another one was opened, is
                // dropped.
                if (user.Id != ((Interfaces.IDateFormContainer)BindingContext).User.Id)
                    return;
                // The photo bindings are set only once user data has arrived, so the carousel
                // stays empty until then.
                ListPhotos.SetBinding(Views._ListViews.PhotosListView.ItemsProperty, "Photos");
                ListPhotos.SetBinding(Views._ListViews.PhotosListView.CurrentPhotoIndexTextProperty, "PhotoNumber");
                ListPhotos.CurrentPhotoIndexText = null;

                if (dateForm == null)
                {
                    // The form sits below btnGift with a TopMarginSmall gap and spans the page
                    // width.
                    dateForm = new Views._UserControls.DateFormTabbed(user, RowHeight);

                    rlDateForm.Children.Add(dateForm,
                       Constraint.Constant(LeftMargin),
                        Constraint.RelativeToView(btnGift, (p, x) => x.Y + x.Height + TopMarginSmall)
                        ,
                        Constraint.Constant(Width)
                        );
                    // Width stands for the square photo area, since ListPhotos is Width by Width;
                    // for Width 360 and a form height of 400 this gives 810.
                    rlDateForm.HeightRequest = 50 + Width + dateForm.GetHeight();
                }
                else
                {
                    // This branch keeps the earlier rlDateForm height.
                    dateForm.User = user;
                }
                
                btnLeft.IsVisible = ListPhotos.IsHavePrevious;
                btnRight.IsVisible = ListPhotos.IsHaveNext;

                // With the numbers above, 50 + 360 + 810 gives 1220.
                RelativeLayoutMainRegion.HeightRequest = 50 + Width + rlDateForm.HeightRequest;
                
                btnLike.Content = imgLike;
                ((ViewModels.UserPagePages.PersonScreenViewModel)this.BindingContext).IsShowLike = true;

                // The base layout step runs here after each user load, and not from the override
                // of InitControls.
                base.InitControls();
            });
        }

        protected override void InitControls()
        {
            // Two buttons share a row with three margins; for Width 360 and LeftMargin 10, each is
            // (360 - 30) / 2 = 165 wide, with Message starting at 185.
            var buttonWidth = (int)((Width - LeftMargin * 3) / 2);

            rlDateForm = new RelativeLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // rlDateForm starts directly under the settings control and holds every control below.
            RelativeLayoutMainRegion.Children.Add(rlDateForm,
                                     Constraint.Constant(0),
                                     Constraint.RelativeToView(CbtnSettingsControl, (p, x) => x.Y + x.Height)
                                       );

            // The list's sizes come from the page size, which is why this runs only once the page
            // has been measured.
            ListPhotos.SquareWidthMiddle = (int)Width;
            ListPhotos.SquareHeightMiddle = (int)Height;
            ListPhotos.DisplayWidth = (int)Width;
            ListPhotos.DisplayHeight = (int)Height;
            rlDateForm.Children.Add(ListPhotos, Constraint.Constant(0), Constraint.Constant(0), Constraint.Constant(Width), Constraint.Constant(Width));

            #region buttons
            // photo count
            var stackLayoutPhotoCount = new StackLayout
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Orientation = StackOrientation.Horizontal,
                Spacing = 3 * AppHelper.FontX
            };
            stackLayoutPhotoCount.Children.Add(lblPhotoCount);
            stackLayoutPhotoCount.Children.Add(imgPhotoNumber);
            // The camera icon is a quarter of SquareSizeUp high, keeping it in line with the count
            // text.
            imgPhotoNumber.HeightRequest = SquareSizeUp / 4;

            var controlPhotoCount = new ContentView
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                BackgroundColor = Color.FromRgba(255, 255, 255, 0.8),
                Padding = 3,
                Content = stackLayoutPhotoCount
            };

            // The count sits 11 units below the list top, two SquareSizeUp widths in from the
            // right edge.
            rlDateForm.Children.Add(controlPhotoCount,
                                     Constraint.Constant(Width - 2 * SquareSizeUp),
                                     Constraint.RelativeToView(ListPhotos, (p, x) => x.Y + 11)
                                    );

            // Arrows sit at three quarters of the list height, so for a 360-high list their top is
            // at 270.
            rlDateForm.Children.Add(btnLeft,
                                Constraint.Constant(LeftMargin * 2),
                                Constraint.RelativeToView(ListPhotos, (p, x) => x.Y + x.Height * 3 / 4),
                                Constraint.Constant(SquareSizeUp),
                                Constraint.Constant(SquareSizeUp)
                                );

            // Centred horizontally: for Width 360 and SquareSizeUp2 60, x is 180 - 30 = 150.
            rlDateForm.Children.Add(btnLike,
                                   Constraint.Constant(
                                       (Width / 2) - (SquareSizeUp2 / 2)
                                       ),
                                    Constraint.RelativeToView(ListPhotos, (p, x) => x.Y + x.Height * 3 / 4 - 5), // размещаю чтобы состыковать с кнопками слева и справа
                                   Constraint.Constant(SquareSizeUp2),
                                   Constraint.Constant(SquareSizeUp2)
                                   );

            // Mirrors btnLeft, leaving 2 * LeftMargin between its right edge and the page edge.
            rlDateForm.Children.Add(btnRight,
                                Constraint.Constant(Width - 2 * LeftMargin - SquareSizeUp),
                                Constraint.RelativeToView(ListPhotos, (p, x) => x.Y + x.Height * 3 / 4),
                                Constraint.Constant(SquareSizeUp),
                                Constraint.Constant(SquareSizeUp)
                                );

            // Gift and Message sit right under the photo square; the date form is later placed
            // relative to btnGift.
            rlDateForm.Children.Add(btnGift,
                                Constraint.Constant(LeftMargin),
                                Constraint.RelativeToView(ListPhotos, (p, x) => x.Y + x.Height + TopMarginSmall),
                                Constraint.Constant(buttonWidth),
                                Constraint.Constant(SquareSizeUp)
                                );
            rlDateForm.Children.Add(btnMessage,
                                Constraint.Constant(2 * LeftMargin + buttonWidth),
                                Constraint.RelativeToView(ListPhotos, (p, x) => x.Y + x.Height + TopMarginSmall),
                                Constraint.Constant(buttonWidth),
                                Constraint.Constant(SquareSizeUp)
                                );
            
            

            // The labels follow their button's bounds and are added after the buttons, so they are
            // drawn on top of them.
            rlDateForm.Children.Add(lblGift,
                                    Constraint.RelativeToView(btnGift, (p, x) => x.X),
                                    Constraint.RelativeToView(btnGift, (p, x) => x.Y),
                                    Constraint.RelativeToView(btnGift, (p, x) => x.Width),
                                    Constraint.RelativeToView(btnGift, (p, x) => x.Height)
                                    );
            rlDateForm.Children.Add(lblMessage,
                                    Constraint.RelativeToView(btnMessage, (p, x) => x.X),
                                    Constraint.RelativeToView(btnMessage, (p, x) => x.Y),
                                    Constraint.RelativeToView(btnMessage, (p, x) => x.Width),
                                    Constraint.RelativeToView(btnMessage, (p, x) => x.Height)
                                    );
            #endregion
            
            // Requested last, because the callback places the date form relative to btnGift inside
            // rlDateForm.
            DAL.UserDAL.GetUserByIdAsync(GetUserCallback, ((Interfaces.IDateFormContainer)BindingContext).User.Id, false);
        }

        private void GetUserCallback(string result)
        {
            // The reply must be a JSON object; JObject.Parse throws on anything else, and UserV1
            // builds the user from it.
            var user = new Models.UserV1(Newtonsoft.Json.Linq.JObject.Parse(result));
            UserReparented(user);
        }


        /// <summary>
        /// Only hides the buttons; it never shows them.
        /// </summary>
        void _listPhotos_Clicked(object sender, EventArgs e)
        {
            if (((Interfaces.IPhotosCarouselContainer)BindingContext).IsShowButtons)
            {
                ((Interfaces.IPhotosCarouselContainer)BindingContext).IsShowButtons = false;
            }
        }

        /// <summary>
        /// sender must be a PhotosListView, as the cast assumes.
        /// </summary>
        void _listPhotos_IndexChanged(object sender, EventArgs e)
        {
            ((Interfaces.IPhotosCarouselContainer)BindingContext).PhotoNumber = ((Views._ListViews.PhotosListView)sender).CurrentPhotoIndexText;
        }

        void _listPhotos_LongClicked(object sender, EventArgs e)
        {
            // A long press toggles IsShowButtons on the container.
            var isShowButtons = !((Interfaces.IPhotosCarouselContainer)BindingContext).IsShowButtons;
            ((Interfaces.IPhotosCarouselContainer)BindingContext).IsShowButtons = isShowButtons;

            if (isShowButtons)
            {
                var size = Math.Min(Width, Height) / 4;
                // sender is expected to be a boxed Point; any other type makes the cast throw.
                var point = (Point)sender;

                // For a 360 by 640 page, size is 90; a point at (300, 50) gives x = min(max(0, 50
                // - 72), 640 - 180) = 0 and y = min(max(0, 300 - 90), 360 - 270) = 90.
                var x = Math.Min(Math.Max(0, point.Y - size * 0.8), Height - size * 2);

                var y = Math.Min(Math.Max(0, point.X - size), Width - size * 3);
            }
        }

        /// <summary>
        /// Keeps the arrows in step with the list, so each arrow is shown only when there is a
        /// photo in its direction.
        /// </summary>
        void ListPhotos_IndexChanged(object sender, EventArgs e)
        {
            btnLeft.IsVisible = ListPhotos.IsHavePrevious;
            btnRight.IsVisible = ListPhotos.IsHaveNext;
        }
    }
}
