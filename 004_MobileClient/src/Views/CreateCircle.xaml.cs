/*
 * Runs the code-behind for a multi-panel circle-creation wizard. Its logic lives in the
 * CreateCircleViewModel that serves as the page's BindingContext. While the page is shown it
 * listens on MessagingCenter for VVMessages events. A panel change rewires the header bar's two
 * buttons to that panel's view-model commands, and a validation error shows an alert and focuses
 * the named field. Create success or failure closes the loading popup, and success also closes the
 * modal page. OnAppearing and OnDisappearing subscribe and unsubscribe the same four keys, so
 * these handlers run only while the page is visible.
 */
using MobileClient.Controls;
using MobileClient.Messages;
using MobileClient.ViewModels;
using PAClientShared;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreateCircle : ContentPage
    {
        /// <summary>
        /// Backing field for the log property, created on first access and shared by every instance
        /// of the page.
        /// </summary>
        static IPALog m_log;
        static IPALog log { get { if (m_log == null) { m_log = Logging.GetClassLogger(""); } return m_log; } }

        public CreateCircle()
        {
            InitializeComponent();

            // The groups report the selected index as the int argument; these handlers are wired
            // once per instance, unlike the message subscriptions.
            CircleTypeRadiouGroup.CheckedChanged += CircleTypeRadiouGroup_CheckedChanged;
            NewCustomerRadioGroup.CheckedChanged += NewCustomerRadioGroup_CheckedChanged;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Each key is the enum member's name string; OnDisappearing must use the same four
            // keys or the handlers keep firing after the page leaves.
            MessagingCenter.Subscribe<VVMessages>(this, VVMEvents.CircleCreated.ToString(), OnCircleCreate);
            MessagingCenter.Subscribe<VVMessages>(this, VVMEvents.CircleCreateFailed.ToString(), OnCircleCreateFailed);
            MessagingCenter.Subscribe<VVMessages>(this, VVMEvents.CircleWizardPageAppearing.ToString(), OnCircleWizardPageAppearing);
            MessagingCenter.Subscribe<VVMessages>(this, VVMEvents.FieldValidationError.ToString(), FieldValidationError);

            CreateCircleViewModel vm = (CreateCircleViewModel)BindingContext;
            // Int1 is cast back to CreateCirclePage; a value with no case leaves the header with
            // PREVIOUS/NEXT and no commands set.
            this.OnCircleWizardPageAppearing(new VVMessages()
            {
                Int1 = (int)CreateCirclePage.CircleType,
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            MessagingCenter.Unsubscribe<VVMessages>(this, VVMEvents.CircleCreated.ToString());
            MessagingCenter.Unsubscribe<VVMessages>(this, VVMEvents.CircleCreateFailed.ToString());
            MessagingCenter.Unsubscribe<VVMessages>(this, VVMEvents.CircleWizardPageAppearing.ToString());
            MessagingCenter.Unsubscribe<VVMessages>(this, VVMEvents.FieldValidationError.ToString());
        }

        void FieldValidationError(VVMessages obj)
        {
            // String1 carries the alert text and String2 a key naming the field to focus.
            DependencyService.Get<IMessage>().LongAlertError(obj.String1);

            // A key with no case leaves focus where it is; PREMIUMNAME and CIRCLENAMEPREMIUM both
            // focus the premium name entry.
            switch (obj.String2)
            {
                case "NAME": this.EntryName.Focus(); break;
                case "EMAIL": this.EmailField.Focus(); break;
                case "ORG": this.OrgField.Focus(); break;
                case "PREMIUMNAME": this.CircleNamePremium.Focus(); break;
                case "CIRCLENAMETRIAL": this.CircleNameTrial.Focus(); break;
                case "CIRCLENAMEPREMIUM": this.CircleNamePremium.Focus(); break;
                case "CUSTOMERTOKEN": this.CustomerCode.Focus(); break;
                case "CUSTOMERCODE": this.CustomerID.Focus(); break;
            }
        }

        private void PopRootClicked(object sender, int e)
        {
            try
            {
                // Pops only when a modal is open, so the call does nothing otherwise; exceptions
                // are logged, not rethrown.
                if (Navigation.ModalStack.Count > 0)
                {
                    Navigation.PopModalAsync();
                }
            }
            catch (Exception ex)
            {
                EH.StdLogException(log, ex);
            }
        }

        void NewCustomerRadioGroup_CheckedChanged(object sender, int e)
        {
            var radio = sender as CustomRadioButton;
        }

        void CircleTypeRadiouGroup_CheckedChanged(object sender, int e)
        {
            var radio = sender as CustomRadioButton;
            // Only TRIALCIRCLE selects the trial name entry; any other index focuses the premium
            // one.
            if (e == CreateCircleViewModel.TRIALCIRCLE)
                this.CircleNameTrial.Focus();
            else
                this.CircleNamePremium.Focus();
        }

        void OnBack(object sender, EventArgs args)
        {
            try
            {
                if (Navigation.ModalStack.Count > 0)
                {
                    Navigation.PopModalAsync();
                }
            }
            catch (Exception ex)
            {
                EH.StdLogException(log, ex);
            }
        }

        void PleaseWait(object sender, EventArgs args)
        {
            // The popup pushed here is removed by OnCircleCreate or OnCircleCreateFailed, which
            // pop the top popup.
            LoadingPopupPage loaderPopup = new LoadingPopupPage();

            Navigation.PushPopupAsync(loaderPopup, true);
        }

        void HideKeyboard()
        {
            DependencyService.Get<IForceKeyboardDismissalService>().DismissKeyboard();
        }

        void OnCircleWizardPageAppearing(VVMessages obj)
        {
            CreateCircleViewModel vm = (CreateCircleViewModel)BindingContext;

            // Defaults are reset on every panel change so a label from the previous panel, such as
            // CREATE, does not carry over; each case overrides only what differs.
            headerBar.PrimaryActionText = "PREVIOUS";
            headerBar.SecondaryActionText = "NEXT";
            headerBar.ClearToolbarArea();

            try
            {
                // Example: Int1 = (int)CreateCirclePage.TrialCircleNameDescriptionPanel focuses
                // the trial name entry, sets the right button to CreateCircleCmd labelled CREATE
                // and the left button to that panel's previous command.
                switch ((CreateCirclePage)obj.Int1)
                {
                    case CreateCirclePage.PremiumCircleNameDescriptionPanel:
                        CircleNamePremium.Focus();
                        headerBar.SecondaryActionCommand = vm.PremiumCircleNameDescriptionPanel_NextCmd;
                        headerBar.PrimaryActionCommand = vm.PremiumCircleNameDescriptionPanel_PreviousCmd;
                        break;
                    case CreateCirclePage.TrialCircleNameDescriptionPanel:
                        CircleNameTrial.Focus();
                        headerBar.SecondaryActionCommand = vm.CreateCircleCmd;
                        headerBar.PrimaryActionCommand = vm.TrialCircleNameDescriptionPanel_PreviousCmd;
                        headerBar.SecondaryActionText = "CREATE";
                        break;
                    case CreateCirclePage.CirclePremiumCodePanel:
                        CircleNamePremium.Focus();
                        headerBar.SecondaryActionCommand = vm.CreateCircleCmd;
                        headerBar.PrimaryActionCommand = vm.CirclePremiumCodePanel_PreviousCmd;
                        headerBar.SecondaryActionText = "CREATE";
                        break;
                    case CreateCirclePage.RequestNewAccountVisible:
                        EntryName.Focus();
                            headerBar.SecondaryActionCommand = vm.SubmitRequest;
                            headerBar.PrimaryActionCommand = vm.RequestNewAccountVisible_PreviousPageCmd;
                            headerBar.SecondaryActionText = "SUBMIT";
                        
                        break;
                    case CreateCirclePage.NewRegistration:
                        headerBar.SecondaryActionCommand = vm.NewRegistration_NextPageCmd;
                        headerBar.PrimaryActionCommand  = vm.NewRegistration_PreviousPageCmd;
                        break;
                    // On this panel the primary button becomes NEXT and the secondary label is
                    // emptied, so only a forward action is shown.
                    case CreateCirclePage.CircleType:
                        headerBar.PrimaryActionCommand = vm.CircleType_NextPanelCmd;
                        headerBar.PrimaryActionText = "NEXT";
                        headerBar.SecondaryActionText = "";
                        break;
                }

                // Called after all text and commands are set so the header redraws with the final
                // values.
                headerBar.RefreshToolbar();
            }
            catch (Exception ex)
            {
                EH.StdLogException(log, ex);
            }
        }

        void OnCircleCreate(VVMessages obj)
        {
            // Navigation is posted to the UI thread, so this handler works whichever thread sends
            // CircleCreated.
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    // The loading popup is closed first, then the wizard's modal page.
                    if (PopupNavigation.PopupStack.Count > 0)
                    {
                        PopupNavigation.PopAsync();
                    }

                    if (Navigation.ModalStack.Count > 0)
                    {
                        Navigation.PopModalAsync();
                    }
                }
                catch (Exception ex)
                {
                    EH.StdLogException(log, ex);
                }
            });            
        }

        void OnCircleCreateFailed(VVMessages obj)
        {
            // Unlike OnCircleCreate, this runs on the sending thread and leaves the modal page
            // open after removing the popup.
            DependencyService.Get<IMessage>().LongAlertError("Error Creating Circle");

            try
            {
                if (PopupNavigation.PopupStack.Count > 0)
                {
                    PopupNavigation.PopAsync();
                }
            }
            catch (Exception ex)
            {
                EH.StdLogException(log, ex);
            }
        }



        void RequestCodes(object sender, EventArgs args)
        {
            RequestNewAccount req = new RequestNewAccount();
            // RequestNewAccount is pushed as a further modal above this page.
            Navigation.PushModalAsync(req);
            
        }
    }
}
