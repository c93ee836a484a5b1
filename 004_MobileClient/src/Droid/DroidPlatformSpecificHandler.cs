/*
 * Provides the Android side of the shared client's platform interface. It checks and requests
 * external-storage write permission, copies files into a public viewing folder and hands them to
 * an outside viewer app. It turns a few bundled drawables and a profile's base64 avatar into files
 * under the shared image folder, and it generates RSA key pairs. InitPlatformSpecificHandler must
 * run first, because the drawable-based methods read the static activity it stores and only log
 * when that activity is missing. Application state and build number are plain values set from
 * outside and read back, and several interface members return fixed values or do nothing on this
 * platform.
 */
using Android.Content.PM;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using DroidShared;
using MessagesPCL;
using MobileClient.Messages;
using PAClientShared;
using Plugin.CurrentActivity;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;


namespace MobileClient.Droid
{
    public class DroidPlatformSpecificHandler : IPlatformSpecific
    {
        /// <summary>
        /// Created on the first read of the log property, so no logger is requested until something
        /// is logged.
        /// </summary>
        private static IPALog m_log = null;
        private static IPALog log
        {
            get
            {
                if (m_log == null)
                {
                    m_log = Logging.GetClassLogger("");
                }
                return m_log;
            }
        }

        /// <summary>
        /// Counts, per image name, how often GetThumbnailPlatformPathForImageFile resolved a
        /// drawable. Keys compare ignoring case under the current culture, so "A.png" and "a.png"
        /// share one count. The field is static, so counts carry across handler instances.
        /// </summary>
        private static Dictionary<string, int> GTPPIF_counter = new Dictionary<string, int>(StringComparer.CurrentCultureIgnoreCase);

        /// <summary>
        /// Starts at 0 and is set from the package version code at the end of MainActivity's
        /// startup task, so GetBuildNumber returns 0 until that task finishes.
        /// </summary>
        public int BuildNo { get; set; }

        public string GetFilePathForThumbnail(byte[] thumbnail, bool relativePath)
        {
            return DroidShared.ImageMobile.GetFilePathForThumbnail(thumbnail, relativePath);
        }

        public const string OURTEMPFOLDER = "F7ECDAD8-B899-4850-82F5-C8568438ADCB";

        /// <summary>
        /// Returns the public external-storage folder, creating it when absent, or an empty string
        /// when write permission is denied. Callers such as FilesToDelete treat the empty string as
        /// "no folder". Any other failure is logged and rethrown.
        /// </summary>
        public string ViewingFolder
        {
            get
            {
                try
                {
                    // Permission is checked against the current activity from the CurrentActivity
                    // plugin, not against the stored m_activity.
                    var writePermission = Android.Support.V4.Content.ContextCompat.CheckSelfPermission(Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity, Android.Manifest.Permission.WriteExternalStorage);
                    if (writePermission == Permission.Denied)
                    {
                        return "";
                    }

                    var sdcard = Android.OS.Environment.GetExternalStoragePublicDirectory("fendador");
                    var folderPath = sdcard.AbsolutePath;

                    // The folder is created lazily, on the first read after permission exists,
                    // rather than at startup.
                    if (!Directory.Exists(folderPath))
                    {
                        Directory.CreateDirectory(folderPath);
                    }

                    return folderPath;
                }
                catch (Exception ex)
                {
                    EH.StdLogException(log, ex);
                    throw ex;
                }
            }
        }

        MessagesPCL.PlatformCapability IPlatformSpecific.GetPlatformCapabilities()
        {
            return PlatformCapability.NONE;
        }

        public string GetMD5ImagePath(string mpfID, FendaDorHost host)
        {
            return String.Empty;
        }

        public string EnhanceMarkup(string markup)
        {
            return markup;
        }

        /// <summary>
        /// Message add/update notices and toast show/hide requests have no effect on this platform.
        /// </summary>
        public void MsgAffectedByAddUpdate(string msgId)
        {
        }

        public void HideToast(string msgID)
        {
        }

        public void ShowToastNotification(PaQueryResultEntry entry)
        {
        }

        public bool HasExternalFileAccess()
        {
            var writePermission = Android.Support.V4.Content.ContextCompat.CheckSelfPermission(Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity, Android.Manifest.Permission.WriteExternalStorage);
            return (writePermission == Permission.Granted);
        }
        /// <summary>
        /// Request code 112 reaches MainActivity.OnRequestPermissionsResult, which ignores it and
        /// broadcasts PermissionGranted with the permission name. The answer arrives
        /// asynchronously, so HasExternalFileAccess has to be checked again after that broadcast.
        /// </summary>
        public void AskForExternalFileAccess()
        {
            const int requestID = 112;
            Android.Support.V4.App.ActivityCompat.RequestPermissions(Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity,
                new string[] { Android.Manifest.Permission.WriteExternalStorage }, requestID);
        }

        /// <summary>
        /// Copies the file under a fresh GUID name into ViewingFolder, keeping its extension, then
        /// starts a view intent for the copy. It returns false with a message only when permission
        /// is denied; read, write and intent errors propagate as exceptions. Example:
        /// "/x/report.pdf" is copied to "&lt;viewing folder&gt;/&lt;guid&gt;.pdf" and the MIME type
        /// is looked up from ".pdf".
        /// </summary>
        public bool OpenExternalFileWithViewer(string filePath, out string errorMsg)
        {
            errorMsg = "";
            var writePermission = Android.Support.V4.Content.ContextCompat.CheckSelfPermission(Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity, Android.Manifest.Permission.WriteExternalStorage);
            if (writePermission == Permission.Denied)
            {
                errorMsg = "Permission not granted";
                return false;
            }

            string filenameOnly = Path.GetFileName(filePath);
            var inputAsByteArray = System.IO.File.ReadAllBytes(filePath);
            // The GUID file name is what FilesToDelete later matches to find these copies.
            var fileOutPath = this.ViewingFolder + "/" + Guid.NewGuid().ToString() + Path.GetExtension(filenameOnly);

            System.IO.File.WriteAllBytes(fileOutPath, inputAsByteArray);

            var javaFileObj = new Java.IO.File(fileOutPath);
            // Makes the copy readable to other apps, so the viewer can open it.
            javaFileObj.SetReadable(true);

            var fileExtension = System.IO.Path.GetExtension(filePath);
            var mimeType = UsefulFunctions.GetMimeType(fileExtension);

            var intent = new Android.Content.Intent(Android.Content.Intent.ActionView);
            // Lets the receiving app read the content URI without holding its own storage
            // permission.
            intent.SetFlags(Android.Content.ActivityFlags.GrantReadUriPermission);
            // The authority string must match a file provider declared in the app manifest, and
            // the file must lie under one of that provider's configured paths; otherwise
            // GetUriForFile throws.
            var fileUri = Android.Support.V4.Content.FileProvider.GetUriForFile(global::Xamarin.Forms.Forms.Context, "com.fendador.circle.fileprovider", javaFileObj);
            intent.SetDataAndType(fileUri, mimeType);
            global::Xamarin.Forms.Forms.Context.StartActivity(intent);

            return true;
        }

        /// <summary>
        /// Maps a well-known image file name to a bundled drawable ID, with 0 meaning no match.
        /// Names compare exactly and case-sensitively, unlike the keys of GTPPIF_counter.
        /// </summary>
        private int GetResourceIdForImage(string imgFilenameOnly)
        {
            int resourceId = 0;
            if (imgFilenameOnly == WellKnownImages.ROBOT_PERSON_IMAGE)
            {
                resourceId = Resource.Drawable.NewContactProfile;
            }
            if (imgFilenameOnly == WellKnownImages.DEFAULT_USER_ACTIVE)
            {
                resourceId = Resource.Drawable.DefaultUserActive;
            }
            if (imgFilenameOnly == WellKnownImages.EMPTY_IMAGE)
            {
                resourceId = Resource.Drawable.EmptyImg;
            }
            return resourceId;
        }

        /// <summary>
        /// Decodes the matching drawable, re-encodes it as PNG and asks GetFilePathForThumbnail for
        /// a path for those bytes. It returns "" when the activity is missing, the name has no
        /// drawable, or anything throws (which is logged). Unlike EnsureImageThumbnailExists, this
        /// method writes no file itself.
        /// </summary>
        string IPlatformSpecific.GetThumbnailPlatformPathForImageFile(string imageFileName, bool relativePath)
        {
            var returnPath = String.Empty;
            try
            {
                string imageFolder = ImageMobile.GetMobileMd5ImagesPath();
                // CreateDirectory does nothing when the folder already exists, so calling it on
                // every request is harmless and keeps later writes into it from failing.
                Directory.CreateDirectory(imageFolder);
                int resourceID = this.GetResourceIdForImage(imageFileName);
                if (m_activity != null && (resourceID != 0))
                {
                    var bitmap = Android.Graphics.BitmapFactory.DecodeResource(m_activity.Resources, resourceID);
                    var stream = new MemoryStream();
                    // PNG is lossless, so the quality argument of 0 does not change the output.
                    bitmap.Compress(Android.Graphics.Bitmap.CompressFormat.Png, 0, stream);
                    var _byteArray = stream.ToArray();
                    returnPath = this.GetFilePathForThumbnail(_byteArray, false);

                    // Increments the count for this name, starting at 1 the first time it is seen.
                    GTPPIF_counter[imageFileName] = (GTPPIF_counter.ContainsKey(imageFileName) ? GTPPIF_counter[imageFileName] + 1 : 1);
                    log.InfoFormat("GTPPIF {0}:{1}", imageFileName, GTPPIF_counter[imageFileName]);
                }
                else
                    log.InfoFormat("{0} had bad activity {1} or could not find imgID {2}. This probably means this platform needs this well-known image in the project.",
                        new System.Diagnostics.StackFrame().GetMethod().Name,
                        (m_activity == null ? "NULL" : "OK"),
                        imageFileName);
            }
            catch (Exception e)
            {
                EH.StdLogException(log, e, ReflectionHelper.PrintNameVal(() => imageFileName));
            }

            return returnPath;
        }

        /// <summary>
        /// Same decode and PNG encoding as above, but the bytes are written to the returned path
        /// only when no file exists there, so an existing file is never overwritten. Failures are
        /// logged and swallowed.
        /// </summary>
        void IPlatformSpecific.EnsureImageThumbnailExists(string imageFileNameOnly)
        {
            try
            {
                string imageFolder = ImageMobile.GetMobileMd5ImagesPath();
                Directory.CreateDirectory(imageFolder);
                int resourceID = this.GetResourceIdForImage(imageFileNameOnly);
                if (m_activity != null && (resourceID != 0))
                {
                    var bitmap = Android.Graphics.BitmapFactory.DecodeResource(m_activity.Resources, resourceID);
                    var stream = new MemoryStream();
                    bitmap.Compress(Android.Graphics.Bitmap.CompressFormat.Png, 0, stream);
                    var _byteArray = stream.ToArray();
                    var actualPath = this.GetFilePathForThumbnail(_byteArray, false);
                    if (!File.Exists(actualPath))
                    {
                        File.WriteAllBytes(actualPath, _byteArray);
                    }
                }
                else
                    log.InfoFormat("{0} had bad activity {1} or could not find imgID {2}.  This probably means this platform needs this well-known image in the project.",
                        new System.Diagnostics.StackFrame().GetMethod().Name,
                        (m_activity == null ? "NULL" : "OK"),
                        imageFileNameOnly);
            }
            catch (Exception e)
            {
                EH.StdLogException(log, e, ReflectionHelper.PrintNameVal(() => imageFileNameOnly));
            }
        }

        /// <summary>
        /// Static, so every handler instance shares the activity from the most recent
        /// InitPlatformSpecificHandler call. An argument that is not a FormsAppCompatActivity
        /// leaves it null, and the drawable methods then only log.
        /// </summary>
        static Xamarin.Forms.Platform.Android.FormsAppCompatActivity m_activity = null;
        void IPlatformSpecific.InitPlatformSpecificHandler(object activity)
        {
            m_activity = activity as Xamarin.Forms.Platform.Android.FormsAppCompatActivity;
            WellKnownImages.InitializeKnownImages();
        }

        int IPlatformSpecific.GetBuildNumber()
        {
            return this.BuildNo;
        }
        public void CopyToClipboard(string text)
        {
            try
            {
                // Reads the clipboard manager that MainActivity stores in OnCreate; if that has
                // not run, the assignment throws and is only logged.
                MainActivity.AndroidClipboardManager.Text = text;
                global::Xamarin.Forms.DependencyService.Get<IMessage>().LongAlert("Copied to clipboard");
            }
            catch (Exception e)
            {
                EH.StdLogException(log, e, ReflectionHelper.PrintNameVal(() => text));
            }
        }

        /// <summary>
        /// Encodes avatar data in masterProfile and stores it to a file. Returns
        /// platform-specific path to avatar. It doesn't care about service master profile or not.
        /// </summary>
        string IPlatformSpecific.GetAvatarPathForMasterProfile(MasterProfileSettings mpf)
        {
            string platformPath = string.Empty;

            try
            {
                string imageFolder = ImageMobile.GetMobileMd5ImagesPath();
                Directory.CreateDirectory(imageFolder);

                // The file is named by the MD5 of the base64 text, so identical avatars share one
                // file and an existing file is reused without decoding. A null or empty thumbnail
                // returns "". Invalid base64 throws, is logged, and also yields "" because
                // platformPath is set only after the write.
                if (!string.IsNullOrEmpty(mpf.MasterProfileImageThumbnailBase64))
                {
                    string fileName = HashCrc32.GetMD5ForString(mpf.MasterProfileImageThumbnailBase64);
                    string savedPath = Path.Combine(imageFolder, fileName);
                    if (!File.Exists(savedPath))
                    {
                        byte[] fileData = Convert.FromBase64String(mpf.MasterProfileImageThumbnailBase64);
                        File.WriteAllBytes(savedPath, fileData);
                    }

                    platformPath = savedPath;
                }
            }
            catch (Exception e)
            {
                EH.StdLogException(log, e, ReflectionHelper.PrintNameVal(() => mpf));
            }

            return platformPath;
        }

        public string GetDeviceIdentifierOfSomeSort()
        {
            return AndroidDeviceLookerUpper.GetDeviceName();
        }

        /// <summary>
        /// Holds the enum's default value until SetCurrentState is first called; MainActivity sets
        /// it in OnStart and OnStop.
        /// </summary>
        private ApplicationState m_currentState;
        public void SetCurrentState(ApplicationState s)
        {
            m_currentState = s;
        }
        public ApplicationState CurrentState()
        {
            return m_currentState;
        }

        /// <summary>
        /// Lists the viewer copies, meaning files in ViewingFolder whose name without extension
        /// passes IsGuid, which matches the names OpenExternalFileWithViewer creates. Files are
        /// only listed, not deleted. The list is empty without permission, and any error is logged
        /// as a warning and returns what was gathered so far.
        /// </summary>
        public List<String> FilesToDelete()
        {
            List<string> arrFiles = new List<string>();
            try
            {
              var viewingFolderPath = this.ViewingFolder;
              if (string.IsNullOrEmpty(viewingFolderPath))
              {
                return arrFiles;
              }
              string[] files = Directory.GetFiles(viewingFolderPath);

              foreach (string file in files)
              {
                var bareFileName = Path.GetFileNameWithoutExtension(file);
                if (bareFileName.IsGuid())
                {
                  arrFiles.Add(file);
                }
              }
            }
            catch (Exception e)
            {
              log.WarnFormat("{0} {1}", new System.Diagnostics.StackFrame().GetMethod().Name, e.Message);
            }

            return arrFiles;
        }

        public DevicePlatform GetPlatform()
        {
            return DevicePlatform.Android;
        }

        /// <summary>
        /// Creates a 2048-bit RSA key pair and returns both halves as .NET XML key strings; the
        /// private string includes the private parameters. Returns false when generation fails,
        /// leaving both outputs empty.
        /// </summary>
        public bool GenerateRSAKeys(out string privateKey, out string publicKey)
        {
            // The using block disposes the method logger on every exit, including the early false
            // return.
            using (MethodLoggerX.Log(""))
            {
                publicKey = "";
                privateKey = "";

                try
                {
                    // The OAEP-SHA256 choice only shapes the PCLCrypto algorithm object; the
                    // exported parameters are plain RSA numbers.
                    var asymAlg = PCLCrypto.WinRTCrypto.AsymmetricKeyAlgorithmProvider.OpenAlgorithm(PCLCrypto.AsymmetricAlgorithm.RsaOaepSha256);

                    var keyPair = asymAlg.CreateKeyPair(2048);

                    
                    // Passing true includes the private parameters, which the private XML string
                    // needs.
                    var rsaParms = PCLCrypto.WinRTExtensions.ExportParameters(keyPair, true);
                    // Copied field by field because PCLCrypto and System.Security.Cryptography use
                    // different parameter types, and RSACryptoServiceProvider provides the XML
                    // export.
                    RSAParameters rsaParms2 = new RSAParameters();
                    rsaParms2.D = rsaParms.D;
                    rsaParms2.DP = rsaParms.DP;
                    rsaParms2.DQ = rsaParms.DQ;
                    rsaParms2.P = rsaParms.P;
                    rsaParms2.Q = rsaParms.Q;
                    rsaParms2.Modulus = rsaParms.Modulus;
                    rsaParms2.InverseQ = rsaParms.InverseQ;
                    rsaParms2.Exponent = rsaParms.Exponent;

                    var rsa = new System.Security.Cryptography.RSACryptoServiceProvider();
                    // Importing replaces the provider's own default key with the generated one
                    // before both strings are exported.
                    rsa.ImportParameters(rsaParms2);
                    publicKey = rsa.ToXmlString(false);
                    privateKey = rsa.ToXmlString(true);
                }
                catch (Exception e)
                {
                    EH.StdLogException(log, e);
                    return false;
                }

                return true;
            }
        }
    }
}
