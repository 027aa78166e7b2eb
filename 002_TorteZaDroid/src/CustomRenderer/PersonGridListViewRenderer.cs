/*
 * Android renderer for the people grid. It builds a RadListViewScroll with a grid layout manager
 * and gives it a PersonGridDataSourceAdapter. When there are people to show, it also adds a
 * load-on-demand behavior whose listener asks the view model for more results. When the element's
 * Items change, the work is posted to the control's message queue and merged into the adapter in
 * place: shown people are reordered, new ones inserted and missing ones removed, so existing tiles
 * keep their wrappers. A click selects a person and records its position for restoring the scroll;
 * a long press asks the element to show the person's large image.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Graphics;
using Android.Widget;
using Android.Views;
using Android.Content;
using Android.OS;
using TorteZa;
using TorteZa.Droid;
using TorteZa.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using TorteZa.Views._ListViews;
using Com.Telerik.Widget.List;
using Android.Support.V7.Widget;
using XLabs.Platform.Device;
using TorteZa.Helpers;
using TorteZa.ViewModels;
using TorteZa.Models;
using TorteZa.Droid.Helpers;
using Console = System.Diagnostics.Debug;

[assembly: ExportRenderer(typeof(PersonGridListView), typeof(TorteZa.Droid.CustomRenderer.PersonGridListViewRenderer))]
namespace TorteZa.Droid.CustomRenderer
{
    public class PersonGridListViewRenderer : Xamarin.Forms.Platform.Android.ViewRenderer<PersonGridListView, RadListViewScroll>
    {
        /// <summary>
        /// UpdateDataSet skips notifying while fewer than 50 ms have passed since this time.
        /// </summary>
        DateTime lastUpdateTime = DateTime.MinValue;
        bool onBind;

        public void setAdapter(ElementChangedEventArgs<PersonGridListView> e)
        {
            // Any failure while building the adapter or the behavior is swallowed, leaving the
            // list as far as it got.
            try
            {
                // The adapter is built from the element's Items as they are now. In this renderer,
                // later changes reach it through OnPropertyChangedHandler.
                var adapter = new PersonGridDataSourceAdapter((Forms.Context as Activity), e.NewElement, this.Control);
                Control.SetAdapter(adapter);

                // The behavior is attached only when the first batch is not empty. The adapter
                // gets the same behavior, so its bind-time trigger can start loads.
                if (adapter.ItemCount > 0)
                {
                    LoadOnDemandBehavior lodBehavior = new LoadOnDemandBehavior();
                    Control.AddBehavior(lodBehavior);
                    adapter.loadBehaviour = lodBehavior;
                    lodBehavior.Mode = LoadOnDemandBehavior.LoadOnDemandMode.Automatic;

                    //Подгружаем в список еще
                    PersonGridLoadListener lodListener = new PersonGridLoadListener(adapter, Element, lodBehavior);
                    lodBehavior.AddListener(lodListener);
                }
            }
            catch (Exception) { }
        }

        protected override void OnElementChanged(ElementChangedEventArgs<PersonGridListView> e)
        {
            base.OnElementChanged(e);

            if (Control == null)
            {
                RadListViewScroll list = new RadListViewScroll(Xamarin.Forms.Forms.Context);

                list.SetPadding(0, 0, 0, 0);
                // ListView_Touch leaves each touch unhandled, so the event still goes on to the
                // list's own touch handling.
                list.Touch += ListView_Touch;


                MyGridLayoutManager llm = new MyGridLayoutManager(Xamarin.Forms.Forms.Context, Constant.RowLength, LinearLayoutManager.Vertical, false);
                list.SetLayoutManager(llm);
                llm.parent = list;

                SetNativeControl(list);
            }

            if (e.OldElement != null)
            {
                // Both handlers are removed before being added again for the new element, so a
                // reattached renderer reports each click once.
                Control.ItemClick -= clicked;
                Control.ItemLongClick -= longclicked;
            }

            if (e.NewElement != null)
            {
                setAdapter(e);

                Control.ItemClick += clicked;
                Control.ItemLongClick += longclicked;

                // Example: with lastPosition 20 and 30 tiles, the list scrolls to 14. With
                // lastPosition 3 it scrolls to 0. With only 15 tiles it scrolls to 0, and with no
                // tiles it does not scroll.
                if (lastPosition > 0)
                {
                    if (Control.GetAdapter().ItemCount > lastPosition)
                    {
                        Control.ScrollToPosition(Math.Max(lastPosition - 6, 0));
                    }
                    else if (Control.GetAdapter().ItemCount > 0)
                    {
                        Control.ScrollToPosition(0);

                    }
                }
            }
        }

        void ListView_Touch(object sender, Android.Views.View.TouchEventArgs e)
        {
            e.Handled = false;
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // Every property change is queued on the control and handled later on the UI thread,
            // outside the change notification. The handler ignores all but the Items property.
            Control.Post(() =>
            {
                OnPropertyChangedHandler(e);
            });
        }

        void OnPropertyChangedHandler(PropertyChangedEventArgs e)
        {
            if (e.PropertyName == PersonGridListView.ItemsProperty.PropertyName)
            {
                // ReSharper disable once PossibleNullReferenceException
                if (Control == null)
                {
                    return;
                }

                // IsLoading keeps passes from overlapping. A change that arrives while it is set
                // is dropped, not retried.
                if (Control.IsLoading)
                {
                    return;
                }

                // While the list computes its layout, the pass is retried after 100 ms through
                // WaitAndExecute, unless the lastUpTime test holds. A retried pass goes through
                // all these checks again.
                if (Control.IsComputingLayout)
                {
                    if (Control.lastUpTime != DateTime.MinValue && Control.lastUpTime.Subtract(DateTime.Now).TotalSeconds >= 2)
                    {
                    }
                    else
                    {
                        //Если в данный момент происходит перерисовка, то ждем 100 милисекунд и запускаем
                        //обработку события еще раз.
                        WaitAndExecute(100, new Action(() => { OnPropertyChangedHandler(e); }));
                        return;
                    }
                }

                Control.IsLoading = true;

                //Ссылка на адаптер, через которую мы будем изменять данные, выводимые через листвью
                PersonGridDataSourceAdapter dataSourceAdapter = (PersonGridDataSourceAdapter)Control.GetAdapter();

                // Удаляем завершающий елемент. Он в любом случае будет добавлен заного
                if (dataSourceAdapter.Items.Count > 1 && ((UserWrapper)dataSourceAdapter.GetItem(dataSourceAdapter.Items.Count - 1)).user.Id == 0)
                {
                    dataSourceAdapter.Remove(dataSourceAdapter.Items.Count - 1);
                }

                // Used as a set of the user ids currently shown. Only the keys are read, and a
                // duplicate id is recorded once.
                Dictionary<int, int> shownIds = new Dictionary<int, int>();
                bool changed = false;

                foreach (var item in dataSourceAdapter.Items)
                {
                    if (!shownIds.ContainsKey(((UserWrapper)item).user.Id))
                    {
                        shownIds.Add(((UserWrapper)item).user.Id, 1);
                    }
                }

                // pos counts only the non-null items with a nonzero Id, so it is the slot that
                // item should take in the adapter.
                int pos = -1;

                foreach (var item in Element.Items.ToList())
                {
                    if (item != null && item.Id != 0)
                    {
                        pos++;
                        // An id that is already shown has its tile moved to pos when it sits
                        // further down (someone before it left the list, or it moved up), and is
                        // compared with it there. That entry is replaced only when the online
                        // state differs. Any other item is inserted at pos.
                        if (dataSourceAdapter.ItemCount > pos && shownIds.ContainsKey(item.Id))
                        {
                            // The search starts at pos, so tiles already placed before pos are not
                            // moved again. Example: tiles [A, B, C] and Items [B, C, D]. B moves
                            // to 0, giving [B, A, C]. C moves to 1, giving [B, C, A]. D is
                            // inserted at 2, giving [B, C, D, A]. The removal loop below then
                            // drops A.
                            var shown = dataSourceAdapter.Items.Cast<UserWrapper>().Skip(pos).FirstOrDefault(w => w.user.Id == item.Id);
                            if (shown != null && shown != dataSourceAdapter.GetItem(pos))
                            {
                                dataSourceAdapter.Remove(shown);
                                dataSourceAdapter.Add(pos, shown);
                                changed = true;
                            }
                            if (item.IsOnline != ((UserWrapper)dataSourceAdapter.GetItem(pos)).user.IsOnline)
                            {
                                ((UserWrapper)dataSourceAdapter.GetItem(pos)).user = item;
                            }
                        }
                        else
                        {
                            // A new wrapper is created only for ids not already shown; people
                            // already shown keep their wrapper object.
                            dataSourceAdapter.Add(pos, new UserWrapper(item));
                            changed = true;
                        }
                    }
                }

                // Removes the people no longer in Element.Items, whose tiles are now after the
                // others; j is stepped back after Remove so the tile that moves into slot j is
                // checked as well.
                for (var j = 0; j < dataSourceAdapter.ItemCount; j++)
                {
                    var shownId = ((UserWrapper)dataSourceAdapter.GetItem(j)).user.Id;
                    if (shownId != 0 && !Element.Items.Any(item => item != null && item.Id == shownId))
                    {
                        dataSourceAdapter.Remove(j); j--;
                        changed = true;
                    }
                }

                if (changed)
                {
                    // The adapter is notified only when a tile was moved, inserted or removed.
                    // Swapping the user inside a wrapper at pos does not set the flag.
                    UpdateDataSet();
                }

                
                // This is called whether or not anything changed, so the list is told loading has
                // finished after every Items pass that gets this far.
                dataSourceAdapter.NotifyLoadingFinished();

                Control.IsLoading = false;
            }
        }

        /// <summary>
        /// Вызывает заданное действие через указанное время. Без зависаний
        /// </summary>
        /// <param name="milisec"></param>
        /// <param name="actionToExecute"></param>
        async void WaitAndExecute(int milisec, Action actionToExecute)
        {
            await Task.Delay(milisec);
            actionToExecute();
        }

        /// <summary>
        /// Вызвающается при каждом изменении списка с целью уведомления адаптера об изменениях
        /// </summary>
        protected void UpdateDataSet()
        {
            // Example: a call 30 ms after lastUpdateTime returns without notifying. At 60 ms, the
            // adapter reports the whole data set as changed.
            if (System.DateTime.Now.Subtract(lastUpdateTime).TotalMilliseconds < 50)
            {
                return;
            }

            ((PersonGridDataSourceAdapter)Control.GetAdapter()).NotifyDataSetChanged();
        }

        void clicked(object sender, RadListView.ItemClickEventArgs e)
        {
            // Recorded so OnElementChanged can scroll back near this tile when the grid is set up
            // again.
            lastPosition = e.P0;

            Element.NotifyItemSelected(((UserWrapper)((PersonGridDataSourceAdapter)Control.GetAdapter()).GetItem(e.P0)).user);
        }

        /// <summary>
        /// Static, so it outlives this renderer instance and is shared by every people grid.
        /// </summary>
        private static int lastPosition;

        void longclicked(object sender, RadListView.ItemLongClickEventArgs e)
        {
            // A long press opens the person's large photo through the element and does not change
            // lastPosition.
            SetSelectedIndex(e.P0);
        }

        /// <summary>
        /// Показываем большое изображение элемента с заданной позиции
        /// </summary>
        /// <param name="position"></param>
        void SetSelectedIndex(int position)
        {
            var adapter = (PersonGridDataSourceAdapter)Control.GetAdapter();
            var item = adapter.Items[position];

            Element.ShowBigImage(((UserWrapper)item).user.Uri);
        }

        void headerclicked(object sender, EventArgs eventArgs)
        {
            Element.NotifyHeaderClicked();
        }
    }
}
