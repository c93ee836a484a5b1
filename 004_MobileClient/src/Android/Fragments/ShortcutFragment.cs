/*
 * Lists the controller's fields that have display text for the current row as caption-and-value
 * items, ordered by Position, and forwards taps to the controller. OnCreateViewOverride waits for
 * MvvmLoadDataAsync before reading Fields and Row, then records each inflated item view against
 * its field in fieldGuiMapping; listItem_Click looks up the tapped view there.
 */
namespace MobileClient.Android.Fragments
{
	using System.Collections.Generic;
	using System.Linq;
	using global::Android.App;
	using global::Android.Content;
	using global::Android.OS;
	using global::Android.Views;
	using global::Android.Widget;
	using MobileClient.Android.Fragments.Primitives;
	using MobileClient.Android.Managers;
	using MobileClient.Core;
	using MobileClient.Core.Controllers;
	using MobileClient.Core.Fields;

	public class ShortcutFragment : MControllerFragment<ShortcutController>
	{
		Dictionary<View, Field> fieldGuiMapping;

		public override View OnCreateViewOverride(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			// Blocks the calling thread until loading completes, so that Fields and Row are
			// populated before they are read below.
			Controller.MvvmLoadDataAsync().Wait();
			var root = inflater.Inflate(Resource.Layout.shortcutfragment, container, false);

			fieldGuiMapping = new Dictionary<View, Field>();
			var layout = root.FindViewById<LinearLayout>(Resource.Id.layout);

			foreach (Field field in this.Controller.Fields.OrderBy(field => field.Position))
			{
				if (field.HasDisplayText(this.Controller.Row))
				{
					var id = new ExtendedInfoId(ExtendedInfoIdPrefixes.Caption, field.Id);
					var listItem = inflater.Inflate(Resource.Layout.listitem, null);
					var caption = listItem.FindViewById<TextView>(Resource.Id.caption);
					var text = listItem.FindViewById<TextView>(Resource.Id.fieldtext);
					// If reading the caption or the text fails, the exception is shown and the
					// item is still added with whatever text was already set.
					try
					{
						caption.Text = field.Caption;
						text.Text = field.GetDisplayText(this.Controller.Row);
					}
					catch (System.Exception ex)
					{
						this.Controller.AppManager.ErrorService.ShowException(ex);
					}
					listItem.Click += listItem_Click;
					this.fieldGuiMapping.Add(listItem, field);
					layout.AddView(listItem);
				}
			}

			return root;
		}

		private void listItem_Click(object sender, System.EventArgs e)
		{
			View view = sender as View;
			Field field = null;
			// A view that is not in the map leaves field null, and the click is ignored.
			this.fieldGuiMapping.TryGetValue(view, out field);
			if (field != null)
			{
				// The action handler is bound to this fragment before the command runs.
				Controller.ActionHandler = new FragmentActionHandler(this, Activity);
				this.Controller.FieldSelectedCommand.ExecuteIfPossible(field);
			}
		}
	}
}
