/*
 * Renders UIPicker as an Android dropdown Spinner and keeps its selection and item list in step
 * with the Forms element. Selection flows both ways: a user choice writes Element.SelectedIndex,
 * and a SelectedIndexChanged from the element moves the spinner only when its position differs,
 * which stops the two updates from feeding each other. A SourceChanged event refills the adapter
 * from Element.Items.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime;
using TorteZa.Views._Shared;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(UIPicker), typeof(TorteZa.Droid.CustomRenderer.UIPickerRenderer))]
namespace TorteZa.Droid.CustomRenderer
{
    public class UIPickerRenderer : ViewRenderer<UIPicker, Spinner>
    {
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
        }


        private bool initialized = false;
        private Spinner picker;
        /// <summary>
        /// Static, so this last-seen index is shared by all UIPicker renderers rather than kept per
        /// picker.
        /// </summary>
        private static int selectedIndex = -1; 
        private SpinnerAdapter adapter;
        protected override void OnElementChanged(ElementChangedEventArgs<UIPicker> e)
        {
            base.OnElementChanged(e);
           

            // All setup runs only when there was no previous element; a renderer handed a new
            // element in place of an old one does not wire itself to it.
            if (e.OldElement == null)
            {
                Element.SelectedIndexChanged += NotifyVM;

                selectedIndex = Element.SelectedIndex;

                picker = new Spinner(Xamarin.Forms.Forms.Context,SpinnerMode.Dropdown);
                adapter = new SpinnerAdapter(Xamarin.Forms.Forms.Context, Android.Resource.Layout.SimpleSpinnerItem, Element.Items);
                picker.Adapter = adapter;
                picker.SetSelection(selectedIndex);


                picker.ItemSelected += picker_ItemSelected;



                SetNativeControl(picker);


                // Moves the spinner only when the element's index differs from the spinner
                // position, so a change that came from the spinner does not set it again.
                Element.SelectedIndexChanged += (s, args) => {
                    if (picker.SelectedItemPosition != Element.SelectedIndex) {
                        picker.SetSelection(Element.SelectedIndex);
                    }
                };

                Element.SourceChanged += Element_SourceChanged;
            }
        }


        private void Element_SourceChanged(object sender, EventArgs e)
        {
            if (adapter == null) {
                return;
            }
            // The adapter is emptied, refilled item by item from the element, then told to redraw.
            this.adapter.Clear();
                foreach (var item in Element.Items) {
                adapter.Add(item);
                }

            adapter.NotifyDataSetChanged();
        }



        private void picker_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            // The first ItemSelected callback is skipped, so the initial selection is not written
            // back to the element as a user choice.
            if (!initialized) {
                initialized = true;
                return;
            }
            
            Element.SelectedIndex = picker.SelectedItemPosition;
        }

        private async void NotifyVM(object sender, EventArgs e)
        {
            // A notification for an index already recorded returns here.
            if (selectedIndex == Element.SelectedIndex) {
                return;
            }

            selectedIndex = Element.SelectedIndex;
            var value = Element.ParentView.BindingContext;
        }
        

        internal class SpinnerAdapter : ArrayAdapter<string>
        {
            public SpinnerAdapter(Context context, int id, IList<string> items) : base (context, id, items) {

            }
            public override Android.Views.View GetDropDownView(int position, Android.Views.View convertView, ViewGroup parent)
            {
                convertView = base.GetDropDownView(position, convertView, parent);

                convertView.Visibility = ViewStates.Visible;
                var layoutParams = convertView.LayoutParameters;
                // Each dropdown row is forced visible and given a fixed height of 120 pixels,
                // whatever the item layout says.
                layoutParams.Height = 120;
                convertView.LayoutParameters = layoutParams;

                return convertView;
            }
        }
    }
}
