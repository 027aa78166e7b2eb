/*
 * Shows the comments for a photo: a comment list whose header carries the photo, avatar and owner
 * name, with a comment editor and send button pinned in a second grid row below it. Each control
 * is built once, on first access through its property, and bound to view-model properties by name.
 * InitControls places the list in the main region and the input panel in MainGrid row 1. Header
 * taps, author taps and delete requests go to PhotoCommentsTelerikScreenViewModel, sending runs
 * its SendCommentCommand, and "more messages" taps go out through MessagingCenter. When the list
 * resizes, the main region and scroll heights are updated to match.
 */
using System;
using TorteZa.Helpers;
using TorteZa.Models.PageModels;
using TorteZa.Models.ElraTor;
using TorteZa.ViewModels;
using TorteZa.ViewModels.CommonPages;
using TorteZa.Views._ListViews;
using TorteZa.Views._Shared;
using Xamarin.Forms;


namespace TorteZa.Views.CommonPages
{
    public class PhotoCommentsTelerikScreenPage2 : BaseScreenPage
    {
        /// <summary>
        /// These fields back the properties below, except rlEntry, which InitControls creates.
        /// </summary>
        private BoxView _bvSeparator;
        private ContentButton _cbtnSendComment;
        private MyEditor _entInputMessage;
        private CommentListView _listComments;
        private RelativeLayout _rltHeader;
        private RelativeLayout rlEntry;

        public PhotoCommentsTelerikScreenPage2()
        {
            BackgroundColor = Color.FromRgb(255, 255, 255);
            PageTitle = "Комментарии";
        }

        public BoxView BvSeparator
        {
            get
            {
                if (_bvSeparator == null)
                {
                    // Drawn as a 1-unit-high line along the top edge of the input panel.
                    _bvSeparator = new BoxView { Color = Color.FromRgb(215, 212, 196) };
                    AbsoluteLayout.SetLayoutFlags(_bvSeparator, AbsoluteLayoutFlags.WidthProportional);
                }
                return _bvSeparator;
            }
        }

        public ContentButton CbtnSendComment
        {
            get
            {
                if (_cbtnSendComment == null)
                {
                    _cbtnSendComment = new ContentButton
                    {
                        Content = new ContentView()
                        {
                            Padding = new Thickness(0,0,0,0),
                            Content = new Image
                            {
                                Source = ImageSource.FromResource("TorteZa.Images.icons.send.png"),
                                Aspect = Aspect.AspectFill
                            },
                            VerticalOptions = LayoutOptions.Center,
                            HorizontalOptions = LayoutOptions.Center

                        }
                    };

                    // The command is bound on the inner BtnImpl button, so a tap runs the view
                    // model's SendCommentCommand.
                    _cbtnSendComment.BtnImpl.SetBinding(Button.CommandProperty, "SendCommentCommand");
                }
                return _cbtnSendComment;
            }
        }

        public MyEditor FrameInputMessage
        {
            get
            {
                if (_entInputMessage == null)
                {
                    _entInputMessage = new MyEditor
                    {
                        FontAssetName = "8422.otf",
                        Placeholder = "Написать комментарий",
                        BackgroundColor = Color.FromRgb(255, 255, 255),
                        TextColor = Color.FromRgb(67, 71, 47),
                        Keyboard = Keyboard.Chat,
                        Text = "",
                        VerticalOptions = LayoutOptions.Fill,
                        HorizontalOptions = LayoutOptions.Fill,
                    };
                    // The base size of 14 is scaled and then truncated to an int: a FontX of 1.5
                    // gives 21.
                    _entInputMessage.FontSize = (int) (14*AppHelper.FontX);
                    _entInputMessage.SetBinding(Editor.TextProperty, "InputMessage");
                    // Reports the measured keyboard height to OnKeyboardVisibilityChanged, which
                    // lives outside this class.
                    _entInputMessage.OnKeyboardHeightCounted += OnKeyboardVisibilityChanged;
                }
                return _entInputMessage;
            }
        }

        public CommentListView ListComments
        {
            get
            {
                if (_listComments == null)
                {
                    _listComments = new CommentListView();
                    _listComments.SetBinding(CommentListView.ItemsProperty, "Messages");
                    // Tells the list which comment ids the view model has marked as deleted.
                    _listComments.SetBinding(CommentListView.DeletedItemsIdsProperty, "DeletedCommentsIds");
                    _listComments.SetBinding(CommentListView.HeaderProperty, "MessagesHeader");
                    _listComments.SetBinding(CommentListView.HeaderImageProperty, "PhotoUri");
                    _listComments.SetBinding(CommentListView.HeaderAvatarProperty, "ImgFilePath");
                    _listComments.SetBinding(CommentListView.HeaderNameProperty, "CurName");

                    // The page is sent as the sender with no payload; the message only signals
                    // that older messages were requested.
                    _listComments.HeaderControlClicked += (sender, e) => { MessagingCenter.Send(this, "MoreMessagesWasTapped"); };
                    // The header avatar uses id 0, while taps on comment authors below pass the
                    // real person id.
                    _listComments.HeaderAvatarClicked += (sender, args) => { ((PhotoCommentsTelerikScreenViewModel)BindingContext).RunAvatar(0); };
                    _listComments.HeaderPhotoClicked += (sender, args) =>
                                                        {
                                                            var vm = (PhotoCommentsTelerikScreenViewModel) BindingContext;
                                                            // Opens the photos screen for the owner with empty
                                                            // photo text, passing this screen's view-model type
                                                            // and the shared screen parameter to NavigateTo.
                                                            var Model = new PhotosModel()
                                                                        {
                                                                            User = vm.UserPhotoOwner,
                                                                            CurrentPhotoText = ""
                                                                        };
                                                            var screen = ViewModels.CommonPages.PhotosScreenViewModel.getScreen(Model);
                                                            var param = BaseViewModel.GetScreenParameter;
                                                            BaseViewModel.Navigation.NavigateTo(screen, typeof(PhotoCommentsTelerikScreenViewModel), param);
                                                        };
                    _listComments.DeleteRequested += (sender, c) =>
                                                     {
                                                         // Only the user's own comments get a Да/Нет
                                                         // confirmation. The callback deletes only when the
                                                         // answer is "Да", so a dismissed sheet with a null
                                                         // result does nothing. Other users' comments get a
                                                         // refusal message with an OK button.
                                                         if (c.IsMyComment)
                                                         {
                                                             var options = new[] {"Да", "Нет"};
                                                             BaseViewModel.Navigation.MyDisplayActionSheet
                                                                 ((res) =>
                                                                  {
                                                                      if (res != null && res.Equals("Да"))
                                                                      {
                                                                          ((PhotoCommentsTelerikScreenViewModel) BindingContext).DeleteComment(c);
                                                                      }
                                                                  },
                                                                  "Удалить комментарий?",
                                                                  null,
                                                                  null, options);
                                                         }
                                                         else
                                                             BaseViewModel.Navigation.MyDisplayActionSheet(null, "У вас нет прав для удаления данного комментария", "OK");
                                                     };

                    _listComments.PersonClicked += (sender, personId) => { ((PhotoCommentsTelerikScreenViewModel) BindingContext).RunAvatar(personId); };
                    _listComments.SizeChanged += ListCommentsOnSizeChanged;
                    // Hands the same list instance to the base page through ListMessagesBase.
                    ListMessagesBase = _listComments;
                }
                return _listComments;
            }
        }

        protected override void InitControls()
        {
            var mainColumns = RelativeLayoutMainRegion;
            // With SquareSizeUp=50 and Height=600, the panel is 80 high and the list gets
            // 600-50-80 = 470.
            var panelHeight = SquareSizeUp * 8 / 5;
            mainColumns.Children.Add(ListComments,
                                     Constraint.Constant(0),
                                     Constraint.Constant(SquareSizeUp),
                                     Constraint.Constant(Width),
                                     Constraint.Constant(Height - SquareSizeUp - panelHeight));

            // A new panel is created on each InitControls call, and the lazily built controls are
            // added to it.
            rlEntry = new RelativeLayout();

            rlEntry.Children.Add(BvSeparator, Constraint.Constant(0),
                                 Constraint.Constant(0),
                                 Constraint.Constant(Width),
                                 Constraint.Constant(1));

            // The editor is inset 1 unit and leaves room on the right for the button, so Width=400
            // and SquareSizeUp=50 give a width of 340. Its height tracks the panel's height minus
            // 2.
            rlEntry.Children.Add(FrameInputMessage, Constraint.Constant(1),
                                 Constraint.Constant(1),
                                 Constraint.Constant(Width - SquareSizeUp - 10),
                                 Constraint.RelativeToParent(p => p.Height - 2)
                );

            // The button sits 5 units from the right edge and is centred vertically: an 80-high
            // panel with SquareSizeUp=50 puts its top at 40-25 = 15.
            rlEntry.Children.Add(CbtnSendComment,
                                 Constraint.Constant(Width - SquareSizeUp - 5),
                                 Constraint.RelativeToParent(p => p.Height / 2 - SquareSizeUp / 2),
                                 Constraint.Constant(SquareSizeUp),
                                 Constraint.Constant(SquareSizeUp));

            // Replaces MainGrid's rows with two: the content row takes Height - panelHeight and
            // the input row takes panelHeight, both fixed at the sizes known when this runs.
            MainGrid.RowDefinitions = new RowDefinitionCollection
            {
              new RowDefinition {Height = new GridLength(Height - panelHeight)},
              new RowDefinition {Height = new GridLength(panelHeight)}
            };
            MainGrid.Children.Add(rlEntry, 0, 1);
            base.InitControls();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ((PhotoCommentsTelerikScreenViewModel) BindingContext).PageIsShown = true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ((PhotoCommentsTelerikScreenViewModel) BindingContext).PageIsShown = false;
        }

        private void BtnDelete_Clicked(object sender, EventArgs e)
        {
            // The comment comes from the tapped button's binding context; the confirmation flow is
            // the same as in DeleteRequested above.
            var c = (sender as ContentButton).BindingContext as Comment;

            if (c.IsMyComment)
            {
                var options = new[] {"Да", "Нет"};
                BaseViewModel.Navigation.MyDisplayActionSheet
                    ((res) =>
                     {
                         if (res != null && res.Equals("Да"))
                         {
                             ((PhotoCommentsTelerikScreenViewModel) BindingContext).DeleteComment(c);
                         }
                     },
                     "Удалить комментарий?",
                     null,
                     null, options);
            }
            else
                BaseViewModel.Navigation.MyDisplayActionSheet(null, "У вас нет прав для удаления данного комментария", "OK");
        }

        private void ListCommentsOnSizeChanged(object sender, EventArgs eventArgs)
        {
            // The main region is kept one SquareSizeUp taller than the list. The scroll height is
            // written only when it differs, so an equal value is not set again.
            RelativeLayoutMainRegion.HeightRequest = ListComments.Height + SquareSizeUp;
            if (RelativeLayoutMainRegion.HeightRequest != ScrollMainRegion.HeightRequest)
            {
                ScrollMainRegion.HeightRequest = RelativeLayoutMainRegion.HeightRequest;
            }
        }
    }	
}
