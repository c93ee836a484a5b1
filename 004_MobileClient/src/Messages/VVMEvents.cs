/*
 * Lists the names under which the app's MessagingCenter messages, carrying a VVMessages payload,
 * are sent and subscribed to.
 */
namespace MobileClient.Messages
{
    /// <summary>
    /// MessagingCenter message names (sent as ToString()); the last four are also the
    /// settings menu's entries.
    /// </summary>
    public enum VVMEvents
    {
        /// <summary>
        /// A message's name is its member's text, so renaming a member renames the message;
        /// reordering changes only the numeric values, which the names do not use.
        /// </summary>
        FieldValidationError,
        OperationComplete,
        CircleCreated,
        CircleCreateFailed,
        CircleWizardPageAppearing,
        AnyProfileUpdated,
        ScrollToMessage,
        MessagesChangedEvt,
        SystemInternalInfoMessage,
        CircleSettingsChanged,
        MenuSelected,
        StartupEvent,
        NewCircleFound,
        SyncStatusChanged,
        TopicCreateAttemptComplete,
        TopicUpdated,
        CircleSelected,
        CircleSelectedNoLastTopic,
        CircleInitialLoad,
        JoinCircleResult,
        NavigateToCircle,
        NavigateToCircleTopicMsg,
        PermissionGranted,
        EDITPROFILE,
        MYNOTIFICATIONS,
        TROUBLESHOOTING,
        GIVEFEEDBACK,
    }
}
