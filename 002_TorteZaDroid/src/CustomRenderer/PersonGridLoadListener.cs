/*
 * Drives paging for the people grid's load-on-demand behavior. Each load start records how many
 * people the view holds and asks its BaseViewModel for more results. Each load finish compares the
 * count with that record. After three finishes in a row with no new people, loading is ended, and
 * the next start disables the behavior; bFinish is not reset anywhere in this class.
 */
using System;
using System.Linq;
using Com.Telerik.Widget.List;
using TorteZa.ViewModels;
using TorteZa.Views._ListViews;
using Xamarin.Forms;

namespace TorteZa.Droid.CustomRenderer
{
    public class PersonGridLoadListener : Java.Lang.Object, LoadOnDemandBehavior.ILoadOnDemandListener
    {
        private readonly LoadOnDemandBehavior behavior;
        private readonly ListViewAdapter listViewAdapter;
        private readonly PersonGridListView view;
        private bool bFinish;
        private int countBefore;
        int finishCount;

        public PersonGridLoadListener(ListViewAdapter adapter, View view, LoadOnDemandBehavior behavior)
        {
            listViewAdapter = adapter;
            this.view = (PersonGridListView)view;
            this.behavior = behavior;
        }
        public void OnLoadFinished()
        {
            // Example: counts of 40, 40 and 40 after three loads push finishCount to 3, which ends
            // loading. Any growth in between resets the streak to 0.
            if (view.Items.Count() == countBefore)
            {
                finishCount++;
                if (finishCount > 2)
                {
                    bFinish = true;
                    behavior.EndLoad();
                }

            }
            else
            {
                finishCount = 0;
            }
        }

        public void OnLoadStarted()
        {
            if (!bFinish)
            {
                countBefore = view.Items.Count();
                ((BaseViewModel)view.BindingContext).RunSearchResultMore();
            }
            else
            {
                // MaxRemainingItems is set to -1 and the behavior is disabled on the first load
                // start after the results ran out.
                behavior.MaxRemainingItems = -1;
                behavior.Enabled = false;
                behavior.EndLoad();
            }

        }
    }
}
