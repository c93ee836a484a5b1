/*
 * Wraps an inflated detail-field row: it finds the row's image, caption and value views and binds
 * the view model's DisplayText to the value text view through a BindingManager.
 */
using Android.Views;
using Android.Widget;
using MobileClient.Core.ViewModels;
using MvvmBase.DataBinding;

namespace MobileClient.Android
{
	public class DetailItemView
	{
		private BindingManager bindingManager;
		public View view;
		public ImageView imageView;
		public TextView captionTextView;
		public TextView valueTextView;

		public DetailItemView(View view, DetailFieldViewModel viewModel)
		{
			this.bindingManager = new BindingManager(viewModel);
			this.view = view;
			this.imageView = view.FindViewById<ImageView>(Resource.Id.fielddetail_image);
			this.valueTextView = view.FindViewById<TextView>(Resource.Id.fielddetail_value);
			this.captionTextView = view.FindViewById<TextView>(Resource.Id.fielddetail_caption);

			// DisplayText is the only binding set up here; the image and caption views are found
			// but not bound.
			this.bindingManager.AddBinding<string>("DisplayText", (obj) => { this.valueTextView.Text = obj; });
		}
	}
}
