/*
 * Shows a user's questionnaire answers as a one-column Grid of bold section titles and plain
 * answer labels, and hides sections or single answers whose values count as empty. The constructor
 * builds every label from a UserV1, then assigns User, which runs UpdateControls to refresh the
 * label texts and InitControls to lay them out. InitControls adds the labels to rows only when the
 * grid has no children, and records each row number in the index fields. Each call then sets the
 * rows of every section except the place section to either 2 × RowHeight or zero. GetHeight
 * estimates a total height from the labels' counted heights, and InitControls stores that estimate
 * in HeightSum.
 */
using Xamarin.Forms;
using TorteZa.Models;
using TorteZa.Views._Shared;



namespace TorteZa.Views._UserControls
{
    public class DateFormTabbed : Grid
    {

        /// <summary>
        /// Holds GetHeight's result cut to an int. InitControls refreshes it on each call, before
        /// it sets that call's row heights.
        /// </summary>
        public int HeightSum;
        /// <summary>
        /// Adds up the counted heights of the label children, then adds the smallest of them once
        /// for each absolute row, as a padding term. Example: label heights 30, 20 and 40 give sum
        /// 90 and min 20; with three absolute rows the result is 90 + 20 × 3 = 150.
        /// </summary>
        public double GetHeight()
        {
            double sum = 0.0f;
            double minHeight = double.MaxValue;
            int sumCount = 0;
            double tempHeight = 0;
            // Child i is read against RowDefinitions[i], which relies on InitControls placing
            // child i in row i. There must be at least as many row definitions as children, or the
            // indexer throws.
            for (int i = 0; i < Children.Count; i++)
            {
                var child = Children[i];
                // Rows hidden with a zero height are still Absolute, so hidden labels are counted
                // here too.
                if (RowDefinitions[i].Height.GridUnitType == GridUnitType.Absolute)
                {
                    // This counter grows for every absolute row, even when its child is neither
                    // label type.
                    sumCount++;
                    var lb = child as MyLabel;
                    if (lb != null)
                    {
                        // The counted height is divided by AppHelper.Density before it is summed
                        // or compared with the minimum.
                        tempHeight = lb.CountedHeight/ AppHelper.Density;
                        sum += tempHeight;
                        if (minHeight > tempHeight)
                        {
                            minHeight = tempHeight;
                        }
                    }
                    else
                    {
                        // Bold title labels are a separate type, so they get the same treatment
                        // through their own cast.
                        var lbb = child as MyLabelBold;
                        if (lbb != null)
                        {
                            tempHeight = lbb.CountedHeight/ AppHelper.Density;
                            sum += tempHeight;
                            if (minHeight > tempHeight)
                            {
                                minHeight = tempHeight;
                            }
                        }
                    }

                }
            }
            // If no row holds a MyLabel or MyLabelBold, minHeight stays at double.MaxValue.
            return sum + minHeight*sumCount;
        }


        /// <summary>
        /// Public and changed by InitControls: it is 80 for the first layout pass, then 2 ×
        /// RowHeight after each call.
        /// </summary>
        public int BaseHeight = 80;
        /// <summary>
        /// Reset to RowHeight on each InitControls call.
        /// </summary>
        private int BaseHeightSmall = 40;
        /// <summary>
        /// Readonly, but the constructor overwrites the initializer value with its rowHeight
        /// argument.
        /// </summary>
        private readonly int RowHeight = 50;
        private readonly int TopMargin = 20;
        private readonly int TopMarginSmall = 10;



        /// <summary>
        /// Builds all nineteen labels, nine bold titles and ten answers, from the given user before
        /// User is assigned, because the User setter reads and places these readonly fields. Every
        /// label sets IsNeedToMeasure, which GetHeight's counted heights come from.
        /// </summary>
        public DateFormTabbed(UserV1 user, int rowHeight)
        {
            
            // This runs first, so InitControls, reached through the User setter at the end, sees
            // the caller's row height.
            RowHeight = rowHeight;
            BackgroundColor = Color.White;
 

            lblTitleMeet = new MyLabelBold { Text = "Цель знакомства: ", FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)), VerticalOptions = LayoutOptions.Center, VerticalTextAlignment = TextAlignment.Center, IsNeedToMeasure = true };
            lblAnwerMeet = new MyLabel { Text = user.QuestMeetingFor, TextColor = Color.Black, VerticalOptions = LayoutOptions.Center, VerticalTextAlignment = TextAlignment.Center, IsNeedToMeasure = true };

            lblTitleAbout = new MyLabelBold { Text = "Обо мне: ", FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)), VerticalOptions = LayoutOptions.Center, VerticalTextAlignment = TextAlignment.Center, IsNeedToMeasure = true };
            // Height and weight answers carry a text prefix and a unit suffix. With an empty value
            // the label still shows the prefix, but InitControls hides its row.
            lblAnwerAboutHeight = new MyLabel { Text = "Рост: " + user.QuestHeight + " см", TextColor = Color.Black, VerticalOptions = LayoutOptions.Center, VerticalTextAlignment = TextAlignment.Center, IsNeedToMeasure = true };
            lblAnwerAboutWeight = new MyLabel { Text = "Вес: " + user.QuestWeight + " кг", TextColor = Color.Black, VerticalOptions = LayoutOptions.Center, VerticalTextAlignment = TextAlignment.Center, IsNeedToMeasure = true };
            lblAnwerAboutMe = new MyLabel { Text = user.QuestAboutme, TextColor = Color.Black, VerticalOptions = LayoutOptions.Center, VerticalTextAlignment = TextAlignment.Center, IsNeedToMeasure = true };



            lblAnwerEtnicNationality = new MyLabel { Text = "Национальность: " + user.QuestNationality, TextColor = Color.Black, VerticalOptions = LayoutOptions.Center, VerticalTextAlignment = TextAlignment.Center, IsNeedToMeasure = true };
            lblAnwerEtnicReligy = new MyLabel { Text = "Вероисповедание: " + user.QuestReligion, TextColor = Color.Black, VerticalOptions = LayoutOptions.Center, VerticalTextAlignment = TextAlignment.Center, IsNeedToMeasure = true };


            lblAnwerStatus = new MyLabel { Text = "Дети: " + user.QuestChilds, TextColor = Color.Black, VerticalOptions = LayoutOptions.Center, VerticalTextAlignment = TextAlignment.Center, IsNeedToMeasure = true };

            // This is the only answer label that uses FillAndExpand vertically; the others are
            // centered.
            lblAnwerProf = new MyLabel { Text = "Образование: " + user.QuestEducation, TextColor = Color.Black, VerticalOptions = LayoutOptions.FillAndExpand, VerticalTextAlignment = TextAlignment.Center, IsNeedToMeasure = true };

            lblAnwerHabbitsPriority = new MyLabel { Text = user.QuestLifePriority, TextColor = Color.Black, VerticalOptions = LayoutOptions.Center, VerticalTextAlignment = TextAlignment.Center, IsNeedToMeasure = true };
            lblAnwerHabbitsSmoke = new MyLabel { Text = user.QuestSmoke, TextColor = Color.Black, VerticalOptions = LayoutOptions.Center, VerticalTextAlignment = TextAlignment.Center, IsNeedToMeasure = true };
            lblAnwerHabbitsAlcohol = new MyLabel { Text = user.QuestAlcohol, TextColor = Color.Black, VerticalOptions = LayoutOptions.Center, VerticalTextAlignment = TextAlignment.Center, IsNeedToMeasure = true };


            
            lblTitleEtnic = new MyLabelBold { Text = "Этническое: ", FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)), VerticalOptions = LayoutOptions.Center, VerticalTextAlignment = TextAlignment.Center, IsNeedToMeasure = true };


            lblTitleStatus = new MyLabelBold { Text = "Статус: ", FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)), VerticalOptions = LayoutOptions.Center, VerticalTextAlignment = TextAlignment.Center, IsNeedToMeasure = true };

            lblTitleProf = new MyLabelBold { Text = "Сфера деятельности: ", FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)), VerticalOptions = LayoutOptions.Center, VerticalTextAlignment = TextAlignment.Center, IsNeedToMeasure = true };

            lblTitleHabbits = new MyLabelBold { Text = "Привычки и предпочтения: ", FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)), VerticalOptions = LayoutOptions.Center, VerticalTextAlignment = TextAlignment.Center, IsNeedToMeasure = true };

            lblTitlePlace = new MyLabelBold { Text = "Местоположение: ", FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)), VerticalOptions = LayoutOptions.Center, VerticalTextAlignment = TextAlignment.Center, IsNeedToMeasure = true };
            lblAnwerPlace = new MyLabel { Text = user.QuestPlace, TextColor = Color.Black, VerticalOptions = LayoutOptions.Center, VerticalTextAlignment = TextAlignment.Center, IsNeedToMeasure = true };


            // This must stay last: the setter fills and lays out the labels created above.
            User = user;
        }

        UserV1 _user;
        public UserV1 User
        {
            get { return _user; }
            // The value is stored even when it is null. A null value leaves label texts and row
            // heights as they were.
            set
            {
                _user = value;
                if (value != null)
                {
                    // Texts are refreshed before the layout pass. InitControls then reads the same
                    // User values to decide which rows to show.
                    UpdateControls();
                    InitControls();
                }
            }
        }

        /// <summary>
        /// Row numbers are recorded once, when InitControls first adds the children. Later calls
        /// use them to toggle heights, so changing the add order changes which row each section
        /// controls.
        /// </summary>
        private int tPlaceIndex;
        private int aPlaceIndex;

        private int tMeetIndex;
        private int aMeetIndex;

        private int tAboutIndex;
        private int aAboutIndex1;
        private int aAboutIndex2;
        private int aAboutIndex3;

        private int tEtnicIndex;
        private int aEtnicIndex1;
        private int aEtnicIndex2;

        private int tStatusIndex;
        private int aStatusIndex;

        private int tProfIndex;
        private int aProfIndex;

        private int tHabbitsIndex;
        private int aHabbitsIndex1;
        private int aHabbitsIndex2;
        private int aHabbitsIndex3;

        /// <summary>
        /// On the first call, or after Clear has removed every child, it adds the labels in fixed
        /// order to column 0 and rebuilds the row and column definitions. Every call then resizes
        /// each section's rows from the current User. User must be set before this runs, because
        /// the section checks dereference it.
        /// </summary>
        public void InitControls()
        {

            // An empty grid means the labels have not been placed yet. Non-empty means rows and
            // indices already exist and only heights change.
            if (Children.Count == 0)
            {
                // Each label takes the next row number, so the nineteen labels fill rows 0 to 18
                // and index finishes at 19.
                var index = 0;
                tPlaceIndex = index;
                Children.Add(lblTitlePlace, 0, index++);
                aPlaceIndex = index;
                Children.Add(lblAnwerPlace, 0, index++);

                tMeetIndex = index;
                Children.Add(lblTitleMeet, 0, index++);
                aMeetIndex = index;
                Children.Add(lblAnwerMeet, 0, index++);


                tAboutIndex = index;
                Children.Add(lblTitleAbout, 0, index++);
                aAboutIndex1 = index;
                Children.Add(lblAnwerAboutHeight, 0, index++);
                aAboutIndex2 = index;
                Children.Add(lblAnwerAboutWeight, 0, index++);
                aAboutIndex3 = index;
                Children.Add(lblAnwerAboutMe, 0, index++);


                tEtnicIndex = index;
                Children.Add(lblTitleEtnic, 0, index++);
                aEtnicIndex1 = index;
                Children.Add(lblAnwerEtnicNationality, 0, index++);
                aEtnicIndex2 = index;
                Children.Add(lblAnwerEtnicReligy, 0, index++);


                tStatusIndex = index;
                Children.Add(lblTitleStatus, 0, index++);
                aStatusIndex = index;
                Children.Add(lblAnwerStatus, 0, index++);


                tProfIndex = index;
                Children.Add(lblTitleProf, 0, index++);
                aProfIndex = index;
                Children.Add(lblAnwerProf, 0, index++);


                tHabbitsIndex = index;
                Children.Add(lblTitleHabbits, 0, index++);
                aHabbitsIndex1 = index;
                Children.Add(lblAnwerHabbitsPriority, 0, index++);
                aHabbitsIndex2 = index;
                Children.Add(lblAnwerHabbitsSmoke, 0, index++);
                aHabbitsIndex3 = index;
                Children.Add(lblAnwerHabbitsAlcohol, 0, index++);

            
                RowDefinitions = new RowDefinitionCollection();
                // Because of <=, this creates index + 1 rows (20 for nineteen children), so row 19
                // holds no child. Each row starts at the current BaseHeight, 80 on first use.
                for (int i = 0; i <= index; i++)
                {
                    RowDefinitions.Add(new RowDefinition { Height = new GridLength(BaseHeight, GridUnitType.Absolute) });
                }

                // A single absolute column exactly as wide as the screen reported by AppHelper.
                ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(AppHelper.ScreenSize.Width, GridUnitType.Absolute) });
                HeightSum = (int)GetHeight();
                
            }

            // On the first call this repeats the calculation just above with the same rows. Both
            // happen before the heights below change, and GetHeight ignores the height values
            // anyway.
            HeightSum = (int)GetHeight();


            // Example: rowHeight 30 gives BaseHeight 60 and BaseHeightSmall 30. The place rows and
            // the spare last row are never resized below, so they keep the height from the first
            // pass.
            BaseHeight = 2*RowHeight;
            BaseHeightSmall = RowHeight;

            // Visible rows in every section below get this same size; hidden rows get an absolute
            // height of zero.
            var bigSize = new GridLength(BaseHeight, GridUnitType.Absolute);

            // A single-answer section: the title and answer rows are shown or hidden together.
            if (!IsEmpty(User.QuestMeetingFor))
            {
                RowDefinitions[tMeetIndex].Height = bigSize;
                RowDefinitions[aMeetIndex].Height = bigSize;
            }
            else
            {
                RowDefinitions[tMeetIndex].Height = new GridLength(0, GridUnitType.Absolute);
                RowDefinitions[aMeetIndex].Height = new GridLength(0, GridUnitType.Absolute);
            }


            // The title row shows if any of the three answers is non-empty, and each answer row is
            // then decided on its own. Example: height "175", weight "-" and about-me null show
            // the title and height rows and zero the weight and about-me rows.
            if (!IsEmpty(User.QuestHeight) || !IsEmpty(User.QuestWeight) || !IsEmpty(User.QuestAboutme))
            {
                RowDefinitions[tAboutIndex].Height = bigSize;
                if (!IsEmpty(User.QuestHeight))
                {
                    RowDefinitions[aAboutIndex1].Height = bigSize;
                }
                else
                {
                    RowDefinitions[aAboutIndex1].Height = new GridLength(0, GridUnitType.Absolute);
                }
                if (!IsEmpty(User.QuestWeight))
                {
                    RowDefinitions[aAboutIndex2].Height = bigSize;
                }
                else
                {
                    RowDefinitions[aAboutIndex2].Height = new GridLength(0, GridUnitType.Absolute);
                }

                if (!IsEmpty(User.QuestAboutme))
                {
                    RowDefinitions[aAboutIndex3].Height = bigSize;
                }
                else
                {
                    RowDefinitions[aAboutIndex3].Height = new GridLength(0, GridUnitType.Absolute);
                }
            }
            else
            {
                RowDefinitions[tAboutIndex].Height = new GridLength(0, GridUnitType.Absolute);
                RowDefinitions[aAboutIndex1].Height = new GridLength(0, GridUnitType.Absolute);
                RowDefinitions[aAboutIndex2].Height = new GridLength(0, GridUnitType.Absolute);
                RowDefinitions[aAboutIndex3].Height = new GridLength(0, GridUnitType.Absolute);
            }


            // Same rule with two answers: the title shows if nationality or religion is non-empty,
            // and each answer row follows its own value.
            if (!IsEmpty(User.QuestNationality) || !IsEmpty(User.QuestReligion))
            {
                RowDefinitions[tEtnicIndex].Height = bigSize;
                if (!IsEmpty(User.QuestNationality))
                {
                    RowDefinitions[aEtnicIndex1].Height = bigSize;
                }
                else
                {
                    RowDefinitions[aEtnicIndex1].Height = new GridLength(0, GridUnitType.Absolute);
                }

                if (!IsEmpty(User.QuestReligion))
                {
                    RowDefinitions[aEtnicIndex2].Height = bigSize;
                }
                else
                {
                    RowDefinitions[aEtnicIndex2].Height = new GridLength(0, GridUnitType.Absolute);
                }
            }
            else
            {
                RowDefinitions[tEtnicIndex].Height = new GridLength(0, GridUnitType.Absolute);
                RowDefinitions[aEtnicIndex1].Height = new GridLength(0, GridUnitType.Absolute);
                RowDefinitions[aEtnicIndex2].Height = new GridLength(0, GridUnitType.Absolute);
            }


            // Only the children answer decides whether the status section is shown.
            if (!IsEmpty(User.QuestChilds))
            {
                RowDefinitions[tStatusIndex].Height = bigSize;
                RowDefinitions[aStatusIndex].Height = bigSize;
            }
            else
            {
                RowDefinitions[tStatusIndex].Height = new GridLength(0, GridUnitType.Absolute);
                RowDefinitions[aStatusIndex].Height = new GridLength(0, GridUnitType.Absolute);
            }


            // Only the education answer decides whether the profession section is shown.
            if (!IsEmpty(User.QuestEducation))
            {
                RowDefinitions[tProfIndex].Height = bigSize;
                RowDefinitions[aProfIndex].Height = bigSize;
            }
            else
            {
                RowDefinitions[tProfIndex].Height = new GridLength(0, GridUnitType.Absolute);
                RowDefinitions[aProfIndex].Height = new GridLength(0, GridUnitType.Absolute);
            }


            // Same rule as the about section: the title shows if any of the three habit answers is
            // non-empty.
            if (!IsEmpty(User.QuestLifePriority) || !IsEmpty(User.QuestSmoke) || !IsEmpty(User.QuestAlcohol))
            {
                RowDefinitions[tHabbitsIndex].Height = bigSize;

                if (!IsEmpty(User.QuestLifePriority))
                {
                    RowDefinitions[aHabbitsIndex1].Height = bigSize;
                }
                else
                {
                    RowDefinitions[aHabbitsIndex1].Height = new GridLength(0, GridUnitType.Absolute);
                }

                if (!IsEmpty(User.QuestSmoke))
                {
                    RowDefinitions[aHabbitsIndex2].Height = bigSize;
                }
                else
                {
                    RowDefinitions[aHabbitsIndex2].Height = new GridLength(0, GridUnitType.Absolute);
                }

                if (!IsEmpty(User.QuestAlcohol))
                {
                    RowDefinitions[aHabbitsIndex3].Height = bigSize;
                }
                else
                {
                    RowDefinitions[aHabbitsIndex3].Height = new GridLength(0, GridUnitType.Absolute);
                }
            }
            else
            {
                RowDefinitions[tHabbitsIndex].Height = new GridLength(0, GridUnitType.Absolute);
                RowDefinitions[aHabbitsIndex1].Height = new GridLength(0, GridUnitType.Absolute);
                RowDefinitions[aHabbitsIndex2].Height = new GridLength(0, GridUnitType.Absolute);
                RowDefinitions[aHabbitsIndex3].Height = new GridLength(0, GridUnitType.Absolute);
            }


        }
        /// <summary>
        /// Removes children from the end until none are left. After this, the next InitControls
        /// call sees an empty grid and adds the labels and row definitions again.
        /// </summary>
        private void Clear()
        {
            while (Children.Count > 0)
            {
                Children.RemoveAt(Children.Count - 1);
            }
        }


        /// <summary>
        /// Treats null, the empty string, "0" and "-" as no answer. Example: QuestHeight "0" hides
        /// the height row.
        /// </summary>
        private bool IsEmpty(string p)
        {
            return string.IsNullOrEmpty(p) || p == "0" || p == "-";
        }

        /// <summary>
        /// Readonly and set only in the constructor, so these label instances stay the same for the
        /// control's lifetime. Only their Text changes, in UpdateControls.
        /// </summary>
        readonly MyLabelBold lblTitlePlace;
        readonly MyLabel lblAnwerPlace;
        readonly MyLabelBold lblTitleMeet;
        readonly MyLabel lblAnwerMeet;
        readonly MyLabelBold lblTitleAbout;
        readonly MyLabel lblAnwerAboutHeight;
        readonly MyLabel lblAnwerAboutWeight;
        readonly MyLabel lblAnwerAboutMe;
        readonly MyLabelBold lblTitleEtnic;
        readonly MyLabel lblAnwerEtnicNationality;
        readonly MyLabel lblAnwerEtnicReligy;
        readonly MyLabelBold lblTitleStatus;
        readonly MyLabel lblAnwerStatus;
        readonly MyLabelBold lblTitleProf;
        readonly MyLabel lblAnwerProf;
        readonly MyLabelBold lblTitleHabbits;
        readonly MyLabel lblAnwerHabbitsPriority;
        readonly MyLabel lblAnwerHabbitsSmoke;
        readonly MyLabel lblAnwerHabbitsAlcohol;

        /// <summary>
        /// Copies the current User's answers into the existing labels, using the same prefixes and
        /// suffixes as the constructor. Visibility is left to InitControls.
        /// </summary>
        private void UpdateControls()
        {
            if (lblAnwerPlace == null)
            {
                InitControls();

            }

            if (lblAnwerPlace == null)
                return;

            // Place, meeting, about-me and habit answers are shown as they are; the other answers
            // are joined to a label prefix, so a null value adds nothing after it.
            lblAnwerPlace.Text = User.QuestPlace;

            lblAnwerMeet.Text = User.QuestMeetingFor;

         
            lblAnwerAboutHeight.Text = "Рост: " + User.QuestHeight + " см";
            lblAnwerAboutWeight.Text = "Вес: " + User.QuestWeight + " кг";
            lblAnwerAboutMe.Text = User.QuestAboutme;

            lblAnwerEtnicNationality.Text = "Национальность: " + User.QuestNationality;
            lblAnwerEtnicReligy.Text = "Вероисповедание: " + User.QuestReligion;


            lblAnwerStatus.Text = "Дети: " + User.QuestChilds;

            lblAnwerProf.Text = "Образование: " + User.QuestEducation;



            lblAnwerHabbitsPriority.Text = User.QuestLifePriority;
            lblAnwerHabbitsSmoke.Text = User.QuestSmoke;
 
            lblAnwerHabbitsAlcohol.Text = User.QuestAlcohol;

        }

    }
}
