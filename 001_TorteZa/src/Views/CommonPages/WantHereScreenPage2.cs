/*
 * Builds the active-search screen on top of BaseScreenPage from a list of active-search users, a
 * picture button, a price text, a two-option region choice and a connect button. Each of these is
 * created lazily on first access and bound by name to the view model. InitControls places them in
 * the base page's RelativeLayoutMainRegion, with the picture button and the list side by side in
 * one row and each remaining view below the one before it. The region choice stays in step with
 * WantHereScreenViewModel.IndexAllRegions both ways: a user's change writes to the view model, and
 * a new binding context writes back to the radio group. A tap on a user is published through
 * MessagingCenter and is not handled here.
 */
using System;
using System.Collections.ObjectModel;
using TorteZa.Models;
using TorteZa.ViewModels.CommonPages;
using TorteZa.Views._ListViews;
using Xamarin.Forms;
using XLabs.Forms.Controls;

namespace TorteZa.Views.CommonPages
{
    public class WantHereScreenPage2 : BaseScreenPage
    {
        private Views._Shared.ContentButton _cbtnSendGift;
        private Views._Shared.ContentButton _cbtnWantHere;
        private Frame _frameCheckboxes;
        private Views._Shared.MyLabel _labelMessage;
        private Views._Shared.MyLabel _labelPrice;
        private View _scrollUpperPics;

        /// <summary>
        /// Kept in a field so that the bound ImgFilePath URI feeds the picture in
        /// CbtnWantHereControl; cached images stay valid for 5000 days.
        /// </summary>
        private UriImageSource _uis;

        public WantHereScreenPage2()
        {
            BackgroundColor = Color.White;
            PageTitle = "Хочу в активный поиск";
        }

        public Views._Shared.ContentButton CbtnSendGiftControl
        {
            get
            {
                if (_cbtnSendGift == null)
                {
                    // A single star-sized cell stacks the artwork and the caption in the same
                    // place, so the label is drawn over the image.
                    var btnGrid = new Grid
                    {
                        ColumnDefinitions =
                        {
                            new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)}
                        },
                        RowDefinitions =
                        {
                            new RowDefinition {Height = new GridLength(1, GridUnitType.Star)}
                        },
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalOptions = LayoutOptions.FillAndExpand
                    };

                    btnGrid.Children.Add(new Image
                    {
                        Source = ImageSource.FromResource("TorteZa.Images.icons.button.png"),
                        Aspect = Aspect.Fill
                    });
                    btnGrid.Children.Add(new Views._Shared.MyLabel
                    {
                        FontAssetName = "8422.otf",
                        Text = "Подключить услугу",
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                        TextColor = Color.FromRgb(251, 251, 252)
                    });

                    _cbtnSendGift = new Views._Shared.ContentButton
                    {
                        Content = new ContentView {Content = btnGrid}
                    };
                    // The command is bound on BtnImpl, not on the ContentButton itself.
                    _cbtnSendGift.BtnImpl.SetBinding(Button.CommandProperty, "PaymentCommand");
                }

                return _cbtnSendGift;
            }
        }

        public Views._Shared.ContentButton CbtnWantHereControl
        {
            get
            {
                if (_cbtnWantHere == null)
                {
                    _uis = new UriImageSource
                    {
                        CachingEnabled = true,
                        CacheValidity = new TimeSpan(5000, 0, 0, 0)
                    };
                    _uis.SetBinding(UriImageSource.UriProperty, "ImgFilePath");

                    var backPic = new Image
                    {
                        Source = _uis,
                        Aspect = Aspect.AspectFit,
                    };

                    // The picture and the caption stack share one cell, and the stack's
                    // half-opaque black background darkens the picture behind the white text.
                    var btnGrid = new Grid
                    {
                        ColumnDefinitions =
                        {
                            new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)}
                        },
                        RowDefinitions =
                        {
                            new RowDefinition {Height = new GridLength(1, GridUnitType.Star)}
                        },
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalOptions = LayoutOptions.FillAndExpand
                    };

                    btnGrid.Children.Add(backPic);
                    btnGrid.Children.Add(new StackLayout
                    {
                        Children =
                        {
                            new Views._Shared.MyLabel
                            {
                                FontAssetName = "8422.otf",
                                IsUnderlined = true,
                                FontSize = 20,
                                Text = "Хочу\nсюда!",
                                HorizontalTextAlignment = TextAlignment.Center,
                                VerticalTextAlignment = TextAlignment.Center,
                                VerticalOptions = LayoutOptions.CenterAndExpand,
                                TextColor = Color.White
                            }
                        },
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        BackgroundColor = new Color(0, 0, 0, 0.5)
                    });

                    _cbtnWantHere = new Views._Shared.ContentButton
                    {
                        Content = btnGrid
                    };
                    _cbtnWantHere.BtnImpl.SetBinding(Button.CommandProperty, "WantHereCommand");
                }

                return _cbtnWantHere;
            }
        }

        public Frame FrameCheckboxesControl
        {
            get
            {
                if (_frameCheckboxes == null)
                {
                    // The item order sets the index: 0 shows the user in all regions and 1 only in
                    // their own region, and that index is the value written to IndexAllRegions.
                    var brg = new BindableRadioGroup
                    {
                        ItemsSource =
                            new ObservableCollection<string>
                            {
                                "Показывать меня во всех регионах",
                                "Показывать только в моём регионе"
                            },

                        SelectedIndex = 1
                    };
                    // Scales the radio group's default font size by AppHelper.FontX.
                    brg.FontSize = brg.FontSize * AppHelper.FontX;

                    // The initial SelectedIndex of 1 is the view model's starting value; later
                    // changes reach the view model.
                    brg.CheckedChanged += brgCheckedChange;

                    // The integer overload of FromRgba divides by 255, so an alpha of 60 is about
                    // 24% opacity.
                    _frameCheckboxes = new Frame
                    {
                        Content = new StackLayout
                        {
                            Padding = new Thickness(0, 0, 0, 0),
                            Spacing = 5,
                            Children =
                            {
                                brg
                            }
                        },
                        Padding = new Thickness(5, 0, 2, 0),
                        BackgroundColor = Color.FromRgba(239, 235, 216, 60)
                    };
                }

                return _frameCheckboxes;
            }
        }

        public Views._Shared.MyLabel LabelMessageControl
        {
            get
            {
                if (_labelMessage == null)
                {
                    _labelMessage = new Views._Shared.MyLabel
                    {
                        HorizontalTextAlignment = TextAlignment.Start,
                        VerticalTextAlignment = TextAlignment.Center,
                        FontAssetName = "8423.otf",
                        Text = "",
                        TextColor = Color.FromRgb(131, 132, 134)
                    };
                }

                return _labelMessage;
            }
        }

        public Views._Shared.MyLabel LabelPriceControl
        {
            get
            {
                if (_labelPrice == null)
                {
                    _labelPrice = new Views._Shared.MyLabel
                    {
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Start,
                        FontAssetName = "8422.otf",
                        TextColor = Color.Black,
                        VerticalOptions = LayoutOptions.StartAndExpand
                    };
                    // Fixed text set in code, unlike the other labels on these pages, which are
                    // bound to the view model.
                    _labelPrice.Text = " Хочешь быстро поднять популярность и познакомиться с новыми интересными " +
                                       "людьми? Подключи услугу и тебя увидят тысячи пользователей" +
                                       " из твоего региона. \n\n" +
                                       "Срок действия услуги: 14 дней с момента подключения. ";
                }

                return _labelPrice;
            }
        }

        public View ScrollUpperPics
        {
            get
            {
                if (_scrollUpperPics == null)
                {
                    // Reads the page size only on first access. With a shorter side of 360,
                    // squareWidth is (360 - 8)/3 = 117 and the middle height is 117*118/85 = 162,
                    // the same 85:118 ratio as the picture button.
                    var minimalSide = Math.Min(Width, Height);

                    var interval = 2;
                    var squareWidth = ((int) minimalSide - 4*interval)/3;

                    var lvActiveSearch = new ActiveSearchListView
                    {
                        SquareWidthMiddle = squareWidth,
                        SquareHeightMiddle = squareWidth*118/85,
                        DisplayWidth = (int) Width,
                        DisplayHeight = (int) Height
                    };
                    lvActiveSearch.SetBinding(ActiveSearchListView.ItemsProperty, "ActiveSearchUsers");

                    // The page is the sender, so a subscriber must subscribe with
                    // WantHereScreenPage2 as its sender type; the selected item is cast to UserV1,
                    // so ActiveSearchUsers is expected to hold UserV1 items.
                    lvActiveSearch.ItemSelected +=
                        (sender, e) => MessagingCenter.Send(this, "PersonWasTapped", (UserV1) e.SelectedItem);

                    _scrollUpperPics = lvActiveSearch;
                }

                return _scrollUpperPics;
            }
        }

        protected override void InitControls()
        {
            var rl = RelativeLayoutMainRegion;

            var interval = 2;
            // Three columns with 2-unit gaps: for a Width of 360, squareWidth is (360 - 6)/3 - 2 =
            // 116 and squareHeight is 116*118/85 = 161. The picture button takes the first column
            // at x 2, and the list starts at x 120 and spans the remaining 240.
            var squareWidth = ((int) Width - 3*interval)/3 - interval;
            var squareHeight = squareWidth*118/85;

            // Constant constraints hold the Width read now, so a later change of page size does
            // not move or resize these views.
            rl.Children.Add(
                ScrollUpperPics,
                Constraint.Constant(2*interval + squareWidth), // xConstraint
                Constraint.Constant(SquareSizeUp + interval), // yConstraint
                Constraint.Constant(Width - 2*interval - squareWidth), // widthConstraint
                Constraint.Constant(squareHeight) // heightConstraint
                );

            rl.Children.Add(
                CbtnWantHereControl,
                Constraint.Constant(interval), // xConstraint
                Constraint.Constant(SquareSizeUp + interval), // yConstraint
                Constraint.Constant(squareWidth), // widthConstraint
                Constraint.Constant(squareHeight) // heightConstraint
                );

            // With no height constraint, the label's height comes from its measured text, and
            // because each later row sits half a TopMargin below the bottom of the one above it, a
            // taller text pushes the radio group and the connect button down.
            rl.Children.Add(
                LabelPriceControl,
                Constraint.Constant(interval), // xConstraint
                Constraint.RelativeToView(CbtnWantHereControl,
                    (p, x) => x.Y + x.Height + TopMargin/2), // yConstraint
                Constraint.Constant(Width - 2*interval) // widthConstraint
                );

            // The radio frame is two SquareSizeUp tall and the connect button beneath it is one
            // SquareSizeUp tall.
            rl.Children.Add(
                FrameCheckboxesControl,
                Constraint.Constant(LeftMargin), // xConstraint
                Constraint.RelativeToView(LabelPriceControl,
                    (p, x) => x.Y + x.Height + TopMargin/2), // yConstraint
                Constraint.Constant(Width - 2*LeftMargin), // widthConstraint
                Constraint.Constant(2*SquareSizeUp) // heightConstraint
                );

            rl.Children.Add(
                CbtnSendGiftControl,
                Constraint.Constant(LeftMargin), // xConstraint
                Constraint.RelativeToView(FrameCheckboxesControl,
                    (p, x) => x.Y + x.Height + TopMargin/2), // yConstraint
                Constraint.Constant(Width - 2*LeftMargin), // widthConstraint
                Constraint.Constant(SquareSizeUp) // heightConstraint
                );
            // CbtnSendGiftControl.Y is still its default until layout has placed the button, so
            // the height is set again after each layout. Height keeps the region at least one
            // screen tall.
            rl.HeightRequest = Math.Max(CbtnSendGiftControl.Y + SquareSizeUp*1.5, Height);
            rl.LayoutChanged += (sender, e) => rl.HeightRequest = Math.Max(CbtnSendGiftControl.Y + SquareSizeUp*1.5, Height);


            // Called only after all five children have been added to RelativeLayoutMainRegion.
            base.InitControls();
        }

        /// <summary>
        /// The page is reused: the radio group shows the choice of the new view model.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // The casts follow the shape built in FrameCheckboxesControl: a Frame holding a
            // StackLayout whose first child is the radio group. If the frame has not been built
            // yet, nothing is set here, and the frame is later created with index 1.
            if (_frameCheckboxes != null)
                ((BindableRadioGroup)((StackLayout)_frameCheckboxes.Content).Children[0]).SelectedIndex = ((WantHereScreenViewModel)BindingContext).IndexAllRegions;
        }

        private void brgCheckedChange(object sender, int e)
        {
            // e is the new selected index, 0 or 1 by the item order in FrameCheckboxesControl, and
            // the binding context must be a WantHereScreenViewModel for this cast.
            var vm = (WantHereScreenViewModel) BindingContext;
            vm.IndexAllRegions = e;
        }
    }
}
