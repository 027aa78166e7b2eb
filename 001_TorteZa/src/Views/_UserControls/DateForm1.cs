/*
 * A white grid form where the user edits name, birth date, city and an about text, then sends them
 * to the server. The constructor builds the controls and binds the editors and the date picker to
 * the given UserV1. It binds the city label to a static location model shared by every DateForm1,
 * and setting User lays the controls out once. A tap on save bumps a shared counter and calls
 * Save, which reads the texts and date from User and the place ids from the shared model.
 * SaveCallback shows at most one message per counter value.
 */
using System;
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
    public class DateForm1 : Grid
    {
        /// <summary>
        /// Set to 100 by every InitControls call.
        /// </summary>
        public int HeightSum = 0;
        public Image imgSave;
        ContentButton btnSave;
        readonly MyLabel lblSave;
        UserV1 _user;

        public int BaseHeight = 80;
        int BaseHeightSmall = 40;

        readonly MyEditor txtAnwerAboutMe;        
        readonly MyEditor txtName;
        readonly MyLabel lblCity;
        readonly MyDatePicker pickerDateBirth;

        public BaseScreenPage parentPage;
        readonly MyLabelBold lblTitleName;
        readonly MyLabelBold lblTitleDateBirth;
        readonly MyLabelBold lblTitleCity; 
        readonly MyLabelBold lblTitleAbout;


        readonly int RowHeight = 50;
        readonly int TopMargin = 20;
        readonly int TopMarginSmall = 10;  
     


        /// <summary>
        /// Sums the measured heights of MyLabel, MyLabelBold and MyEditor children, dividing pixels
        /// by AppHelper.Density. It then adds the smallest of those heights once per child and once
        /// more per child of any other type. For example, six measured children totalling 200 with
        /// a smallest of 20, plus four others, give 200 + 20*10 + 20*4 = 480. With no children it
        /// returns 0.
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
                // RowDefinitions is indexed by child position, which holds because InitControls
                // creates one row per child.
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
                                // Children of any other type add no height here and are only
                                // padded by minH in the return.
                                otherCount += 1;
                            }
                        }
                    }
                }

            }
           
            // If there are children but none is measured, minH stays double.MaxValue and the sum
            // overflows to infinity.
            return Height + minH * (Children.Count) + minH * otherCount;
        }


        /// <summary>
        /// user must be non-null, since its fields seed the controls. parent must be non-null,
        /// since its keyboard handler is subscribed to the about editor.
        /// </summary>
        public DateForm1(UserV1 user, int rowHeight,BaseScreenPage parent)
        {
            imgSave = new Image() { Source = ImageSource.FromResource("TorteZa.Images.icons.button.png") };
            imgSave.WidthRequest = AppHelper.ScreenSize.Width / 4;
            imgSave.HeightRequest = AppHelper.ScreenSize.Width / 10;
            RowHeight = rowHeight;            
            parentPage = parent;

            BackgroundColor = Color.White;
            lblSave = new MyLabel
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    TextColor = Color.White,
                    Text = "Сохранить",
                    FontSize = 14f * AppHelper.FontX,
                    IsNeedToMeasure = true,
                };
            lblTitleName = new MyLabelBold
            {
                Text = "Имя: ",                               
                FontSize = 14f * AppHelper.FontX,                
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                IsNeedToMeasure = true
            };

            txtAnwerAboutMe = new MyEditor
            {
                Text = user.QuestAboutme, 
                Placeholder = user.QuestAboutme,                
                TextColor = Color.Black,                
                VerticalOptions = LayoutOptions.Start,
                FontSize = 14f * AppHelper.FontX,
                PlaceholderColor = Color.Black,
                BackgroundColor = Color.FromRgb(230,250,230),
                MinimumWidthRequest = AppHelper.ScreenSize.Width * 0.9,
                WidthRequest = AppHelper.ScreenSize.Width * 0.9,                
                IsNeedToMeasure = true
            };
            // The binding keeps user.QuestAboutme in step with the edited text, and Save reads
            // that property.
            txtAnwerAboutMe.SetBinding(Editor.TextProperty, "QuestAboutme");
            txtAnwerAboutMe.BindingContext = user;
            txtAnwerAboutMe.OnKeyboardHeightCounted += parentPage.OnKeyboardVisibilityChanged2;

            lblTitleDateBirth = new MyLabelBold
            {
                Text = "Дата рождения: ",
                
                FontSize = 14f * AppHelper.FontX,
                
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                IsNeedToMeasure = true
            };
            // The CityName binding set just below replaces this initial text.
            lblCity = new MyLabel
            {
                Text = GeoHelper.GetCityNameById(user.CityId),                          
                TextColor = Color.Black,                                         
                VerticalOptions = LayoutOptions.Center,                
                VerticalTextAlignment = TextAlignment.Center,
                IsNeedToMeasure = true
            };
            // The static model already exists here, because static field initializers run before
            // the first instance constructor.
            lblCity.BindingContext = dateFormSelectLocationModel;
            lblCity.SetBinding(Label.TextProperty, "CityName");
            lblTitleCity = new MyLabelBold
            {
                Text = "Город: ",                
                FontSize = 14f * AppHelper.FontX,                
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                IsNeedToMeasure = true
            };
            lblTitleAbout = new MyLabelBold
            {
                Text = "Обо мне: ",                
                FontSize = 14f * AppHelper.FontX,                
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                IsNeedToMeasure = true
            };
            pickerDateBirth = new MyDatePicker
            {                
                Format = "dd/MM/yyyy",
                TextColor = Color.Black,                
                VerticalOptions = LayoutOptions.Center,
                FontSize = (float)(14f * AppHelper.FontX)
            };

            pickerDateBirth.BindingContext = user;
            // Save reads User.DateBirth, so the picked date reaches the server through this
            // binding.
            pickerDateBirth.SetBinding(DatePicker.DateProperty, "DateBirth");


            txtName = new MyEditor
            {
                Text = user.Name, 
                Placeholder = user.Name,                
                TextColor = Color.Black,                 
                VerticalOptions = LayoutOptions.Center,
                FontSize = 14f * AppHelper.FontX,
                PlaceholderColor = Color.Black,
                IsNeedToMeasure = true
            };
            txtName.SetBinding(Editor.TextProperty, "Name");
            txtName.BindingContext = user;            
            // Asks the shared model to select its base location, the same call RootPage makes on
            // its own model.
            dateFormSelectLocationModel.SelectBaseLocation();
            // Going through the property, not the field, is what lays out the controls.
            User = user;
        }

        /// <summary>
        /// One instance serves every DateForm1: the city picker edits it and Save reads the ids
        /// from it.
        /// </summary>
        static SearchScreenViewModel dateFormSelectLocationModel = new SearchScreenViewModel();

        /// <summary>
        /// A non-null value triggers layout. The editors' binding contexts are not changed here, so
        /// they stay on the user given to the constructor.
        /// </summary>
        public UserV1 User
        {
            get { return _user; }
            set
            {
                _user = value;
                if (value != null)
                {
                    UpdateControls();
                    InitControls();
                }
            }
        }  

        public void Save()
        {
            
            // The place is the one the city picker set in the shared model.
            var location = dateFormSelectLocationModel.Model;
            UserDAL.SaveDateForm1(SaveCallback, User.Name, User.DateBirth, location.SelectedCountryId, location.SelectedRegionId, location.SelectedCityId, User.QuestAboutme);
            
        } 

        /// <summary>
        /// Builds the grid only while it has no children, so repeated calls do not duplicate rows.
        /// </summary>
        public void InitControls()
        {
            if (Children.Count == 0)
            {
                var rowIndex = 0;
                ContentButton cbtnCity = new ContentButton() { Content = lblCity };
                btnSave = new ContentButton() { Content = imgSave, Padding = new Thickness(0, 10, 0, 0) };
                // The save handler hangs on BtnImpl.Clicked, while the city button uses its own
                // Clicked event.
                btnSave.BtnImpl.Clicked += BtnSave_Clicked;
                cbtnCity.Clicked += CbtnCity_Clicked;             
                Children.Add(lblTitleName, 0, rowIndex++);
                Children.Add(txtName, 0, rowIndex++);
                Children.Add(lblTitleDateBirth, 0, rowIndex++);
                Children.Add(pickerDateBirth, 0, rowIndex++);
                Children.Add(lblTitleCity, 0, rowIndex++);
                Children.Add(cbtnCity, 0, rowIndex++); 
                Children.Add(lblTitleAbout, 0, rowIndex++);
                Children.Add(txtAnwerAboutMe, 0, rowIndex++);
                // rowIndex is not advanced here, so the save image and its caption share one row,
                // with the caption drawn over the image.
                Children.Add(btnSave, 0, rowIndex);                
                Children.Add(new ContentView() { Content = lblSave, Padding = new Thickness(0,10,0,0)}, 0, rowIndex++);
                RowDefinitions = new RowDefinitionCollection();
                // Creates rowIndex + 1 rows: ten rows for ten children, one more than the rows
                // actually filled, which gives GetHeight a row for each child.
                for (int i = 0; i <= rowIndex; i++)
                {
                    RowDefinitions.Add(new RowDefinition() { Height = new GridLength(BaseHeight, GridUnitType.Auto) });
                }
                ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(AppHelper.ScreenSizePixels.Width, GridUnitType.Auto) });

            }

            HeightSum = 100;

        }

        /// <summary>
        /// The counter is bumped before sending so that SaveCallback can tell a new reply from one
        /// already handled.
        /// </summary>
        void BtnSave_Clicked(object sender, EventArgs e)
        {
            DateForm.LastSaveID++;
            Save();
        }

        /// <summary>
        /// If LastResultSaveId already equals LastSaveID, the reply is ignored. For example, after
        /// a click LastSaveID is 3 and LastResultSaveId is 2, so the first reply shows a message
        /// and sets both to 3. Any further reply before the next click returns early. Only the
        /// exact quoted string "ok" counts as success, which also refreshes the current user
        /// through the menu.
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

        void CbtnCity_Clicked(object sender, EventArgs e)
        {
            SelectLocation();
        }



        /// <summary>
        /// Ignored while the menu animation runs. Otherwise it opens the location picker on the
        /// shared model that lblCity and Save use.
        /// </summary>
        void SelectLocation()
        {
            if (MenuViewModel2.IsAnimationInProgress) return;
            BaseViewModel.Navigation.MySelectLocation(dateFormSelectLocationModel);
        }

        void Clear()
        {
            while (Children.Count > 0)
                Children.RemoveAt(Children.Count - 1);
        }

        /// <summary>
        /// Calls InitControls only when lblCity is null.
        /// </summary>
        void UpdateControls()
        {
            if (lblCity == null)
            {
                InitControls();
            }
        }
    }
}
