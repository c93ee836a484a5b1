/*
 * Shows one data row's detail screen: a header with an optional icon and up to two header texts, a
 * body of grouped field rows, and overlay buttons for editing, saving, cancelling, deleting and
 * custom actions. The view is built once in OnCreateViewOverride. Its contents then follow
 * bindings on the DetailController's IsEditMode, Icon, DetailRow.HeaderFields and DetailRow
 * properties. Each body rebuild discards and re-creates the field rows and refills
 * detailItemViews, and taps on field rows and buttons go through the controller's commands. Which
 * overlay buttons appear depends on IsEditMode, CanEdit, CanDelete and ButtonFields at the moment
 * the overlay is built.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using MobileClient.Android.Activities;
using MobileClient.Android.Fragments.Primitives;
using MobileClient.Core.Controllers;
using System;
using System.Collections.Generic;
using System.Linq;
using MobileClient.Core.Fields;
using MobileClient.Core.ViewModels;
using MobileClient.Core.Resources;
using MobileClient.Data;
using MvvmBase;
using MobileClient.Core.Controllers.Abstract;
namespace MobileClient.Android.Fragments
{
	public class DetailFragment : MControllerFragment<DetailController>
	{
		/// <summary>
		/// The row whose PropertyChanged event currently has Controller_DataChanged attached. It is
		/// compared against Controller.Row so that the handler is moved, not stacked, when the row
		/// changes.
		/// </summary>
		private DataRow oldRow;
		private IMenuItem menuItemEdit;
		private IMenuItem menuItemDelete;
		private IMenuItem menuItemSave;
		private IMenuItem menuItemCancel;

		/// <summary>
		/// Holds one entry per field row currently shown in the body. The DetailRow binding clears
		/// and refills it on every rebuild, so it does not keep rows from an earlier layout.
		/// </summary>
		public List<DetailItemView> detailItemViews = new List<DetailItemView>();

		#region "Java overrides"
		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			// Without a controller the fragment leaves HasOptionsMenu unset, so no options-menu
			// callbacks are requested.
			if (Controller == null)
			{
				return;
			}
			HasOptionsMenu = true;
		}

		/// <summary>
		/// Inflates the layout once and registers the bindings that fill it. Later controller
		/// changes only re-run the binding callbacks, which work on the views captured here.
		/// </summary>
		public override View OnCreateViewOverride(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{

			var root = inflater.Inflate(Resource.Layout.DetailView, container, false);
			var editingView = root.FindViewById(Resource.Id.editingView);

			var headerContainer = root.FindViewById<ViewGroup>(Resource.Id.headerContainer);
			var contentContainer = root.FindViewById<ViewGroup>(Resource.Id.contentContainer);

			//Header
			var headerRow = inflater.Inflate(Resource.Layout.DetailGroupRow, headerContainer, false);
			var headerInnerLayout = headerRow.FindViewById<LinearLayout>(Resource.Id.groupInnerLayout);

			// The header holder goes into the inner layout of a group-row frame, and that frame
			// goes into headerContainer, so the header uses the same frame layout as the body
			// groups.
			var headerHolder = inflater.Inflate(Resource.Layout.DetailHeaderHolder, headerInnerLayout, false);
			var headerImageView = headerHolder.FindViewById<ImageView>(Resource.Id.headerImageView);
			var headerTextView1 = headerHolder.FindViewById<TextView>(Resource.Id.headerTextView1);
			var headerTextView2 = headerHolder.FindViewById<TextView>(Resource.Id.headerTextView2);
			headerInnerLayout.AddView(headerHolder);
			headerContainer.AddView(headerRow);

			// When edit mode is off, the editing-only part of the layout is set to Gone, which
			// removes it from layout rather than merely hiding it.
			BindingManager.AddBinding(s => s.IsEditMode, v =>
			editingView.Visibility = v ? ViewStates.Visible : ViewStates.Gone);

			// An icon value that is not an Android Drawable, including null, hides the image view.
			BindingManager.AddBinding(s => s.Icon, v =>
			{
				var d = v as global::Android.Graphics.Drawables.Drawable;
				if (d != null)
				{
					headerImageView.SetImageDrawable(d);
					headerImageView.Visibility = ViewStates.Visible;
				}
				else
				{
					headerImageView.Visibility = ViewStates.Gone;
				}
			});
			// Only the first two header fields are shown. A null list returns early and keeps the
			// previous texts, while an empty list clears both. Example: one field with text
			// "Smith" gives text1 "Smith", text2 null, and a visible container. If both texts end
			// up null or empty, the whole header container is hidden.
			BindingManager.AddBinding(s => s.DetailRow.HeaderFields, v =>
			{
				if (v == null) return;

				var field1 = v.ElementAtOrDefault(0);
				var field2 = v.ElementAtOrDefault(1);

				if (field1 != null)
					headerTextView1.Text = field1.DisplayText;
				else
					headerTextView1.Text = null;

				if (field2 != null)
					headerTextView2.Text = field2.DisplayText;
				else
					headerTextView2.Text = null;

				if (headerTextView1 != null && string.IsNullOrEmpty(headerTextView1.Text) &&
					headerTextView2 != null && string.IsNullOrEmpty(headerTextView2.Text))
				{
					headerContainer.Visibility = ViewStates.Gone;
				}
				else
				{
					headerContainer.Visibility = ViewStates.Visible;
				}
			});
			// Rebuilds the whole body on every DetailRow change. It reads Controller directly
			// rather than v, so the current IsEditMode decides between ContentFields and
			// EditFields. A null row or a null field list leaves the body empty.
			BindingManager.AddBinding(s => s.DetailRow, v =>
			{

				contentContainer.RemoveAllViews();
				detailItemViews.Clear();
				if (Controller.DetailRow == null)
					return;

				var contentFields = Controller.DetailRow.ContentFields;
				if (Controller.IsEditMode)
				{
					contentFields = Controller.DetailRow.EditFields;
				}

				if (contentFields == null)
					return;

				// One group row is created per distinct Group value, and fields keep their list
				// order within a group. Example: fields with groups 1, 1, 2 give two group rows
				// holding two fields and one field.
				var groups = (from item in contentFields
									select item.Group).Distinct().ToArray();

				for (var i = 0; i < groups.Length; i++)
				{
					var group = groups[i];
					var fieldsOfGroup = contentFields.Where(item => item.Group == group);
					var contentRow = inflater.Inflate(Resource.Layout.DetailGroupRow, contentContainer, false);
					var groupInnerLayout = contentRow.FindViewById<LinearLayout>(Resource.Id.groupInnerLayout);
					var groupFields = fieldsOfGroup.ToArray();
					foreach (var thisField in groupFields)
					{
						// A separator goes before every field but the first, and the two-argument
						// Inflate attaches it to groupInnerLayout directly. Three fields give
						// field, separator, field, separator, field.
						if (groupInnerLayout.ChildCount > 0)
							inflater.Inflate(Resource.Layout.DetailGroupSeparatorRow, groupInnerLayout);

						var detailItemView = new DetailItemView(inflater.Inflate(Resource.Layout.DetailItemRow, groupInnerLayout, false), thisField);
						// The field type picks the leading icon, checked in this order, and each
						// glyph is drawn in the same grey. A SubviewField uses its own Icon, which
						// becomes null when it is not a Drawable. Any other type hides the image.
						if (thisField.Field is PhoneField)
							detailItemView.imageView.SetImageDrawable(new IconDrawable2(Activity, "\uE688") { Color = new global::Android.Graphics.Color(109, 109, 109) });
						else if (thisField.Field is MailField)
							detailItemView.imageView.SetImageDrawable(new IconDrawable2(Activity, "\uE641") { Color = new global::Android.Graphics.Color(109, 109, 109) });
						else if (thisField.Field is AddressField)
							detailItemView.imageView.SetImageDrawable(new IconDrawable2(Activity, "\uE68B") { Color = new global::Android.Graphics.Color(109, 109, 109) });
						else if (thisField.Field is HyperlinkField)
							detailItemView.imageView.SetImageDrawable(new IconDrawable2(Activity, "\uE6F8") { Color = new global::Android.Graphics.Color(109, 109, 109) });
						else if (thisField.Field is IDField)
							detailItemView.imageView.SetImageDrawable(new IconDrawable2(Activity, "\uE74B") { Color = new global::Android.Graphics.Color(109, 109, 109) });
						else if (thisField.Field is SubviewField)
						{
							detailItemView.imageView.SetImageDrawable(((SubviewField)thisField.Field).Icon as global::Android.Graphics.Drawables.Drawable);
						}
						else
							detailItemView.imageView.Visibility = ViewStates.Gone;

						// Only a null display text is replaced by the no-value placeholder; an
						// empty string is shown as it is.
						detailItemView.valueTextView.Text = thisField.DisplayText ?? CoreResources.FieldNoValue;
						detailItemView.captionTextView.Text = thisField.Caption;

						// Each lambda captures its own thisField, because the foreach variable is
						// fresh on each iteration, so a tap reports the field of that particular
						// row.
						detailItemView.view.Click += (s, e) =>
						{
							Controller.FieldSelectedCommand.ExecuteIfPossible(thisField.Field);
						};

						detailItemViews.Add(detailItemView);
						groupInnerLayout.AddView(detailItemView.view);
					}

					contentContainer.AddView(contentRow);
				}
			});
			return root;
		}
		#endregion

		/// <summary>
		/// Keeps this handler attached to the controller's current row. When the row has changed,
		/// it detaches from the old row and attaches to the new one before refreshing. It skips the
		/// refresh once the activity is finishing. A call with an unchanged row only refreshes.
		/// </summary>
		void Controller_DataChanged(object sender, EventArgs e)
		{
			if (Controller.Row != oldRow)
			{
				if (oldRow != null)
				{
					oldRow.PropertyChanged -= Controller_DataChanged;
				}

				if (Controller.Row != null)
				{
					Controller.Row.PropertyChanged += Controller_DataChanged;
				}
				oldRow = Controller.Row;
			}

			if (Activity.IsFinishing)
			{
				return;
			}

			RefreshContent();
		}

		void RefreshContent()
		{
		}

		#region "Helper classes"
		class AndroidFieldList : List<AndroidFieldGroup>
		{
			/// <summary>
			/// Works in two passes. First every field updates its own visibility. Then each group's
			/// separator is shown only if the following group has at least one visible field, so
			/// the last group's separator is always hidden. Example: with three groups where group
			/// 1 has no visible field, group 0's separator is hidden and group 1's depends on group
			/// 2.
			/// </summary>
			public void Update(DataRow row)
			{
				foreach (var group in this)
				{
					foreach (var field in group)
					{
						field.Update(row);
					}
				}

				for (var i = 0; i < this.Count; i++)
				{
					var group = this[i];
					bool hasVisibleElements = false;
					if (i + 1 < this.Count)
					{
						hasVisibleElements = this[i + 1].Where(item => item.IsVisible).Any();
					}
					group.GroupSeparator.Visibility = hasVisibleElements ? ViewStates.Visible : ViewStates.Gone;
				}
			}
		}
		class AndroidFieldGroup : List<AndroidField>
		{
			public View GroupSeparator { get; private set; }

			public AndroidFieldGroup(LayoutInflater inflater)
			{
				if (inflater == null)
				{
					throw new ArgumentNullException(nameof(inflater));
				}

				// The separator is inflated without a parent, so whoever uses it has to add it to
				// a layout.
				GroupSeparator = inflater.Inflate(Resource.Layout.DetailGroupSeparatorRow, null);
			}
		}

		abstract class AndroidField
		{
			public abstract void Update(DataRow row);

			public virtual View View { get; protected set; }

			/// <summary>
			/// A view marked Invisible still counts as visible here; only a missing view or one set
			/// to Gone counts as hidden.
			/// </summary>
			public virtual bool IsVisible
			{
				get
				{
					return View != null && View.Visibility != ViewStates.Gone;
				}
			}

			#region "Properties"
			public DetailController Controller { get; private set; }

			public global::Android.Content.Context Context { get; private set; }

			public LayoutInflater LayoutInflater { get; private set; }
			#endregion

			/// <summary>
			/// All three dependencies are required, and a null argument throws before any property
			/// is set.
			/// </summary>
			public AndroidField(DetailController controller, global::Android.Content.Context context, LayoutInflater inflater)
			{
				if (controller == null)
				{
					throw new ArgumentNullException(nameof(controller));
				}

				if (context == null)
				{
					throw new ArgumentNullException(nameof(context));
				}

				if (inflater == null)
				{
					throw new ArgumentNullException(nameof(inflater));
				}

				Controller = controller;
				Context = context;
				LayoutInflater = inflater;
			}
		}

		class DefaultAndroidField : AndroidField
		{
			#region "Properties"
			Field field;

			TextView rowHeader;
			TextView rowText;
			#endregion
			public DefaultAndroidField(Field field, DetailController controller, global::Android.Content.Context context, LayoutInflater inflater) :
				base(controller, context, inflater)
			{
				if (field == null)
				{
					throw new ArgumentNullException(nameof(field));
				}

				this.field = field;

				View = LayoutInflater.Inflate(Resource.Layout.DetailItemRow, null);
				rowHeader = View.FindViewById<TextView>(Resource.Id.detailHeaderTextView);
				// Captions are shown upper-cased, and a null caption leaves the header text null.
				rowHeader.Text = field.Caption?.ToUpper();

				View.Click += (s, e) =>
				{
					controller.FieldSelectedCommand.ExecuteIfPossible(field);
				};
			}

			#region "Overrides"
			/// <summary>
			/// Decisions are taken in this order. Fields of group 1 are hidden outside edit mode,
			/// and read-only fields are hidden in edit mode. Otherwise a field with display text at
			/// index 0 is shown with that text. A field without text shows the placeholder in edit
			/// mode and is hidden outside it.
			/// </summary>
			public override void Update(DataRow row)
			{
				if (field.Group == 1 && !Controller.IsEditMode)
				{
					View.Visibility = ViewStates.Gone;
					return;
				}
				else if (field.ReadOnly && Controller.IsEditMode)
				{
					View.Visibility = ViewStates.Gone;
					return;
				}

				if (field.HasDisplayText(row, 0))
				{
					rowText.Text = field.GetDisplayText(row, 0);
					View.Visibility = ViewStates.Visible;
				}
				else
				{
					rowText.Text = CoreResources.FieldNoValue;
					View.Visibility = Controller.IsEditMode ? ViewStates.Visible : ViewStates.Gone;
				}
			}
			#endregion
		}

		class SubviewAndroidField : AndroidField
		{
			public SubviewAndroidField(SubviewField field, DetailController controller, global::Android.Content.Context context, LayoutInflater inflater) :
				base(controller, context, inflater)
			{
				if (field == null)
				{
					throw new ArgumentNullException(nameof(field));
				}

				// The icon view is hidden when SubViewIcon is not a Drawable. The arrow is always
				// the same grey glyph, and the text shows SubViewCaption.
				View = LayoutInflater.Inflate(Resource.Layout.DetailRowSubview, null);

				TextView childCountTextView = View.FindViewById<TextView>(Resource.Id.childCountTextView);
				ImageView detailImageView = View.FindViewById<ImageView>(Resource.Id.detailImageView);
				ImageView arrowImageView = View.FindViewById<ImageView>(Resource.Id.arrowImageView);

				var drawable = field.SubViewIcon as global::Android.Graphics.Drawables.Drawable;
				detailImageView.SetImageDrawable(drawable);
				detailImageView.Visibility = drawable != null ? ViewStates.Visible : ViewStates.Gone;

				arrowImageView.SetImageDrawable(new IconDrawable2(context, "\uE766") { Color = new global::Android.Graphics.Color(109, 109, 109) });
				childCountTextView.Text = field.SubViewCaption;

				View.Click += (s, e) =>
				{
					controller.FieldSelectedCommand.ExecuteIfPossible(field);
				};
			}

			#region "Overrides"
			/// <summary>
			/// Subview rows are shown only outside edit mode, and the row argument is not read.
			/// </summary>
			public override void Update(DataRow row)
			{
				View.Visibility = !Controller.IsEditMode ? ViewStates.Visible : ViewStates.Gone;
			}
			#endregion
		}

		class ButtonRowAndroidField : AndroidField
		{
			/// <summary>
			/// Creates one button per field inside a single row, and each click lambda captures its
			/// own field. An empty sequence gives a row with no buttons.
			/// </summary>
			public ButtonRowAndroidField(IEnumerable<Field> fields, DetailController controller, global::Android.Content.Context context, LayoutInflater inflater) :
				base(controller, context, inflater)
			{
				if (fields == null)
				{
					throw new ArgumentNullException(nameof(fields));
				}

				View = LayoutInflater.Inflate(Resource.Layout.DetailRowButton, null);
				var innerLayout1 = View.FindViewById<ViewGroup>(Resource.Id.innerLayout1);

				foreach (var field in fields)
				{
					var btnRow = LayoutInflater.Inflate(Resource.Layout.DetailButton, innerLayout1, false);
					var button = btnRow.FindViewById<Button>(Resource.Id.androidFontButton);
					button.Click += (s, e) =>
					{
						controller.FieldSelectedCommand.ExecuteIfPossible(field);
					};
					button.Text = field.Caption;
					innerLayout1.AddView(btnRow);
				}
			}

			#region "Overrides"
			/// <summary>
			/// Like subview rows, the button row is visible only outside edit mode.
			/// </summary>
			public override void Update(DataRow row)
			{
				View.Visibility = !Controller.IsEditMode ? ViewStates.Visible : ViewStates.Gone;
			}
			#endregion
		}
		#endregion

		#region "Menu"
		public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
		{
			base.OnCreateOptionsMenu(menu, inflater);
		}

		public override void OnPrepareOptionsMenu(IMenu menu)
		{
			base.OnPrepareOptionsMenu(menu);
		}
		#endregion

		/// <summary>
		/// In edit mode only confirm and cancel are offered. Otherwise edit and delete appear when
		/// the controller allows them, followed by one button per ButtonFields entry. All buttons
		/// are added to the container before the base implementation runs.
		/// </summary>
		public override void OnCreateOverlayButtons(LayoutInflater inflater, ViewGroup container)
		{
			if (Controller.IsEditMode)
			{
				var confirmButton = inflater.Inflate(Resource.Layout.OverlayButton, container, false);
				confirmButton.FindViewById<ImageView>(Resource.Id.buttonImageView).SetImageDrawable(new IconDrawable2(Activity, "\uE64B"));
				confirmButton.FindViewById<TextView>(Resource.Id.buttonTextView).Text = CoreResources.confirm;
				confirmButton.SetBackgroundResource(Resource.Color.customViewBackgroundColor);
				// Confirm closes the overlay before running the save command, whereas cancel runs
				// the discard command first and closes the overlay afterwards.
				confirmButton.Click += (s, e) =>
				{
					((MainActivity)Activity).HideOverlayMenu();
					Controller.SaveChangesCommand.Execute();
				};
				container.AddView(confirmButton);

				var cancelButton = inflater.Inflate(Resource.Layout.OverlayButton, container, false);
				cancelButton.FindViewById<ImageView>(Resource.Id.buttonImageView).SetImageDrawable(new IconDrawable2(Activity, "\uE75E"));
				cancelButton.FindViewById<TextView>(Resource.Id.buttonTextView).Text = CoreResources.cancel;
				cancelButton.SetBackgroundResource(Resource.Color.customViewBackgroundColor);
				cancelButton.Click += (s, e) =>
				{
					Controller.DiscardChangesCommand.Execute();
					((MainActivity)Activity).HideOverlayMenu();
				};
				container.AddView(cancelButton);
			}
			else
			{
				if (Controller.CanEdit)
				{
					var editButton = inflater.Inflate(Resource.Layout.OverlayButton, container, false);
					var editButtonImageView = editButton.FindViewById<ImageView>(Resource.Id.buttonImageView);
					var editButtonTextView = editButton.FindViewById<TextView>(Resource.Id.buttonTextView);
					editButtonImageView.SetImageDrawable(new IconDrawable2(Activity, "\uE60B"));
					editButtonTextView.Text = CoreResources.edit;
					editButton.SetBackgroundResource(Resource.Color.customViewBackgroundColor);
					editButton.Click += (s, e) =>
					{
						Controller.EditCommand.Execute();
						((MainActivity)Activity).HideOverlayMenu();
					};
					container.AddView(editButton);
				}

				if (Controller.CanDelete)
				{
					var deleteButton = inflater.Inflate(Resource.Layout.OverlayButton, container, false);
					var deleteButtonImageView = deleteButton.FindViewById<ImageView>(Resource.Id.buttonImageView);
					var deleteButtonTextView = deleteButton.FindViewById<TextView>(Resource.Id.buttonTextView);
					deleteButtonImageView.SetImageDrawable(new IconDrawable2(Activity, "\uE639"));
					deleteButtonTextView.Text = CoreResources.delete;
					deleteButton.SetBackgroundResource(Resource.Color.customViewBackgroundColor);
					deleteButton.Click += (s, e) =>
					{
						Controller.DeleteCommand.Execute();
						((MainActivity)Activity).HideOverlayMenu();
					};
					container.AddView(deleteButton);
				}

				foreach (var btn in Controller.ButtonFields)
				{
					var button = inflater.Inflate(Resource.Layout.OverlayButton, container, false);
					var buttonImageView = button.FindViewById<ImageView>(Resource.Id.buttonImageView);
					var buttonTextView = button.FindViewById<TextView>(Resource.Id.buttonTextView);
					// The caption is taken from the row as it is when the overlay is built, and
					// the image is cleared.
					buttonTextView.Text = btn.GetCaption(Controller.Row);
					buttonImageView.SetImageDrawable(null);

					// Only fields that implement IActionField react to taps; their action runs
					// against Controller.Row as read at tap time. Other button fields are shown
					// without a click handler.
					if (btn is IActionField fld)
					{
						button.Click += (s, e) =>
						{
							fld.Action(Controller.Row);
							((MainActivity)Activity).HideOverlayMenu();
						};
					}

					container.AddView(button);
				}
			}



			base.OnCreateOverlayButtons(inflater, container);
		}
	}
}
