/*
 * Shows one user's questionnaire answers as a vertical column of bold section titles, each
 * followed by its answer labels, on a white RelativeLayout. The constructor builds every label
 * once with text from the given UserV1, then assigns User. The User setter calls UpdateControls to
 * refresh the label texts and then InitControls to rebuild the children. InitControls adds only
 * the sections whose answers count as filled according to IsEmpty, and chains each label's Y
 * position to the label placed before it. GetHeight later totals the measured heights of whatever
 * children are present, scaled by the screen density.
 */
using System;
using Xamarin.Forms;
using TorteZa.Models;
using TorteZa.ViewModels;
using TorteZa.Views._Shared;

namespace TorteZa.Views._UserControls
{
    /// <summary>
    /// A RelativeLayout whose children are re-added on each layout pass. The label objects are kept
    /// in readonly fields and reused, so a rebuild only changes which labels are attached and where
    /// they sit.
    /// </summary>
    public class DateForm : RelativeLayout
    {
        /// <summary>
        /// Running total of the CountedHeight of each label added by InitControls, read at the
        /// moment it is added. It starts at 0 and nothing in this class resets it, so every
        /// InitControls call adds to the previous total.
        /// </summary>
        public double HeightSum =0;

        /// <summary>
        /// Every label is created here before User is assigned, because the User setter goes
        /// straight into UpdateControls and InitControls, and both read these fields.
        /// </summary>
        public DateForm(UserV1 user, int rowHeight)
        {
            // Overrides the field's default of 50. InitControls later derives BaseHeight and
            // BaseHeightSmall from this value.
            RowHeight = rowHeight;
 
            this.BackgroundColor = Color.White;

             // Section titles use MyLabelBold at the platform's Medium named font size. Answer
             // labels use MyLabel with black text and the default size.
             lblTitleMeet = new MyLabelBold()
            {
                Text = "Цель знакомства: ",
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                IsNeedToMeasure = true
            };
             // The text is the raw answer string. InitControls only attaches this label when
             // IsEmpty(QuestMeetingFor) is false.
             lblAnwerMeet = new MyLabel()
            {
                Text = user.QuestMeetingFor,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                IsNeedToMeasure = true
            };

             lblTitleAbout = new MyLabelBold()
            {
                Text = "Обо мне: ",
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                IsNeedToMeasure = true
            };

             // Prefixed answers are built by string concatenation. A null QuestHeight gives "Рост:
             // см" rather than throwing, but IsEmpty keeps such a label out of the layout.
             lblAnwerAboutHeight = new MyLabel()
            {
                Text = "Рост: " + user.QuestHeight + " см",
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                IsNeedToMeasure = true
            };
             lblAnwerAboutWeight = new MyLabel()
            {
                Text = "Вес: " + user.QuestWeight + " кг",
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                IsNeedToMeasure = true
            };
             lblAnwerAboutMe = new MyLabel()
            {
                Text = user.QuestAboutme,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                IsNeedToMeasure = true
            };

             lblAnwerEtnicNationality = new MyLabel()
            {
                Text = "Национальность: " + user.QuestNationality,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                IsNeedToMeasure = true
            };
             lblAnwerEtnicReligy = new MyLabel()
            {
                Text = "Вероисповедание: " + user.QuestReligion,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                IsNeedToMeasure = true
            };

             lblAnwerStatus = new MyLabel()
            {
                Text = "Дети: " + user.QuestChilds,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                IsNeedToMeasure = true
            };

             // This is the only answer label with FillAndExpand vertical options; every other
             // label uses Center.
             lblAnwerProf = new MyLabel()
            {
                Text = "Образование: " + user.QuestEducation,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                IsNeedToMeasure = true
            };

             lblAnwerHabbitsPriority = new MyLabel()
            {
                Text = user.QuestLifePriority,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                IsNeedToMeasure = true
            };
             lblAnwerHabbitsSmoke = new MyLabel()
            {
                Text = user.QuestSmoke,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                IsNeedToMeasure = true
            };
             lblAnwerHabbitsAlcohol = new MyLabel()
            {
                Text = user.QuestAlcohol,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                IsNeedToMeasure = true
            };

             lblTitleEtnic = new MyLabelBold()
            {
                Text = "Этническое: ",
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                IsNeedToMeasure = true
            };

             lblTitleStatus = new MyLabelBold()
            {
                Text = "Статус: ",
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                IsNeedToMeasure = true
            };
             lblTitleProf = new MyLabelBold()
                          {
                              Text = "Сфера деятельности: ",
                              FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                              VerticalOptions = LayoutOptions.Center,
                              VerticalTextAlignment = TextAlignment.Center,
                              IsNeedToMeasure = true
                          };
             lblTitleHabbits = new MyLabelBold()
            {
                Text = "Привычки и предпочтения: ",
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                IsNeedToMeasure = true
            };
             lblTitlePlace = new MyLabelBold()
            {
                Text = "Местоположение: ",
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                IsNeedToMeasure = true
            };
             lblAnwerPlace = new MyLabel()
            {
                Text = user.QuestPlace,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                IsNeedToMeasure = true
            };


            // Assigning through the property, not the field, triggers the setter's refresh and the
            // first layout build.
            User = user;

        }

        /// <summary>
        /// Static, so one value is shared by every DateForm instance. It starts at 1.
        /// </summary>
        public static int LastSaveID = 1;

        /// <summary>
        /// Static and shared across instances like LastSaveID, and also starts at 1.
        /// </summary>
        public static int LastResultSaveId = 1;

        /// <summary>
        /// Estimates the form's total height from its current children. Each MyLabel adds its
        /// scaled CountedHeight plus TopMarginSmall (10). Each MyLabelBold adds its scaled height
        /// plus TopMargin (20). A MyEditor adds its scaled height with no margin. Any other child
        /// is given the smallest scaled height seen among the measured children. The result depends
        /// on the children attached by the last InitControls call, so call it after the layout has
        /// been built.
        /// </summary>
        public double GetHeight()
        {
            var res = 0.0;
            var minVal = Double.MaxValue;
            var cnt = 0;
            var curHeigh = 10.0;
            var zeroResCnt = 0;
            // The divisor is the square root of the density. For example, with AppHelper.Density
            // 4, k is 2, so a MyLabel with CountedHeight 60 contributes 60/2 + 10 = 40.
            var k = Math.Sqrt(AppHelper.Density);
            for (var i = 0; i < Children.Count; i++)
            {
                var v = Children[i];
                cnt++;
                // The type checks run in this order, and the first matching branch wins, so a
                // child is counted at most once.
                if (v as MyLabel != null)
                {
                    curHeigh = (v as MyLabel).CountedHeight/k;
                    res += curHeigh + TopMarginSmall;
                    if (minVal > curHeigh)
                    {
                        minVal = curHeigh;
                    }
                }
                else if (v as MyLabelBold != null)
                {
                    curHeigh = (v as MyLabelBold).CountedHeight/k;
                    res += curHeigh + TopMargin;
                    if (minVal > curHeigh)
                    {
                        minVal = curHeigh;
                    }
                }
                else if (v as MyEditor != null)
                {
                    curHeigh = (v as MyEditor).CountedHeight/k;
                    res += curHeigh;
                    if (minVal > curHeigh)
                    {
                        minVal = curHeigh;
                    }
                }
                else
                {
                    // Children of unknown types are only counted here. Their height is supplied
                    // after the loop from the smallest measured height.
                    zeroResCnt++;
                }
            }
            // Example: two MyLabels at 30 and 20 scaled height plus one other view give (30+10) +
            // (20+10) + 20×1 = 90. With no children, zeroResCnt is 0 and the result is 0. If no
            // child is a measured type but some children exist, minVal is still Double.MaxValue,
            // so the product is Double.MaxValue for one such child and positive infinity for two
            // or more.
            return res + (minVal * zeroResCnt);
        }

        /// <summary>
        /// Backing field for User. It is written before the null check in the setter, so a null
        /// assignment is stored but leaves the current labels and layout as they are.
        /// </summary>
        private UserV1 _user;

        /// <summary>
        /// Default 80. InitControls replaces it with RowHeight × 2 on every build.
        /// </summary>
        private int BaseHeight = 80;

        /// <summary>
        /// Default 40. InitControls replaces it with RowHeight on every build.
        /// </summary>
        private int BaseHeightSmall = 40;

        /// <summary>
        /// The answer labels are readonly, so each one is the same instance for the form's
        /// lifetime. InitControls re-adds these instances, and UpdateControls changes only their
        /// Text.
        /// </summary>
        private readonly MyLabel lblAnwerAboutHeight;

        private readonly MyLabel lblAnwerAboutMe;

        private readonly MyLabel lblAnwerAboutWeight;

        private readonly MyLabel lblAnwerEtnicNationality;

        private readonly MyLabel lblAnwerEtnicReligy;

        private readonly MyLabel lblAnwerHabbitsAlcohol;

        private readonly MyLabel lblAnwerHabbitsPriority;

        private readonly MyLabel lblAnwerHabbitsSmoke;

        private readonly MyLabel lblAnwerMeet;

        private readonly MyLabel lblAnwerPlace;

        private readonly MyLabel lblAnwerProf;

        private readonly MyLabel lblAnwerStatus;

        /// <summary>
        /// Section title labels. Their Text is fixed in the constructor and never changed.
        /// </summary>
        private readonly MyLabelBold lblTitleAbout;

        private readonly MyLabelBold lblTitleEtnic;

        private readonly MyLabelBold lblTitleHabbits;

        private readonly MyLabelBold lblTitleMeet;

        private readonly MyLabelBold lblTitlePlace;

        private readonly MyLabelBold lblTitleProf;

        private readonly MyLabelBold lblTitleStatus;

        /// <summary>
        /// Readonly, yet the constructor assigns it, so the 50 only applies until the constructor
        /// runs.
        /// </summary>
        private readonly int RowHeight = 50;

        /// <summary>
        /// Vertical gap in layout units between the previous label's bottom and a section title.
        /// GetHeight also adds it once per MyLabelBold.
        /// </summary>
        private readonly int TopMargin = 20;

        /// <summary>
        /// Vertical gap between the previous label's bottom and an answer label. GetHeight also
        /// adds it once per MyLabel.
        /// </summary>
        private readonly int TopMarginSmall = 10;

        /// <summary>
        /// Setting a non-null user refreshes every answer text and then rebuilds the visible
        /// children.
        /// </summary>
        public UserV1 User
        {
            get
            {
                return _user;
            }

            set
            {
                _user = value;
                if (value != null)
                {
                    // Texts are refreshed before InitControls runs, so the rebuild measures and
                    // adds labels that already show the new user's answers.
                    UpdateControls();
                    InitControls();
                }
            }
        }

        /// <summary>
        /// Rebuilds the whole column from scratch: the place rows, then meeting, about, ethnic,
        /// status, education and habits sections, each added only when it has a filled answer. Each
        /// label's Y is bound to the label added just before it, so the order of Children.Add calls
        /// is the top-to-bottom order on screen. It reads User without a null check, so User must
        /// be set before it is called.
        /// </summary>
        public void InitControls()
        {
            View topElement = null;

            // BatchBegin and BatchCommit group the clear and all the adds, so layout is not
            // recalculated after every single change.
            this.BatchBegin();
            // Removing the old children first lets the same label instances be re-added without
            // duplicates when User is reassigned.
            if (Children != null && Children.Count > 0)
                Clear();

            // The place title is always added, at a fixed Y of 7, as the anchor for the chain. For
            // a parent 400 wide, X is 400/40 = 10 and width is 400 − 10 − 8 = 382.
            Children.Add(
                        lblTitlePlace,
                        Constraint.RelativeToParent(parent => parent.Width / 40),
                        Constraint.Constant(7),
                        Constraint.RelativeToParent(
                            x => x.Width - (x.Width / 40) - (x.Width / 50)));
            // topElement always holds the last label added. The next label's Y constraint captures
            // it, placing that label at the previous label's Y + Height plus a margin.
            topElement = lblTitlePlace;
            // The height is read at the moment of adding, before the layout has run for this pass.
            HeightSum += lblTitlePlace.CountedHeight;
            // Answer rows are indented a little more than titles: X is width/30 instead of
            // width/40. For a parent 400 wide that gives X ≈ 13.33 and width ≈ 400 − 13.33 − 8 =
            // 378.67. The place answer is always added, even when QuestPlace counts as empty.
            Children.Add(
                        lblAnwerPlace,
                        Constraint.RelativeToParent(parent => parent.Width / 30),
                        Constraint.RelativeToView(
                            topElement, (parent, view) => (view.Height + view.Y) + TopMarginSmall),
                        Constraint.RelativeToParent(
                            x => x.Width - (x.Width / 30) - (x.Width / 50)));
            topElement = lblAnwerPlace;
            HeightSum += lblAnwerPlace.CountedHeight;


            // переменная для того чтобы не прыгал контент после получения нужной инфы
            BaseHeight = RowHeight * 2;
            // Example: with a RowHeight of 50, BaseHeight becomes 100 and BaseHeightSmall becomes
            // 50.
            BaseHeightSmall = RowHeight;

            // A section with a single answer shows its title and answer together or not at all,
            // depending on one IsEmpty check.
            if (!IsEmpty(User.QuestMeetingFor))
            {
                Children.Add(
                            lblTitleMeet,
                            Constraint.RelativeToParent(parent => parent.Width / 40),
                            Constraint.RelativeToView(
                                topElement, (parent, view) => (view.Height + view.Y) + TopMargin),
                            Constraint.RelativeToParent(
                                x => x.Width - (x.Width / 40) - (x.Width / 50)));
                topElement = lblTitleMeet;
                HeightSum += lblTitleMeet.CountedHeight;
                Children.Add(
                                lblAnwerMeet,
                                Constraint.RelativeToParent(parent => parent.Width / 30),
                                Constraint.RelativeToView(
                                    topElement,
                                    (parent, view) => (view.Height + view.Y) + TopMarginSmall),
                                Constraint.RelativeToParent(
                                    x => x.Width - (x.Width / 30) - (x.Width / 50)));
                topElement = lblAnwerMeet;
                HeightSum += lblAnwerMeet.CountedHeight;
            }

            // The title is shown when at least one of the three answers is filled. Each answer is
            // then checked on its own, so a title is never followed by an empty row. Example:
            // QuestHeight "0", QuestWeight "70" and an empty QuestAboutme give the title followed
            // by the weight row only.
            if (!IsEmpty(User.QuestHeight) || !IsEmpty(User.QuestWeight) || !IsEmpty(User.QuestAboutme))
            {
                Children.Add(
                            lblTitleAbout,
                            Constraint.RelativeToParent(parent => parent.Width / 40),
                            Constraint.RelativeToView(
                                topElement, (parent, view) => (view.Height + view.Y) + TopMargin),
                            Constraint.RelativeToParent(
                                x => x.Width - (x.Width / 40) - (x.Width / 50)));
                topElement = lblTitleAbout;
                HeightSum += lblTitleAbout.CountedHeight;
                // Each answer added inside a section becomes the new topElement, so any later
                // answers stack below it instead of overlapping under the title.
                if (!IsEmpty(User.QuestHeight))
                {
                    Children.Add(
                                lblAnwerAboutHeight,
                                Constraint.RelativeToParent(parent => parent.Width / 30),
                                Constraint.RelativeToView(
                                    topElement,
                                    (parent, view) => (view.Height + view.Y) + TopMarginSmall),
                                Constraint.RelativeToParent(
                                    x => x.Width - (x.Width / 30) - (x.Width / 50)));
                    topElement = lblAnwerAboutHeight;
                    HeightSum += lblAnwerAboutHeight.CountedHeight;
                }
                if (!IsEmpty(User.QuestWeight))
                {
                    Children.Add(
                                lblAnwerAboutWeight,
                                Constraint.RelativeToParent(parent => parent.Width / 30),
                                Constraint.RelativeToView(
                                    topElement,
                                    (parent, view) => (view.Height + view.Y) + TopMarginSmall),
                                Constraint.RelativeToParent(
                                    x => x.Width - (x.Width / 30) - (x.Width / 50)));
                    HeightSum += lblAnwerAboutWeight.CountedHeight;
                    topElement = lblAnwerAboutWeight;
                }
                if (!IsEmpty(User.QuestAboutme))
                {
                    Children.Add(
                                lblAnwerAboutMe,
                                Constraint.RelativeToParent(parent => parent.Width / 30),
                                Constraint.RelativeToView(
                                    topElement,
                                    (parent, view) => (view.Height + view.Y) + TopMarginSmall),
                                Constraint.RelativeToParent(
                                    x => x.Width - (x.Width / 30) - (x.Width / 50)));
                    HeightSum += lblAnwerAboutMe.CountedHeight;
                    topElement = lblAnwerAboutMe;
                }
            }

            // Same pattern as the about section: the title is added if either nationality or
            // religion is filled, then each filled answer is added in turn.
            if (!IsEmpty(User.QuestNationality) || !IsEmpty(User.QuestReligion))
            {
                Children.Add(
                            lblTitleEtnic,
                            Constraint.RelativeToParent(parent => parent.Width / 40),
                            Constraint.RelativeToView(
                                topElement, (parent, view) => (view.Height + view.Y) + TopMargin),
                            Constraint.RelativeToParent(
                                x => x.Width - (x.Width / 40) - (x.Width / 50)));
                HeightSum += lblTitleEtnic.CountedHeight;
                topElement = lblTitleEtnic;

                if (!IsEmpty(User.QuestNationality))
                {
                    Children.Add(
                                lblAnwerEtnicNationality,
                                Constraint.RelativeToParent(parent => parent.Width / 30),
                                Constraint.RelativeToView(
                                    topElement,
                                    (parent, view) => (view.Height + view.Y) + TopMarginSmall),
                                Constraint.RelativeToParent(
                                    x => x.Width - (x.Width / 30) - (x.Width / 50)));
                    HeightSum += lblAnwerEtnicNationality.CountedHeight;
                    topElement = lblAnwerEtnicNationality;
                }
                if (!IsEmpty(User.QuestReligion))
                {
                    Children.Add(
                                lblAnwerEtnicReligy,
                                Constraint.RelativeToParent(parent => parent.Width / 30),
                                Constraint.RelativeToView(
                                    topElement,
                                    (parent, view) => (view.Height + view.Y) + TopMarginSmall),
                                Constraint.RelativeToParent(
                                    x => x.Width - (x.Width / 30) - (x.Width / 50)));
                    HeightSum += lblAnwerEtnicReligy.CountedHeight;
                    topElement = lblAnwerEtnicReligy;
                }
            }

            // The status section depends only on QuestChilds. The answer text carries the "Дети: "
            // prefix set in the constructor and UpdateControls.
            if (!IsEmpty(User.QuestChilds))
            {
                Children.Add(
                            lblTitleStatus,
                            Constraint.RelativeToParent(parent => parent.Width / 40),
                            Constraint.RelativeToView(
                                topElement, (parent, view) => (view.Height + view.Y) + TopMargin),
                            Constraint.RelativeToParent(
                                x => x.Width - (x.Width / 40) - (x.Width / 50)));
                HeightSum += lblTitleStatus.CountedHeight;
                topElement = lblTitleStatus;

                Children.Add(
                            lblAnwerStatus,
                            Constraint.RelativeToParent(parent => parent.Width / 30),
                            Constraint.RelativeToView(
                                topElement, (parent, view) => (view.Height + view.Y) + TopMarginSmall),
                            Constraint.RelativeToParent(
                                x => x.Width - (x.Width / 30) - (x.Width / 50)));
                HeightSum += lblAnwerStatus.CountedHeight;
                topElement = lblAnwerStatus;
            }

            // The education answer sits under a title reading "Сфера деятельности: ", and the
            // answer text itself starts with "Образование: ".
            if (!IsEmpty(User.QuestEducation))
            {
                Children.Add(
                            lblTitleProf,
                            Constraint.RelativeToParent(parent => parent.Width / 40),
                            Constraint.RelativeToView(
                                topElement, (parent, view) => (view.Height + view.Y) + TopMargin),
                            Constraint.RelativeToParent(
                                x => x.Width - (x.Width / 40) - (x.Width / 50)));
                HeightSum += lblTitleProf.CountedHeight;
                topElement = lblTitleProf;

                Children.Add(
                            lblAnwerProf,
                            Constraint.RelativeToParent(parent => parent.Width / 30),
                            Constraint.RelativeToView(
                                topElement, (parent, view) => (view.Height + view.Y) + TopMarginSmall),
                            Constraint.RelativeToParent(
                                x => x.Width - (x.Width / 30) - (x.Width / 50)));
                HeightSum += lblAnwerProf.CountedHeight;
                topElement = lblAnwerProf;
            }

            // Habits follow the same any-filled-then-each rule. Priority, smoke and alcohol
            // answers are shown without a prefix.
            if (!IsEmpty(User.QuestLifePriority) || !IsEmpty(User.QuestSmoke) || !IsEmpty(User.QuestAlcohol))
            {
                Children.Add(
                            lblTitleHabbits,
                            Constraint.RelativeToParent(parent => parent.Width / 40),
                            Constraint.RelativeToView(
                                topElement, (parent, view) => (view.Height + view.Y) + TopMargin),
                            Constraint.RelativeToParent(
                                x => x.Width - (x.Width / 40) - (x.Width / 50)));
                topElement = lblTitleHabbits;
                HeightSum += lblTitleHabbits.CountedHeight;

                if (!IsEmpty(User.QuestLifePriority))
                {
                    Children.Add(
                                lblAnwerHabbitsPriority,
                                Constraint.RelativeToParent(parent => parent.Width / 30),
                                Constraint.RelativeToView(
                                    topElement, (parent, view) => (view.Height + view.Y) + TopMarginSmall),
                                Constraint.RelativeToParent(
                                    x => x.Width - (x.Width / 30) - (x.Width / 50)));
                    HeightSum += lblAnwerHabbitsPriority.CountedHeight;
                    topElement = lblAnwerHabbitsPriority;
                }

                if (!IsEmpty(User.QuestSmoke))
                {
                    Children.Add(
                                lblAnwerHabbitsSmoke,
                                Constraint.RelativeToParent(parent => parent.Width / 30),
                                Constraint.RelativeToView(
                                    topElement, (parent, view) => (view.Height + view.Y) + TopMarginSmall),
                                Constraint.RelativeToParent(
                                    x => x.Width - (x.Width / 30) - (x.Width / 50)));
                    HeightSum += lblAnwerHabbitsSmoke.CountedHeight;
                    topElement = lblAnwerHabbitsSmoke;
                }
                if (!IsEmpty(User.QuestAlcohol))
                {
                    Children.Add(
                                lblAnwerHabbitsAlcohol,
                                Constraint.RelativeToParent(parent => parent.Width / 30),
                                Constraint.RelativeToView(
                                    topElement, (parent, view) => (view.Height + view.Y) + TopMarginSmall),
                                Constraint.RelativeToParent(
                                    x => x.Width - (x.Width / 30) - (x.Width / 50)));
                    HeightSum += lblAnwerHabbitsAlcohol.CountedHeight;
                    topElement = lblAnwerHabbitsAlcohol;
                }
            }

            // Commits the batch started above, so the cleared and re-added children are laid out
            // together.
            this.BatchCommit();
        }

        /// <summary>
        /// Removes children from the end until none remain. Unlike the existing guard in
        /// InitControls, it works whatever the starting count.
        /// </summary>
        private void Clear()
        {
            while (Children.Count > 0)
                Children.RemoveAt(Children.Count - 1);
        }

        /// <summary>
        /// An answer counts as empty when it is null, "", "0" or "-". So a stored "0" height or a
        /// "-" religion hides that row, and can hide the whole section when every answer in it is
        /// empty.
        /// </summary>
        private bool IsEmpty(string p)
        {
            return string.IsNullOrEmpty(p) || p == "0" || p == "-";
        }

        /// <summary>
        /// Copies the current User's answers into the existing labels, using the same prefixes as
        /// the constructor. Only Text changes; which labels are visible is decided afterwards by
        /// InitControls.
        /// </summary>
        private void UpdateControls()
        {
            // The answer labels are all assigned in the constructor before User is first set, so
            // lblAnwerPlace already holds a label when the setter reaches this method.
            if (lblAnwerPlace == null)
                InitControls();
            if (lblAnwerPlace==null)
                return;
            // No IsEmpty filtering happens here. Every label gets its new text, and InitControls
            // then decides which of them to attach.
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
