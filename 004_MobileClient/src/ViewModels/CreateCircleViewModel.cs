/*
 * Drives a multi-panel wizard for creating a circle. Command handlers clear every panel flag
 * through HideAll, switch one flag back on, and broadcast the page reached through MessagingCenter
 * so the view can react. The path branches on three things: the circle type (trial or permanent),
 * whether exactly one circle info is already stored, and whether the user says they have a
 * customer account. Trial circles need only a name and description, while permanent ones also need
 * the customer code and token, which the constructor prefills from app settings when one entry
 * exists. Creation runs on a background task guarded by CreateInProgress, and users without an
 * account can instead submit a request for a customer ID and token.
 */
using System;
using System.Collections.Generic;
using PAClientShared;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using MobileClient.Views;
using MessagesPCL;
using MobileClient.Messages;

namespace MobileClient.ViewModels
{
    /// <summary>
    /// Bindings read all wizard state from here. Setters raise PropertyChanged for the derived
    /// flags that read them, because those getters keep no field of their own and bindings would
    /// otherwise show stale values.
    /// </summary>
    internal class CreateCircleViewModel : INotifyPropertyChanged
    {
        #region Wizard
        /// <summary>
        /// The constructor wires these commands to handlers without a can-execute predicate, so the
        /// buttons stay enabled and each handler does its own validation.
        /// </summary>
        public Command CreateCircleCmd { get; set; }
        public Command CreateThrowAway { get; set; }
        public Command NewRegistration_NextPageCmd { get; set; }
        public Command NewRegistration_PreviousPageCmd { get; set; }
        public Command CircleType_NextPanelCmd { get; set; }

        public Command PremiumCircleNameDescriptionPanel_PreviousCmd { get; set; }
        public Command PremiumCircleNameDescriptionPanel_NextCmd { get; set; }

        public Command TrialCircleNameDescriptionPanel_PreviousCmd { get; set; }
        public Command TrialCircleNameDescriptionPanel_NextCmd { get; set; }
        public Command NextTrialCircleNameDescriptionPanelCmd { get; set; }

        public Command CirclePremiumCodePanel_PreviousCmd { get; set; }
        public Command RequestNewAccountVisible_PreviousPageCmd { get; set; }

        /// <summary>
        /// True only when exactly one circle info is stored. Zero entries and two or more both
        /// count as not registered, which sends permanent-circle users to the registration form.
        /// </summary>
        bool HasCustomerRegistered { get { if (PrivAppConfig.Settings.ClientCircleInfos.Count == 1) return true; else return false; } }
        /// <summary>
        /// Clears the panel flags so the handler that follows can show a single panel; each setter
        /// raises its own change notification.
        /// </summary>
        void HideAll()
        {
            IsNewRegistrationFormVisible = false;
            IsCircleTypePanelVisible = false;
            IsNewRegistrationFormVisible = false;
            IsCirclePremiumCodePanelVisible = false;
            IsTrialCircleNameDescriptionPanelVisible = false;
            IsPremiumCircleNameDescriptionPanelVisible = false;
            RequestNewAccountVisible = false;
            IsRequestNewAccountThankYouVisible = false;
            IsCircleCreatedSuccessVisible = false;
        }

        /// <summary>
        /// Next on the registration form. Re-raising PremiumName and PremiumNamePanelNextEnabled
        /// refreshes a name already typed through Name, which shares the same field. The request
        /// branch refreshes the request form's name and button state the same way.
        /// </summary>
        void OnNewRegistration_NextPageCmd(object obj)
        {
            HideAll();
            if (_selectedIsNewCustomerIndex == HASACCOUNT) // existing customer, is trial circle page
            {
                IsPremiumCircleNameDescriptionPanelVisible = true;
                SendMessage(CreateCirclePage.PremiumCircleNameDescriptionPanel);
                OnPropertyChanged(nameof(PremiumName));
                OnPropertyChanged(nameof(PremiumNamePanelNextEnabled));
            }
            else // request info page, customer does not have an account
            {
                RequestNewAccountVisible = true;
                SendMessage(CreateCirclePage.RequestNewAccountVisible);
                OnPropertyChanged(nameof(SubmitName));
                OnPropertyChanged(nameof(SubmitEnabled));
            }
        }
        /// <summary>
        /// Publishes the page reached as its integer enum value in Int1 under the
        /// CircleWizardPageAppearing key. The message object itself is the sender, so subscribers
        /// register for the VVMessages type.
        /// </summary>
        public void SendMessage(CreateCirclePage page)
        {
            var m = new VVMessages() { Int1 = (int)page };
            MessagingCenter.Send(m, VVMEvents.CircleWizardPageAppearing.ToString());
        }
        /// <summary>
        /// Back from the registration form always returns to the circle type choice.
        /// </summary>
        void OnNewRegistration_PreviousPageCmd(object obj)
        {
            HideAll();
            IsCircleTypePanelVisible = true;
            SendMessage(CreateCirclePage.CircleType);
        }
        /// <summary>
        /// Back from the premium code panel returns to the premium name panel, the only page that
        /// leads to it.
        /// </summary>
        void OnCirclePremiumCodePanel_PreviousCmd(object obj)
        {
            HideAll();
            IsPremiumCircleNameDescriptionPanelVisible = true;
            SendMessage(CreateCirclePage.PremiumCircleNameDescriptionPanel);
        }
        /// <summary>
        /// Next from the circle type choice. Example: with SelectedCircleTypeIndex 1 and one stored
        /// circle info, the premium name panel opens; with no stored circle info, the registration
        /// form opens first instead.
        /// </summary>
        void OnCircleType_NextPanelCmd(object obj)
        {
            HideAll();
            if (SelectedCircleTypeIndex == TRIALCIRCLE)
            {
                IsTrialCircleNameDescriptionPanelVisible = true;
                SendMessage(CreateCirclePage.TrialCircleNameDescriptionPanel);
            }
            else
            {
                if (HasCustomerRegistered == true)
                {
                    IsPremiumCircleNameDescriptionPanelVisible = true;
                    SendMessage(CreateCirclePage.PremiumCircleNameDescriptionPanel);

                }
                else
                {
                    IsNewRegistrationFormVisible = true;
                    SendMessage(CreateCirclePage.NewRegistration);
                }
            }
        }
        /// <summary>
        /// Mirrors the forward routing in OnCircleType_NextPanelCmd, returning to whichever page
        /// could have led here for this user.
        /// </summary>
        void OnPremiumCircleNameDescriptionPanel_PreviousCmd(object obj)
        {
            HideAll();
            if (HasCustomerRegistered == true)
            {
                IsCircleTypePanelVisible = true;
                SendMessage(CreateCirclePage.CircleType);
            }
            else
            {
                IsNewRegistrationFormVisible = true;
                SendMessage(CreateCirclePage.NewRegistration);
            }
        }

        /// <summary>
        /// Checks that the shared name is not blank or whitespace. With sendMessages false it only
        /// answers, so it can be polled; with true, a failure also raises FieldValidationError
        /// tagged PREMIUMNAME so the view can mark that field.
        /// </summary>
        public bool ValidatePremiumCircleNameDescriptionPanel(bool sendMessages)
        {
            if (PremiumNamePanelNextEnabled == false)
            {
                if (sendMessages)
                {
                    var m = new VVMessages { String1 = "Name field requires a value", String2 = "PREMIUMNAME" };
                    MessagingCenter.Send(m, VVMEvents.FieldValidationError.ToString());
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Validation comes before HideAll, so on failure the name panel stays visible instead of
        /// leaving no panel shown.
        /// </summary>
        void OnPremiumCircleNameDescriptionPanel_NextCmd(object obj)
        {
            if (ValidatePremiumCircleNameDescriptionPanel(true) == false)
                return;

            HideAll();
            IsCirclePremiumCodePanelVisible = true;
            SendMessage(CreateCirclePage.CirclePremiumCodePanel);
        }
        /// <summary>
        /// Back from the trial name panel returns to the circle type choice.
        /// </summary>
        void OnTrialCircleNameDescriptionPanel_PreviousCmd(object obj)
        {
            HideAll();
            IsCircleTypePanelVisible = true;
            SendMessage(CreateCirclePage.CircleType);
        }
        void OnTrialCircleNameDescriptionPanel_NextCmd(object obj)
        {
            HideAll();
        }
        /// <summary>
        /// Back from the account request form returns to the registration form where the account
        /// choice was made.
        /// </summary>
        void OnRequestNewAccountVisible_PreviousPageCmd(object obj)
        {
            HideAll();
            IsNewRegistrationFormVisible = true;
            SendMessage(CreateCirclePage.NewRegistration);
        }
        /// <summary>
        /// Each visibility flag backs one wizard panel and notifies on every assignment, even when
        /// the value is unchanged.
        /// </summary>
        bool _requestNewAccountVisible = false;
        public bool RequestNewAccountVisible
        {
            get { return _requestNewAccountVisible; }
            set { _requestNewAccountVisible = value; OnPropertyChanged(nameof(RequestNewAccountVisible)); }
        }

        bool _isCircleCreatedFailedVisible = false;
        public bool IsCircleCreatedFailedVisible
        {
            get { return _isCircleCreatedFailedVisible; }
            set { _isCircleCreatedFailedVisible = value; OnPropertyChanged(nameof(IsCircleCreatedFailedVisible)); }
        }
        bool _isRequestNewAccountThankYouVisible = false;
        public bool IsRequestNewAccountThankYouVisible
        {
            get { return _isRequestNewAccountThankYouVisible; }
            set { _isRequestNewAccountThankYouVisible = value; OnPropertyChanged(nameof(IsRequestNewAccountThankYouVisible)); }
        }
        bool _isCircleCreatedSuccessVisible = false;
        public bool IsCircleCreatedSuccessVisible
        {
            get { return _isCircleCreatedSuccessVisible; }
            set { _isCircleCreatedSuccessVisible = value; OnPropertyChanged(nameof(IsCircleCreatedSuccessVisible)); }
        }
        bool _isNewRegistrationFormVisible = false;
        public bool IsNewRegistrationFormVisible
        {
            get { return _isNewRegistrationFormVisible; }
            set { _isNewRegistrationFormVisible = value; OnPropertyChanged(nameof(IsNewRegistrationFormVisible)); }
        }
        bool _isCircleTypePanelVisible = false;
        public bool IsCircleTypePanelVisible
        {
            get { return _isCircleTypePanelVisible; }
            set { _isCircleTypePanelVisible = value; OnPropertyChanged(nameof(IsCircleTypePanelVisible)); }
        }
        bool _isTrialCircleNameDescriptionPanelVisible = false;
        public bool IsTrialCircleNameDescriptionPanelVisible
        {
            get { return _isTrialCircleNameDescriptionPanelVisible; }
            set { _isTrialCircleNameDescriptionPanelVisible = value; OnPropertyChanged(nameof(IsTrialCircleNameDescriptionPanelVisible)); }
        }
        bool _isPremiumCircleNameDescriptionPanelVisible = false;
        public bool IsPremiumCircleNameDescriptionPanelVisible
        {
            get { return _isPremiumCircleNameDescriptionPanelVisible; }
            set { _isPremiumCircleNameDescriptionPanelVisible = value; OnPropertyChanged(nameof(IsPremiumCircleNameDescriptionPanelVisible)); }
        }
        bool _isCirclePremiumCodePanelVisible = false;
        public bool IsCirclePremiumCodePanelVisible
        {
            get { return _isCirclePremiumCodePanelVisible; }
            set { _isCirclePremiumCodePanelVisible = value; OnPropertyChanged(nameof(IsCirclePremiumCodePanelVisible)); }
        }

        /// <summary>
        /// These account choice keys match the radio list keys below. Because the selected index
        /// starts at 0, an existing account is assumed at start.
        /// </summary>
        public const int HASACCOUNT = 0;
        public const int NOACCOUNT = 1;

        /// <summary>
        /// Circle type keys; since the selected index starts at 0, a new wizard preselects the
        /// trial circle.
        /// </summary>
        public const int TRIALCIRCLE = 0;
        public const int PREMIUMCIRCLE = 1;


        /// <summary>
        /// Radio option lists are keyed by the constants above, so a selected key compares directly
        /// against HASACCOUNT or TRIALCIRCLE.
        /// </summary>
        Dictionary<int, string> _circleTypesList = new Dictionary<int, string>();
        Dictionary<int, string> _isNewCustomerList = new Dictionary<int, string>();
        int _selectedCircleTypeIndex = 0;
        int _selectedIsNewCustomerIndex = 0;

        /// <summary>
        /// Called once from the constructor. Dictionary.Add throws ArgumentException on a repeated
        /// key, so a second call on the same lists would throw.
        /// </summary>
        void InitRadioButtonLists()
        {
            CircleTypesList.Add(TRIALCIRCLE, "Create a Trial Circle -  trial circles are free, do not require registration but are temporary (the circle and its content is deleted after 45 days)");
            CircleTypesList.Add(PREMIUMCIRCLE, "Create a Permanent Circle - Requires a short registration process but your cirlce will never expire.");
            IsNewCustomerList.Add(HASACCOUNT, "I already have a customer account");
            IsNewCustomerList.Add(NOACCOUNT, "I do not have a customer account.");
        }
        public Dictionary<int, string> CircleTypesList
        {
            get { return _circleTypesList; }
            set
            {
                _circleTypesList = value;
                NotifyPropertyChanged(nameof(CircleTypesList));
            }
        }

        public Dictionary<int, string> IsNewCustomerList
        {
            get { return _isNewCustomerList; }
            set
            {
                _isNewCustomerList = value;
                NotifyPropertyChanged(nameof(IsNewCustomerList));
            }
        }

        /// <summary>
        /// Raises a change only when the value actually differs, unlike SelectedIsNewCustomerIndex
        /// below.
        /// </summary>
        public int SelectedCircleTypeIndex
        {
            get { return _selectedCircleTypeIndex; }
            set
            {
                if (value == _selectedCircleTypeIndex)
                    return;
                _selectedCircleTypeIndex = value;
                NotifyPropertyChanged(nameof(SelectedCircleTypeIndex));
            }
        }

        /// <summary>
        /// Always notifies, and also refreshes the two button flags derived from this index.
        /// </summary>
        public int SelectedIsNewCustomerIndex
        {
            get { return _selectedIsNewCustomerIndex; }
            set
            {
                _selectedIsNewCustomerIndex = value;
                NotifyPropertyChanged(nameof(SelectedIsNewCustomerIndex));
                NotifyPropertyChanged(nameof(IsRequestCustomerCodeEnabled));
                NotifyPropertyChanged(nameof(IsNewRegistrationNextButtonEnabled));
            }
        }

        public bool IsNewRegistrationNextButtonEnabled
        {
            get
            {
                if (_selectedIsNewCustomerIndex == HASACCOUNT)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// True only for NOACCOUNT. For the two list keys, exactly one of this and
        /// IsNewRegistrationNextButtonEnabled holds; any other index makes both false.
        /// </summary>
        public bool IsRequestCustomerCodeEnabled
        {
            get
            {
                if (_selectedIsNewCustomerIndex == NOACCOUNT)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Same three checks as CreateEnabled: customer code, token and name must each be
        /// non-blank.
        /// </summary>
        public bool IsCreateEnabled
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_customerCode))
                    return false;
                if (string.IsNullOrWhiteSpace(_customerToken))
                    return false;
                if (string.IsNullOrWhiteSpace(Name))
                    return false;
                return true;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged through a local copy of the handler; OnPropertyChanged below
        /// raises the same event.
        /// </summary>
        public void NotifyPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// Shared by all instances and created on first use of log, so the exception handlers below
        /// log through one class logger.
        /// </summary>
        static IPALog m_log;
        static IPALog log
        {
            get
            {
                if (m_log == null)
                    m_log = Logging.GetClassLogger("");
                return m_log;
            }
        }

        /// <summary>
        /// View model for the new circle page
        /// </summary>
        public CreateCircleViewModel()
        {
            // The wizard starts on the circle type panel; the other flags keep their false
            // defaults.
            IsCircleTypePanelVisible = true;
            InitRadioButtonLists();

            CreateCircleCmd = new Command(OnCreateCircle);
            CreateThrowAway = new Command(OnCreateThrowaway);

            NewRegistration_NextPageCmd = new Command(OnNewRegistration_NextPageCmd);
            NewRegistration_PreviousPageCmd = new Command(OnNewRegistration_PreviousPageCmd);
            PremiumCircleNameDescriptionPanel_PreviousCmd = new Command(OnPremiumCircleNameDescriptionPanel_PreviousCmd);
            PremiumCircleNameDescriptionPanel_NextCmd = new Command(OnPremiumCircleNameDescriptionPanel_NextCmd);

            TrialCircleNameDescriptionPanel_PreviousCmd = new Command(OnTrialCircleNameDescriptionPanel_PreviousCmd);
            TrialCircleNameDescriptionPanel_NextCmd = new Command(OnTrialCircleNameDescriptionPanel_NextCmd);

            CirclePremiumCodePanel_PreviousCmd = new Command(OnCirclePremiumCodePanel_PreviousCmd);
            CircleType_NextPanelCmd = new Command(OnCircleType_NextPanelCmd);
            RequestNewAccountVisible_PreviousPageCmd = new Command(OnRequestNewAccountVisible_PreviousPageCmd);

            // The request fields start as empty strings rather than null, and their setters have
            // already raised SubmitEnabled, which is false while they are empty.
            SubmitName = "";
            Email = "";
            Organization = "";
            AdditionInfo = "";
            SubmitRequest = new Command(OnSubmitRequest);

            // Prefills the token from String2 of the entry only when exactly one code-and-token
            // entry is stored. With zero or several entries the token stays null, and premium
            // validation asks for it.
            if (PrivAppConfig.Settings.CodesAndTokens.Count == 1)
            {
                CustomerToken = PrivAppConfig.Settings.CodesAndTokens[0].String2;
            }
            // Same rule for the customer code, taken from the single stored circle info. This
            // matches HasCustomerRegistered, so a registered user reaches the premium name panel
            // with the code filled in.
            if (PrivAppConfig.Settings.ClientCircleInfos.Count == 1)
            {
                CustomerCode = PrivAppConfig.Settings.ClientCircleInfos[0].CustomerID;
            }
        }

        string _name;

        /// <summary>
        /// Name and PremiumName read and write the same _name field, so the trial and premium
        /// panels show one value; each setter notifies the flags that depend on the name.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                OnPropertyChanged("Name");
                OnPropertyChanged("CreateEnabled");
                OnPropertyChanged("TrialCreateEnabled");
                OnPropertyChanged("ThrowawayEnabled");
                OnPropertyChanged("IsPremiumCircleNameDescEnabled");
            }
        }
        /// <summary>
        /// Differs from Name only by also raising PremiumName and PremiumNamePanelNextEnabled,
        /// which the premium panel binds to.
        /// </summary>
        public string PremiumName
        {
            get { return _name; }
            set
            {
                _name = value;
                OnPropertyChanged("PremiumName");
                OnPropertyChanged("CreateEnabled");
                OnPropertyChanged("TrialCreateEnabled");
                OnPropertyChanged("ThrowawayEnabled");
                OnPropertyChanged("IsPremiumCircleNameDescEnabled");
                OnPropertyChanged("PremiumNamePanelNextEnabled");
            }
        }
        public string Description { get; set; }

        bool _isFreeCircle;
        /// <summary>
        /// The two circle-kind flags are linked: IsPremiumCircle's getter is the negation of
        /// IsFreeCircle, and each setter raises both names so bindings to either refresh.
        /// </summary>
        public bool IsFreeCircle
        {
            get { return _isFreeCircle; }
            set
            {
                _isFreeCircle = value;
                OnPropertyChanged("IsPremiumCircle");
                OnPropertyChanged("IsFreeCircle");
            }
        }
        bool _isPremiumCircle;
        public bool IsPremiumCircle
        {
            get { if (IsFreeCircle == true) return false; return true; }
            set
            {
                _isPremiumCircle = value;
                OnPropertyChanged("IsFreeCircle");
                OnPropertyChanged("IsPremiumCircle");
            }
        }
        /// <summary>
        /// The code and token setters raise only CreateEnabled, the flag computed from them.
        /// </summary>
        string _customerCode;
        public string CustomerCode
        {
            get { return _customerCode; }
            set { _customerCode = value; OnPropertyChanged("CreateEnabled"); }
        }
        string _customerToken;
        public string CustomerToken
        {
            get { return _customerToken; }
            set { _customerToken = value; OnPropertyChanged("CreateEnabled"); }
        }
        /// <summary>
        /// Holds the server message from a failed permanent creation; it starts empty rather than
        /// null.
        /// </summary>
        string _error = string.Empty;
        public string Error
        {
            get { return _error; }
            set { _error = value; OnPropertyChanged(nameof(Error)); }
        }

        /// <summary>
        /// Derived from the shared name field. The PremiumName setter and
        /// OnNewRegistration_NextPageCmd raise its change.
        /// </summary>
        public bool PremiumNamePanelNextEnabled { get { return !string.IsNullOrWhiteSpace(PremiumName); } }

        /// <summary>
        /// TrialCreateEnabled and ThrowawayEnabled both reduce to a non-blank name, and both name
        /// setters raise them.
        /// </summary>
        public bool TrialCreateEnabled { get { return !string.IsNullOrWhiteSpace(Name); } }

        public bool CreateEnabled
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_customerCode))
                    return false;
                if (string.IsNullOrWhiteSpace(_customerToken))
                    return false;
                if (string.IsNullOrWhiteSpace(Name))
                    return false;
                return true;
            }
        }

        public bool ThrowawayEnabled
        {
            get
            {
                if (string.IsNullOrWhiteSpace(Name))
                    return false;
                return true;
            }
        }

        /// <summary>
        /// Raises PropertyChanged for one property name. The create handlers also reach it from
        /// their background tasks through the setters they call.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Gate for creation. While a creation is running it returns false with no message, so a
        /// second tap is ignored. Trial circles need only a name. Permanent circles need name,
        /// customer code and token, checked in that order, and only the first missing field is
        /// reported, tagged so the view can mark it.
        /// </summary>
        public bool ValidateCircle(bool sendMessages)
        {
            if (CreateInProgress == true)
                return false;

            if (SelectedCircleTypeIndex == TRIALCIRCLE)
            {
                if (TrialCreateEnabled == false)
                {
                    if (sendMessages)
                    {
                        var m = new VVMessages { String1 = "Name field requires a value", String2 = "CIRCLENAMETRIAL" };
                        MessagingCenter.Send(m, VVMEvents.FieldValidationError.ToString());
                    }
                    return false;
                }
            }
            else
            {
                if (string.IsNullOrWhiteSpace(Name))
                {
                    if (sendMessages)
                    {
                        var m = new VVMessages { String1 = "Name field requires a value", String2 = "CIRCLENAMEPREMIUM" };
                        MessagingCenter.Send(m, VVMEvents.FieldValidationError.ToString());
                    }
                    return false;
                }
                if (string.IsNullOrWhiteSpace(_customerCode))
                {
                    if (sendMessages)
                    {
                        var m = new VVMessages { String1 = "Customer Code field requires a value", String2 = "CUSTOMERCODE" };
                        MessagingCenter.Send(m, VVMEvents.FieldValidationError.ToString());
                    }
                    return false;
                }
                if (string.IsNullOrWhiteSpace(_customerToken))
                {
                    if (sendMessages)
                    {
                        var m = new VVMessages { String1 = "Customer Token requires a value", String2 = "CUSTOMERTOKEN" };
                        MessagingCenter.Send(m, VVMEvents.FieldValidationError.ToString());
                    }
                    return false;
                }

            }
            return true;
        }

        /// <summary>
        /// Handler for the create circle button.  Start the create new circle process in ClientShared.
        /// </summary>
        /// <param name="obj"></param>
        void OnCreateCircle(object obj)
        {
            // Validation runs with messages on, so the user sees why nothing happened. The
            // selected circle type then picks the creation path.
            if (ValidateCircle(true) == false)
                return;
            if (SelectedCircleTypeIndex == TRIALCIRCLE)
            {
                OnCreateThrowaway(obj);
            }
            else
            {
                OnPremiumCreateCircle(obj);
            }
        }
        void OnCreateThrowaway(object obj)
        {
            // The busy flag is set inside the task below, not on this thread.
            if (CreateInProgress == true)
                return;
            var createTask = Task.Factory.StartNew(() =>
            {
                try
                {
                    CreateInProgress = true;
                    PAClientShared.PrivAppHost host = null;
                    // Trial creation passes the PRV1 flavor name where the premium path passes the
                    // customer code, and an empty string where it passes the token.
                    var result = PrivAppHost.CreateNewCircle(_name, Description, PrivAppConfig.DeviceProfileID, dtoCircleFlavor.PRV1.ToString(), "", ref host);
                    if (result.Result == true)
                    {
                        // global messaging for main view model since we don't want to route this
                        // through the view.  The view initiated this view, but we are messaging
                        // many other parts hat aren't visible
                        MessagingCenter.Send(new VVMessages(), VVMEvents.CircleCreated.ToString());
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions from creation are logged and swallowed, so the continuation still
                    // clears the busy flag.
                    EH.StdLogException(log, ex);
                }
            });
            // Runs after the task whether creation succeeded, failed or threw. It clears the busy
            // flag; CircleCreated went out from the task on success only.
            createTask.ContinueWith((task) =>
            {
                CreateInProgress = false;
            });
        }
        void OnPremiumCreateCircle(object obj)
        {
            // Unlike the trial path, the busy flag is set on the calling thread before the task
            // starts, so ValidateCircle rejects a repeat tap at once.
            CreateInProgress = true;

            var createTask = Task.Factory.StartNew(() =>
            {
                try
                {
                    PAClientShared.PrivAppHost host = null;
                    // The code and token are upper-cased before sending, for example "ab12"
                    // becomes "AB12". When reached through OnCreateCircle, ValidateCircle has
                    // already ensured both are non-blank.
                    var result = PrivAppHost.CreateNewCircle(_name, Description, PrivAppConfig.DeviceProfileID, _customerCode.ToUpper(), _customerToken.ToUpper(), ref host);
                    // A false result puts the server text in Error, switches to the failed panel,
                    // and broadcasts CircleCreateFailed carrying that text in String1.
                    if (result.Result == false)
                    {
                        VVMessages m = new VVMessages();
                        m.String1 = result.MessageText;
                        Error = result.MessageText;
                        HideAll();
                        IsCircleCreatedFailedVisible = true;
                        MessagingCenter.Send(m, VVMEvents.CircleCreateFailed.ToString());
                    }
                    else
                    {
                        MessagingCenter.Send(new VVMessages(), VVMEvents.CircleCreated.ToString());
                    }
                    return;
                }
                catch (Exception ex)
                {
                    EH.StdLogException(log, ex);
                }
            });
            // Runs after success, failure or exception alike, clearing the busy flag.
            createTask.ContinueWith((task) =>
            {
                CreateInProgress = false;
            });
        }

        /// <summary>
        /// Busy flag read by both validators and the trial handler; the continuations reset it when
        /// each creation task ends.
        /// </summary>
        bool _createInProgress;
        public bool CreateInProgress
        {
            get { return _createInProgress; }
            set { _createInProgress = value; OnPropertyChanged(nameof(CreateInProgress)); }
        }

        /// <summary>
        /// The request form setters raise only SubmitEnabled, the flag computed from these fields.
        /// </summary>
        string _submitName;
        public string SubmitName
        {
            get { return _submitName; }
            set { _submitName = value; OnPropertyChanged(nameof(SubmitEnabled)); }
        }

        string _email;
        public string Email
        {
            get { return _email; }
            set { _email = value; OnPropertyChanged(nameof(SubmitEnabled)); }
        }
        string _org;
        public string Organization
        {
            get { return _org; }
            set { _org = value; OnPropertyChanged(nameof(SubmitEnabled)); }
        }

        public Command SubmitRequest { get; set; }
        public string AdditionInfo { get; set; }

        /// <summary>
        /// All three must pass: a non-blank name, an email accepted by IsValidEmail, and a
        /// non-blank organization. AdditionInfo is optional and not checked.
        /// </summary>
        public bool SubmitEnabled
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_submitName))
                    return false;
                if (UsefulFunctions.IsValidEmail(_email) == false)
                    return false;
                if (string.IsNullOrWhiteSpace(_org))
                    return false;
                return true;
            }
        }


        /// <summary>
        /// Returns true at once when SubmitEnabled holds. Otherwise it repeats the same checks in
        /// the same order to report the first failing field; for example, a blank name is reported
        /// even if the email is also invalid.
        /// </summary>
        public bool ValidateNewCustomerSubmitRequest(bool sendMessages)
        {
            if (CreateInProgress == true)
                return false;
            if (SubmitEnabled == false)
            {
                if (string.IsNullOrWhiteSpace(_submitName))
                {
                    if (sendMessages)
                    {
                        var m = new VVMessages { String1 = "Name field requires a value", String2 = "NAME" };
                        MessagingCenter.Send(m, VVMEvents.FieldValidationError.ToString());
                    }
                    return false;
                }
                if (UsefulFunctions.IsValidEmail(_email) == false)
                {
                    if (sendMessages)
                    {
                        var m = new VVMessages { String1 = "Email field is not valid", String2 = "EMAIL" };
                        MessagingCenter.Send(m, VVMEvents.FieldValidationError.ToString());
                    }
                    return false;
                }
                if (string.IsNullOrWhiteSpace(_org))
                {
                    if (sendMessages)
                    {
                        var m = new VVMessages { String1 = "Organization field requires a value", String2 = "ORG" };
                        MessagingCenter.Send(m, VVMEvents.FieldValidationError.ToString());
                    }
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The request call runs on the calling thread. Only if it returns without throwing does
        /// the form give way to the thank-you panel; an exception is logged and the form stays
        /// visible.
        /// </summary>
        void OnSubmitRequest(object obj)
        {
            if (ValidateNewCustomerSubmitRequest(true) == false)
                return;
            try
            {
                PAClientShared.ClientShared.Instance.RequestCustomerIdAndAuthToken(_submitName, _email, _org, AdditionInfo);
                HideAll();
                IsRequestNewAccountThankYouVisible = true;
            }
            catch (Exception ex)
            {
                EH.StdLogException(log, ex);
            }
        }
        #endregion
    }
}
