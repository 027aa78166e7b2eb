/*
 * Shows a swipeable photo carousel above a block of user details, with an edit button that
 * switches the details between one read-only form and three tabbed edit forms. The constructor
 * builds the controls and binds the carousel, photo counter and upload button to the view model.
 * InitControls runs once the page has a size and places everything in RelativeLayoutMainRegion,
 * with most positions taken from the carousel's own position. ToggleEditMode swaps dateFormBase
 * for the tab strip plus one of dateForm, dateForm2 or dateForm3, and saves all three forms when
 * leaving edit mode. The BindingContext is cast to IPhotosCarouselContainer and
 * IDateFormContainer, so it must implement both before InitControls or any carousel event runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorteZa.Interfaces;
using TorteZa.Interfaces.Services;
using TorteZa.ViewModels;
using TorteZa.Views._ListViews;
using TorteZa.Views._Shared;
using TorteZa.Views._UserControls;
using Xamarin.Forms;

namespace TorteZa.Views.UserPages
{
    public class MyScreenPage2 : BaseScreenPage
    {
        /// <summary>
        /// Tab images whose sources the tab click handlers swap between the active and inactive
        /// pictures.
        /// </summary>
        private readonly Image imgTabButton1;
        private readonly Image imgTabButton2;
        private readonly Image imgTabButton3;
        /// <summary>
        /// Tab captions that sit in the same rectangle as their tab buttons; the active one turns
        /// white and the others use Constant.GreenColor.
        /// </summary>
        private readonly MyLabel lblTab1;
        private readonly MyLabel lblTab2;
        private readonly MyLabel lblTab3;
        /// <summary>
        /// Upload button placed over the middle of the carousel's bottom edge; its inner button is
        /// bound to the view model's UploadCommand.
        /// </summary>
        public ContentButton btnAddPhoto;
        /// <summary>
        /// Edit/save toggle in the top-right corner; its content switches between imgEditImage and
        /// imgSaveImage in ToggleEditMode.
        /// </summary>
        public ContentButton btnEditDating;
        public Image imgSearch;
	    /// <summary>
	    /// Picture placed behind btnAddPhoto, centred on the same middle third as the upload
	    /// button.
	    /// </summary>
	    public Image imgAddPhotoBackground;
        ContentButton btnSearch;
	    /// <summary>
	    /// Left and right arrows over the carousel; ListPhotos_IndexChanged hides each one when
	    /// there is no photo in that direction.
	    /// </summary>
	    public ContentButton btnLeft;
	    public ContentButton btnRight;
        /// <summary>
        /// Built on first access and then reused, so the Clicked handler is attached only once even
        /// though AddTabs adds the same button again every time edit mode opens.
        /// </summary>
        public ContentButton CbtnTabButton1
        {
            get
            {
                if (cbtnTabButton1 == null)
                {
                    cbtnTabButton1 = new ContentButton {Content = imgTabButton1};
                    cbtnTabButton1.Clicked += cbtnTabButton1OnClicked;
                }

                return cbtnTabButton1;
            }
        }

        public ContentButton CbtnTabButton2
        {
            get
            {
                if (cbtnTabButton2 == null)
                {
                    cbtnTabButton2 = new ContentButton {Content = imgTabButton2};
                    cbtnTabButton2.Clicked += cbtnTabButton2OnClicked;
                }

                return cbtnTabButton2;
            }
        }

        public ContentButton CbtnTabButton3
        {
            get
            {
                if (cbtnTabButton3 == null)
                {
                    cbtnTabButton3 = new ContentButton {Content = imgTabButton3};
                    cbtnTabButton3.Clicked += cbtnTabButton3OnClicked;
                }

                return cbtnTabButton3;
            }
        }

        /// <summary>
        /// Selects the first tab: marks it active, removes the other two tab forms and places
        /// dateForm just under the tab strip.
        /// </summary>
        private void cbtnTabButton1OnClicked(object sender, EventArgs eventArgs)
        {
            imgTabButton1.Source = ImageSource.FromResource("TorteZa.Images.icons.Buttons.LeftButtonActive.png");
            imgTabButton2.Source = ImageSource.FromResource("TorteZa.Images.icons.Buttons.middlebuttonnotactive.png");
            imgTabButton3.Source = ImageSource.FromResource("TorteZa.Images.icons.Buttons.RightButtonNotActive.png");

            lblTab1.TextColor = Color.White;
            lblTab2.TextColor = Constant.GreenColor;
            lblTab3.TextColor = Constant.GreenColor;

            // Removal is guarded by Contains because only one of the forms is in the layout at a
            // time, and it may be none of them.
            if (RelativeLayoutMainRegion.Children.Contains(dateForm2))
            {
                RelativeLayoutMainRegion.Children.Remove(dateForm2);
            }

            if (RelativeLayoutMainRegion.Children.Contains(dateForm3))
            {
                RelativeLayoutMainRegion.Children.Remove(dateForm3);
            }

            // The form's Y is tied to the bottom of the first tab button, so the tab buttons must
            // already be in the layout; ToggleEditMode calls AddTabs before calling this handler.
            RelativeLayoutMainRegion.Children.Add(dateForm, Constraint.Constant(SquareSizeUp/2),
                Constraint.RelativeToView(CbtnTabButton1, (p, x) => x.Y + x.Height + TopMarginSmall),
                Constraint.Constant(Width));
            // The region height is the square carousel (Width high) plus 50 plus the shown form;
            // with Width 360 and a form 400 high this gives 810.
            RelativeLayoutMainRegion.HeightRequest = 50 + Width + dateForm.GetHeight();
        }

        /// <summary>
        /// Selects the second tab and shows dateForm2 in the same place, with the same anchor and
        /// height rule as the first tab.
        /// </summary>
        private void cbtnTabButton2OnClicked(object sender, EventArgs eventArgs)
        {
            imgTabButton1.Source = ImageSource.FromResource("TorteZa.Images.icons.Buttons.LeftButtonNotActive.png");
            imgTabButton2.Source = ImageSource.FromResource("TorteZa.Images.icons.Buttons.MiddleButtonActive.png");
            imgTabButton3.Source = ImageSource.FromResource("TorteZa.Images.icons.Buttons.RightButtonNotActive.png");

            lblTab1.TextColor = Constant.GreenColor;
            lblTab2.TextColor = Color.White;
            lblTab3.TextColor = Constant.GreenColor;

            if (RelativeLayoutMainRegion.Children.Contains(dateForm))
            {
                RelativeLayoutMainRegion.Children.Remove(dateForm);
            }

            if (RelativeLayoutMainRegion.Children.Contains(dateForm3))
            {
                RelativeLayoutMainRegion.Children.Remove(dateForm3);
            }

            RelativeLayoutMainRegion.Children.Add(dateForm2, Constraint.Constant(SquareSizeUp/2),
                Constraint.RelativeToView(CbtnTabButton1, (p, x) => x.Y + x.Height + TopMarginSmall),
                Constraint.Constant(Width));
            RelativeLayoutMainRegion.HeightRequest = 50 + Width + dateForm2.GetHeight();
        }

        /// <summary>
        /// Selects the third tab and shows dateForm3 in the same place, with the same anchor and
        /// height rule as the first tab.
        /// </summary>
        private void cbtnTabButton3OnClicked(object sender, EventArgs eventArgs)
        {
            imgTabButton1.Source = ImageSource.FromResource("TorteZa.Images.icons.Buttons.LeftButtonNotActive.png");
            imgTabButton2.Source = ImageSource.FromResource("TorteZa.Images.icons.Buttons.middlebuttonnotactive.png");
            imgTabButton3.Source = ImageSource.FromResource("TorteZa.Images.icons.Buttons.RightButton.png");

            lblTab1.TextColor = Constant.GreenColor;
            lblTab2.TextColor = Constant.GreenColor;
            lblTab3.TextColor = Color.White;

            if (RelativeLayoutMainRegion.Children.Contains(dateForm2))
            {
                RelativeLayoutMainRegion.Children.Remove(dateForm2);
            }

            if (RelativeLayoutMainRegion.Children.Contains(dateForm))
            {
                RelativeLayoutMainRegion.Children.Remove(dateForm);
            }

            RelativeLayoutMainRegion.Children.Add(dateForm3, Constraint.Constant(SquareSizeUp/2),
                Constraint.RelativeToView(CbtnTabButton1, (p, x) => x.Y + x.Height + TopMarginSmall),
                Constraint.Constant(Width));
            RelativeLayoutMainRegion.HeightRequest = 50 + Width + dateForm3.GetHeight();
        }
        /// <summary>
        /// Only builds controls and wires events here; sizes and positions depend on Width and
        /// Height, which are set later in InitControls.
        /// </summary>
        public MyScreenPage2()
        {
            imgSearch = new Image
            {
                Source = ImageSource.FromResource("TorteZa.Images.icons.button.png")
            };
            imgAddPhotoBackground = new Image
            {
                Source = ImageSource.FromResource("TorteZa.Images.icons.addphotoback.png"),
                VerticalOptions = LayoutOptions.FillAndExpand,
                Aspect = Aspect.AspectFill
            };
            imgAddPhoto = new Image {AutomationId = "addphoto.png", Source = ImageSource.FromResource("TorteZa.Images.icons.addphoto.png")};
            imgEditImage = new Image {AutomationId = "editform.png", Source = ImageSource.FromResource("TorteZa.Images.icons.edit.png")};
            imgSaveImage = new Image {AutomationId = "saveform.png", Source = ImageSource.FromResource("TorteZa.Images.icons.save.png")};
            imgLeft = new Image {Source = ImageSource.FromResource("TorteZa.Images.icons.left.png")};
            imgPhotoNumber = new Image
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Source = ImageSource.FromResource("TorteZa.Images.FotoVMenu.png")
            };
            imgRight = new Image {Source = ImageSource.FromResource("TorteZa.Images.icons.right.png")};
            lblPhotoCount = new Label
            {
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                TextColor = Color.Black
            };
            // The first tab starts out active, in image and caption colour alike, to match the
            // selection that ToggleEditMode makes when it opens edit mode.
            imgTabButton1 =
                new Image
                {
                    Source =
                        ImageSource.FromResource("TorteZa.Images.icons.Buttons.LeftButtonActive.png")
                };
            imgTabButton2 = new Image
            {
                Source =
                    ImageSource.FromResource("TorteZa.Images.icons.Buttons.middlebuttonnotactive.png")
            };
            imgTabButton3 = new Image
            {
                Source =
                    ImageSource.FromResource("TorteZa.Images.icons.Buttons.RightButtonNotActive.png")
            };
            lblTab1 = new MyLabel
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.White,
                Text = "Профиль"
            };
            lblTab2 = new MyLabel
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Constant.GreenColor,
                Text = "Анкета"
            };
            lblTab3 = new MyLabel
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Constant.GreenColor,
                Text = "Я ищу"
            };
            
            // Flag on the base page, set before InitControls runs.
            this.IsPageTitleNameAndCity = true;

            btnSearch = new ContentButton{Content = imgSearch};

	        btnSearch.BtnImpl.Clicked += BtnSearch_Clicked;
            // The sizes are set in InitControls, once the page has its size.
            ListPhotos = new PhotosListView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                IsFit = true
            };
            // Photos feeds the carousel items; PhotoNumber is bound both to the carousel's index
            // text and to lblPhotoCount below.
            ListPhotos.SetBinding(PhotosListView.ItemsProperty, "Photos");
            ListPhotos.SetBinding(PhotosListView.CurrentPhotoIndexTextProperty, "PhotoNumber");
            // When the index changes, the carousel's index text is copied back into the view
            // model's PhotoNumber, which updates lblPhotoCount through its binding.
            ListPhotos.IndexChanged+=_listPhotos_IndexChanged;
            // Selecting an item asks the view model to run the photos; this cast throws if the
            // BindingContext does not implement IPhotosCarouselContainer.
            ListPhotos.ItemSelected2 += (sender, e) =>
            {
                ((IPhotosCarouselContainer)BindingContext).RunPhotos();
            };

	        lblPhotoCount.SetBinding(Label.TextProperty, "PhotoNumber");

	        // The first visibility comes from the carousel's state at construction; InitControls
	        // later hides this arrow and ListPhotos_IndexChanged keeps both arrows in step.
	        btnLeft = new ContentButton
	        {
		        Content = imgLeft,
		        IsVisible = ListPhotos.IsHavePrevious
	        };

	        btnAddPhoto = new ContentButton {Content = imgAddPhoto};
	        // The command is bound on the inner BtnImpl rather than on the ContentButton, so an
	        // upload goes through the view model and this page handles no click for it.
	        btnAddPhoto.BtnImpl.SetBinding(Button.CommandProperty, "UploadCommand");
	        btnEditDating = new ContentButton {Content = imgEditImage};
	        // Each tap flips between viewing and editing; the content image shows which action the
	        // next tap will take.
	        this.btnEditDating.Clicked+= (sender,args) =>
	        {
		        this.ToggleEditMode();
	        };
	        btnRight = new ContentButton
	        {
		        Content = imgRight,
		        IsVisible = ListPhotos.IsHaveNext
	        };
            // The arrows only ask the carousel to scroll; visibility then follows from its
            // IndexChanged2 event.
            this.btnLeft.BtnImpl.Clicked+=(sender, args) =>
            {
                this.ListPhotos.FireScrollPrevious();
            };

            this.btnRight.BtnImpl.Clicked += (sender, args) =>
            {
                this.ListPhotos.FireScrollNext();
            };
            // A second index event, separate from IndexChanged above, that updates the arrow
            // visibility.
            this.ListPhotos.IndexChanged2 += this.ListPhotos_IndexChanged; 
        }

        /// <summary>
        /// Moves between the two states. Leaving edit mode clears every tab form, tab button and
        /// caption, saves all three forms and shows dateFormBase again. Entering edit mode hides
        /// dateFormBase, adds the tabs and selects the first one.
        /// </summary>
        private void ToggleEditMode()
        {
	        // Only isEditState decides the direction, so the button content and this flag must
	        // stay in step.
	        if (isEditState)
	        {
		        btnEditDating.Content = imgEditImage;
                // Each child is removed only when present, so the cleanup works whichever tab was
                // selected last.
                if (RelativeLayoutMainRegion.Children.Contains(dateForm2))
                {
                    RelativeLayoutMainRegion.Children.Remove(dateForm2);
                }

                if (RelativeLayoutMainRegion.Children.Contains(dateForm3))
                {
                    RelativeLayoutMainRegion.Children.Remove(dateForm3);
                }

                if (RelativeLayoutMainRegion.Children.Contains(dateForm))
                {
                    RelativeLayoutMainRegion.Children.Remove(dateForm);
                }
            if (RelativeLayoutMainRegion.Children.Contains(this.CbtnTabButton1))
                {
                    RelativeLayoutMainRegion.Children.Remove(this.CbtnTabButton1);
                }
                if (RelativeLayoutMainRegion.Children.Contains(this.lblTab1))
                {
                    RelativeLayoutMainRegion.Children.Remove(this.lblTab1);
                }
                if (RelativeLayoutMainRegion.Children.Contains(this.CbtnTabButton2))
                {
                    RelativeLayoutMainRegion.Children.Remove(this.CbtnTabButton2);
                }
                if (RelativeLayoutMainRegion.Children.Contains(this.lblTab2))
                {
                    RelativeLayoutMainRegion.Children.Remove(this.lblTab2);
                }
                if (RelativeLayoutMainRegion.Children.Contains(this.CbtnTabButton3))
                {
                    RelativeLayoutMainRegion.Children.Remove(this.CbtnTabButton3);
                }
                if (RelativeLayoutMainRegion.Children.Contains(this.lblTab3))
                {
                    RelativeLayoutMainRegion.Children.Remove(this.lblTab3);
                }
                
                if (RelativeLayoutMainRegion.Children.Contains(this.dateFormBase))
                {
                    RelativeLayoutMainRegion.Children.Remove(this.dateFormBase);
                }
                // The counter goes up once per exit from edit mode, before the three Save calls.
                DateForm.LastSaveID ++;
                this.dateForm.Save();
                this.dateForm2.Save();
                this.dateForm3.Save();
                // The read-only form goes back under the carousel itself, since the tab strip it
                // used to follow has just been removed.
                RelativeLayoutMainRegion.Children.Add(this.dateFormBase, Constraint.Constant(SquareSizeUp / 2),
    Constraint.RelativeToView(ListPhotos, (p, x) => x.Y + x.Height + TopMarginSmall),
    Constraint.Constant(Width));
                RelativeLayoutMainRegion.HeightRequest = 50 + Width + dateFormBase.GetHeight();
                this.isEditState = false;
	        }
	        else
	        {
		        btnEditDating.Content = imgSaveImage;
                // Entering edit mode removes dateFormBase first, so that it and a tab form are
                // never shown at the same time.
                if (RelativeLayoutMainRegion.Children.Contains(this.dateFormBase))
                {
                    RelativeLayoutMainRegion.Children.Remove(this.dateFormBase);
                }
				// The tabs must be added before the first tab handler runs, because that handler
				// anchors dateForm to CbtnTabButton1.
				AddTabs(RelativeLayoutMainRegion);
				this.cbtnTabButton1OnClicked(null, System.EventArgs.Empty);
		        this.isEditState = true;
	        }
        }

        void BtnSearch_Clicked(object sender, EventArgs e)
        {
           
        }

        public Image imgAddPhoto;
        public Image imgEditImage;
        public Image imgSaveImage;
        public Image imgLeft;
        public Image imgPhotoNumber;
        public Image imgRight;
        public Label lblPhotoCount;
        public PhotosListView ListPhotos;
        public StackLayout slTabButtons;
        /// <summary>
        /// Backing fields for the lazy CbtnTabButton properties; read them only through those
        /// properties so that the click handlers get attached.
        /// </summary>
        ContentButton cbtnTabButton1, cbtnTabButton2, cbtnTabButton3;

        /// <summary>
        /// The read-only form shown outside edit mode; the next three are the edit forms, one per
        /// tab, and all four are created in InitControls.
        /// </summary>
        DateForm dateFormBase;
        DateForm1 dateForm;
        DateForm2 dateForm2;
        DateForm3 dateForm3;

        /// <summary>
        /// False means dateFormBase is shown; true means the tabs and one tab form are shown.
        /// </summary>
        private bool isEditState = false;

        /// <summary>
        /// Runs after the page has a size. It creates the four forms from the view model's User and
        /// RowHeight, then lays out the controls against ListPhotos, which sits right under the
        /// settings control.
        /// </summary>
        protected override void InitControls()
        {
            // The forms are built here and not in the constructor because they need the
            // BindingContext's User, and the cast throws unless it implements IDateFormContainer.
            this.dateFormBase = new DateForm(( (IDateFormContainer)this.BindingContext ).User, RowHeight);
            this.dateForm = new DateForm1(((IDateFormContainer)BindingContext).User, RowHeight, this);
			this.dateForm2 = new DateForm2(((IDateFormContainer)BindingContext).User, RowHeight, this);
			this.dateForm3 = new DateForm3(((IDateFormContainer)BindingContext).User, RowHeight, this);

            // Width of one tab cell: the page width less a half-square margin on each side, split
            // in three; with Width 360 and SquareSizeUp 60 this is 100.
            double elementwidth = (Width - SquareSizeUp) / 3;
            slTabButtons = new StackLayout
            {
                Children =
                {
                    new ContentButton
                    {
                        Content = new Image
                        {
                            Source =
                                ImageSource.FromResource(
                                    "TorteZa.Images.icons.button.png"),
                            WidthRequest = Width / 3.1,
                            HeightRequest = SquareSizeUp/2
                        }
                    },
                    new ContentButton
                    {
                        Content = new Image
                        {
                            Source =
                                ImageSource.FromResource(
                                    "TorteZa.Images.icons.button.png"),
                            WidthRequest = Width / 3.1,
                            HeightRequest = SquareSizeUp/2
                        }
                    },
                    new ContentButton
                    {
                        Content = new Image
                        {
                            Source =
                                ImageSource.FromResource(
                                    "TorteZa.Images.icons.button.png"),
                            WidthRequest = Width / 3.1,
                            HeightRequest = SquareSizeUp/2
                        }
                    }
                },
                Orientation = StackOrientation.Horizontal
            };

	        // A half-square button whose right edge stands LeftMargin in from the page edge and
	        // whose top sits a quarter square down.
	        RelativeLayoutMainRegion.Children.Add(btnEditDating,
                Constraint.Constant(Width - SquareSizeUp / 2 - LeftMargin),
		        Constraint.Constant(SquareSizeUp / 4),
		        Constraint.Constant(SquareSizeUp / 2),
		        Constraint.Constant(SquareSizeUp / 2)
		        );
			
            // Integer casts drop the fractional part of the page size.
            ListPhotos.SquareWidthMiddle = (int)Width;
            ListPhotos.SquareHeightMiddle = (int)Height;
            ListPhotos.DisplayWidth = (int)Width;
            ListPhotos.DisplayHeight = (int)Height;
			// The carousel is a square of Width by Width, placed directly under the settings
			// control.
			RelativeLayoutMainRegion.Children.Add(
				ListPhotos,
				Constraint.Constant(0),
                Constraint.RelativeToView(CbtnSettingsControl, (p, x) => x.Y + x.Height),
				Constraint.Constant(Width),
				Constraint.Constant(Width)
			);

            imgPhotoNumber.HeightRequest = SquareSizeUp / 4;
			
			// Photo counter on a white background at 0.8 alpha, placed two squares in from the
			// right edge and 10 units below the top of the carousel.
			RelativeLayoutMainRegion.Children.Add(new ContentView
			{
				HorizontalOptions = LayoutOptions.StartAndExpand,
				BackgroundColor = Color.FromRgba(255,255,255,0.8),
				Padding = 3,
				Content = new StackLayout
				{
					Orientation = StackOrientation.Horizontal,
					VerticalOptions = LayoutOptions.Start,
					Spacing = 3 * AppHelper.FontX,
					HorizontalOptions = LayoutOptions.StartAndExpand,
					Children =
                        {
                            lblPhotoCount,
                            imgPhotoNumber
                        }
				}
			}, 
                Constraint.Constant(Width - 2*SquareSizeUp),
				Constraint.RelativeToView(
					ListPhotos,
					(p, x) => x.Y + 10)
			);
			
		    // The arrows sit three quarters of the way down the carousel; the right one mirrors
		    // the left, with the same 2*LeftMargin gap from the right edge.
		    RelativeLayoutMainRegion.Children.Add(btnLeft,
                Constraint.Constant(LeftMargin*2),
		        Constraint.RelativeToView(ListPhotos, (p, x) => x.Y + x.Height*3/4),
		        Constraint.Constant(SquareSizeUp),
		        Constraint.Constant(SquareSizeUp)
		        );
		    RelativeLayoutMainRegion.Children.Add(
				btnRight,
				Constraint.Constant(Width - 2 * LeftMargin - SquareSizeUp),
				Constraint.RelativeToView(ListPhotos, (p, x) => x.Y + x.Height * 3/4),
				Constraint.Constant(SquareSizeUp),
				Constraint.Constant(SquareSizeUp));
			
			// Centred on the middle tab cell: with the numbers above, X is 30 + 90 = 120 and the
			// width is 120, so it spans 120 to 240 around the centre at 180.
			this.imgAddPhotoBackground.HeightRequest = SquareSizeUp;
            this.imgAddPhotoBackground.WidthRequest = elementwidth*1.2;
		    RelativeLayoutMainRegion.Children.Add(imgAddPhotoBackground,
                Constraint.Constant(SquareSizeUp/2 + elementwidth*0.9),
                Constraint.RelativeToView(ListPhotos, (p, x) => x.Y + x.Height - SquareSizeUp),
                Constraint.Constant(elementwidth*1.2),
                Constraint.Constant(SquareSizeUp)
            );
		    // X is the middle cell's start (30 + 99 = 129) plus half of 100 - 30 (35), giving 164;
		    // the 30-wide button spans 164 to 194, so it is centred at 179 on the middle cell.
		    RelativeLayoutMainRegion.Children.Add(btnAddPhoto,
                Constraint.Constant(SquareSizeUp/2 + elementwidth-1 + (elementwidth - SquareSizeUp/2)/2),
                Constraint.RelativeToView(ListPhotos, (p, x) => x.Y + x.Height - SquareSizeUp*3/4),
                Constraint.Constant(SquareSizeUp/2),
                Constraint.Constant(SquareSizeUp/2)
            );

            // The page starts outside edit mode, with the read-only form right under the carousel.
            RelativeLayoutMainRegion.Children.Add(this.dateFormBase, Constraint.Constant(SquareSizeUp/2), Constraint.RelativeToView(this.ListPhotos, (p, x) => x.Y + x.Height + this.TopMarginSmall),
                Constraint.Constant(base.Width));
			// Hidden at start, since the carousel opens on its first photo.
			this.btnLeft.IsVisible = false;

            // The same height rule as the tab handlers, measured with the read-only form.
            RelativeLayoutMainRegion.HeightRequest = 50 + Width + dateFormBase.GetHeight();

            // The base version runs last, after all of this page's children are in place.
            base.InitControls();
        }

    	/// <summary>
    	/// Adds the three tab buttons along the bottom of the carousel, each with its caption
    	/// stacked in the same rectangle. Cells start at SquareSizeUp/2 plus 0, 1 or 2 tab widths
    	/// and each is moved 1 unit further left than the one before, so neighbours overlap by 1;
    	/// with the numbers above they start at 30, 129 and 228.
    	/// </summary>
    	private void AddTabs(RelativeLayout rl)
        {
	        var elementwidth = (this.Width - this.SquareSizeUp) / 3;
            rl.Children.Add(CbtnTabButton1,
                Constraint.Constant(SquareSizeUp / 2),//0
                Constraint.RelativeToView(ListPhotos, (p, x) => x.Y + x.Height),
                Constraint.Constant(elementwidth),
                Constraint.Constant(SquareSizeUp));
            rl.Children.Add(lblTab1,
                Constraint.Constant(SquareSizeUp / 2),//0
                Constraint.RelativeToView(ListPhotos, (p, x) => x.Y + x.Height),
                Constraint.Constant(elementwidth),
                Constraint.Constant(SquareSizeUp));
            rl.Children.Add(CbtnTabButton2,
                Constraint.Constant(SquareSizeUp / 2 + elementwidth-1), //1
                Constraint.RelativeToView(ListPhotos, (p, x) => x.Y + x.Height),
                Constraint.Constant(elementwidth),
                Constraint.Constant(SquareSizeUp));
            rl.Children.Add(lblTab2,
                Constraint.Constant(SquareSizeUp / 2 + elementwidth-1), //1
                Constraint.RelativeToView(ListPhotos, (p, x) => x.Y + x.Height),
                Constraint.Constant(elementwidth),
                Constraint.Constant(SquareSizeUp));
            rl.Children.Add(CbtnTabButton3,
                Constraint.Constant(SquareSizeUp / 2 + 2 * elementwidth - 2), //2
                Constraint.RelativeToView(ListPhotos, (p, x) => x.Y + x.Height),
                Constraint.Constant(elementwidth),
                Constraint.Constant(SquareSizeUp));
            rl.Children.Add(lblTab3,
                Constraint.Constant(SquareSizeUp / 2 + 2 * elementwidth - 2), //2
                Constraint.RelativeToView(ListPhotos, (p, x) => x.Y + x.Height),
                Constraint.Constant(elementwidth),
                Constraint.Constant(SquareSizeUp));
        }

        /// <summary>
        /// Copies the carousel's current index text into the view model; the sender is cast to
        /// PhotosListView, so only the carousel should raise this handler.
        /// </summary>
        void _listPhotos_IndexChanged(object sender, EventArgs e)
        {
            ((IPhotosCarouselContainer)BindingContext).PhotoNumber = ((PhotosListView)sender).CurrentPhotoIndexText;
        }
#region Обработчик видимости стрелок влево/вправо
        /// <summary>
        /// Shows each arrow only when the carousel reports a photo in that direction.
        /// </summary>
        void ListPhotos_IndexChanged(object sender, EventArgs e)
        {
	        this.btnLeft.IsVisible = ListPhotos.IsHavePrevious;
	        this.btnRight.IsVisible = ListPhotos.IsHaveNext;
        }  
	    #endregion
        /// <summary>
        /// Resolves the platform keyboard service through DependencyService and sets adjust-resize
        /// mode before the base page appears.
        /// </summary>
        protected override void OnAppearing()
        {
            DependencyService.Get<IKeyboardService>().SetAdjustResize();
            base.OnAppearing();
        }

        /// <summary>
        /// Asks the keyboard service for adjust-resize mode again as the page goes away, then
        /// defers to the base page.
        /// </summary>
        protected override void OnDisappearing()
        {
            DependencyService.Get<IKeyboardService>().SetAdjustResize();
            base.OnDisappearing();
        }
    }
}
