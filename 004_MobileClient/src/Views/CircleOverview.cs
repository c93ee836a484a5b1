using System;
using Xamarin.Forms;

namespace MobileClient.Views
{
	/// <summary>
	/// CircleOverview.
	/// </summary>
	[global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
	public partial class CircleOverview : global::Xamarin.Forms.ContentPage
	{
		
		private static PAClientShared.IPALog m_log;
		private static PAClientShared.IPALog log
		{
			get
			{
				// Created on first use and shared by all instances of this page.
				if (m_log == null)
				{
					m_log = PAClientShared.Logging.GetClassLogger("");
				}
				return m_log;
			}
		}
		
		/// <summary>
		/// Constructor
		/// </summary>
		public CircleOverview ()
		{
			// The XAML fields MainContainer and flowlist stay null until this call has run.
			InitializeComponent ();						
		}

		/// <summary>
		/// Circles the clicked.
		/// </summary>
		void Circle_Clicked (object sender, EventArgs e)		
		{
            // Get the circle info
            var button = sender as Button;
            var circle = button.CommandParameter as ViewModels.CircleItem;
			// Any parameter that is not a CircleItem ends the click without a message or
			// navigation.
			if (circle == null)
			{
				return;
			}

            // Send the message before popping the element stack so we properly track the last
            // page navigated away from in this modal nav stack.
            Xamarin.Forms.MessagingCenter.Send(new Messages.VVMessages { String1 = circle.AppID }, MobileClient.Messages.VVMEvents.CircleSelected.ToString());

            // Pop this modal
            this.Navigation.PopModalAsync();            
		}

		/// <summary>
		/// Send a message with the selected AppID
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void OnSelectedItem(object sender, ItemTappedEventArgs e)
		{
			// A tapped item that is not a CircleItem is ignored, and the page stays open.
			var circle = e.Item as ViewModels.CircleItem;
			if (circle == null)
			{
				return;
			}

            // Send the message before popping the element stack so we properly track the last
            // page navigated away from in this modal nav stack.
            Xamarin.Forms.MessagingCenter.Send(new Messages.VVMessages { String1 = circle.AppID }, MobileClient.Messages.VVMEvents.CircleSelected.ToString());

            // Pop this modal
            this.Navigation.PopModalAsync();           
		}
		
		/// <summary>
		/// Going back, cancel if they don't have any circles.
		/// </summary>
		/// <param name="args"></param>
		void HeaderBar_OnBeforeBackEvent(Controls.HeaderEventArgs args)
		{
			// Setting Cancel stops the header bar's back action, but only while the circle list is
			// empty, so a user cannot leave without joining or creating a circle.
			if (PAClientShared.PrivAppConfig.Settings.ClientCircleInfos.Count == 0)
			{
				args.Cancel = true;
				ShowCancelBackExplanation();
			}
		}

		/// <summary>
		/// Navigating back via a phone's back button.
		/// </summary>
		/// <returns>bool.</returns>
		protected override bool OnBackButtonPressed()
		{
			bool handled = false;
			// Returning true tells Xamarin.Forms the hardware back press is handled, so the page
			// stays open; false lets the default back navigation go ahead.
			if (PAClientShared.PrivAppConfig.Settings.ClientCircleInfos.Count == 0)
			{
				handled = true;
				ShowCancelBackExplanation();
			}
			return handled;
		}

		/// <summary>
		/// Cancel the back action.
		/// </summary>
		static void ShowCancelBackExplanation()
		{
			// GetCurrentMethod here always yields this method's own name, not the name of the back
			// handler that called it.
			log.InfoFormat("{0} cancelling due to 0 circles avail", System.Reflection.MethodInfo.GetCurrentMethod().Name);
			DependencyService.Get<IMessage>().LongAlert("Please join or create a circle.");
		}

		/// <summary>
		/// Join circle operation.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		void JoinCircle(object sender, EventArgs args)
		{
			// Pushed on top of this page, which stays in the stack beneath it.
			this.Navigation.PushModalAsync(new JoinCircle());
		}

		/// <summary>
		/// Create circle operation.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		void CreateCircle(object sender, EventArgs args)
		{
			this.Navigation.PushModalAsync(new CreateCircle());
		}

		/// <summary>
		/// Show circle details view.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		void CircleDetails(object sender, EventArgs args)
		{
            var button = sender as Button;
			var circle = button.CommandParameter as ViewModels.CircleItem;
			if (circle == null)
			{
				return;
			}

            // The same AppID that a selection sends in the CircleSelected message.
            this.Navigation.PushModalAsync(new CircleDetails(circle.AppID));
		}
	}
}
