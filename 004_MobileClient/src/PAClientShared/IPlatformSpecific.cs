using System;
using System.Collections.Generic;
using MessagesPCL;

namespace PAClientShared
{
    /// <summary>
    /// What the engine and the screens ask of the platform; the app sets its implementation on
    /// ClientShared.Instance.PlatformSpecificHandler before StartUp.
    /// </summary>
    public interface IPlatformSpecific
    {
        string GetFilePathForThumbnail(byte[] thumbnail, bool relativePath);
        /// <summary>Folder for copies opened in other apps; empty when there is none.</summary>
        string ViewingFolder { get; }
        PlatformCapability GetPlatformCapabilities();
        string GetMD5ImagePath(string mpfID, FendaDorHost host);
        string EnhanceMarkup(string markup);
        void MsgAffectedByAddUpdate(string msgId);
        void HideToast(string msgID);
        void ShowToastNotification(PaQueryResultEntry entry);
        bool HasExternalFileAccess();
        void AskForExternalFileAccess();
        bool OpenExternalFileWithViewer(string filePath, out string errorMsg);
        string GetThumbnailPlatformPathForImageFile(string imageFileName, bool relativePath);
        void EnsureImageThumbnailExists(string imageFileNameOnly);
        void InitPlatformSpecificHandler(object activity);
        int GetBuildNumber();
        void CopyToClipboard(string text);
        string GetAvatarPathForMasterProfile(MasterProfileSettings mpf);
        string GetDeviceIdentifierOfSomeSort();
        void SetCurrentState(ApplicationState s);
        ApplicationState CurrentState();
        List<string> FilesToDelete();
        DevicePlatform GetPlatform();
        /// <summary>A new RSA key pair as .NET XML key strings; both empty when it failed.</summary>
        bool GenerateRSAKeys(out string privateKey, out string publicKey);
    }

    /// <summary>
    /// One message found by a search or shown as a notification: where it is and what it says.
    /// </summary>
    public class PaQueryResultEntry
    {
        public string paqre_AppID { get; set; }
        public string paqre_TopicID { get; set; }
        public string paqre_SourceMsgID { get; set; }
        public string paqre_CircleName { get; set; }
        public string paqre_TopicName { get; set; }
        public string paqre_FromName { get; set; }
        /// <summary>The message's text; for an image, its file's name.</summary>
        public string paqre_Text { get; set; }
        public DateTime paqre_SentUTC { get; set; }
        /// <summary>Set on a notification the user dismissed.</summary>
        public bool paqre_Dismissed { get; set; }
    }
}
