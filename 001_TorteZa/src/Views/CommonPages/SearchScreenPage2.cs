/*
 * Builds the search form from controls that are each created on first read of their property and
 * bound by name to the SearchScreenViewModel in BindingContext, so that context must be set before
 * InitControls or any control property is read. InitControls lays the controls out in the main
 * region and hands the region and city pickers to the view model, which refills them as country
 * and region cascade. The pickers and age fields are not two-way bound. RefreshControls copies the
 * view model's lists, indexes and ages into them, and the picker handler copies a user's choice
 * back. _isRefreshing and an equal-index check keep these two paths from feeding each other.
 */
using System;
using System.Collections.Generic;
using TorteZa.Models;
using TorteZa.ViewModels.CommonPages;
using TorteZa.Views._ListViews;
using TorteZa.Views._Shared;
using TorteZa.Views._UserControls;
using Xamarin.Forms;

namespace TorteZa.Views.CommonPages
{
    /// <summary>
    /// Search filters of SearchScreenViewModel below the "Хочу сюда" tile and the active-search
    /// strip. ViewFactory caches the page, so the form is built once and refilled whenever the
    /// view model reloads its model.
    /// </summary>
    public class SearchScreenPage2 : BaseScreenPage
    {
        /// <summary>
        /// Backing fields for the lazily built controls. Each stays null until its property is
        /// first read, and a non-null _pickerCountry is taken below as the sign that the form has
        /// been built.
        /// </summary>
        private ContentButton _cbtnFemale;
        private ContentButton _cbtnMale;
        private ContentButton _cbtnSearch;
        private ContentButton _cbtnWantHere;
        private MyEntry _entryAgeFrom;
        private MyEntry _entryAgeTo;
        private UIPicker _pickerCity;
        private UIPicker _pickerCountry;
        private UIPicker _pickerRegion;
        private View _scrollUpperPics;
        private CustomSwitch _switchOnline;
        private CustomSwitch _switchPhoto;

        /// <summary>
        /// True only while RefreshControls fills and selects the pickers, so their
        /// SelectedIndexChanged events do not write back to the view model.
        /// </summary>
        private bool _isRefreshing;

        private UriImageSource _uis;

        public SearchScreenPage2()
        {
            BackgroundColor = Color.White;
            PageTitle = "Поиск";

            // Sent after the view model has re-read its cached model on a later visit; the
            // pickers and age fields do not follow property changes, so they are refilled here.
            MessagingCenter.Subscribe<SearchScreenViewModel, SearchModel>(this, "ModelChanged", (sender, model) =>
            {
                // Messages from any other SearchScreenViewModel instance are ignored, and nothing
                // is refilled before the pickers exist.
                if (sender == BindingContext && _pickerCountry != null)
                    RefreshControls();
            });
        }

        /// <summary>
        /// Cast on every use. It throws if BindingContext holds another type, so the gender buttons
        /// and pickers can only be built once a SearchScreenViewModel is bound.
        /// </summary>
        private SearchScreenViewModel Vm => (SearchScreenViewModel) BindingContext;

        /// <summary>
        /// Index 1 of GenderSelector labels the female button and index 0 the male one.
        /// IsShowFemale and IsShowMale decide which green mark shows.
        /// </summary>
        public ContentButton CbtnFemaleControl => _cbtnFemale ?? (_cbtnFemale = CreateGenderButton(1, "IsShowFemale", "SetFemaleCommand"));

        public ContentButton CbtnMaleControl => _cbtnMale ?? (_cbtnMale = CreateGenderButton(0, "IsShowMale", "SetMaleCommand"));

        public ContentButton CbtnSearchControl
        {
            get
            {
                if (_cbtnSearch == null)
                {
                    var btnGrid = new Grid
                    {
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalOptions = LayoutOptions.FillAndExpand
                    };
                    // The image is added before the label, so the caption is drawn on top of it.
                    btnGrid.Children.Add(new Image
                    {
                        Source = ImageSource.FromResource("TorteZa.Images.icons.button.png"),
                        Aspect = Aspect.Fill
                    });
                    btnGrid.Children.Add(new MyLabel
                    {
                        FontAssetName = "8422.otf",
                        Text = "Найти",
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                        TextColor = Color.FromRgb(251, 251, 252)
                    });

                    _cbtnSearch = new ContentButton
                    {
                        Content = new ContentView {Content = btnGrid},
                        HeightRequest = SquareSizeUp
                    };
                    // SearchCommand is resolved by name on the binding context when the binding is
                    // applied.
                    _cbtnSearch.BtnImpl.SetBinding(Button.CommandProperty, "SearchCommand");
                }

                return _cbtnSearch;
            }
        }

        public ContentButton CbtnWantHereControl
        {
            get
            {
                if (_cbtnWantHere == null)
                {
                    // Kept in a field so the bound source is not dropped, as on WantHereScreenPage2.
                    _uis = new UriImageSource
                    {
                        CachingEnabled = true,
                        CacheValidity = new TimeSpan(5000, 0, 0, 0)
                    };
                    // ImgFilePath on the view model supplies the tile's background picture.
                    _uis.SetBinding(UriImageSource.UriProperty, "ImgFilePath");

                    var btnGrid = new Grid
                    {
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalOptions = LayoutOptions.FillAndExpand
                    };
                    btnGrid.Children.Add(new Image {Source = _uis, Aspect = Aspect.AspectFit});
                    // This half-transparent black layer lies over the picture and darkens it
                    // behind the white caption.
                    btnGrid.Children.Add(new StackLayout
                    {
                        Children =
                        {
                            new MyLabel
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

                    _cbtnWantHere = new ContentButton {Content = btnGrid};
                    _cbtnWantHere.BtnImpl.SetBinding(Button.CommandProperty, "WantHereCommand");
                }

                return _cbtnWantHere;
            }
        }

        /// <summary>
        /// The text is only pushed to the view model (AgeFrom/AgeTo normalise what they get, so a
        /// two-way binding would rewrite the field after every keystroke); RefreshControls shows
        /// the view model's value.
        /// </summary>
        public MyEntry EntryAgeFromControl => _entryAgeFrom ?? (_entryAgeFrom = CreateAgeEntry("AgeFrom"));

        public MyEntry EntryAgeToControl => _entryAgeTo ?? (_entryAgeTo = CreateAgeEntry("AgeTo"));

        /// <summary>
        /// Each picker gets a getter and a setter for its own index on the view model, so the one
        /// handler in CreatePicker serves all three.
        /// </summary>
        public UIPicker PickerCityControl => _pickerCity ?? (_pickerCity = CreatePicker("Город",
            vm => vm.SelectedCityIndex, (vm, i) => vm.SelectedCityIndex = i));

        public UIPicker PickerCountryControl => _pickerCountry ?? (_pickerCountry = CreatePicker("Страна",
            vm => vm.SelectedCountryIndex, (vm, i) => vm.SelectedCountryIndex = i));

        public UIPicker PickerRegionControl => _pickerRegion ?? (_pickerRegion = CreatePicker("Регион",
            vm => vm.SelectedRegionIndex, (vm, i) => vm.SelectedRegionIndex = i));

        public View ScrollUpperPics
        {
            get
            {
                if (_scrollUpperPics == null)
                {
                    // Square sizes come from the shorter screen side. With 360 as that side, the
                    // squares are (360 - 4*2)/3 = 117 wide and 117*118/85 = 162 tall in integer
                    // arithmetic.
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
                    // ActiveSearchUsers fills the strip's items.
                    lvActiveSearch.SetBinding(ActiveSearchListView.ItemsProperty, "ActiveSearchUsers");

                    // The view model acts only on messages whose sender is bound to it.
                    lvActiveSearch.ItemSelected +=
                        (sender, e) => MessagingCenter.Send(this, "PersonWasTapped", (UserV1) e.SelectedItem);

                    _scrollUpperPics = lvActiveSearch;
                }

                return _scrollUpperPics;
            }
        }

        public CustomSwitch SwitchOnlineControl => _switchOnline ?? (_switchOnline = CreateSwitch("IsOnlineOnly"));

        public CustomSwitch SwitchPhotoControl => _switchPhoto ?? (_switchPhoto = CreateSwitch("IsOnlyWithPhoto"));

        protected override void InitControls()
        {
            // The region and city pickers reach the view model before RefreshControls runs, so its
            // later cascades fill the same instances shown here.
            var rl = RelativeLayoutMainRegion;
            var vm = Vm;

            // The view model refills these two pickers when country or region changes.
            vm.SearchRegionPicker = PickerRegionControl;
            vm.SearchCityPicker = PickerCityControl;

            var interval = 2;
            // Three columns with gaps of 2. For Width 360 this gives (360 - 6)/3 - 2 = 116 wide
            // and 116*118/85 = 161 tall, which puts the tile at x 2 and the strip at x 120 with
            // width 240.
            var squareWidth = ((int) Width - 3*interval)/3 - interval;
            var squareHeight = squareWidth*118/85;

            // Same top row as WantHereScreenPage2: the tile in the first column, the strip in the
            // other two.
            rl.Children.Add(
                ScrollUpperPics,
                Constraint.Constant(2*interval + squareWidth),
                Constraint.Constant(SquareSizeUp + interval),
                Constraint.Constant(Width - 2*interval - squareWidth),
                Constraint.Constant(squareHeight));

            rl.Children.Add(
                CbtnWantHereControl,
                Constraint.Constant(interval),
                Constraint.Constant(SquareSizeUp + interval),
                Constraint.Constant(squareWidth),
                Constraint.Constant(squareHeight));

            // Two equal star columns: the male button sits in column 0 and the female in column 1,
            // matching GenderSelector indexes 0 and 1.
            var genderGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
                    new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)}
                }
            };
            genderGrid.Children.Add(CbtnMaleControl, 0, 0);
            genderGrid.Children.Add(CbtnFemaleControl, 1, 0);

            // The auto columns fit the "от" and "до" captions, and the two star columns share the
            // rest between the age fields.
            var ageGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition {Width = GridLength.Auto},
                    new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
                    new ColumnDefinition {Width = GridLength.Auto},
                    new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)}
                }
            };
            ageGrid.Children.Add(new MyLabel {Text = "от", TextColor = Color.Black, VerticalTextAlignment = TextAlignment.Center}, 0, 0);
            ageGrid.Children.Add(EntryAgeFromControl, 1, 0);
            ageGrid.Children.Add(new MyLabel {Text = "до", TextColor = Color.Black, VerticalTextAlignment = TextAlignment.Center}, 2, 0);
            ageGrid.Children.Add(EntryAgeToControl, 3, 0);

            // Rows appear top to bottom in this order. The HeightRequest of each row is summed
            // below to size the scrollable region.
            var items = new List<View>
            {
                new TLSearchItem("Ищу", genderGrid),
                new TLSearchItem("Возраст", ageGrid),
                new TLSearchItem("Страна", PickerCountryControl),
                new TLSearchItem("Регион", PickerRegionControl),
                new TLSearchItem("Город", PickerCityControl),
                new TLSearchItem("Только онлайн", SwitchOnlineControl),
                new TLSearchItem("Только с фото", SwitchPhotoControl)
            };
            var form = new StackLayout {Spacing = 0, Padding = new Thickness(0, 0, 0, TopMargin)};
            double formHeight = 0;
            foreach (var item in items)
            {
                form.Children.Add(item);
                // Only what each item requests is summed. The search button row added after the
                // loop is not counted.
                formHeight += item.HeightRequest;
            }
            var buttonRow = new ContentView
            {
                Content = CbtnSearchControl,
                Padding = new Thickness(LeftMargin, TopMargin/2, LeftMargin, 0)
            };
            form.Children.Add(buttonRow);

            // There is one gap above the top row and one below it. With the numbers above, the
            // form begins at SquareSizeUp + 165.
            var formTop = SquareSizeUp + 2*interval + squareHeight;
            // No height constraint is given, so the stack sizes itself to its rows.
            rl.Children.Add(
                form,
                Constraint.Constant(0),
                Constraint.Constant(formTop),
                Constraint.Constant(Width));
            // The extra 2*SquareSizeUp + TopMargin below the counted rows leaves room for the
            // button row and the bottom padding. Math.Max keeps the region at least a screen tall.
            rl.HeightRequest = Math.Max(formTop + formHeight + 2*SquareSizeUp + TopMargin, Height);

            // Fills the pickers and age fields only after all controls exist and the view model
            // holds the region and city pickers.
            RefreshControls();

            base.InitControls();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Locating the user on a later visit fills the pickers through the view model and
            // leaves them without a selection.
            if (_pickerCountry != null)
                RefreshControls();
        }

        /// <summary>
        /// The caption is read from GenderSelector once and assigned, not bound, so later changes
        /// to that list do not reach the label.
        /// </summary>
        private ContentButton CreateGenderButton(int index, string isShownProperty, string commandName)
        {
            // The green backing marks the gender being searched for.
            var mark = new BoxView {Color = Constant.GreenColor};
            // The mark is added first and the label drawn over it. The mark's visibility follows
            // the view model flag.
            mark.SetBinding(IsVisibleProperty, isShownProperty);
            var btnGrid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            btnGrid.Children.Add(mark);
            btnGrid.Children.Add(new MyLabel
            {
                FontAssetName = "8422.otf",
                Text = Vm.GenderSelector[index],
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.Black
            });

            var button = new ContentButton {Content = btnGrid};
            button.BtnImpl.SetBinding(Button.CommandProperty, commandName);
            return button;
        }

        private MyEntry CreateAgeEntry(string propertyName)
        {
            // Shows a numeric keyboard. The typed text goes to the named view model property
            // through the binding below.
            var entry = new MyEntry
            {
                FontSize = 14,
                FontAssetName = "8422.otf",
                Keyboard = Keyboard.Numeric,
                BackgroundColor = Color.White,
                TextColor = Color.FromRgb(131, 132, 134)
            };
            entry.SetBinding(Entry.TextProperty, propertyName, BindingMode.OneWayToSource);
            return entry;
        }

        /// <summary>
        /// A picker hands its index to the view model only when it differs from the one the view
        /// model holds: the view model moves the region and city pickers itself while it cascades,
        /// and refilling a picker clears its selection (-1). Afterwards the lower pickers show the
        /// view model's new region and city.
        /// </summary>
        private UIPicker CreatePicker(string title, Func<SearchScreenViewModel, int> getIndex,
            Action<SearchScreenViewModel, int> setIndex)
        {
            var picker = new UIPicker
            {
                Title = title,
                TextColor = Color.Black,
                BackgroundColor = Color.White
            };
            // Example: the user picks country 3 while the view model holds 1. The guard passes,
            // setIndex stores 3, and the view model cascades. The lower pickers are then set to
            // its region and city indexes, and any event those assignments raise returns at the
            // equality check.
            picker.SelectedIndexChanged += (sender, e) =>
            {
                var vm = Vm;
                // Returns while RefreshControls runs, on -1 from a cleared picker, and when the
                // view model already holds this index.
                if (_isRefreshing || picker.SelectedIndex < 0 || picker.SelectedIndex == getIndex(vm))
                    return;
                setIndex(vm, picker.SelectedIndex);
                // Runs after every accepted pick, whichever of the three pickers it came from.
                PickerRegionControl.SelectedIndex = vm.SelectedRegionIndex;
                PickerCityControl.SelectedIndex = vm.SelectedCityIndex;
            };
            return picker;
        }

        private CustomSwitch CreateSwitch(string propertyName)
        {
            var sw = new CustomSwitch();
            // IsToggled binds two-way by default, so the switch both shows and sets the view model
            // flag.
            sw.SetBinding(Switch.IsToggledProperty, propertyName);
            return sw;
        }

        /// <summary>
        /// Refills the pickers and age fields from the view model. populateItems reselects the
        /// picker's old index, which must not reach the view model.
        /// </summary>
        private void RefreshControls()
        {
            var vm = Vm;
            // All three lists are filled before any index is set, so each index applies to the new
            // items.
            _isRefreshing = true;
            UIPicker.populateItems(PickerCountryControl, vm.CountrySelector);
            UIPicker.populateItems(PickerRegionControl, vm.RegionSelector);
            UIPicker.populateItems(PickerCityControl, vm.CitySelector);
            // Indexes are set country first, then region, then city, while the flag still blocks
            // writes back.
            PickerCountryControl.SelectedIndex = vm.SelectedCountryIndex;
            PickerRegionControl.SelectedIndex = vm.SelectedRegionIndex;
            PickerCityControl.SelectedIndex = vm.SelectedCityIndex;
            _isRefreshing = false;
            // Set after the flag is cleared. Through the OneWayToSource binding, writing Text also
            // pushes the shown value back to AgeFrom and AgeTo.
            EntryAgeFromControl.Text = vm.AgeFrom.ToString();
            EntryAgeToControl.Text = vm.AgeTo.ToString();
        }
    }
}
