/*
 * Builds a support-request form page: a name entry, a topic label with a button that opens a
 * topic-choice popup, a message editor and a send button, all bound by property name to a
 * ComplainScreenViewModel used as BindingContext. Each control is created lazily by its property
 * getter, and InitControls places them in RelativeLayouts, so the first access fixes sizes from
 * the page's Width and Height at that moment. The topic-choice getter also builds the PopUp
 * overlay, which processPopup shows or hides inside the PopupLayout that wraps the whole page.
 * Picking a topic writes ComplainTopic and may prefill or clear ComplainText before closing the
 * popup.
 */
using System;
using TorteZa.ViewModels.CommonPages;
using Xamarin.Forms;
using Plugin.Media.Abstractions;
using Plugin.Media;
using TorteZa.Helpers;
using TorteZa.ViewModels;
using TorteZa.Models;
using XLabs.Forms.Controls;
using XLabs;
using TorteZa.Views._Shared;

namespace TorteZa.Views.CommonPages
{
	public class ComplainScreenPage2 : BaseScreenPage
	{
		/// <summary>
		/// Topic strings are written straight into the view model's ComplainTopic, and
		/// ComplainTextForm is a format string whose {0} is filled with the person's Id to prefill
		/// a complaint message.
		/// </summary>
		public class SupportMessageTypes
		{
			public const string ComplainTextForm = "Я считаю, что пользователь нарушает правила портала(укажите, что именно), привожу ссылку на страницу: http://www.dating-portal.example/{0}";
			public const string Zhaloba = "Жалоба на пользователя";
			public const string ProblemiUI = "Проблемы с использованием приложения";
			public const string ProblemiTech = "Технические проблемы с приложением";
			public const string Predlozhenia = "Предложения и пожелания";
		}

		/// <summary>
		/// Becomes the page's Content in InitControls, with MainGrid inside it, so the topic popup
		/// can be drawn over the whole form.
		/// </summary>
		readonly PopupLayout _PopUpLayout = new PopupLayout ();
		/// <summary>
		/// Stays null until CbtnSubjectChoiceControl is first read; InitControls reads it, so the
		/// overlay exists before processPopup can be called.
		/// </summary>
		View PopUp;
		MyLabel _labelComplainMessage;

		public ComplainScreenPage2 ()
		{
			PageTitle = "Служба поддержки";
		}

		/// <summary>
		/// Lazily created; the first read also builds PopUp, its four topic buttons and their
		/// handlers, so this getter must run before any popup toggling.
		/// </summary>
		ContentButton _cbtnSubjectChoice;
		public ContentButton CbtnSubjectChoiceControl {
			get {
				if (_cbtnSubjectChoice == null) {
					// One-cell grid stacks the button image and the caption label in the same
					// cell, so the text is drawn over the image.
					var content = new Grid () {
						VerticalOptions = LayoutOptions.FillAndExpand,
						HorizontalOptions = LayoutOptions.FillAndExpand,
						ColumnDefinitions = { 
							new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) }
						},
						RowDefinitions = { 
							new RowDefinition { Height = new GridLength (1, GridUnitType.Star) }
						},
						Children = {
							new Image {
								Source = ImageSource.FromResource (AppSettings.ImagesFolder + "button.png"),
								Aspect = Aspect.AspectFill
							},
							new MyLabel {
								FontAssetName = "8422.otf",
								Text = "Выбрать тему",
								HorizontalTextAlignment = TextAlignment.Center,
								VerticalTextAlignment = TextAlignment.Center,
								TextColor = Color.FromRgb (251, 251, 252)
							},
						}
					};
					_cbtnSubjectChoice = new ContentButton { Content = new ContentView { Content = content } };

					// The cast applies to Math.Min before the division, so this is integer
					// division: for Width 360 and Height 640, Min is 360 and 360 / 8 gives 45.
					int menuButtonHeight = (int)Math.Min (Width, Height) / 8;
					var _TopicChoiceHeader = new ContentView {
						Content = new MyLabel {
							FontAssetName = "8423.otf",
							HorizontalTextAlignment = TextAlignment.Start,
							VerticalTextAlignment = TextAlignment.Center,
							Text = "    Выберите тему",
							BackgroundColor = Constant.GreenColor,
							TextColor = Color.White
						}
					};
					var _TopicChoice1Tab = new Button () { Text = "    Предложения и пожелания", BackgroundColor = Color.White, TextColor = Color.Black, FontSize = 14 * AppHelper.FontX };
					// Every topic handler except the complaint one removes ComplainText only when
					// it still contains the prefilled complaint template for this person, so text
					// the user typed is kept.
					_TopicChoice1Tab.Clicked += (sender, args) => {
						var vm = (ComplainScreenViewModel)BindingContext;
						vm.ComplainTopic = SupportMessageTypes.Predlozhenia;
						if (vm.ComplainText.Contains (string.Format (SupportMessageTypes.ComplainTextForm, vm.person.Id))) {
							vm.ComplainText = "";
						}
						// These buttons sit inside PopUp, so the popup is active when they are
						// clicked and the toggle closes it.
						processPopup ();
					};
					var _TopicChoice2Tab = new Button () { Text = "    Проблемы с использованием приложения", BackgroundColor = Color.White, TextColor = Color.Black, FontSize = 14 * AppHelper.FontX };
					_TopicChoice2Tab.Clicked += (sender, args) => {
						var vm = (ComplainScreenViewModel)BindingContext;
						vm.ComplainTopic = SupportMessageTypes.ProblemiUI;
						if (vm.ComplainText.Contains (string.Format (SupportMessageTypes.ComplainTextForm, vm.person.Id))) {
							vm.ComplainText = "";
						}
						processPopup ();
					};
					var _TopicChoice3Tab = new Button () { Text = "    Жалоба на пользователя", BackgroundColor = Color.White, TextColor = Color.Black, FontSize = 14 * AppHelper.FontX };
					// Prefills the complaint template only when the message is empty and the
					// person has a positive Id; otherwise the text is left as is, or set to empty
					// when there is no such Id.
					_TopicChoice3Tab.Clicked += (sender, args) => {
						var vm = (ComplainScreenViewModel)BindingContext;
						vm.ComplainTopic = SupportMessageTypes.Zhaloba;
						if (String.IsNullOrEmpty (vm.ComplainText)) {
							vm.ComplainText = vm.person.Id > 0 ?
								string.Format (SupportMessageTypes.ComplainTextForm, vm.person.Id) : "";
						}
						processPopup ();
					};
					var _TopicChoice4Tab = new Button () { Text = "    Технические проблемы с приложением", BackgroundColor = Color.White,
						TextColor = Color.Black, FontSize = 14 * AppHelper.FontX };
					_TopicChoice4Tab.Clicked += (sender, args) => {
						var vm = (ComplainScreenViewModel)BindingContext;
						vm.ComplainTopic = SupportMessageTypes.ProblemiTech;
						if (vm.ComplainText.Contains (string.Format (SupportMessageTypes.ComplainTextForm, vm.person.Id))) {
							vm.ComplainText = "";
						}
						processPopup ();
					};
					// Transparent frame under the topic buttons that catches taps outside them; it
					// is listed first in Children, so the header and buttons are drawn above it.
					var _popupArea = new Frame { BackgroundColor = Color.Transparent };

					// Half-transparent black backdrop; its size comes from Width and Height as
					// they are when this getter first runs.
					PopUp = new AbsoluteLayout {
						BackgroundColor = new Color (0, 0, 0, 0.5),//fade
							WidthRequest = Width,
						HeightRequest = Height - menuButtonHeight,
						Padding = new Thickness (0, 0, 0, 0),
						HorizontalOptions = LayoutOptions.FillAndExpand,
						VerticalOptions = LayoutOptions.Fill,
						Children = {
							_popupArea, _TopicChoiceHeader,
							_TopicChoice1Tab, _TopicChoice2Tab, _TopicChoice3Tab, _TopicChoice4Tab,
						}
					};
					// Each row is 1.3 button heights tall and the header starts two button heights
					// down; with menuButtonHeight 45, rows are 58.5 high, the header is at y 90
					// and the four buttons at 148.5, 207, 265.5 and 324, all 15 in from each side.
					double topicTabHeight = 1.3;
					int bottomOffset = 2 * menuButtonHeight;
					double topicTabHeightScaled = topicTabHeight * menuButtonHeight;
					AbsoluteLayout.SetLayoutBounds (_TopicChoiceHeader, new Rectangle (
						15, 
						bottomOffset, 
						Width - 2 * 15, 
						topicTabHeightScaled));
					AbsoluteLayout.SetLayoutBounds (_TopicChoice1Tab, new Rectangle (
						15, 
						bottomOffset + topicTabHeightScaled, 
						Width - 2 * 15, 
						topicTabHeightScaled));
					AbsoluteLayout.SetLayoutBounds (_TopicChoice2Tab, new Rectangle (
						15, 
						bottomOffset + 2 * topicTabHeightScaled, 
						Width - 2 * 15, 
						topicTabHeightScaled));
					AbsoluteLayout.SetLayoutBounds (_TopicChoice3Tab, new Rectangle (
						15, 
						bottomOffset + 3 * topicTabHeightScaled, 
						Width - 2 * 15, 
						topicTabHeightScaled));
					AbsoluteLayout.SetLayoutBounds (_TopicChoice4Tab, new Rectangle (
						15, 
						bottomOffset + 4 * topicTabHeightScaled, 
						Width - 2 * 15, 
						topicTabHeightScaled));
					// Covers everything below the first menuButtonHeight, so a tap anywhere
					// outside the buttons reaches the dismiss handler.
					AbsoluteLayout.SetLayoutBounds (_popupArea, new Rectangle (0, menuButtonHeight, Width, Height - menuButtonHeight));
					_popupArea.GestureRecognizers.Add (new TapGestureRecognizer (view1 => {
						if (_PopUpLayout.IsPopupActive) {
							// Dismisses only while a popup is showing, so a stray tap when none is
							// open does nothing.
							this._PopUpLayout.DismissPopup ();
						}
					}));
					// The same toggle opens the popup from the form and, if it is already open,
					// closes it.
					_cbtnSubjectChoice.BtnImpl.Clicked += (sender, e) => processPopup ();
				}
				return _cbtnSubjectChoice;
			}
		}

		ContentButton _cbtnSendComplain;
		public ContentButton CbtnSendComplainControl {
			get {
				if (_cbtnSendComplain == null) {
					var content = new Grid () {
						VerticalOptions = LayoutOptions.FillAndExpand,
						HorizontalOptions = LayoutOptions.FillAndExpand,
						ColumnDefinitions = { 
							new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) }
						},
						RowDefinitions = { 
							new RowDefinition { Height = new GridLength (1, GridUnitType.Star) }
						},
						Children = {
							new Image {
								Source = ImageSource.FromResource (AppSettings.ImagesFolder + "button.png"),
								Aspect = Aspect.AspectFill
							},
							new MyLabel {
								FontAssetName = "8422.otf",
								Text = "Отправить",
								HorizontalTextAlignment = TextAlignment.Center,
								VerticalTextAlignment = TextAlignment.Center,
								TextColor = Color.FromRgb (251, 251, 252)
							},
						}
					};
					_cbtnSendComplain = new ContentButton { Content = new ContentView { Content = content } };

					// The command is resolved by name on the BindingContext, so sending is handled
					// entirely in the view model.
					_cbtnSendComplain.BtnImpl.SetBinding (Button.CommandProperty, "ComplainSendCommand");
				}
				return _cbtnSendComplain;
			}
		}

		MyEntry _entryYourName;
		public MyEntry EntryYourNameControl {
			get { 
				if (_entryYourName == null) {
					_entryYourName = new MyEntry {
						FontSize = 14,
						FontAssetName = "8422.otf",
						Placeholder = "",
						BackgroundColor = Color.White,
						TextColor = Color.FromRgb (131, 132, 134)
					};
					// Entry text binds two-way by default in Xamarin.Forms, so typing updates
					// ComplainName directly.
					_entryYourName.SetBinding (Entry.TextProperty, "ComplainName");
				}
				return _entryYourName;
			}
		}

		MyEditor _entryComplain;
		public MyEditor EntryComplainControl {
			get { 
				if (_entryComplain == null) {
					_entryComplain = new MyEditor {
						FontSize = 14,
						FontAssetName = "8422.otf",
						Placeholder = "Введите текст",
						BackgroundColor = Color.White,
						TextColor = Color.FromRgb (131, 132, 134)
					};
					// Two-way with ComplainText, which lets the topic handlers prefill or clear
					// the editor by setting the view model property.
					_entryComplain.SetBinding (Editor.TextProperty, "ComplainText");

					// Keyboard height changes from the editor are forwarded to the base page's
					// handler, which can use bottomMarginBase set in InitControls.
					_entryComplain.OnKeyboardHeightCounted += OnKeyboardVisibilityChanged;
				}
				return _entryComplain;
			}
		}

		View _entryComplainSubject;
		public View EntryComplainSubjectControl {
			get { 
				if (_entryComplainSubject == null) {
					_entryComplainSubject = new MyLabel {
						FontSize = 14,
						FontAssetName = "8422.otf",
						BackgroundColor = Color.White,
						TextColor = Color.FromRgb (131, 132, 134),
						HorizontalTextAlignment = TextAlignment.Center,
						VerticalTextAlignment = TextAlignment.Center
					};
				
					// Read-only display of the chosen topic; it changes only when a topic button
					// sets ComplainTopic.
					_entryComplainSubject.SetBinding (Label.TextProperty, "ComplainTopic");
				}
				return _entryComplainSubject;
			}
		}

		MyLabel _labelYourName;

		public MyLabel LabelYourNameControl {
			get { 
				if (_labelYourName == null) {
					_labelYourName = new MyLabel {
						HorizontalTextAlignment = TextAlignment.Start,
						VerticalTextAlignment = TextAlignment.Center,
						FontAssetName = "8422.otf",
						Text = "Ваше имя",
						TextColor = Color.Black
					};
				}
				return _labelYourName;
			}
		}

		MyLabel _labelComplainSubject;

		public MyLabel LabelComplainSubjectControl {
			get { 
				if (_labelComplainSubject == null) {
					_labelComplainSubject = new MyLabel {
						HorizontalTextAlignment = TextAlignment.Start,
						VerticalTextAlignment = TextAlignment.Center,
						FontAssetName = "8422.otf",
						Text = "Тема",
						TextColor = Color.Black
					};
				}
				return _labelComplainSubject;
			}
		}

		public MyLabel LabelComplainMessageControl {
			get {
				if (_labelComplainMessage == null) {
					_labelComplainMessage = new MyLabel {
						HorizontalTextAlignment = TextAlignment.Start,
						VerticalTextAlignment = TextAlignment.Center,
						FontAssetName = "8422.otf",
						Text = "Сообщение",
						TextColor = Color.Black
					};
				}
				return _labelComplainMessage;
			}
		}

		/// <summary>
		/// Each control's Y is tied to the bottom of the one above it plus half of TopMargin, so
		/// moving or resizing one row shifts every row below it.
		/// </summary>
		protected override void InitControls ()
		{
			RelativeLayoutMainRegion.Children.Add (
				LabelYourNameControl,
				Constraint.Constant (LeftMargin),
				Constraint.Constant (SquareSizeUp));
			RelativeLayoutMainRegion.Children.Add (
				EntryYourNameControl,
				Constraint.RelativeToView (LabelYourNameControl, (p, x) => {
					// Entry starts 5 units right of the label's right edge, on the same
					// SquareSizeUp line.
					return x.X + x.Width + 5;
				}),
				Constraint.Constant (SquareSizeUp));
			RelativeLayoutMainRegion.Children.Add (
				LabelComplainSubjectControl,
				Constraint.Constant (LeftMargin),
				Constraint.RelativeToView (EntryYourNameControl, (p, x) => {
					return x.Y + x.Height + TopMargin / 2;
				})
			);
			RelativeLayoutMainRegion.Children.Add (
				EntryComplainSubjectControl,
				Constraint.RelativeToView (LabelComplainSubjectControl, (p, x) => {
					return x.X + x.Width + 5;
				}),
				Constraint.RelativeToView (LabelComplainSubjectControl, (p, x) => {
					return x.Y;
				})
			);
			// Stretched to the full width minus both side margins and one SquareSizeUp tall,
			// matching the send button below.
			RelativeLayoutMainRegion.Children.Add (
				CbtnSubjectChoiceControl,
				Constraint.Constant (LeftMargin),
				Constraint.RelativeToView (EntryComplainSubjectControl, (p, x) => {
					return x.Y + x.Height + TopMargin / 2;
				}),
				Constraint.Constant (Width - 2 * LeftMargin),
				Constraint.Constant (SquareSizeUp));
			RelativeLayoutMainRegion.Children.Add (
				LabelComplainMessageControl,
				Constraint.Constant (LeftMargin),
				Constraint.RelativeToView (CbtnSubjectChoiceControl, (p, x) => {
					return x.Y + x.Height + TopMargin / 2;
				})
			);
			// The editor and send button live in their own layout placed in MainGrid's lower row,
			// apart from RelativeLayoutMainRegion.
			RelativeLayout relativeLayout = new RelativeLayout {  };
			// Editor height is the page height minus six SquareSizeUp, leaving room for the send
			// button under it.
			relativeLayout.Children.Add (
				EntryComplainControl,
				Constraint.Constant (LeftMargin),
				Constraint.Constant (0),
				Constraint.Constant (Width - 2 * LeftMargin),
				Constraint.Constant (Height - 6 * SquareSizeUp));
			relativeLayout.Children.Add (
				CbtnSendComplainControl,
				Constraint.Constant (LeftMargin),
				Constraint.RelativeToView (EntryComplainControl, (p, x) => {
					return x.Y + x.Height + TopMargin / 2;
				}),
				Constraint.Constant (Width - 2 * LeftMargin),
				Constraint.Constant (SquareSizeUp));
			// For Height 640 and SquareSizeUp 40 this gives 460: the lower row is 460 tall and the
			// upper row 180.
			double height = Height - 4.5 * SquareSizeUp;
			bottomMarginBase = (int)height;

			MainGrid.RowDefinitions = new RowDefinitionCollection {
				new RowDefinition { Height = new GridLength (Height - height) },
				new RowDefinition { Height = new GridLength (height) }
			};
			MainGrid.Padding = new Thickness (0, 0, 0, 0);
			MainGrid.Children.Add (relativeLayout, 0, 1);

			// Wrapping MainGrid lets ShowPopup lay PopUp over the form; this must come before
			// base.InitControls runs.
			_PopUpLayout.Content = MainGrid;
			Content = _PopUpLayout;

			base.InitControls ();
		}

		/// <summary>
		/// Toggles the overlay: it shows PopUp from SquareSizeUp down to the bottom of the page,
		/// full width, or dismisses it if already open.
		/// </summary>
		void processPopup ()
		{
			if (this._PopUpLayout.IsPopupActive) {
				this._PopUpLayout.DismissPopup ();
			} else {
				this._PopUpLayout.ShowPopup (
					this.PopUp, 
					Constraint.Constant (0),
					Constraint.Constant (SquareSizeUp), 
					Constraint.Constant (Width),
					Constraint.Constant (Height - SquareSizeUp)
				);
			}
		}

	}
}
