/*
 * Builds and runs a registration form page. The first time the page gets a positive size, it
 * builds a relative layout of labels, framed input controls and a submit button inside a scroll
 * view and a grid. It also chains the inputs so that finishing one moves focus to the next.
 * Submitting copies the inputs into the bound RegistrationViewModel, shows any validation message
 * and otherwise asks the view model to register. The page drops its content and binding context on
 * disappearing and restores them on reappearing, loading the city list a few seconds after each
 * appearance; keyboard callbacks from the name entry split the grid into rows.
 */
using System;

using Xamarin.Forms;

using TorteZa.Views._Shared;
using TorteZa.Helpers;
using TorteZa.ViewModels.CommonPages;
using TorteZa.Global.Location;
using System.Threading.Tasks;

namespace TorteZa.Views.CommonPages
{
    /// <summary>
    /// Holds every control as a field, so the one-time layout pass, the submit handler and the
    /// focus chain all work on the same instances.
    /// </summary>
    public class RegistrationPage : ContentPage
	{
        // Background image
        Image imgBackgroundControl = new Image
        {
            Source = ImageSource.FromResource("TorteZa.Images.Registration.background0.png"),
            Aspect = Aspect.AspectFill
        };

        // Logo image
        Image imgLogoControl = new Image
        {
            Source = ImageSource.FromResource("TorteZa.Images.Registration.logo.png"),
            Aspect = Aspect.AspectFill
        };

        /// <summary>
        /// Each input gets its own frame image from the same resource; Aspect.Fill stretches it to
        /// exactly controlEntrySize by controlbuttonSize, whatever the image's own proportions.
        /// </summary>
        private Image imgNameBorder = new Image
        {
            Source = ImageSource.FromResource("TorteZa.Images.Registration.textborder.png"),
            Aspect = Aspect.Fill
        };
        /// <summary>
        /// Backing field for CbtnEnter; stays null until the property is first read during layout.
        /// </summary>
        private ContentButton _cbtnEnter;



        private Image imgEmailBorder = new Image
        {
            Source = ImageSource.FromResource("TorteZa.Images.Registration.textborder.png"),
            Aspect = Aspect.Fill
        };

        private Image imgPasswordBorder = new Image
        {
            Source = ImageSource.FromResource("TorteZa.Images.Registration.textborder.png"),
            Aspect = Aspect.Fill
        };

        private Image imgBirthDateBorder = new Image
        {
            Source = ImageSource.FromResource("TorteZa.Images.Registration.textborder.png"),
            Aspect = Aspect.Fill
        };

        private Image imgCityBorder = new Image
        {
            Source = ImageSource.FromResource("TorteZa.Images.Registration.textborder.png"),
            Aspect = Aspect.Fill
        };

        private Image imgGenderBorder = new Image
        {
            Source = ImageSource.FromResource("TorteZa.Images.Registration.textborder.png"),
            Aspect = Aspect.Fill
        };

        /// <summary>
        /// Assigned only inside HandleSizeChanged, so it stays null until the layout has been
        /// built.
        /// </summary>
        public ScrollView ScrollMainRegion;
        /// <summary>
        /// Non-null only after the layout exists; OnAppearing uses that to decide whether there is
        /// built content to restore.
        /// </summary>
        public Grid MainGrid;
        /// <summary>
        /// Cleared on the first layout pass with a positive size; HandleSizeChanged returns early
        /// once it is false.
        /// </summary>
        private bool IsFirstInit = true;
        /// <summary>
        /// Cleared in the same pass as IsFirstInit and checked the same way, so either flag alone
        /// stops later rebuilds.
        /// </summary>
        private bool isFirstChange = true;

        MyLabelBold lblGreeting1;
        MyLabelBold lblGreeting2;
        MyLabelBold lblCheckEmail;
        MyEntry2 entName = new MyEntry2
        {
            Placeholder = "Как к Вам обращаться?",
            BackgroundColor = Color.White,
            TextColor = Color.FromRgb(67,71,47),
            VerticalOptions = LayoutOptions.Center
        };

        MyEntry2 entPassword = new MyEntry2
        {
            Placeholder = "Придумайте надежный пароль",
            BackgroundColor = Color.White,
            TextColor = Color.FromRgb(67, 71, 47),
            VerticalOptions = LayoutOptions.Center,
            IsPassword = true
        };

        MyEntry2 entEmail = new MyEntry2
        {
            Placeholder = "Укажите Ваш электронный ящик",
            BackgroundColor = Color.White,
            TextColor = Color.FromRgb(67, 71, 47),
            VerticalOptions = LayoutOptions.Center
        };

        /// <summary>
        /// Its suggestion source is filled only by BindCities, after the appearance delay; until
        /// then typing offers no suggestions. Submit looks up the typed text as an exact key of
        /// City.NameToIdDictionary.
        /// </summary>
        MyAutocomplete entCity = new MyAutocomplete
        {
            AutoCompleteMode = Syncfusion.SfAutoComplete.XForms.AutoCompleteMode.Suggest,
            Watermark = "Из какого Вы города?",
            BackgroundColor = Color.White,
            TextColor = Color.FromRgb(67, 71, 47),
            VerticalOptions = LayoutOptions.Center
        };

        /// <summary>
        /// Both bounds are taken from the clock once, when the page is created: the earliest date
        /// is 100 years back and the latest 16 years back. Submit also treats the maximum as the
        /// "no date chosen" value.
        /// </summary>
        MyDatePicker dtpBirtdate = new MyDatePicker
        {
            BackgroundColor = Color.White,
            TextColor = Color.FromRgb(67, 71, 47),
            VerticalOptions = LayoutOptions.Center,
            MinimumDate = DateTime.Now.AddYears(-100),
            MaximumDate = DateTime.Now.AddYears(-16)
        };

        MyLabelBold lblName = new MyLabelBold
        {
            TextColor = Color.Black,
            Text = "Имя"
        };

        MyLabelBold lblEmail = new MyLabelBold
        {
            TextColor = Color.Black,
            Text = "Email"
        };

        MyLabelBold lblPassword = new MyLabelBold
        {
            TextColor = Color.Black,
            Text = "Пароль"
        };

        MyLabelBold lblBirthDate = new MyLabelBold
        {
            TextColor = Color.Black,
            Text = "ДР"
        };

        MyLabelBold lblCity = new MyLabelBold
        {
            TextColor = Color.Black,
            Text = "Ваш город"
        };

        MyLabelBold lblGender = new MyLabelBold
        {
            TextColor = Color.Black,
            Text = "Ваш пол"
        };

        /// <summary>
        /// Multiplier applied once, in SetFontSizes, to the greeting and the field captions; for
        /// example, a 14-point default becomes 15.4.
        /// </summary>
        private const double BigFontKoef = 1.1f;
        /// <summary>
        /// The item order fixes the gender code sent on submit: index 0 gives 1, index 1 gives 2,
        /// and no selection (index -1) gives 0.
        /// </summary>
        MyPicker pckGender = new MyPicker
        {
            Items = { "Мужчина", "Женщина" },
            TextColor = Constant.GreenColor,
            FontSize = 12,
            BackgroundColor = Color.White
        };

        /// <summary>
        /// Height in page units of the lower region that the keyboard handler keeps below the form.
        /// At 0, the keyboard branch puts the whole height into the first row.
        /// </summary>
        public int bottomMarginBase = 0;

        public RegistrationPage()
        {
            // The layout depends on Width and Height, which are unknown in the constructor, so
            // building waits for the size to arrive.
            SizeChanged += (sender, args) => { HandleSizeChanged(); };

            lblGreeting1 = new MyLabelBold { Text = "Рады видеть Вас!", HorizontalTextAlignment = TextAlignment.Center };
            lblGreeting2 = new MyLabelBold { Text = "Регистрация займет не больше минуты", TextColor = Color.Black, HorizontalTextAlignment = TextAlignment.Center };
            lblCheckEmail = new MyLabelBold { Text = "После регистрации проверьте Ваш почтовый ящик", TextColor = Color.Black, HorizontalTextAlignment = TextAlignment.Center };

            // Must run after the greeting labels above are created, because it scales lblGreeting1
            // and lblCheckEmail.
            SetFontSizes();

            SetEntryHandlers();
        }

        private void SetEntryHandlers()
        {
            // Only the name entry reports keyboard changes, so it alone drives the grid row split.
            entName.OnKeyboardHeightCounted += OnKeyboardVisibilityChanged;
        }

        private void SetFontSizes()
        {
            // Each caption is scaled from its current size, so calling this again would compound
            // the factor.
            lblGreeting1.FontSize = lblGreeting1.FontSize * BigFontKoef;
            lblName.FontSize = lblName.FontSize * BigFontKoef;
            lblEmail.FontSize = lblEmail.FontSize * BigFontKoef;
            lblPassword.FontSize = lblPassword.FontSize * BigFontKoef;
            lblBirthDate.FontSize = lblBirthDate.FontSize * BigFontKoef;
            lblCity.FontSize = lblCity.FontSize * BigFontKoef;
            lblGender.FontSize = lblGender.FontSize * BigFontKoef;

            // The note about checking the mailbox is shrunk to 80% instead of enlarged.
            lblCheckEmail.FontSize = lblCheckEmail.FontSize * 0.8;
        }

        public ContentButton CbtnEnter
        {
            get
            {
                // Built lazily once; layout and later reads all get the same instance, so the
                // Clicked handler is attached only once.
                if (_cbtnEnter == null)
                {
                    Grid buttonGrid = new Grid()
                    {
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalOptions = LayoutOptions.FillAndExpand
                    };
                    // A single star row and column make the image and the label share one cell, so
                    // the text sits over the button picture.
                    buttonGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                    buttonGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });

                    buttonGrid.Children.Add(
                        new Image
                        {
                            Source = ImageSource.FromResource("TorteZa.Images.icons.button.png"),
                            Aspect = Aspect.Fill,
                        }
                    );

                    buttonGrid.Children.Add(new MyLabel
                    {
                        FontAssetName = "8422.otf",
                        Text = "Отправить",
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                        TextColor = Color.FromRgb(251, 251, 252),
                        AutomationId = "btnSendRegistrationData"
                    });

                    _cbtnEnter = new ContentButton
                    {
                        Content = new ContentView { Content = buttonGrid }
                    };
                    // Clicking the inner button runs the same submit path that choosing a gender
                    // triggers.
                    _cbtnEnter.BtnImpl.Clicked += btnRegistrationClicked;
                }
                return _cbtnEnter;
            }
        }

        private void btnRegistrationClicked(object sender, EventArgs eventArgs)
        {
            // The cast yields null if the binding context is missing or of another type; the
            // assignments below need a RegistrationViewModel.
            RegistrationViewModel ViewModel = BindingContext as RegistrationViewModel;

            string cityName = entCity.Text;

            string validationMessage = "";

            // Only an exact, non-empty match gets a real id; for example, text with an extra
            // trailing space misses the key.
            if (!string.IsNullOrEmpty(cityName) && City.NameToIdDictionary.ContainsKey(cityName))
            {
                ViewModel.CityId = City.NameToIdDictionary[cityName];
            }
            else
            {
                // An empty or unmatched city is sent as id 0, and validation in the view model
                // decides whether that is accepted.
                ViewModel.CityId = 0;
            }

            ViewModel.Email = entEmail.Text;
            ViewModel.Password = entPassword.Text;
            // The date is split into separate year, month and day values for the view model.
            DateTime birthDate = dtpBirtdate.Date;
            ViewModel.Year = birthDate.Year;
            ViewModel.Month = birthDate.Month;
            ViewModel.Day = birthDate.Day;
            ViewModel.Name = entName.Text;
            // Picker index shifted by one; see the pckGender field for the mapping.
            ViewModel.Gender = pckGender.SelectedIndex + 1;

            // View model validation runs before the local date check, so its message is shown
            // first when both fail.
            validationMessage = ViewModel.ValidateRegistrationInput();

            if (!String.IsNullOrEmpty(validationMessage))
            {
                Logger.ShowError("Ошибка при регистрации", validationMessage);
                return;
            }

            // The picker starts at its maximum date when nothing was picked, so an unchanged value
            // is rejected; picking exactly the latest allowed date is rejected the same way.
            if (dtpBirtdate.Date == dtpBirtdate.MaximumDate)
            {
                Logger.ShowError("Ошибка при регистрации", "Выберите дату рождения");
                return;
            }

            // Reached only when both checks pass; what registration does next is up to the view
            // model.
            ViewModel.RunRegistration();
        }

        protected override bool OnBackButtonPressed()
        {
            (BindingContext as RegistrationViewModel).NavigateToLogin();
            // Returning true tells Xamarin.Forms the press is handled, so default back navigation
            // does not run and the view model's login navigation takes its place.
            return true;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Shown again after OnDisappearing: the view model and the built layout come back.
            if (BindingContext == null && MainGrid != null)
            {
                BindingContext = RegistrationViewModel.getScreen();
                Content = MainGrid;
            }
            // Runs on every appearance, so the city source is reassigned each time the page is
            // shown, three seconds after it appears.
            await WaitAndExecute(3000, () => { BindCities(); });
        }

        /// <summary>
        /// Delays on the current context and then invokes the action; an exception from the action
        /// surfaces through the awaiting caller.
        /// </summary>
        protected async Task WaitAndExecute(int milisec, Action actionToExecute)
        {
            await Task.Delay(milisec);
            actionToExecute();
        }

        protected override void OnDisappearing()
        {
            // Content and BindingContext are dropped when the page leaves; since HandleSizeChanged
            // runs only once per page instance, OnAppearing puts them back when the page is shown
            // again.
            this.Content = null;
            this.BindingContext = null;
            base.OnDisappearing();
        }

        private void HandleSizeChanged()
        {
            // The layout is built once, by the first SizeChanged that brings a positive width and
            // height; a call with a zero size waits for the next one.
            if (Width <= 0 || Height <= 0)
            {
                return;
            }

            if(isFirstChange == false)
            {
                return;
            }

            if (IsFirstInit == false)
            {
                return;
            }

            IsFirstInit = false;

            if (Width > 0 && Height > 0)
            {
                isFirstChange = false;
            }

            // Everything is sized from the page width. For example, Width 320 gives a cell of 20,
            // controls 30 high, frames 200 wide, and entries 194 by 24 after the 3-unit inset on
            // each side.
            double cellHeight = Width / 16;
            double leftMargin = cellHeight;
            double controlbuttonSize = 1.5 * cellHeight;
            double controlEntrySize = Width * 5 / 8;
            double verticalMarginKoef = 2;     

            // for sizeing border images around entries only 
            double entryBorderDelta = 3.0;
            double entryWidth = controlEntrySize - 2 * entryBorderDelta;
            double entryHeight = controlbuttonSize - 2 * entryBorderDelta;

            // Main region
            RelativeLayout mainLayout = new RelativeLayout();

            ScrollMainRegion = new ScrollView
            {
                Padding = new Thickness(0, 0, 0, 0),
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                Orientation = ScrollOrientation.Vertical,
                Content = mainLayout,
                BackgroundColor = Color.FromRgb(39, 43, 51)
            };

            // The background image is stretched to the layout's full width and height.
            mainLayout.Children.Add(imgBackgroundControl,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent(x => x.Width),
                Constraint.RelativeToParent(x => x.Height));

            // The logo sits one eighth of the width in from the left and top, is three quarters of
            // the width wide, and has its height set by a 3.54 ratio. At width 320 that is x=y=40,
            // 240 wide and about 67.8 high.
            mainLayout.Children.Add(imgLogoControl,
                Constraint.RelativeToParent(x => x.Width / 8),
                Constraint.RelativeToParent(x => x.Width / 8),
                Constraint.RelativeToParent(x => x.Width * 3 / 4),
                Constraint.RelativeToParent(x => x.Width * 3 / 4 / 3.54));

            // Captions are stacked by chaining each one's Y to the view above it, so moving or
            // resizing one shifts everything below.
            mainLayout.Children.Add(lblGreeting1,
                Constraint.Constant(0),
                Constraint.RelativeToView(imgLogoControl, (p, x) => x.Y + x.Height + cellHeight), 
                Constraint.RelativeToParent(x => x.Width),
                Constraint.Constant(cellHeight));

            mainLayout.Children.Add(lblGreeting2,
                Constraint.Constant(0),
                Constraint.RelativeToView(lblGreeting1, (p, x) => x.Y + x.Height + cellHeight / 4 ),
                Constraint.RelativeToParent(x => x.Width),
                Constraint.Constant(cellHeight));

            // Each caption starts at the previous one's Y plus twice its height. With cellHeight
            // 20, captions are 40 apart.
            mainLayout.Children.Add(lblName,
                Constraint.Constant(leftMargin),
                Constraint.RelativeToView(lblGreeting2, (p, x) => x.Y + x.Height * verticalMarginKoef),
                Constraint.RelativeToParent(x => x.Width / 4),
                Constraint.Constant(cellHeight)
            );

            mainLayout.Children.Add(lblEmail,
                Constraint.Constant(leftMargin),
                Constraint.RelativeToView(lblName, (p, x) => x.Y + x.Height * verticalMarginKoef),
                Constraint.RelativeToParent(x => x.Width / 4),
                Constraint.Constant(cellHeight));

            mainLayout.Children.Add(lblPassword,
                Constraint.Constant(leftMargin),
                Constraint.RelativeToView(lblEmail, (p, x) => x.Y + x.Height * verticalMarginKoef),
                Constraint.RelativeToParent(x => x.Width / 4),
                Constraint.Constant(cellHeight));

            mainLayout.Children.Add(lblBirthDate,
                Constraint.Constant(leftMargin),
                Constraint.RelativeToView(lblPassword, (p, x) => x.Y + x.Height * verticalMarginKoef),
                Constraint.RelativeToParent(x => x.Width / 4),
                Constraint.Constant(cellHeight));

            mainLayout.Children.Add(lblCity,
                Constraint.Constant(leftMargin),
                Constraint.RelativeToView(lblBirthDate, (p, x) => x.Y + x.Height * verticalMarginKoef),
                Constraint.RelativeToParent(x => x.Width / 4),
                Constraint.Constant(cellHeight));

            mainLayout.Children.Add(lblGender,
                Constraint.Constant(leftMargin),
                Constraint.RelativeToView(lblCity, (p, x) => x.Y + x.Height * verticalMarginKoef),
                Constraint.RelativeToParent(x => x.Width / 4),
                Constraint.Constant(cellHeight));

            // Spans the width minus a left margin on each side.
            mainLayout.Children.Add(lblCheckEmail,
                Constraint.Constant(leftMargin),
                Constraint.RelativeToView(lblGender, (p, x) => x.Y + x.Height * verticalMarginKoef),
                Constraint.RelativeToParent(x => x.Width - 2 * leftMargin),
                Constraint.Constant(cellHeight));
            

            // The button is centred: it starts at a quarter of the width and is half the width
            // wide. At width 320 that is x=80 and 160 wide.
            mainLayout.Children.Add(CbtnEnter,
                Constraint.Constant(Width / 4),
                Constraint.RelativeToView(lblCheckEmail, (p, x) => x.Y + x.Height * verticalMarginKoef),
                Constraint.Constant(Width / 2),
                Constraint.Constant(controlbuttonSize)
            );

            // for Control images
            mainLayout.Children.Add(imgNameBorder,
                Constraint.RelativeToView(lblName, (p, x) => x.X + p.Width / 4),
                Constraint.RelativeToView(lblName, (p, x) => x.Y - cellHeight / 5),
                Constraint.Constant(controlEntrySize),
                Constraint.Constant(controlbuttonSize));

            // Each frame starts a quarter of the parent width right of its caption and is raised a
            // fifth of a cell. For a caption at x=20, width 320, the frame runs from 100 to 300.
            mainLayout.Children.Add(imgEmailBorder,
                Constraint.RelativeToView(lblEmail, (p, x) => x.X + p.Width / 4),
                Constraint.RelativeToView(lblEmail, (p, x) => x.Y - cellHeight / 5),
                Constraint.Constant(controlEntrySize),
                Constraint.Constant(controlbuttonSize));

            mainLayout.Children.Add(imgPasswordBorder,
                Constraint.RelativeToView(lblPassword, (p, x) => x.X + p.Width / 4),
                Constraint.RelativeToView(lblPassword, (p, x) => x.Y - cellHeight / 5),
                Constraint.Constant(controlEntrySize),
                Constraint.Constant(controlbuttonSize));

            mainLayout.Children.Add(imgBirthDateBorder,
                Constraint.RelativeToView(lblBirthDate, (p, x) => x.X + p.Width / 4),
                Constraint.RelativeToView(lblBirthDate, (p, x) => x.Y - cellHeight / 5),
                Constraint.Constant(controlEntrySize),
                Constraint.Constant(controlbuttonSize));

            mainLayout.Children.Add(imgCityBorder,
                Constraint.RelativeToView(lblCity, (p, x) => x.X + p.Width / 4),
                Constraint.RelativeToView(lblCity, (p, x) => x.Y - cellHeight / 5),
                Constraint.Constant(controlEntrySize),
                Constraint.Constant(controlbuttonSize));

            mainLayout.Children.Add(imgGenderBorder,
                Constraint.RelativeToView(lblGender, (p, x) => x.X + p.Width / 4),
                Constraint.RelativeToView(lblGender, (p, x) => x.Y - cellHeight / 5),
                Constraint.Constant(controlEntrySize),
                Constraint.Constant(controlbuttonSize));

            // Inputs are inset by entryBorderDelta inside their frames, so the frame shows as a
            // 3-unit border on every side.
            mainLayout.Children.Add(entName,
                Constraint.RelativeToView(imgNameBorder, (p, x) => x.X + entryBorderDelta),
                Constraint.RelativeToView(imgNameBorder, (p, x) => x.Y + entryBorderDelta),
                Constraint.Constant(entryWidth),
                Constraint.Constant(entryHeight));

            mainLayout.Children.Add(entEmail,
                Constraint.RelativeToView(imgEmailBorder, (p, x) => x.X + entryBorderDelta),
                Constraint.RelativeToView(imgEmailBorder, (p, x) => x.Y + entryBorderDelta),
                Constraint.Constant(entryWidth),
                Constraint.Constant(entryHeight));

            mainLayout.Children.Add(entPassword,
                Constraint.RelativeToView(imgPasswordBorder, (p, x) => x.X + entryBorderDelta),
                Constraint.RelativeToView(imgPasswordBorder, (p, x) => x.Y + entryBorderDelta),
                Constraint.Constant(entryWidth),
                Constraint.Constant(entryHeight));

            mainLayout.Children.Add(dtpBirtdate,
                Constraint.RelativeToView(imgBirthDateBorder, (p, x) => x.X + entryBorderDelta),
                Constraint.RelativeToView(imgBirthDateBorder, (p, x) => x.Y + entryBorderDelta),
                Constraint.Constant(entryWidth),
                Constraint.Constant(entryHeight));

            mainLayout.Children.Add(entCity,
                Constraint.RelativeToView(imgCityBorder, (p, x) => x.X + entryBorderDelta),
                Constraint.RelativeToView(imgCityBorder, (p, x) => x.Y + entryBorderDelta),
                Constraint.Constant(entryWidth),
                Constraint.Constant(entryHeight));

            // Uses the same inset and size as the text entries so all six inputs line up.
            mainLayout.Children.Add(pckGender,
                Constraint.RelativeToView(imgGenderBorder, (p, x) => x.X + entryBorderDelta),
                Constraint.RelativeToView(imgGenderBorder, (p, x) => x.Y + entryBorderDelta),
                Constraint.Constant(entryWidth),
                Constraint.Constant(entryHeight)
                );

            // Dropping and then requesting focus makes the name entry take focus once the form is
            // built.
            entName.Unfocus();
            entName.Focus();
            // Completing each entry moves focus forward: name, email, password, then the date
            // picker.
            entName.Completed += (sender, args) =>
            {
                entName.Unfocus();
                entEmail.Focus();
            };
            entEmail.Completed += (sender, args) =>
            {
                entEmail.Unfocus();
                entPassword.Focus();
            };
            entPassword.Completed += (sender, args) =>
            {
                entPassword.Unfocus();
                dtpBirtdate.Focus();
            };
            // Picking a date moves focus on to the city field.
            dtpBirtdate.DateSelected += DtpBirtdate_DateSelected;
            // Choosing a city suggestion moves focus on to the gender picker.
            entCity.SelectionChanged += (sender, args) =>
            {
                entCity.Unfocus();
                pckGender.Focus();
            };
            // Picking a gender submits the form directly.
            pckGender.SelectedIndexChanged += PckGender_SelectedIndexChanged;

            // The grid is the page content and is what OnAppearing puts back after OnDisappearing
            // clears it.
            MainGrid = new Grid();
            MainGrid.Children.Add(ScrollMainRegion, 0, 0);
            Content = MainGrid;
        }

        /// <summary>
        /// Forwards the picker's sender and args into the submit handler; choosing or changing the
        /// gender runs the full validation and registration.
        /// </summary>
        private void PckGender_SelectedIndexChanged(object sender, EventArgs e)
        {
            btnRegistrationClicked(sender, e);
        }

        /// <summary>
        /// The city entry is unfocused first so that the following Focus call moves focus there.
        /// </summary>
        private void DtpBirtdate_DateSelected(object sender, DateChangedEventArgs e)
        {
            entCity.Unfocus();
            entCity.Focus();
        }

        /// <summary>
        /// The background colour is set again together with the source, every time the delayed call
        /// runs.
        /// </summary>
        private void BindCities()
        {
            entCity.BackgroundColor = Color.White;

            // Replaces any earlier source with the full list from GeoHelper.
            entCity.AutoCompleteSource = GeoHelper.GetAllCities();
        }

        // обработчик события, указывающий, что экранная клавиатура 
        // появляется или исчезает
        // в качестве параметров принимает 3 параметра
        // height - высота клавиатуры
        // screen - высота экрана, с учетом состояния - видима/не видима клавиатура
        // isVisible - видимость клавиатуры(true - отображается, false - скрывается)
        protected void OnKeyboardVisibilityChanged(int height, int screen, bool isVisible)
        {
            // Rows are weighted by the on-screen size of the region above the bottom part. For
            // example, with bottomMarginBase 50, screen 400 and Height 800: bottom 25, top 375,
            // part1 750 and part2 50.
            if (isVisible)//если клавиатура видима
            {
                var newheight = (screen - bottomMarginBase * screen / Height);// новая высота верхней области содержимого
                var bottomHeight = (bottomMarginBase * screen / Height); // высота нижней области(где расположено сообщение об ошибке)

                var currentHeight = Height; // текущая общая высота активного области со всеми ее частями

                var part1 = (currentHeight * newheight) / (newheight + bottomHeight);// вычисляем процент верхней области от всего экрана 
                var part2 = currentHeight - part1;// высчитываем размер нижней области

                // Rows are rebuilt rather than edited, so the grid always has exactly two row
                // definitions after either branch.
                MainGrid.RowDefinitions.Clear();
                MainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(part1, GridUnitType.Star) });
                MainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(part2, GridUnitType.Star) });
                MainGrid.ForceLayout();
            }
            else//если клавиатура скрыта, возвращаем первоначальные настройки
            {
                // When the keyboard is hidden, the rows get absolute heights again: the page
                // height minus bottomMarginBase, then bottomMarginBase itself.
                MainGrid.RowDefinitions.Clear();
                MainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(Height - bottomMarginBase) });
                MainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(bottomMarginBase) });
                MainGrid.ForceLayout();
            }
        }

        /// <summary>
        /// Event-handler form of HandleSizeChanged; the same one-time guards apply.
        /// </summary>
        void OnPageSizeChanged(object sender, EventArgs args) { HandleSizeChanged(); }
    }
}
