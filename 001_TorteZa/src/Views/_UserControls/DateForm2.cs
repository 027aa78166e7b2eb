/*
 * Builds a one-column questionnaire form on a Grid for a UserV1. It holds two bound editors for
 * height and weight, then a title row and a tappable answer row for each of 22 choice questions,
 * and a save image with a caption laid over it. Setting User, done last in the constructor,
 * triggers InitControls, which adds all children once and gives every row an Auto height. Tapping
 * an answer hands that question's choices and bound property name to the navigation layer. Saving
 * sends 24 user fields to UserDAL, and the callback uses shared counters on DateForm so that each
 * save shows one message.
 */
using System;
using System.Collections.Generic;
using TorteZa.DAL;
using TorteZa.Global;
using TorteZa.Models;
using TorteZa.ViewModels;
using TorteZa.ViewModels.CommonPages;
using TorteZa.Views._Shared;
using Xamarin.Forms;

namespace TorteZa.Views._UserControls
{
	public class DateForm2 : Grid
	{
		public int HeightSum;
		/// <summary>
		/// Estimates the form's height by walking children by index and using that same index into
		/// RowDefinitions, so there must be at least as many row definitions as children. After
		/// InitControls there are 50 of each.
		/// </summary>
		public double GetHeight()
		{
			double res = 0;
			double minHeight = double.MaxValue;
			int labelsCount = 0;
			double currentH = 0;
			int elementsCount = 0;
			double minButtonHeight = double.MaxValue;
			for (int i = 0; i < Children.Count; i++)
			{
				var cntrl = Children[i];
				// Every row InitControls creates is Auto, so in the built form this test passes
				// for every child.
				if (RowDefinitions[i].Height.GridUnitType == GridUnitType.Auto)
				{
					labelsCount += 1;
					var label = cntrl as MyLabel;
					if (label != null)
					{
						// Labels and editors add CountedHeight divided by AppHelper.Density, while
						// the buttons below add their laid-out Height unchanged.
						currentH = label.CountedHeight / AppHelper.Density;
						res += currentH;
						if (minHeight > currentH)
						{
							minHeight = currentH;
						}
					}
					else
					{
						var labelBold = cntrl as MyLabelBold;
						if (labelBold != null)
						{
							currentH = labelBold.CountedHeight / AppHelper.Density;
							res += currentH;
							if (minHeight > currentH)
							{
								minHeight = currentH;
							}
						}

						else
						{
							var editor = cntrl as MyEditor;
							if (editor != null)
							{
								currentH = editor.CountedHeight / AppHelper.Density;
								res += currentH;
								if (minHeight > currentH)
								{
									minHeight = currentH;
								}
							}
							else
							{
								var button = cntrl as ContentButton;
								if (button != null)
								{
									currentH = button.Height;
									res += currentH;
									if (minHeight > currentH)
									{
										minHeight = currentH;
									}
								}
								else
								{
									var buttonContentView = cntrl as ContentView;

									// Only a ContentView that matched none of the earlier casts
									// reaches here; in the built form that is the wrapper around
									// lblSave. Its height also feeds minButtonHeight.
									if (buttonContentView != null)
									{
										currentH = buttonContentView.Height;
										res += currentH;
										if (minHeight > currentH)
										{
											minHeight = currentH;
										}

										if (minButtonHeight > currentH)
										{
											minButtonHeight = currentH;
										}
									}
									else
									{
										// A child of any other type adds nothing in the loop;
										// instead the final sum charges it the smallest height
										// seen.
										elementsCount += 1;
									}
									
								}

							}

						}
					}
				}
			}

			// With the built form, 50 children times a TopMarginSmall of 10 adds 500. The
			// caption's height is counted once in the loop and twice more through minButtonHeight,
			// so a 40-unit caption contributes 120 in all.
			return res + minHeight * elementsCount + Children.Count * TopMarginSmall + 2 * minButtonHeight;
		}

		public Image imgSave = new Image()
		{
			Source = ImageSource.FromResource("TorteZa.Images.icons.button.png")
		};

		/// <summary>
		/// Order matters here: parentPage must be set before the editors subscribe to its keyboard
		/// handler. Every control InitControls places must also exist before User is assigned at
		/// the end, because that assignment builds the grid.
		/// </summary>
		public DateForm2(UserV1 user, int rowHeight, BaseScreenPage parent)
		{
			imgSave.WidthRequest = AppHelper.ScreenSize.Width / 4;
			imgSave.HeightRequest = AppHelper.ScreenSize.Width / 10;
			RowHeight = rowHeight;

			BackgroundColor = Color.White;

			TopMargin = 20;
			TopMarginSmall = 10;

			parentPage = parent;

			_user = user;

			lblSave = new MyLabel()
			{
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
				TextColor = Color.White,
				Text = "Сохранить",
				FontSize = 14 * AppHelper.FontX,
				IsNeedToMeasure = true
			};


			lblTitleAppearance = new MyLabelBold
			{
				Text = "Внешность: ",
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof (Label)),
				VerticalOptions = LayoutOptions.Center,
				VerticalTextAlignment = TextAlignment.Center,
				IsNeedToMeasure = true
			};

			lblTitleHeight = new MyLabelBold
			{
				Text = "Рост: ",
				FontSize = 14 * AppHelper.FontX,
				VerticalOptions = LayoutOptions.Center,
				VerticalTextAlignment = TextAlignment.Center,
				IsNeedToMeasure = true
			};

			txtAppearanceHeight = new MyEditor
			{
				Text = user.QuestHeight,
				Placeholder = user.QuestHeight,
				TextColor = Color.Black,
				VerticalOptions = LayoutOptions.Center,
				FontSize = 14 * AppHelper.FontX,
				PlaceholderColor = Color.Black,
				IsNeedToMeasure = true
			};


			// Editor text binds two-way by default, so typed text lands in user.QuestHeight, which
			// Save reads. The initial Text and Placeholder are just the value at construction.
			txtAppearanceHeight.SetBinding(Editor.TextProperty, "QuestHeight");
			txtAppearanceHeight.BindingContext = user;

			// Forwards the keyboard-height event to the parent page; a null parent makes this line
			// throw.
			txtAppearanceHeight.OnKeyboardHeightCounted += parentPage.OnKeyboardVisibilityChanged2;


			lblTitleWeight = new MyLabelBold
			{
				Text = "Вес: ",
				FontSize = 14 * AppHelper.FontX,
				VerticalOptions = LayoutOptions.Center,
				VerticalTextAlignment = TextAlignment.Center,
				IsNeedToMeasure = true
			};

			txtAppearanceWeight = new MyEditor
			{
				Text = user.QuestWeight,
				Placeholder = user.QuestWeight,
				TextColor = Color.Black,
				VerticalOptions = LayoutOptions.Center,
				FontSize = 14 * AppHelper.FontX,
				PlaceholderColor = Color.Black,
				IsNeedToMeasure = true
			};


			txtAppearanceWeight.SetBinding(Editor.TextProperty, "QuestWeight");
			txtAppearanceWeight.BindingContext = user;
			txtAppearanceWeight.OnKeyboardHeightCounted += parentPage.OnKeyboardVisibilityChanged2;

			lblTitleAbout = new MyLabelBold
			{
				Text = "Обо мне: ",
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof (Label)),

				VerticalOptions = LayoutOptions.Center,
				VerticalTextAlignment = TextAlignment.Center,
				IsNeedToMeasure = true
			};

			User = user;
		}


		private UserV1 _user;
		/// <summary>
		/// A null value is stored but builds nothing. A non-null value reaches InitControls through
		/// UpdateControls and again directly. Because of the Children.Count check, a later
		/// assignment only resets the height fields and does not rebind the existing controls to
		/// the new user.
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

		/// <summary>
		/// Reads every answer from User rather than from the controls, since the editors and answer
		/// labels are bound to these properties. The 24 arguments are height, weight and the 22
		/// question properties in CreateControls order. User must be non-null; the result arrives
		/// in SaveCallback.
		/// </summary>
		public void Save()
		{
			UserDAL.SaveDateForm2(SaveCallback,
				User.QuestHeight,
				User.QuestWeight,
				User.QuestNationality,
				User.QuestAppearanceBody,
				User.QuestAppearanceHairColor,
				User.QuestAppearanceEyeColor,
				User.QuestReligion,
				User.QuestReligionRelation,
				User.QuestEducation,
				User.QuestLanguages,
				User.QuestTatarLanguageSkill,
				User.QuestBusiness,
				User.QuestFinancialStatus,
				User.QuestProfStatus,
				User.QuestMarried,
				User.QuestChilds,
				User.QuestHouseType,
				User.QuestTransport,
				User.QuestCottage,
				User.QuestSexExperience,
				User.QuestSmoke,
				User.QuestAlcohol,
				User.QuestTraveling,
				User.QuestImigration);

		}

		/// <summary>
		/// By the time InitControls creates the rows, its nested call through UpdateControls has
		/// already replaced this 80 with 2 * RowHeight, so the row definitions carry that value.
		/// </summary>
		public int BaseHeight = 80;


		int BaseHeightSmall = 40;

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
		private readonly MyLabelBold lblTitleAbout;
		private readonly MyLabelBold lblTitleEtnic;
		private readonly MyLabelBold lblTitleHabbits;
		private readonly MyLabelBold lblTitleAppearance;
		private readonly MyLabelBold lblTitlePlace;
		private readonly MyLabelBold lblTitlePersonal;
		private readonly MyLabelBold lblTitleStatus;
		private readonly int RowHeight;
		private readonly int TopMargin;
		private readonly int TopMarginSmall;
		private readonly MyEditor txtAppearanceHeight;
		private readonly MyEditor txtAppearanceWeight;
		private readonly MyEditor txtAppearanceBody;
		private readonly MyEditor txtAppearanceHairColor;
		private readonly MyEditor txtAppearanceEyeColor;
		private readonly MyEditor txtAppearanceHairAtTheFaceAndBody;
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
		private MyLabelBold lblTitleHeight;
		private MyLabelBold lblTitleWeight;
		private MyLabelBold lblTitleBody;
		private MyLabelBold lblTitleHairColor;
		private MyLabelBold lblTitleEyeColor;
		private ContentButton btnSave;
		private readonly MyLabel lblSave;
		private MyLabelBold lblTitleAboutMeNationality;
		private ContentButton cbtnAnswerAboutMeNationality;
		private ContentButton cbtnAppearanceBody;
		private ContentButton cbtnHairColor;
		private ContentButton cbtnEyeColor;
		private ContentButton cbtnReligion;
		private ContentButton cbtnReligionRelation;
		private ContentButton cbtnEducation;
		private ContentButton cbtnLanguages;
		private ContentButton cbtnTatarLanguageSkill;
		private ContentButton cbtnBusiness;
		private ContentButton cbtnFinancialStatus;
		private ContentButton cbtnProfStatus;
		private ContentButton cbtnWedding;
		private ContentButton cbtnHasChilds;
		private ContentButton cbtnHouseType;
		private ContentButton cbtnTransport;
		private ContentButton cbtnCottage;
		private ContentButton cbtnSexExperience;
		private ContentButton cbtnSmoke;
		private ContentButton cbtnAlchohol;
		private ContentButton cbtnTraveling;
		private ContentButton cbtnImigration;
		private ContentButton cbtnMeetingFor;
		public BaseScreenPage parentPage;

		/// <summary>
		/// Maps each question title to its bold heading. CreateContentButtonRadio fills it, and
		/// InitControls reads it through each button's ClassId.
		/// </summary>
		private Dictionary<string, MyLabelBold> radioTitlesDictionary =
			new Dictionary<string, MyLabelBold>();

		public void InitControls()
		{
			// This guard keeps children from being added twice, because UpdateControls and the
			// User setter both call this method, including from inside this block.
			if (Children.Count == 0)
			{

				btnSave = new ContentButton()
				{
					Content = imgSave,
					Padding = new Thickness(0, 10, 0, 0)
				};
				btnSave.BtnImpl.Clicked += BtnSave_Clicked;

				// Creating the buttons also fills radioTitlesDictionary, so this must run before
				// the loop below looks up titles.
				List<ContentButton> buttons = CreateControls();
				int nextIndex = 0;
				tMeetIndex = nextIndex;


				// Rows 0 to 3 hold the height and weight pairs. Question k, counted from 0, then
				// takes row 4 + 2k for its title and row 5 + 2k for its answer.
				Children.Add(lblTitleHeight, 0, nextIndex++);
				Children.Add(txtAppearanceHeight, 0, nextIndex++);

				Children.Add(lblTitleWeight, 0, nextIndex++);
				Children.Add(txtAppearanceWeight, 0, nextIndex++);

				foreach (var button in buttons)
				{
					Children.Add(radioTitlesDictionary[button.ClassId], 0, nextIndex++);
					Children.Add(button, 0, nextIndex++);
				}




				// The save image and its caption wrapper share row 48; the wrapper is added second
				// so it draws over the image, and nextIndex advances only after it.
				Children.Add(btnSave, 0, nextIndex);
				Children.Add(new ContentView()
				{
					Content = lblSave,
					Padding = new Thickness(0, 10, 0, 0)
				}, 0, nextIndex++);
				// Runs before the row definitions are built; its nested InitControls call sets
				// BaseHeight, which the loop below then uses.
				UpdateControls();
				RowDefinitions = new RowDefinitionCollection();
				// The <= creates 50 definitions for 49 occupied rows, matching the 50 children
				// that GetHeight indexes.
				for (int i = 0; i <= nextIndex; i++)
				{
					RowDefinitions.Add(new RowDefinition() { Height = new GridLength(BaseHeight, GridUnitType.Auto) });
				}


				ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(AppHelper.ScreenSizePixels.Width, GridUnitType.Auto) });


			}

			HeightSum = 100;

			BaseHeight = 2 * RowHeight;
			BaseHeightSmall = RowHeight;



		}

		/// <summary>
		/// List order is the on-screen order of the questions. Nationality choices depend on
		/// _user.Gender, with true picking NationalityMan, so _user must be set first.
		/// </summary>
		private List<ContentButton> CreateControls()
		{
			return new List<ContentButton>()
			{
				(cbtnAnswerAboutMeNationality =

					CreateContentButtonRadio(_user.Gender
						? DatingFormConstants.NationalityMan
						: DatingFormConstants.NationalityWoman,
						"QuestNationality", "Национальность")),
				(cbtnAppearanceBody =
					CreateContentButtonRadio(DatingFormConstants.AppearanceBody, "QuestAppearanceBody", "Телосложение")),
				(cbtnHairColor =
					CreateContentButtonRadio(DatingFormConstants.HairColor, "QuestAppearanceHairColor", "Цвет волос")),
				(cbtnEyeColor =
					CreateContentButtonRadio(DatingFormConstants.EyeColor, "QuestAppearanceEyeColor", "Цвет глаз")),
					(cbtnReligion =
					CreateContentButtonRadio(DatingFormConstants.Religion, "QuestReligion", "Религия")),
				(cbtnReligionRelation =
					CreateContentButtonRadio(DatingFormConstants.ReligionRelation, "QuestReligionRelation", "Отношение к религии")),
				(cbtnEducation =
					CreateContentButtonRadio(DatingFormConstants.Education, "QuestEducation", "Образование")),
				(cbtnLanguages = CreateContentButtonRadio(DatingFormConstants.Languages, "QuestLanguages", "Языки")),
				(cbtnTatarLanguageSkill =
					CreateContentButtonRadio(DatingFormConstants.TatarLanguageSkill, "QuestTatarLanguageSkill", "Знание татарского языка")),
				(cbtnBusiness = CreateContentButtonRadio(DatingFormConstants.Business, "QuestBusiness", "Профессия")),
				(cbtnFinancialStatus = CreateContentButtonRadio(DatingFormConstants.FinancialStatus, "QuestFinancialStatus","Материальное положение")),
				(cbtnProfStatus = CreateContentButtonRadio(DatingFormConstants.ProfStatus, "QuestProfStatus",
					"Профессиональный статус")),
				(cbtnWedding =
					CreateContentButtonRadio(DatingFormConstants.Married, "QuestMarried", "Состоите ли вы в официальном браке?")),
				(cbtnHasChilds = CreateContentButtonRadio(DatingFormConstants.Childs, "QuestChilds", "Дети")),
				(cbtnHouseType = CreateContentButtonRadio(DatingFormConstants.HouseType, "QuestHouseType", "Проживание")),
				(cbtnTransport = CreateContentButtonRadio(DatingFormConstants.Transport, "QuestTransport", "Транспорт")),
				(cbtnCottage = CreateContentButtonRadio(DatingFormConstants.Cottage, "QuestCottage", "Дача")),
				(cbtnSexExperience = CreateContentButtonRadio(DatingFormConstants.SexExperience, "QuestSexExperience", "Сексуальный опыт")),
				(cbtnSmoke = CreateContentButtonRadio(DatingFormConstants.Smoke, "QuestSmoke", "Курение")),
				(cbtnAlchohol = CreateContentButtonRadio(DatingFormConstants.Alchohol, "QuestAlcohol", "Алкоголь")),
				(cbtnTraveling = CreateContentButtonRadio(DatingFormConstants.Traveling, "QuestTraveling", "Путешествия")),
				(cbtnImigration = CreateContentButtonRadio(DatingFormConstants.Imigration, "QuestImigration", "Переезд"))
			};
		}

		/// <summary>
		/// Builds an answer label bound to bindableName on _user, wraps it in a tappable
		/// ContentButton, and registers a heading for the title. The title doubles as ClassId and
		/// dictionary key; a repeated title keeps its first heading label.
		/// </summary>
		private ContentButton CreateContentButtonRadio(List<string> choices, string bindableName, string title)
		{
			var lblAnswer = new MyLabel()
			{
				TextColor = Color.Black
				,
				FontSize = 14 * AppHelper.FontX,
				BackgroundColor = Color.FromRgb(230, 250, 230),
				WidthRequest = Width * 0.9,
				MinimumWidthRequest = Width * 0.9
			};

			lblAnswer.BindingContext = _user;


			lblAnswer.SetBinding(Label.TextProperty, bindableName);

			var cbtnAnswer = new ContentButton
			{
				Content = lblAnswer,
				Padding = new Thickness(7, 2, 2, 2),
				BackgroundColor = Color.FromRgb(230, 250, 230),
			};
			// The closure captures this question's choices, property name and title, so each tap
			// opens its own choice list.
			cbtnAnswer.Clicked += (sender, args) =>
			{
				SelectRadio(choices, bindableName, title);
			};
			cbtnAnswer.ClassId = title;
			if (!radioTitlesDictionary.ContainsKey(title))
			{
				radioTitlesDictionary.Add(title, new MyLabelBold()
				{
					Text = title,
					FontSize = 14 * AppHelper.FontX,
					VerticalOptions = LayoutOptions.Center,
					VerticalTextAlignment = TextAlignment.Center,
					IsNeedToMeasure = true
				});
			}

			return cbtnAnswer;
		}

		/// <summary>
		/// Taps are dropped while a menu animation runs. Otherwise the navigation layer receives
		/// the user and property name; the answer label is bound to that property, so it shows
		/// whatever value ends up there.
		/// </summary>
		private void SelectRadio(List<string> choises, string bindablePropertyName, string title)
		{
			if (MenuViewModel2.IsAnimationInProgress)
			{
				return;
			}
			BaseViewModel.Navigation.MySelectRadio(_user, choises, bindablePropertyName, title);
		}

		private bool IsEmpty(string p)
		{
			// For example, "-" and "0" count as no answer, while "0.5" does not.
			return string.IsNullOrEmpty(p) || p == "0" || p == "-";
		}

		/// <summary>
		/// lblAnwerPlace is readonly and the constructor does not assign it, so it stays null and
		/// each call goes on to InitControls.
		/// </summary>
		private void UpdateControls()
		{
			if (lblAnwerPlace == null)
				InitControls();
		}

		private void BtnSave_Clicked(object sender, EventArgs e)
		{
			// Bumping the shared counter before Save marks a new save request that SaveCallback
			// compares against.
			DateForm.LastSaveID++;
			Save();
		}


		private void SaveCallback(string result)
		{
			// Shows at most one message per click. With both counters at 2, a click raises
			// LastSaveID to 3, and the first callback differs, so it records 3 and reports. A
			// repeated callback then matches and returns. After two quick clicks only the first of
			// the two callbacks reports.
			if (DateForm.LastSaveID == DateForm.LastResultSaveId)
			{
				return;
			}
			DateForm.LastResultSaveId = DateForm.LastSaveID;
			// The server answers with a JSON string, so success arrives as the text "ok" including
			// its quotes. Any other reply, a refusal or a failed request, is reported as not saved.
			if (result == "\"ok\"")
			{
				BaseViewModel.Navigation.MessageBox("Сохранение", "данные отправлены");
				// On success, refreshes the current user through the menu view model.
				MenuViewModel2.getMenu().UpdateCurrentUser();
			}
			else
			{
				BaseViewModel.Navigation.MessageBox("Сохранение", "данные не сохранены");
			}
		}
	}
}
