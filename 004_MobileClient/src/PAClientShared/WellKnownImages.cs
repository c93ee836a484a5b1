namespace PAClientShared
{
    /// <summary>
    /// File names of the images every platform ships (the Android drawables NewContactProfile,
    /// DefaultUserActive and EmptyImg).
    /// </summary>
    public static class WellKnownImages
    {
        public const string ROBOT_PERSON_IMAGE = "NewContactProfile.png";
        public const string DEFAULT_USER_ACTIVE = "DefaultUserActive.png";
        public const string EMPTY_IMAGE = "EmptyImg.png";

        /// <summary>Has the platform write each well-known image into the images folder.</summary>
        public static void InitializeKnownImages()
        {
            foreach (var name in new[] { ROBOT_PERSON_IMAGE, DEFAULT_USER_ACTIVE, EMPTY_IMAGE })
            {
                ClientShared.Instance.PlatformSpecificHandler.EnsureImageThumbnailExists(name);
            }
        }
    }
}
