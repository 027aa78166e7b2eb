/*
 * Builds a user-list page inside the base page's RelativeLayoutMainRegion: a search button, a
 * "Хочу сюда!" image button, a strip of active-search users, an "Онлайн" label and a grid of
 * loaded users. The controls are created lazily by property getters and bound by path name to
 * view-model members. InitControls sizes and places them from the page's current Width and Height,
 * so those values must be set before it runs. Tapping a user in either list sends
 * "PersonWasTapped" with the selected UserV1 through MessagingCenter. Appearing and disappearing
 * switch PageIsShown on the view model, which must be an OnlineTelerikScreenViewModel.
 */
using System;
using TorteZa.Models;
using TorteZa.ViewModels.UserListPages;
using TorteZa.Views._ListViews;
using TorteZa.Views._Shared;
using Xamarin.Forms;

namespace TorteZa.Views.UserListPages
{
    public class OnlineTelerikScreenPage2 : BaseScreenPage
    {
        /// <summary>
        /// Public so the layout can use it as the anchor for the grid below it; the constructor
        /// enlarges its font.
        /// </summary>
        public MyLabel LblOnlineControl = new MyLabel()
        {
            Text = "Онлайн",
            TextColor = Color.Black,
            VerticalTextAlignment = TextAlignment.Center
        };
        /// <summary>
        /// Created with no square sizes; InitControls fills in the display and square dimensions
        /// before adding it to the layout.
        /// </summary>
        private readonly PersonGridListView listPersonGrid = new PersonGridListView() {VerticalOptions = LayoutOptions.FillAndExpand};

        public OnlineTelerikScreenPage2()
        {
            // The "LoadedUsers" path resolves against whatever BindingContext the page is given,
            // so the grid fills only once a view model with that member is set.
            listPersonGrid.SetBinding(PersonGridListView.ItemsProperty, "LoadedUsers");
            listPersonGrid.ItemSelected += (sender, e) =>
            {
                // The page itself is the sender, so subscribers must listen for
                // OnlineTelerikScreenPage2. The cast throws if the selected item is not a UserV1.
                MessagingCenter.Send(this, "PersonWasTapped", (UserV1) e.SelectedItem);
            };

            PageTitle = "В активном поиске";
            // Scales the label's existing size instead of setting a fixed one, so the result is
            // 1.2 times MyLabel's default font size.
            LblOnlineControl.FontSize = LblOnlineControl.FontSize*1.2;
        }

        private ContentButton _cbtnLupa;
        public ContentButton CbtnLupaControl
        {
            get
            {
                // Built once and then reused. InitControls and the RelativeToView constraint for
                // the label both depend on getting this same instance back.
                if (_cbtnLupa == null)
                {
                    _cbtnLupa = new ContentButton { Content = new Image
                    {
                        Source = ImageSource.FromResource("TorteZa.Images.search.png"),
                        Aspect = Aspect.AspectFit
                    } };
                    // The command is bound on the inner BtnImpl button, not on the ContentButton,
                    // so taps run the view model's SearchCommand.
                    _cbtnLupa.BtnImpl.SetBinding(Button.CommandProperty, "SearchCommand");
                }
                return _cbtnLupa;
            }
        }

        private ContentButton _cbtnWantHere;
        public ContentButton CbtnWantHereControl
        {
            get
            {
                if (_cbtnWantHere == null)
                {
                    // Cache validity is 5000 days, so a downloaded image is reused rather than
                    // fetched again.
                    var img = new UriImageSource() {CachingEnabled = true, CacheValidity = new TimeSpan(5000, 0,0,0)};
                    // The picture's address comes from the view model's ImgFilePath, so the button
                    // shows whatever that property currently holds.
                    img.SetBinding(UriImageSource.UriProperty, "ImgFilePath");
                    var image = new Image { Source = img, Aspect = Aspect.AspectFit };
                    var grid = new Grid()
                    {
                        VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand,
                        Padding = new Thickness(0, 0, 0, 0),
                        RowSpacing = 0, ColumnSpacing = 0
                    };
                    grid.ColumnDefinitions.Add(new ColumnDefinition(){Width = new GridLength(1,GridUnitType.Star)});
                    grid.RowDefinitions.Add(new RowDefinition(){Height = new GridLength(1, GridUnitType.Star)});

                    // The image and the stack both sit in the single star-sized cell. The stack is
                    // added second, so it draws over the image and dims it with a half-transparent
                    // black background.
                    grid.Children.Add(image);
                    grid.Children.Add(new StackLayout()
                    {
                        VerticalOptions = LayoutOptions.FillAndExpand, 
                        HorizontalOptions = LayoutOptions.FillAndExpand, 
                        Children =
                        {
                            new MyLabel()
                            {
                                IsUnderlined = true,
                                FontSize = 20,
                                Text = "Хочу\nсюда!",
                                TextColor = Color.White,
                                HorizontalTextAlignment = TextAlignment.Center,
                                VerticalTextAlignment = TextAlignment.Center,
                                VerticalOptions = LayoutOptions.CenterAndExpand
                            }
                        },
                        BackgroundColor = new Color(0,0,0,0.5)
                    });

                    _cbtnWantHere = new ContentButton { Content = grid, Padding = new Thickness(0, 0, 0, 0) };
                    _cbtnWantHere.BtnImpl.SetBinding(Button.CommandProperty, "WantHereCommand");
                }
                return _cbtnWantHere;
            }
        }

        private View _scrollUpperPics;
        public View ScrollUpperPics
        {
            get
            {
                if (_scrollUpperPics == null)
                {
                    // Uses the shorter side, so the sizing holds in either orientation. Example:
                    // 360x640 gives width 356, thirdWidth 114, thirdHeight 158 (integer division).
                    var width = (int)Math.Min(Width, Height) - gap;
                    var thirdWidth = width / 3 - gap;
                    // Uses an aspect of 118:85 (height to width), the same ratio that InitControls
                    // and the grid squares use.
                    var thirdHeight = thirdWidth * 118 / 85;
                    // The strip also receives the full page size, not only the square size.
                    var activeSearchList = new ActiveSearchListView() { SquareWidthMiddle = thirdWidth, SquareHeightMiddle = thirdHeight, DisplayWidth = (int)Width, DisplayHeight = (int)Height };
                    activeSearchList.SetBinding(ActiveSearchListView.ItemsProperty, "ActiveSearchUsers");
                    activeSearchList.ItemSelected += (sender, e) =>
                    {
                        MessagingCenter.Send(this, "PersonWasTapped", (UserV1)e.SelectedItem);
                    };
                    _scrollUpperPics = activeSearchList;
                }
                return _scrollUpperPics;
            }
        }

        /// <summary>
        /// Shared spacing, in layout units, used both in the square-size formula and between the
        /// left button and the strip.
        /// </summary>
        private readonly int gap = 4;
        protected override void InitControls()
        {
            // Repeats the formula in ScrollUpperPics. If the two differ, the left button and the
            // strip will not line up.
            var thirdWidth = ((int)Math.Min(Width, Height) - gap) / 3 - gap;
            var thirdHeight = thirdWidth * 118 / 85;
            // Grid squares are 7% larger than the top row. With thirdWidth 114 and thirdHeight
            // 158, the height becomes (int)(158*1.07)=169 and the width becomes
            // (int)(152*1.07)=162, since 114*4/3 is 152.
            var proportion = 1.07f;
            listPersonGrid.DisplayWidth = (int)Width;
            listPersonGrid.DisplayHeight = (int)Height;
            listPersonGrid.SquareHeightMiddle = (int)(thirdHeight * (double)proportion);
            listPersonGrid.SquareWidthMiddle = (int)((thirdWidth * 4 / 3)*(double)proportion);

            var layout = RelativeLayoutMainRegion;
            // Places the search button near the top-right corner, 10 units down and half of
            // SquareSizeUp on each side.
            layout.Children.Add(CbtnLupaControl,
                Constraint.Constant(Width - SquareSizeUp), Constraint.Constant(10),
                Constraint.Constant(SquareSizeUp / 2), Constraint.Constant(SquareSizeUp / 2));

            // Starts the strip one gap to the right of the left button. Its width brings its right
            // edge to Width - gap, and its height is one gap taller than the button.
            layout.Children.Add(ScrollUpperPics,
                Constraint.Constant(thirdWidth + gap), Constraint.Constant(SquareSizeUp),
                Constraint.Constant(Width - 2 * gap - thirdWidth), Constraint.Constant(thirdHeight + gap));

            layout.Children.Add(CbtnWantHereControl,
                Constraint.Constant(0), Constraint.Constant(SquareSizeUp), Constraint.Constant(thirdWidth), Constraint.Constant(thirdHeight));

            // The Y position is computed from the left button's bottom edge plus TopMarginSmall,
            // so the label moves if that button moves.
            layout.Children.Add(LblOnlineControl,
                Constraint.Constant(Width / 2 - SquareSizeUp / 2),
                Constraint.RelativeToView(CbtnWantHereControl, (p, x) => { return x.Y + x.Height + TopMarginSmall; }),
                Constraint.Constant(SquareSizeUp * 5), Constraint.Constant(SquareSizeUp));

            // The grid starts at the label's bottom edge and its height is the rest of the page,
            // so its bottom edge lines up with Height. The X of -1 shifts it one unit left.
            layout.Children.Add(listPersonGrid, 
                Constraint.Constant(-1), Constraint.RelativeToView(LblOnlineControl, (p, x) => { return x.Y + x.Height; }),
                Constraint.Constant(Width), Constraint.RelativeToView(LblOnlineControl, (p, x) => { return Height - x.Y - x.Height; }));

            layout.HeightRequest = Height;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Throws if BindingContext is null, and the cast throws if it is not an
            // OnlineTelerikScreenViewModel.
            lock (BindingContext)
            {
                ((OnlineTelerikScreenViewModel) BindingContext).PageIsShown = true;
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            lock (BindingContext)
            {
                ((OnlineTelerikScreenViewModel)BindingContext).PageIsShown = false;
            }
        }
    }
}
