/*
 * Shows the gift-picker screen as a grid of the ids in Constant.vGiftId, built the first time it
 * is needed. A selection is not handled here: the id is broadcast through MessagingCenter under
 * "GiftWasTapped" for any subscriber. InitControls places the grid below the settings control and
 * then runs the base setup.
 */
using System.Linq;
using TorteZa.Views._ListViews;
using Xamarin.Forms;

namespace TorteZa.Views.GiftPages {
    public class GiftPickerScreenPage2 : BaseScreenPage {
        private GiftGridListView _listGifts;

        public GiftPickerScreenPage2() {
            BackgroundColor = Color.White;
            PageTitle = "Выбрать подарок";
        }

        public GiftGridListView ListGifts {
            get {
                if (_listGifts == null) {
                    // Width and Height are read only on first access; at width 360 the squares are
                    // 120 pixels.
                    int squareSize = (int)Width / 3;
                    _listGifts = new GiftGridListView() {
                        SquareWidthMiddle = squareSize,
                        SquareHeightMiddle = squareSize,
                        DisplayWidth = (int)Width,
                        DisplayHeight = (int)Height,
                        VerticalOptions = LayoutOptions.FillAndExpand
                    };

                    _listGifts.Items = Constant.vGiftId.ToList();


                    _listGifts.ItemSelected += (object sender, SelectedItemChangedEventArgs e) => {
                        // Send message by MessagingCenter so that
                        // it can be received by needed GiftPickerScreen.
                        MessagingCenter.Send(this, "GiftWasTapped", (int)e.SelectedItem);
                    };
                }
                return _listGifts;
            }
        }

        protected override void InitControls() {
            // The grid's top follows the bottom of CbtnSettingsControl. Its width is the page
            // width, and its height is the page height less SquareSizeUp.
            RelativeLayoutMainRegion.Children.Add(ListGifts,
                Constraint.Constant(0),
                Constraint.RelativeToView(CbtnSettingsControl,
                    (p, x) => x.Y + x.Height),
                Constraint.Constant(Width),
                Constraint.Constant(Height - SquareSizeUp));

            base.InitControls();
        }
    }
}
