namespace MobileClient.ViewModels
{
    /// <summary>
    /// The panels of the create-circle wizard, sent as Int1 of CircleWizardPageAppearing;
    /// CreateCircle.OnAppearing sends CircleType, the first panel.
    /// </summary>
    public enum CreateCirclePage
    {
        PremiumCircleNameDescriptionPanel = 0,
        TrialCircleNameDescriptionPanel = 1,
        CirclePremiumCodePanel = 2,
        RequestNewAccountVisible = 3,
        NewRegistration = 4,
        CircleType = 5,
    }
}
