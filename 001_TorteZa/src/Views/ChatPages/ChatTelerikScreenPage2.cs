/*
 * Builds one conversation page from controls that the property getters create once each and bind
 * by name to the view model: the editor to InputMessage, the send button to SendMessageCommand,
 * and the list to Messages and MessagesHeader. InitControls places the list below a top offset of
 * SquareSizeUp and puts the input panel in the second grid row. A header tap is broadcast with the
 * page as sender, and the view model acts on it only when this page's BindingContext is itself.
 * Appearing and disappearing switch the view model's PageIsShown flag, which gates its periodic
 * poll.
 */
using System;
using TorteZa.ViewModels.ChatPages;
using TorteZa.Views._ListViews;
using TorteZa.Views._Shared;
using Xamarin.Forms;

namespace TorteZa.Views.ChatPages
{
    /// <summary>
    /// One conversation: the messages under the correspondent's name and last visit, and a fixed
    /// input panel in the second row of MainGrid.
    /// </summary>
    public class ChatTelerikScreenPage2 : BaseScreenPage
    {
        /// <summary>
        /// Backing fields for the lazily built controls, so each control and its bindings and
        /// handlers are set up only once.
        /// </summary>
        private BoxView _bvSeparator;
        private ContentButton _cbtnSendMessage;
        private MyEditor _entInputMessage;
        private MessageListView _listMessages;
        private RelativeLayout rlEntry;

        public ChatTelerikScreenPage2()
        {
            BackgroundColor = Color.FromRgb(255, 255, 255);
            // The header shows TitleName and LastCorrespondentVisit of the view model.
            IsPageTitleNameAndCity = true;
        }

        public BoxView BvSeparator
        {
            get
            {
                if (_bvSeparator == null)
                {
                    _bvSeparator = new BoxView { Color = Color.FromRgb(215, 212, 196) };
                }
                return _bvSeparator;
            }
        }

        public ContentButton CbtnSendMessage
        {
            get
            {
                if (_cbtnSendMessage == null)
                {
                    _cbtnSendMessage = new ContentButton
                    {
                        Content = new ContentView()
                        {
                            Padding = new Thickness(0, 0, 0, 0),
                            Content = new Image
                            {
                                Source = ImageSource.FromResource("TorteZa.Images.icons.send.png"),
                                Aspect = Aspect.AspectFill
                            },
                            VerticalOptions = LayoutOptions.Center,
                            HorizontalOptions = LayoutOptions.Center
                        }
                    };
                    // The command goes on BtnImpl, not on the ContentButton itself; its CanExecute
                    // is false while InputMessage is empty, which disables sending an empty
                    // message.
                    _cbtnSendMessage.BtnImpl.SetBinding(Button.CommandProperty, "SendMessageCommand");
                }
                return _cbtnSendMessage;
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
                        Placeholder = "Написать сообщение",
                        BackgroundColor = Color.FromRgb(255, 255, 255),
                        TextColor = Color.FromRgb(67, 71, 47),
                        Keyboard = Keyboard.Chat,
                        Text = "",
                        VerticalOptions = LayoutOptions.Fill,
                        HorizontalOptions = LayoutOptions.Fill,
                    };
                    _entInputMessage.FontSize = (int) (14*AppHelper.FontX);
                    // Editor text binds two-way by default, so typing updates InputMessage and the
                    // send command's state, and RunSendMessage clearing InputMessage empties the
                    // box.
                    _entInputMessage.SetBinding(Editor.TextProperty, "InputMessage");
                    _entInputMessage.OnKeyboardHeightCounted += OnKeyboardVisibilityChanged;
                }
                return _entInputMessage;
            }
        }

        public MessageListView ListMessages
        {
            get
            {
                if (_listMessages == null)
                {
                    _listMessages = new MessageListView();
                    _listMessages.SetBinding(MessageListView.ItemsProperty, "Messages");
                    _listMessages.SetBinding(MessageListView.HeaderProperty, "MessagesHeader");
                    // The header offers the older messages.
                    _listMessages.HeaderClicked += (sender, e) => { MessagingCenter.Send(this, "MoreMessagesWasTapped"); };
                    _listMessages.SizeChanged += ListMessagesOnSizeChanged;
                    // The base page lays out and scrolls this list when the keyboard opens.
                    ListMessagesBase = _listMessages;
                }
                return _listMessages;
            }
        }

        protected override void InitControls()
        {
            var mainColumns = RelativeLayoutMainRegion;
            // The input panel is 1.6 times SquareSizeUp tall, as BaseScreenPage assumes for its
            // keyboard handling.
            var panelHeight = SquareSizeUp * 8 / 5;
            // Constant constraints take Width and Height as they are when InitControls runs and do
            // not follow later resizes; with Height 640 and SquareSizeUp 50, panelHeight is 80 and
            // the list spans from 50 to 560, 510 tall.
            mainColumns.Children.Add(ListMessages,
                                     Constraint.Constant(0),
                                     Constraint.Constant(SquareSizeUp),
                                     Constraint.Constant(Width),
                                     Constraint.Constant(Height - SquareSizeUp - panelHeight));

            rlEntry = new RelativeLayout();

            rlEntry.Children.Add(BvSeparator, Constraint.Constant(0),
                                 Constraint.Constant(0),
                                 Constraint.Constant(Width),
                                 Constraint.Constant(1));

            // The editor starts 1 in from the left and 1 down, below the separator, and is 2
            // shorter than the panel; its width leaves SquareSizeUp plus 10 on the right for the
            // button.
            rlEntry.Children.Add(FrameInputMessage, Constraint.Constant(1),
                                 Constraint.Constant(1),
                                 Constraint.Constant(Width - SquareSizeUp - 10),
                                 Constraint.RelativeToParent(p => p.Height - 2));

            // The button sits 5 from the right edge and is centred vertically: with a panel of 80
            // and SquareSizeUp 50, its top is 40 - 25 = 15.
            rlEntry.Children.Add(CbtnSendMessage,
                                 Constraint.Constant(Width - SquareSizeUp - 5),
                                 Constraint.RelativeToParent(p => p.Height / 2 - SquareSizeUp / 2),
                                 Constraint.Constant(SquareSizeUp),
                                 Constraint.Constant(SquareSizeUp));

            // The two rows add up to the page height, e.g. 560 and 80 for a height of 640.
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
            // BindingContext must already be a ChatTelerikScreenViewModel here, or the cast fails.
            base.OnAppearing();
            ((ChatTelerikScreenViewModel) BindingContext).PageIsShown = true;
        }

        protected override void OnDisappearing()
        {
            // With PageIsShown false the view model's timer keeps ticking but sends no poll
            // request.
            base.OnDisappearing();
            ((ChatTelerikScreenViewModel) BindingContext).PageIsShown = false;
        }

        /// <summary>
        /// With a list 510 tall and SquareSizeUp 50, the region's requested height becomes 560.
        /// </summary>
        private void ListMessagesOnSizeChanged(object sender, EventArgs eventArgs)
        {
            // Keeps the scroll region's height in step with the list plus the top offset.
            RelativeLayoutMainRegion.HeightRequest = ListMessages.Height + SquareSizeUp;
            if (RelativeLayoutMainRegion.HeightRequest != ScrollMainRegion.HeightRequest)
            {
                ScrollMainRegion.HeightRequest = RelativeLayoutMainRegion.HeightRequest;
            }
        }
    }
}
