/*
 * Bridges the shared client engine to the Xamarin.Forms UI: it picks which page is shown and
 * re-publishes engine events as VVMessages through MessagingCenter, keyed by VVMEvents names. The
 * constructor subscribes to the engine's startup and new-host events, then shows the circle root
 * page if CurrentHost is already set, or a Loading page otherwise. Each host found has its five
 * events hooked. The first host that fits the cached last-selected circle becomes CurrentHost and
 * replaces MainPage. Page swaps are marshalled with Device.BeginInvokeOnMainThread, and static
 * properties carry state that other screens read.
 */
using System;
using System.Reflection;
using System.Diagnostics;
using System.Linq;

using Xamarin.Forms;
using MobileClient.Views;
using PAClientShared;
using System.Diagnostics.Contracts;
using MessagesPCL;
using Newtonsoft.Json;
using MobileClient.Messages;

// Every page's XAML, App.xaml too, is compiled by XamlC.
[assembly: Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]

namespace MobileClient
{
    public partial class App : Application
    {
        #region Common
        /// <summary>
        /// Logger cache: the first read of log creates it, and later reads reuse the same instance.
        /// </summary>
        static IPALog m_log = null;
        static IPALog log
        {
            get
            {
                if (m_log == null)
                {
                    m_log = Logging.GetClassLogger();
                }

                return m_log;
            }
        }
        #endregion //Common

        #region CurrentHost
        /// <summary>
        /// CurrentHost. Host connection is established after a CircleControl instance has been started and has performed
        /// an inspection of the privapp directory structure. (host= http listerner facade into circle control).
        /// </summary>
        public static PrivAppHost CurrentHost { get; set; }
        #endregion //CurrentHost

        #region IsPushNotification
        /// <summary>
        /// Is set when the app is started from a tapped notification.
        /// </summary>
        public static Boolean IsPushNotification { get; set; }   
        #endregion //IsPushNotification

        #region TopicID



        /// <summary>
        /// HasValidContext treats the context as valid only when this passes NotNullEmpty.
        /// </summary>
        public static string TopicID { get; set; }
        #endregion //TopicID

        #region CurrentView 


        public static TopicView CurrentView { get; set;}
        #endregion



        /// <summary>
        /// Handlers are attached before MainPage is chosen, so startup or host events raised later
        /// can still replace the page. A false argument leaves IsPushNotification at whatever value
        /// it already had.
        /// </summary>
        public App(bool isPushNotification)
        {
            try
            {
                InitializeComponent();

                // OnStartupEvent is static on ClientShared, while OnNewPrivApp belongs to the
                // singleton Instance.
                ClientShared.OnStartupEvent += this.OnStartUpEvent;
                ClientShared.Instance.OnNewPrivApp+= this.OnNewPrivApp;

                if (isPushNotification)
                {
                    IsPushNotification = true;
                  
                }

                // FlowListView is initialised before any page that may contain it is created.
                DLToolkit.Forms.Controls.FlowListView.Init();



                //* Note: CurrentHost is null at startup, unless eg OnStartUpEvent is fired getting the cached "last used circle" parameters from Settings
                #region MainPage Init

                if (CurrentHost != null)
                {
                    // CircleSelected runs on the calling thread; only the MainPage assignment is
                    // queued to the main thread.
                    var root = new RootCircleMD();
                    root.CircleSelected();
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        MainPage = root;
                    });
                }
                else
                {
                    // This placeholder stays until OnNewPrivApp sets a root page or OnStartUpEvent
                    // shows the welcome page.
                    MainPage = new Loading();
                }
                #endregion


            }
            catch (Exception ex)
            {
                EH.StdLogException(log, ex);
            }
        }

        #region OnStartUpEvent



        private void OnStartUpEvent(object sender, EventArgs e)
        {
            try
            {

                // The direct cast throws for any other EventArgs type, and the catch below logs
                // it. A null e casts to null and returns here.
                StartupEventArgs ea = (StartupEventArgs)e;
                if (ea == null) return;

                log.InfoFormat("------------------------------------------------------------   Startup Event: {0}", ea.Status);

                // Every status is broadcast, as an int in Int1 with Details in String1, before the
                // Loaded check below.
                Xamarin.Forms.MessagingCenter.Send(new VVMessages()
                {
                    Int1 = (int)ea.Status,
                    String1 = ea.Details,
                }, VVMEvents.StartupEvent.ToString());


                // Handle next steps IF the the user has no circles yet
                if (ea.Status == StartupEvents.Loaded)
                {
                    // Loaded with zero saved circles switches to WelcomeJoinOrCreate. With one or
                    // more, the current page is left alone.
                    if (PrivAppConfig.Settings.ClientCircleInfos.Count == 0)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                            {
                                MainPage = new WelcomeJoinOrCreate();
                            });
                    }
                }


            }
            catch (Exception ex)
            {
                EH.StdLogException(log, ex);
            }
        }
        #endregion


        #region HasValidContext
        public static bool HasValidContext()
        {
            bool hasValue = false;

            if (TopicID.NotNullEmpty())
            {
                hasValue = true;
            }
            else
            {
                // The warning names this method's type and name along with its caller's, so
                // unset-topic calls can be traced.
                log.WarnFormat("{0}-{1} is FALSE. Calling method is {2}-{3}", new StackFrame().GetMethod().DeclaringType, new StackFrame().GetMethod().Name, EH.GetCallingMethodTypeName(), EH.GetCallingMethodName(2));
            }
            return hasValue;
        }
        #endregion

        #region OnAppLinkRequestReceived
        protected override void OnAppLinkRequestReceived(Uri uri)
        {
            string url = uri.ToString().ToLowerInvariant();
            if (!url.Contains("/session/"))
            {
                return;
            }

            base.OnAppLinkRequestReceived(uri);
        }
        #endregion //OnAppLinkRequestReceived


        #region OnNewCircleFound
        private void OnNewPrivApp(object sender, EventArgs e)
        {
            // The MethodLoggerX scope is disposed when the using block ends, after the catch has
            // run.
            using (MethodLoggerX.Log(""))
            {
                try
                {

                    // The as cast yields null for other argument types. Reading Host then throws
                    // into the catch below.
                    NewPrivAppFoundEventArgs ea = e as NewPrivAppFoundEventArgs;
                    PrivAppHost host = ea.Host;

                    // Handlers are attached for every host found, not only the current one, so
                    // each forwarded message carries AppID for listeners to filter.
                    host.SyncStatusChanged += OnSyncStatusChanged;
                    host.SettingsUpdated += OnSettingsUpdated;
                    host.MessagesChanged += OnMessagesChanged;
                    host.ProfileUpdated += OnProfileUpdated;
                    host.SystemInternalInfo += OnSystemInternalInfo;

                    log.InfoFormat("{0} firing for AppID:{1}  CurrentHost is {2}",
                        new StackFrame().GetMethod().Name,
                        host.AppID, CurrentHost?.AppID);

                    // The lookup uses the last selected circle's ID, not the new host's ID.
                    var clientCircle = PrivAppConfig.GetCircleConfigFromAppID(PrivAppConfig.Settings.LastSelectedCircle);

                    // Only the first qualifying host is chosen; later hosts are only announced.
                    // Example: with last selected "abc" and its config present, host "xyz" is
                    // skipped, and "abc" becomes current when it appears. If the "abc" config were
                    // missing, "xyz" would win.
                    if (App.CurrentHost == null)
                    {
                        // 1. matches the cached last circle
                        // 2. or it is the first one found
                        // 3. or it's circle config is not known

                        if (PrivAppConfig.Settings.LastSelectedCircle.EqualsInsensitiveTrim(host.AppID)
                            || PrivAppConfig.Settings.LastSelectedCircle.IsNullEmpty()
                            || clientCircle == null)
                        {
                            App.CurrentHost = ea.Host;
                            var root = new RootCircleMD();
                            root.CircleSelected();
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                MainPage = root;
                            });
                        }
                    }


                    // Sent for every host found, whether or not it became CurrentHost.
                    Xamarin.Forms.MessagingCenter.Send(new
                        VVMessages()
                    {
                        String1 = ea.AppID
                    }, VVMEvents.NewCircleFound.ToString());

                }


                catch (Exception ex)
                {
                    EH.StdLogException(log, ex);
                }
            }
        }
        #endregion

        #region OnSyncStatusChanged
        private void OnSyncStatusChanged(object sender, EventArgs e)
        {
            SyncStatusEventArgs ea = (SyncStatusEventArgs)e;
            log.Debug("SyncStatus changed for " + ea.AppID);


            // Unlike the settings event, this goes out on whatever thread raised the event.
            Xamarin.Forms.MessagingCenter.Send(new VVMessages()
            {
                String1 = ea.AppID
            }, VVMEvents.SyncStatusChanged.ToString());


        }

        private void OnMessagesChanged(object sender, EventArgs e)
        {
            MessagesChangedEventArgs ea = (MessagesChangedEventArgs)e;
            // TopicsAffected is passed on so views can refresh only the topics that changed.
            Xamarin.Forms.MessagingCenter.Send(new VVMessages() { AppID = ea.AppID, TopicsAffected = ea.TopicsAffected }, VVMEvents.MessagesChangedEvt.ToString());
        }

        private void OnProfileUpdated(object sender, EventArgs e)
        {
            ProfileUpdatedEventArgs ea = (ProfileUpdatedEventArgs)e;
            // MasterProfileID is copied into MasterProfileId for listeners to match against their
            // profiles.
            Xamarin.Forms.MessagingCenter.Send(new VVMessages() { AppID = ea.AppID, MasterProfileId = ea.MasterProfileID }, VVMEvents.AnyProfileUpdated.ToString());
        }

        private void OnSystemInternalInfo(object sender, EventArgs e)
        {
            SystemInternalInfoEventArgs ea = (SystemInternalInfoEventArgs)e;
            Xamarin.Forms.MessagingCenter.Send(new VVMessages() { AppID = ea.AppID, String1 = ea.Text }, VVMEvents.SystemInternalInfoMessage.ToString());
        }
        #endregion


        #region OnSettingsDirFound
        private void OnSettingsUpdated(object sender, EventArgs e)
        {
            try
            {
                SettingsUpdatedEventArgs ea = (SettingsUpdatedEventArgs)e;
                // This check runs after the cast, so a null e has already cast to null and returns
                // here.
                if (e == null)
                {
                    return;
                }
                log.InfoFormat("{0} new file is {1}", new StackFrame().GetMethod().Name, ea.SettingsFilePath);

                // The engine raises it on its sync thread; the screens take it on the main thread.
                Device.BeginInvokeOnMainThread(() => Xamarin.Forms.MessagingCenter.Send(new VVMessages() { String1 = ea.AppID}, VVMEvents.CircleSettingsChanged.ToString()));
            }
            catch (Exception ex)
            {
                EH.StdLogException(log, ex);
            }
        }

        #endregion //OnSettingsDirFound

    }
}
