/*
 * Supplies the rows of a Telerik RadListView that shows notifications. Notifications are wrapped
 * in Java objects so the native adapter can hold them. GetItemViewType picks a layout by whether a
 * notification has a second image, OnCreateItemViewHolder inflates that layout and scales its
 * sizes by AppHelper.FontX, and OnBindItemViewHolder fills in texts, images and the tags that the
 * click handlers read back. A tap on the first image reports the sender to the list element, and a
 * tap on the second opens the photo comments screen. NotificationListLoadListener asks the view
 * model for more results on demand and switches loading off after repeated loads that add nothing;
 * errors in these methods are caught and shown as a toast titled with the method's name.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using Android.Widget;
using Com.Telerik.Widget.List;
using Plugin.Toasts;
using TorteZa.DAL;
using TorteZa.Droid.Helpers;
using TorteZa.Helpers;
using TorteZa.Models;
using TorteZa.Models.PageModels;
using TorteZa.Models.ElraTor;
using TorteZa.ViewModels;
using TorteZa.ViewModels.CommonPages;
using Xamarin.Forms;
using Color = Android.Graphics.Color;
using Object = Java.Lang.Object;
using View = Android.Views.View;

namespace TorteZa.Droid.CustomRenderer
{
   
        class NotificationsDataSourceAdapter : ListViewDataSourceAdapter
        {
            /// <summary>
            /// Passed to RenderHelper.assignImage.
            /// </summary>
            private readonly Android.App.Activity context;
            public LoadOnDemandBehavior loadOnDemandBehavior;
            public NotificationListLoadListener loadListener;

            public RadListView lv;
            /// <summary>
            /// The list whose NotifyPersonClicked an avatar tap (clicked2) calls.
            /// </summary>
            public Views._ListViews.NotificationsListView element;
            /// <summary>
            /// Set once by the static constructor and applied to both description texts of every
            /// row.
            /// </summary>
            static Typeface CurrentFont;

            public IList<NotificationWrapper> tableItems;
            /// <summary>
            /// Shared by every instance because it is static; nothing reads or writes it.
            /// </summary>
            public static Dictionary<ImageView, EventHandler> dicImage2Handler = new Dictionary<ImageView, EventHandler>();

            /// <summary>
            /// The base list is built from a copy of view.Items, so later additions to the
            /// element's collection do not reach this adapter through that list.
            /// </summary>
            public NotificationsDataSourceAdapter(Android.App.Activity context, Views._ListViews.NotificationsListView view, RadListView lv)
                : base(wrap(new List<Notification>(view.Items)))
            {
                this.context = context;
                this.element = view;
                this.lv = lv;
            }
            
            /// <summary>
            /// Runs once, before the type is first used, and needs Forms.Context to be set. Both
            /// fonts are put into the shared RenderHelper cache under their file names and loaded
            /// from assets only on a miss; CurrentFont ends up as the 8422.otf face, the same one
            /// the comment list header uses.
            /// </summary>
            static NotificationsDataSourceAdapter()
            {
                Typeface tooldFont1 = RenderHelper.TypefaceCache.ContainsKey("8422.otf") ? RenderHelper.TypefaceCache["8422.otf"] : null;
                if (tooldFont1 == null) { tooldFont1 = Typeface.CreateFromAsset(Forms.Context.Assets, "8422.otf"); RenderHelper.TypefaceCache["8422.otf"] = tooldFont1; }

                Typeface tooldFont2 = RenderHelper.TypefaceCache.ContainsKey("8423.otf") ? RenderHelper.TypefaceCache["8423.otf"] : null;
                if (tooldFont2 == null) { tooldFont2 = Typeface.CreateFromAsset(Forms.Context.Assets, "8423.otf"); RenderHelper.TypefaceCache["8423.otf"] = tooldFont2; }
                
                Typeface tooldFont3 = RenderHelper.TypefaceCache.ContainsKey("8422.otf") ? RenderHelper.TypefaceCache["8422.otf"] : null;
                if (tooldFont3 == null) { tooldFont3 = Typeface.CreateFromAsset(Forms.Context.Assets, "8422.otf"); RenderHelper.TypefaceCache["8422.otf"] = tooldFont3; }

                CurrentFont = tooldFont3;
            }

            /// <summary>
            /// If an exception occurs, a toast is shown on the main thread and null is returned,
            /// which the constructor then passes to the base class.
            /// </summary>
            public static System.Collections.IList wrap(List<Notification> notifications)
            {
                try
                {
                    List<NotificationWrapper> result = new List<NotificationWrapper>();
                    foreach (var Notification in notifications)
                    {
                        result.Add(new NotificationWrapper(Notification));
                    }
                    return result;
                }
                catch (System.Exception e)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DependencyService.Get<IToastNotificator>().Notify(new NotificationOptions() { Title = "wrap", Description = e.Message, IsClickable = false });
                    });

                    return null;
                }
            }
            /// <summary>
            /// Returns 3 when Image2 is non-empty and 2 otherwise. If p0 is not a
            /// NotificationWrapper, the cast fails and 0 is returned; OnCreateItemViewHolder tests
            /// only for 3, so 0 and 2 get the same layout.
            /// </summary>
            public override int GetItemViewType(global::Java.Lang.Object p0)
            {
                try
                {
                    NotificationWrapper item = (NotificationWrapper)p0;
                    if (!string.IsNullOrEmpty(item.Notification.Image2))
                    {
                        return 3;
                    }
                    else { return 2; }
                }
                catch (System.Exception e)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DependencyService.Get<IToastNotificator>().Notify(new NotificationOptions() { Title = "GetItemViewType", Description = e.Message, IsClickable = false });
                    });

                    return 0;
                }
            }
            /// <summary>
            /// Rows are recycled, so any field not set here keeps the value from the previous
            /// entry. DescText2 is emptied when BottomDescription is null, and Image1 cleared when
            /// Image1 is null.
            /// </summary>
            public override void OnBindItemViewHolder(ListViewHolder holder, Object entity)
            {
                try
                {
                    var myHolder = (NotificationViewHolder)holder;

                    var notification = ((NotificationWrapper)entity).Notification;
                    // RemoveKey1 serves as the task id, both in the custom tag around
                    // BottomDescription and as the photo id for the second image.
                    string TaskId = notification.RemoveKey1;
                    
                    // Description is wrapped in html and body tags and parsed with ChatImageGetter
                    // for images and ChatTagHandler for custom tags, with
                    // NotificationsListViewModel as the page to return to.
                    ISpanned Description = Html.FromHtml("<html><body>" + notification.Description + "</body></html>",
                        new ChatImageGetter(), new ChatTagHandler() { BackPageType = typeof(NotificationsListViewModel) });
                    myHolder.DescText1.TextFormatted = Description;


                    if (notification.BottomDescription != null)
                    {
                        // When Description contains the phrase "комментарий к", BottomDescription
                        // is wrapped in a pca_ tag that carries the task id, so ChatTagHandler
                        // receives the id with the text; e.g. task 57 gives <pca_57>text</pca>.
                        if (notification.Description.Contains("комментарий к"))
                        {
                            string Removed = "<pca_" + TaskId + ">" + notification.BottomDescription + "</pca>";

                            myHolder.DescText2.TextFormatted = Html.FromHtml(Removed,
                                new ChatImageGetter(), new ChatTagHandler() { BackPageType = typeof(NotificationsListViewModel) });
                        }
                        else
                        {
                            myHolder.DescText2.TextFormatted = Html.FromHtml(notification.BottomDescription,
                                new ChatImageGetter(), new ChatTagHandler() { BackPageType = typeof(NotificationsListViewModel) });
                        }
                    
                    }
                    else
                    {
                        myHolder.DescText2.Text = "";
                    }
                    

                    // "g" is the .NET general pattern of short date plus short time in the current
                    // culture.
                    myHolder.NotificationTimeText.Text = notification.CreatedDate.ToString("g");

                    // clicked2 reads the notification back from this tag.
                    myHolder.Image1.Tag = entity;

                    // A null Image1 is passed on as a null Uri.
                    RenderHelper.assignImage(myHolder.Image1, context, notification.Image1 != null ? new System.Uri(notification.Image1) : null);

                    // Only view type 3 rows reach this branch, and holders are reused only within
                    // one view type, so a reused photo row always gets a fresh Image2 tag here.
                    if (!string.IsNullOrEmpty(notification.Image2))
                    {
                        RenderHelper.assignImage(myHolder.Image2, context, new System.Uri(notification.Image2));

                        // The model uses the current user as both correspondent and photo owner,
                        // with the 690 image uri of the task id as the photo; image2_Clicked opens
                        // it from the tag.
                        UserV1 CurUser = new UserV1(UserDAL.CurrentUser);
                        var url0 = ImageHelper.GetImageUri690(TaskId);
                        Photo p = new Photo() { Id = TaskId, Url = new System.Uri(url0) };
                        PhotoCommentsModel photoCommentsModel = new PhotoCommentsModel()
                        {
                            correspondentAva = new System.Uri(CurUser.Image),
                            correspondentId = CurUser.Id,
                            correspondentPres = CurUser.Name,
                            photo = p,
                            userPhotoOwner = CurUser,
                        };

                        myHolder.Image2.Tag = new PhotoCommentWrapper(photoCommentsModel);
                    }
                }
                catch (System.Exception e)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DependencyService.Get<IToastNotificator>().Notify(new NotificationOptions() { Title = "OnBindItemViewHolder", Description = e.Message, IsClickable = false });
                    });
                }
            }
            public override ListViewHolder OnCreateItemViewHolder(ViewGroup parent, int viewType)
            {
                try
                {
                    var inflater = LayoutInflater.From(parent.Context);
                    View view;
                    // viewType 3 gets the layout with a photo; every other value gets the one
                    // without an image.
                    if (viewType == 3)
                    {
                        view = inflater.Inflate(Resource.Layout.NotificationIcon_with_photo, parent, false);
                    }
                    else
                    {
                        view = inflater.Inflate(Resource.Layout.NotificationIcon_with_photo_without_image, parent, false);
                    }

                    // Scale factor for the row. Images grow by x times 1.2, the row and its
                    // top-right layout by x times 1.5, and text sizes by x alone; e.g. with x = 1,
                    // a 40 px image becomes 48 px and a 100 px row becomes 150 px.
                    float x = (float)AppHelper.FontX;

                    TextView descr1 = (TextView)view.FindViewById(Resource.Id.DescText1);
                    TextView descr2 = (TextView)view.FindViewById(Resource.Id.DescText2);
                    TextView notificationTimeText = (TextView)view.FindViewById(Resource.Id.NotificationTimeText);
                    ImageView image1 = (ImageView)view.FindViewById(Resource.Id.Image1);
                    LinearLayout Line = (LinearLayout)view.FindViewById(Resource.Id.the_right_top_layout);
                    image1.LayoutParameters.Width = (int)(image1.LayoutParameters.Width*x*1.2); image1.LayoutParameters.Height = (int)(image1.LayoutParameters.Height*x*1.2);
                    
                    if (viewType == 3)
                    {
                        ImageView image2 = (ImageView)view.FindViewById(Resource.Id.Image2);
                        image2.LayoutParameters.Width = (int)(image2.LayoutParameters.Width * x *1.2); image2.LayoutParameters.Height = (int)(image2.LayoutParameters.Height * x * 1.2);
                        // Removing before adding keeps at most one subscription of this handler on
                        // the view.
                        image2.Click -= new EventHandler(image2_Clicked);
                        image2.Click += new EventHandler(image2_Clicked);
                    }
                    
                    view.LayoutParameters.Height = (int)(view.LayoutParameters.Height * x * 1.5);
                    Line.LayoutParameters.Height = (int)(Line.LayoutParameters.Height * x * 1.5);
                    
                    descr1.Typeface = CurrentFont; descr1.SetTextSize(Android.Util.ComplexUnitType.Px, descr1.TextSize * x);
                    descr1.Ellipsize = TextUtils.TruncateAt.End;
                    // LinkMovementMethod makes links in the parsed html tappable.
                    descr1.MovementMethod = LinkMovementMethod.Instance;
                    image1.Click -= new EventHandler(clicked2);
                    image1.Click += new EventHandler(clicked2);

                    // The second description is fixed at two lines and cut off with an ellipsis at
                    // the end.
                    descr2.Typeface = CurrentFont; descr2.SetLines(2); descr2.SetTextSize(Android.Util.ComplexUnitType.Px, descr2.TextSize * x);
                    descr2.Ellipsize = TextUtils.TruncateAt.End;
                    descr2.MovementMethod = LinkMovementMethod.Instance;

                    // The time text is scaled by x as well, once like the descriptions.
                    notificationTimeText.SetTextSize(Android.Util.ComplexUnitType.Px, notificationTimeText.TextSize * x);

                    return new NotificationViewHolder(view);
                }
                catch (System.Exception e)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DependencyService.Get<IToastNotificator>().Notify(new NotificationOptions() { Title = "OnCreateItemViewHolder", Description = e.Message, IsClickable = false });
                    });

                    return null;
                }
            }
            /// <summary>
            /// Reads the PhotoCommentWrapper stored by OnBindItemViewHolder and navigates only when
            /// correspondentId is zero or more, with NotificationsListViewModel as the back page.
            /// </summary>
            private void image2_Clicked(object sender, EventArgs e)
            {
                try
                {
                    ImageView btn = (ImageView)sender;

                    PhotoCommentWrapper item = (PhotoCommentWrapper)btn.Tag;
                    PhotoCommentsModel model = item.model;
                    if (model.correspondentId >= 0)
                    {
                        BaseViewModel.Navigation.NavigateTo(PhotoCommentsTelerikScreenViewModel.getScreen(model), typeof(NotificationsListViewModel), null);
                    }
                }
                catch (System.Exception ex)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DependencyService.Get<IToastNotificator>().Notify(new NotificationOptions() { Title = "image2_Clicked", Description = ex.Message, IsClickable = false });
                    });
                }
            }
            /// <summary>
            /// Reports the FromId of the notification tagged on Image1 to the list element, but
            /// only when its OwnerId is zero or more.
            /// </summary>
            private void clicked2(object sender, EventArgs e)
            {
                try
                {
                    ImageView btn = (ImageView)sender;

                    Notification notificationModel = ((NotificationWrapper)btn.Tag).Notification;
                    if (notificationModel.OwnerId >= 0)
                    {
                        element.NotifyPersonClicked(notificationModel.FromId);

                    }
                }
                catch (System.Exception ex)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DependencyService.Get<IToastNotificator>().Notify(new NotificationOptions() { Title = "clicked2", Description = ex.Message, IsClickable = false });
                    });
                }
            }
            void longclicked(object sender, View.LongClickEventArgs longClickEventArgs)
            {

            }
            void touched(object sender, EventArgs eventArgs)
            {

            }

        }

        /// <summary>
        /// Looks each child view up once, when the row is created, so binding does not search the
        /// view tree again.
        /// </summary>
        class NotificationViewHolder : ListViewHolder
        {
            public ImageView Image1;
            public ImageView Image2;
            public TextView DescText1;
            public TextView DescText2;
            public TextView NotificationTimeText;
            public NotificationViewHolder(View itemView) : base(itemView)
            {
                Image1 = (ImageView)itemView.FindViewById(Resource.Id.Image1);
                Image2 = (ImageView)itemView.FindViewById(Resource.Id.Image2);
                DescText1 = (TextView)itemView.FindViewById(Resource.Id.DescText1);
                DescText2 = (TextView)itemView.FindViewById(Resource.Id.DescText2);
                NotificationTimeText = (TextView)itemView.FindViewById(Resource.Id.NotificationTimeText);
            }
        }

        /// <summary>
        /// Derives from Java.Lang.Object so it can be stored in a view's Tag.
        /// </summary>
        class PhotoCommentWrapper : Object
        {
            public PhotoCommentsModel model;
            public PhotoCommentWrapper(PhotoCommentsModel m)
            {
                model = m;
            }
        }

        /// <summary>
        /// A Java object wrapper so the native adapter can hold each notification and pass it back.
        /// </summary>
        class NotificationWrapper : Object
        {
            public Notification Notification;
            public NotificationWrapper(Notification Notification)
            {
                this.Notification = Notification;
            }
        }

        /// <summary>
        /// Drives load on demand for the notification list. Each load records the row count and
        /// asks the view's BaseViewModel for more results, and loading ends once repeated loads add
        /// no rows.
        /// </summary>
        class NotificationListLoadListener : Object, LoadOnDemandBehavior.ILoadOnDemandListener
        {

            readonly LoadOnDemandBehavior behavior;
            readonly ListViewAdapter listViewAdapter;
            readonly Xamarin.Forms.View view;

            /// <summary>
            /// Becomes true after three loads in a row leave the count unchanged; bFinishCount
            /// counts those loads and is reset when a load changes the count.
            /// </summary>
            bool bFinish;
            int bFinishCount;

            public NotificationListLoadListener(ListViewAdapter adapter, Xamarin.Forms.View view, LoadOnDemandBehavior behavior)
            {
                listViewAdapter = adapter;
                this.view = view;
                this.behavior = behavior;
            }

            /// <summary>
            /// Row count taken when the last load started, compared in OnLoadFinished.
            /// </summary>
            int countBefore;

            public void OnLoadFinished()
            {
                try
                {
                    // Example: 20 rows both before and after three loads in a row gives
                    // bFinishCount 1, 2, 3, and at 3 loading ends; any load that changes the count
                    // resets it to 0.
                    if (listViewAdapter.ItemCount == countBefore)
                    {
                        bFinishCount++;
                        if (bFinishCount > 2)
                        {
                            bFinish = true;
                            behavior.EndLoad();
                        }
                    }
                    else
                    {
                        bFinishCount = 0;
                    }
                }
                catch (System.Exception e)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DependencyService.Get<IToastNotificator>().Notify(new NotificationOptions() { Title = "OnLoadFinished", Description = e.Message, IsClickable = false });
                    });
                }
            }

            public void OnLoadStarted()
            {
                try
                {
                    // Once bFinish is set, further load requests switch the behavior off instead
                    // of loading.
                    if (!bFinish)
                    {
                        // The view's BindingContext must be a BaseViewModel; otherwise the cast
                        // throws and a toast is shown.
                        countBefore = listViewAdapter.ItemCount;
                        ((BaseViewModel)(view.BindingContext)).RunSearchResultMore();
                    }
                    else
                    {
                        behavior.MaxRemainingItems = -1;
                        behavior.Enabled = false;
                        behavior.EndLoad();
                    }
                }
                catch (System.Exception e)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DependencyService.Get<IToastNotificator>().Notify(new NotificationOptions() { Title = "OnLoadStarted", Description = e.Message, IsClickable = false });
                    });
                }
            }
        }

    
}
