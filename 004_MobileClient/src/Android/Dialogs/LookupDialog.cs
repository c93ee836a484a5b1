/*
 * Lists the controller's lookup values through a LookupAdapter. Tapping a row passes the value at
 * that position to ValueSelectedCommand.
 */
using System.Linq;
using Android.OS;
using Android.Views;
using Android.Widget;
using MobileClient.Android.Adapters;
using MobileClient.Core.Controllers;
using MobileClient.Core.Fields;

namespace MobileClient.Android.Dialogs
{
	public class LookupDialog : ControllerDialog<LookupController>
	{
		#region Implementation of Android.Support.V4.App.Fragment

		/// <summary>
		/// Only calls the base method, so the controller is still resolved by
		/// ControllerDialog.OnCreate.
		/// </summary>
		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			View view = inflater.Inflate(Resource.Layout.dialog_lookup, container, false);
			ListView list = view.FindViewById<ListView>(Resource.Id.list);
			LookupAdapter adapter = new LookupAdapter(this.Controller, inflater);
			list.Adapter = adapter;

			list.ItemClick += (s, e) => {
				// ElementAtOrDefault yields null for an out-of-range position instead of throwing.
				LookupValue value = this.Controller.LookupValues.ElementAtOrDefault(e.Position);
				this.Controller.ValueSelectedCommand.ExecuteIfPossible(value);
			};

			return view;
		}

		#endregion
	}
}
