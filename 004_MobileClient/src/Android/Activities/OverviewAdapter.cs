/*
 * Builds the lists of sub views. OverviewAdapter renders one row per MobileView with icon, caption
 * and description, followed by a logout row. OverviewListFactory builds a tab's list from a
 * MainController and turns row clicks into sub view selections.
 */
using System;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using Android.OS;
using Android.Widget;

using Resco.Controls.AdvancedList;
using MobileClient.Core.Controllers;
using MobileClient.Core.Controllers.Abstract;
using MobileClient.Core.Displays;

using Color = Android.Graphics.Color;
using MobileClient.Core;
using MobileClient.Core.Model;
namespace MobileClient.Android.Activities
{
    class OverviewAdapter : BaseAdapter<MobileView>
    {
        LayoutInflater inflater;
        ApplicationManager appManager;
        MobileView[] views;

        public OverviewAdapter(Context context, ApplicationManager appManager, MobileView[] views)
        {
            this.inflater = LayoutInflater.From(context);
            this.appManager = appManager;
            this.views = views;
        }

        /// <summary>
        /// Valid only for positions below views.Length; the logout row has no MobileView behind it.
        /// </summary>
        public override MobileView this[int position]
        {
            get
            {
                return views[position];
            }
        }

        public override int Count
        {
            get 
            {
                // One row beyond the views is the logout entry, e.g. 4 views give 5 rows.
                return views.Length + 1;
            }
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // convertView is the View that's potentially being recycled.
            if (convertView == null)
            {
                convertView = inflater.Inflate(Resource.Layout.OverviewItem, parent, false);
            }
            ImageView itemImage = convertView.FindViewById<ImageView>(Resource.Id.icon);
            TextView captionRow1 = convertView.FindViewById<TextView>(Resource.Id.captionRow1);
            TextView captionRow2 = convertView.FindViewById<TextView>(Resource.Id.captionRow2);

            // Recycled rows keep earlier values, so each branch sets the icon visibility and both
            // captions.
            if (position < views.Length) {
				MobileView item = this[position];

				// An icon that is missing or not a Drawable becomes null, and the image view is
				// then hidden.
				Drawable rawImage = item.GetIcon(appManager, false) as Drawable;

				itemImage.SetImageDrawable(rawImage);
				itemImage.Visibility = rawImage != null ? ViewStates.Visible : ViewStates.Gone;

				captionRow1.Text = item.Caption;
				captionRow2.Text = item.Description;
            } else {
                itemImage.Visibility = ViewStates.Gone;
                captionRow1.Text = MobileClient.Core.Resources.CoreResources.Logout;
                captionRow2.Text = "";
            }


            return convertView;
        }
    }

    /// <summary>
    /// Tab content factory that needs both an activity and a main controller and throws at
    /// construction if either is null.
    /// </summary>
    class OverviewListFactory : Java.Lang.Object, TabHost.ITabContentFactory
    {
        Activity activity;
        MainController mainController;
        public OverviewListFactory(Activity activity, MainController mainController)
        {
            if(activity == null)
                throw new ArgumentNullException("activity");
            if (mainController == null)
                throw new ArgumentNullException("mainController");

            this.activity = activity;
            this.mainController = mainController;
        }

        public View CreateTabContent(string tag)
        {
			View contentView = activity.LayoutInflater.Inflate(Resource.Layout.OverviewContainer, null);

			ListView listView = contentView.FindViewById<ListView>(Resource.Id.overview_list);
			// The list shows a snapshot of the sub views taken when the tab content is created.
			listView.Adapter = new OverviewAdapter(activity, mainController.AppManager, mainController.SubViews.ToArray());

            listView.ItemClick += listView_ItemClick;

            return contentView;
        }

        void listView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
			// Positions map directly onto sub views; the logout row lies past the end, so
			// ElementAtOrDefault passes null to the command there.
			mainController.SubViewSelectedCommand.ExecuteIfPossible(mainController.SubViews.ElementAtOrDefault(e.Position));
        }
    }
}
