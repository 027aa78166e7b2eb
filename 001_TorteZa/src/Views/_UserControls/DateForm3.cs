/*
 * A white grid form for partner preferences, covering the meeting goal, what is sought, and age
 * and height ranges, which are sent to the server on save. The constructor builds title labels and
 * five editors wrapped in tinted ContentViews, then sets User, which lays them out once. It then
 * makes the user the grid's BindingContext, so the editors' bindings, which have no context of
 * their own, resolve against it. The meeting goal is a tappable label that opens a choice list for
 * a property of the user. Saving uses the same DateForm counters as DateForm1, so at most one
 * message appears per save click.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using TorteZa.Models;
using TorteZa.ViewModels.CommonPages;
using TorteZa.DAL;
using TorteZa.Helpers.Converters;
using TorteZa.ViewModels;
using TorteZa.Views;
using TorteZa.Views._Shared;
using TorteZa.Helpers;
using TorteZa.Global.Location;
using TorteZa.Global;

namespace TorteZa.Views._UserControls
{
    public class DateForm3 : Grid
    {
        public int HeightSum = 0;
        public Image imgSave;
        ContentButton btnSave;
        readonly MyLabel lblSave;
       
        UserV1 _user;

        public int BaseHeight = 80;
        int BaseHeightSmall = 40;


        MyLabelBold lblTitlePartnerAgeFrom;
        MyLabelBold lblTitlePartnerAgeTo;
        MyLabelBold lblTitlePartnerHeightFrom;
        MyLabelBold lblTitlePartnerHeightTo;
        MyLabelBold lblTitleLookingFor;
        MyLabelBold lblTitleGoal;




        readonly int RowHeight = 50;
        readonly int TopMargin = 20;
        readonly int TopMarginSmall = 10;

        /// <summary>
        /// These hold the wrapping ContentViews returned by CreateNumericEditor, not the editors
        /// themselves.
        /// </summary>
        ContentView txtAgeFrom;
        ContentView txtAgeTo;
        ContentView txtHeightFrom;
        ContentView txtHeightTo;
        ContentView txtLookingFor;
        ContentButton cbtnMeetingFor;

        public BaseScreenPage parentPage;
        /// <summary>
        /// Uses the same scheme as DateForm1 with larger padding: the smallest measured height
        /// times 1.03 per child plus two, and times 1.2 per child of another type. The numeric
        /// editors sit inside ContentViews, so they count as other types, not as MyEditor. For
        /// example, six title labels of 20 among fourteen children, eight of them unmeasured, give
        /// 120 + 20*1.03*16 + 20*1.2*8 = 641.6.
        /// </summary>
        public double GetHeight()
        {
            double Height = 0;
            double minH = double.MaxValue;
            int labelCount = 0;
            double h = 0;
            int otherCount = 0;
            for (int i = 0; i < Children.Count; i++)
            {
                var el = Children[i];
                // Indexing rows by child position holds because InitControls adds one row per
                // child.
                if (RowDefinitions[i].Height.GridUnitType == GridUnitType.Auto)
                {
                    labelCount++;

                    var lbl = el as MyLabel;
                    if (lbl != null)
                    {
                        h = lbl.CountedHeight / AppHelper.Density;
                        Height += h;
                        if (minH > h) minH = h;
                    }
                    else
                    {
                        var lbl2 = el as MyLabelBold;
                        if (lbl2 != null)
                        {
                            h = lbl2.CountedHeight / AppHelper.Density;
                            Height += h;
                            if (minH > h) minH = h;
                        }
                        else
                        {
                            var edit = el as MyEditor;
                            if (edit != null)
                            {
                                h = edit.CountedHeight / AppHelper.Density;
                                Height += h;
                                if (minH > h) minH = h;
                            }
                            else
                            {
                                otherCount += 1;
                            }
                        }
                    }
                }

            }

            // If there are children but none is measured, minH stays double.MaxValue and the
            // result overflows to infinity.
            return Height + minH * 1.03 * (Children.Count + 2) + minH * 1.2 * otherCount;
        }


        /// <summary>
        /// Order matters here. parentPage and _user are set before the editors and the goal button
        /// are built, because CreateNumericEditor subscribes to parentPage and
        /// CreateContentButtonRadio binds to _user.
        /// </summary>
        public DateForm3(UserV1 user, int rowHeight, BaseScreenPage parent)
        {
            imgSave = new Image() { Source = ImageSource.FromResource("TorteZa.Images.icons.button.png") };
            imgSave.WidthRequest = AppHelper.ScreenSize.Width / 4;
            imgSave.HeightRequest = AppHelper.ScreenSize.Width / 10;
                lblSave = new MyLabel
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    TextColor = Color.White,
                    Text = "Сохранить",                    
                    FontSize = 14f * AppHelper.FontX,
                    IsNeedToMeasure = true
                };
           
            RowHeight = rowHeight;
            parentPage = parent;
            _user = user;
           
            BackgroundColor = Color.White;
            lblTitleLookingFor = new MyLabelBold
            {
                Text = "Я ищу: ",                               
                FontSize = 14f * AppHelper.FontX,                
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                IsNeedToMeasure = true
            };
            lblTitleGoal = new MyLabelBold
            {
                Text = "Цель знакомства: ",                           
                FontSize = 14f * AppHelper.FontX,                
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                IsNeedToMeasure = true
            };
            lblTitlePartnerAgeFrom = new MyLabelBold
            {
                Text = "Возраст от: ",
                
                FontSize = 14f * AppHelper.FontX,
                
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                IsNeedToMeasure = true
            };
            lblTitlePartnerAgeTo = new MyLabelBold
            {
                Text = "Возраст до: ",
                
                FontSize = 14f * AppHelper.FontX,
                
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                IsNeedToMeasure = true
            };
            lblTitlePartnerHeightFrom = new MyLabelBold
            {
                Text = "Рост от: ",
                
                FontSize = 14f * AppHelper.FontX,
                
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                IsNeedToMeasure = true
            };
            lblTitlePartnerHeightTo = new MyLabelBold
            {
                Text = "Рост до: ",
                
                FontSize = 14f * AppHelper.FontX,
                
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                IsNeedToMeasure = true
            };


            // The age and height editors get the numeric keyboard with a converter. LookingFor
            // gets the chat keyboard, three lines and a plain binding.
            txtAgeFrom = CreateNumericEditor(user.PartnerAgeFrom, "PartnerAgeFrom");
            txtAgeTo = CreateNumericEditor(user.PartnerAgeTo, "PartnerAgeTo");
            txtHeightFrom = CreateNumericEditor(user.PartnerHeightFrom, "PartnerHeightFrom");
            txtHeightTo = CreateNumericEditor(user.PartnerHeightTo, "PartnerHeightTo");
            txtLookingFor = CreateNumericEditor(user.PartnerLookingFor, "PartnerLookingFor", Keyboard.Chat, 3);
           
           
            User = user;
            // This is set after layout. Xamarin.Forms passes a parent's BindingContext down to its
            // children, so the wrapped editors bind to this user.
            BindingContext = User;

        }



        /// <summary>
        /// A non-null value re-runs InitControls, which builds only once. The goal label keeps the
        /// _user it was bound to when built.
        /// </summary>
        public UserV1 User
        {
            get { return _user; }
            set
            {
                _user = value;
                if (value != null)
                {
                    InitControls();
                }
            }
        }

     

        /// <summary>
        /// Sends all six preference fields from User, which the editor and choice bindings keep up
        /// to date. The reply arrives in SaveCallback.
        /// </summary>
        public void Save()
        {
            UserDAL.SaveDateForm3(SaveCallback, User.QuestMeetingFor, User.PartnerLookingFor, User.PartnerAgeFrom, User.PartnerAgeTo, User.PartnerHeightFrom, User.PartnerHeightTo);

        }

      

        public void InitControls()
        {
            // The grid is built only while it is empty, so repeated User assignments add nothing.
            if (Children.Count == 0)
            {
                var rowIndex = 0;
                btnSave = new ContentButton() { Content = imgSave };
                btnSave.BtnImpl.Clicked += BtnSave_Clicked;
                // The goal is a tappable label bound to QuestMeetingFor, with choices from
                // DatingFormConstants.MeetingFor.
                cbtnMeetingFor = CreateContentButtonRadio(DatingFormConstants.MeetingFor, "QuestMeetingFor", "Цель знакомства");
                Children.Add(lblTitleGoal, 0, rowIndex++);
                Children.Add(cbtnMeetingFor, 0, rowIndex++);
                Children.Add(lblTitleLookingFor, 0, rowIndex++);
                Children.Add(txtLookingFor, 0, rowIndex++);
                Children.Add(lblTitlePartnerAgeFrom, 0, rowIndex++);
                Children.Add(txtAgeFrom, 0, rowIndex++);                
                Children.Add(lblTitlePartnerAgeTo, 0, rowIndex++);
                Children.Add(txtAgeTo, 0, rowIndex++);
                Children.Add(lblTitlePartnerHeightFrom, 0, rowIndex++);
                Children.Add(txtHeightFrom, 0, rowIndex++);
                Children.Add(lblTitlePartnerHeightTo, 0, rowIndex++);
                Children.Add(txtHeightTo, 0, rowIndex++);
                btnSave.Padding = new Thickness(0, 10, 0, 0);
                // rowIndex is not advanced, so the save image and its caption share a row with the
                // caption on top.
                Children.Add(btnSave, 0, rowIndex);
                Children.Add(new ContentView() { Content = lblSave, Padding = new Thickness(0,10,0,0)}, 0, rowIndex++);
                RowDefinitions = new RowDefinitionCollection();
                // Creates rowIndex + 1 rows, fourteen for fourteen children, so GetHeight has a
                // row for each child.
                for (int i = 0; i <= rowIndex; i++)
                {
                    RowDefinitions.Add(new RowDefinition() { Height = new GridLength(BaseHeight, GridUnitType.Auto) });
                }
                ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(AppHelper.ScreenSizePixels.Width, GridUnitType.Auto) });

            }
            HeightSum = 100;
            // These run after the rows are built, so the first build uses the initial BaseHeight
            // of 80.
            BaseHeight = 2*RowHeight;
            BaseHeightSmall = RowHeight;
        }



 

      
        /// <summary>
        /// Builds a tinted editor inside a padded ContentView of the same color. A null keyboard
        /// becomes Keyboard.Numeric, and only numeric editors get NumericToStringConverter in their
        /// binding. No BindingContext is set here, so the editor relies on the one inherited from
        /// the grid. parentPage must already be set, because its keyboard handler is subscribed
        /// here.
        /// </summary>
        ContentView CreateNumericEditor(string text, string bindingName, Xamarin.Forms.Keyboard keyboard = null, int lineCount = 0)
        {
            if (keyboard == null) keyboard = Keyboard.Numeric;
            MyEditor edit = new MyEditor()
            {
                TextColor = Color.Black,                
                FontSize = 14f * AppHelper.FontX,
                PlaceholderColor = Color.Black,
                BackgroundColor = Color.FromRgb(230, 250, 230),
                MinimumWidthRequest = AppHelper.ScreenSize.Width * 0.8,
                WidthRequest = AppHelper.ScreenSize.Width * 0.8,
                Keyboard = keyboard,
                LineCount = lineCount,
                IsNeedToMeasure = true
            };

            if (keyboard == Keyboard.Numeric)
            {
                edit.SetBinding(Editor.TextProperty, bindingName,
                                     BindingMode.Default, new NumericToStringConverter());
            }
            else
                edit.SetBinding(Editor.TextProperty, bindingName);

            edit.OnKeyboardHeightCounted += parentPage.OnKeyboardVisibilityChanged2;
            ContentView c = new ContentView() { Padding = new Thickness(5, 2, 2, 2) };
            c.Content = edit;
            c.BackgroundColor = Color.FromRgb(230, 250, 230);
            return c;
        }

        /// <summary>
        /// Returns a button wrapping a label bound to the user's bindableName. A tap opens the
        /// choice list for that property, and ClassId carries the title.
        /// </summary>
        ContentButton CreateContentButtonRadio(List<string> choices, string bindableName, string title)
        {
            MyLabel lbl = new MyLabel()
            {

                TextColor = Color.Black,                
                VerticalOptions = LayoutOptions.Center,
                FontSize = 14f * AppHelper.FontX,
                BackgroundColor = Color.FromRgb(230, 250, 230),
                WidthRequest = Width * 0.9,
                MinimumWidthRequest = Width * 0.9,
            };
            lbl.BindingContext = _user;
            lbl.SetBinding(Label.TextProperty, bindableName);

            ContentButton btn = new ContentButton() { Content = lbl, Padding = new Thickness(7, 2, 2, 2), BackgroundColor = Color.FromRgb(230, 250, 230), };
            btn.Clicked += (sender, args) =>
            {
                SelectRadio(choices, bindableName, title);
            };
            btn.ClassId = title;
            return btn;
        }





        /// <summary>
        /// Ignored while the menu animation runs. Otherwise it passes the user, choices, property
        /// name and title to the navigation's radio picker.
        /// </summary>
        void SelectRadio(List<string> choises, string bindablePropertyName, string title)
        {
            if (MenuViewModel2.IsAnimationInProgress) return;

            BaseViewModel.Navigation.MySelectRadio(_user, choises, bindablePropertyName, title);
        }


        /// <summary>
        /// Returns true for null, empty, "0" and "-".
        /// </summary>
        bool IsEmpty(string p)
        {
            return String.IsNullOrEmpty(p) || p == "0" || p == "-";
        }


        /// <summary>
        /// Bumps the counter shared with DateForm1 before sending, so the reply can be matched to
        /// this click.
        /// </summary>
        void BtnSave_Clicked(object sender, EventArgs e)
        {
            DateForm.LastSaveID++;
            Save();
        }

        /// <summary>
        /// Works the same way as in DateForm1. The reply is ignored when LastResultSaveId already
        /// equals LastSaveID, and the quoted string "ok" means success and refreshes the current
        /// user through the menu.
        /// </summary>
        void SaveCallback(string result)
        {
            if (DateForm.LastSaveID == DateForm.LastResultSaveId) return;
            DateForm.LastResultSaveId = DateForm.LastSaveID;
            if (result == "\"ok\"")
            {
                BaseViewModel.Navigation.MessageBox("Сохранение", "данные отправлены");
                MenuViewModel2.getMenu().UpdateCurrentUser();
            }
            else
            {
                BaseViewModel.Navigation.MessageBox("Сохранение", "данные не сохранены");
            }
        }
    }
}
