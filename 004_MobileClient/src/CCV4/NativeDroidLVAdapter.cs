/*
 * Feeds a list of chat entries to an Android list, choosing one of four row layouts for each entry
 * from its entry type, message type and avatar path. When no recycled view is given, GetView
 * inflates a row and stores a view holder in the row's Tag. When a recycled view is given, it
 * refills that holder instead. Message text goes from Markdown to HTML to spanned text, and inline
 * images are decoded from base64 on every bind. Avatar bitmaps are decoded off the UI thread and
 * kept in a static cache shared by all instances. Taps on text rows send the message id stored in
 * the TextView's Tag back to the owning chat control, and most methods log their exceptions
 * instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Text.Method;
using Android.Views;
using Android.Widget;
using Android.Text;
using Android.Text.Style;
using Android.Graphics;
using Android.Content.PM;
using Android.Webkit;
using SystemScheduler = System.Threading.Tasks.TaskScheduler;
using PAClientShared;
using MessagesPCL;
using MobileClient.Controls.CCV4;
using Java.IO;
using MobileClient;
using Plugin.MediaManager;
using Plugin.MediaManager.Abstractions.Enums;

namespace MobileClient.CCV4
{
    /// <summary>
    /// Holds the list returned by the control's Items at construction, and Count, the indexer and
    /// GetView all read that one list.
    /// </summary>
    public class NativeDroidLVAdapter : BaseAdapter<ChatEntryForJS>
    {
        private readonly Activity m_activityContext;
        private ChatControlPCL _view;
        private static PAClientShared.IPALog m_log = null;
        private static PAClientShared.IPALog log
        {
            get
            {
                if (m_log == null)
                    m_log = Logging.GetClassLogger("");
                return m_log;
            }
        }
        /// <summary>
        /// Has one view type per member of LayoutTypeEnum. The list expects every value returned by
        /// GetItemViewType to be below this count, so the enum's values must stay inside that
        /// range.
        /// </summary>
        static int m_viewTypeCount = Enum.GetNames(typeof(LayoutTypeEnum)).Length;
        /// <summary>
        /// Is shared by every adapter instance and keyed by avatar file path. Keys compare ignoring
        /// case, so two paths that differ only in letter case share one entry. This class adds and
        /// replaces entries but never removes them.
        /// </summary>
        static Dictionary<string, Bitmap> m_thumbCache = new Dictionary<string, Bitmap>(StringComparer.CurrentCultureIgnoreCase);
        // -------------------------------------------------------------------
        List<ChatEntryForJS> _items = new List<ChatEntryForJS>();

        /// <summary>
        /// If view is null, reading Items throws and the exception is logged. The adapter then
        /// keeps the activity, an empty item list and a null control, so Count is 0.
        /// </summary>
        public NativeDroidLVAdapter(Activity context, ChatControlPCL view)
        {
            try
            {
                this.m_activityContext = context;
                _items = view.Items;
                _view = view;
            }
            catch (Exception e)
            {
                EH.StdLogException(log, e);
            }
        }
        /// <summary>
        /// Has no range check or catch, so an invalid position throws to the caller.
        /// </summary>
        public override ChatEntryForJS this[int position]
        {
            get
            {
                return _items[position];
            }
        }
        /// <summary>
        /// The id is just the position, so an entry's id changes when entries are inserted or
        /// removed before it.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }
        public override int Count
        {
            get
            {
                return _items.Count;
            }
        }

        /// <summary>
        /// Picks the layout for each entry. Basic text with an empty avatarPath gives
        /// MarkupOnlyLayout, and basic text with an avatar gives MarkupLayout. A basic base64 image
        /// gives ImageLayout, and a divider gives DayDividerLayout. Any other entry type, and any
        /// exception such as a bad position, falls back to ImageLayout.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            int rc = (int)LayoutTypeEnum.ImageLayout;
            try
            {
                int msgType = _items[position].MessageType;
                EntryTypeEnum type = _items[position].ClientEntryType;
                if (_items[position].ClientEntryType == EntryTypeEnum.Basic)
                {
                    if (msgType == MessageTypes.TextMessage)
                    {
                        if (StringExtension.IsNullEmpty(_items[position].avatarPath))
                            rc = (int)LayoutTypeEnum.MarkupOnlyLayout;
                        else
                            rc = (int)LayoutTypeEnum.MarkupLayout;
                    }
                    else if (msgType == MessageTypes.ImagMessageBase64Encoded)
                        rc = (int)LayoutTypeEnum.ImageLayout;
                    else
                    {
                        // Logs position and msgType for a basic entry with an unknown message
                        // type, and ImageLayout is still returned.
                        EH.StdLog("Programmer error invalid MessageType", log, 70000, null, true, 1, ReflectionHelper.PrintNameVal(() => position, false), ReflectionHelper.PrintNameVal(() => msgType, false));
                    }
                }
                else if (_items[position].ClientEntryType == EntryTypeEnum.Divider)
                    rc = (int)LayoutTypeEnum.DayDividerLayout;
            }
            catch (Exception e)
            {
                EH.StdLogException(log, e, ReflectionHelper.PrintNameVal(() => position, false));
            }
            return rc;
        }

        public override int ViewTypeCount
        {
            get
            {
                return m_viewTypeCount;
            }
        }

        /// <summary>
        /// GetView relies on the list handing back a convertView of the same view type as the
        /// position, so the cast of row.Tag to a holder class in the reuse branch matches the
        /// holder built when that row was inflated.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View row = null;
            try
            {
                ChatEntryForJS item = _items[position];
                row = convertView;
                var vi = this.m_activityContext.GetSystemService(Context.LayoutInflaterService) as LayoutInflater;

                // Builds a new row: inflates the layout, looks up its child views once into a
                // holder, fills them from the entry, and keeps the holder in row.Tag.
                if (row == null)
                {
                    LayoutTypeEnum layout = (LayoutTypeEnum)GetItemViewType(position);

                    switch (layout)
                    {
                        case LayoutTypeEnum.MarkupOnlyLayout:
                            {
                                row = vi.Inflate(Resource.Layout.chat_item_markup_only, null);
                                var vh = new MarkupTextViewHolder();
                                vh.layout = row.FindViewById<RelativeLayout>(Resource.Id.chat_item_markup_only_layout);
                                vh.markupText = row.FindViewById(Resource.Id.chat_item_markup_text) as TextView;
                                // Handlers are attached only when the row is created. They read
                                // the TextView's Tag when the tap happens, so they follow
                                // whichever entry the recycled row shows at that moment.
                                vh.markupText.Click += (OnTextViewChatEntryClick);
                                vh.markupText.LongClick += OnTextViewChatEntryLongClick;
                                SetMarkupTextSpannable(vh, item);
                                // Holds the message id that OnTextViewChatEntryClick and
                                // OnTextViewChatEntryLongClick forward.
                                vh.markupText.Tag = item.MsgID;
                                row.Tag = vh;
                            }
                            break;
                        case LayoutTypeEnum.MarkupLayout:
                            {
                                row = vi.Inflate(Resource.Layout.chat_item_markup, null);
                                var vh = new MarkupTextViewHolder();
                                vh.layout = row.FindViewById<RelativeLayout>(Resource.Id.chat_item_layout);
                                vh.imageAvatar = row.FindViewById(Resource.Id.chat_item_image_avatar) as ImageView;
                                vh.entryTime = row.FindViewById(Resource.Id.chat_item_user_time) as TextView;
                                vh.markupText = row.FindViewById(Resource.Id.chat_item_markup_text) as TextView;
                                vh.markupText.Click += (OnTextViewChatEntryClick);
                                vh.markupText.LongClick += OnTextViewChatEntryLongClick;
                                SetMarkupTextSpannable(vh, item);
                                SetImageAvatar2(item, vh.imageAvatar);
                                SetEntryUserTime(vh, item);
                                vh.markupText.Tag = item.MsgID;
                                row.Tag = vh;
                            }
                            break;
                        case LayoutTypeEnum.ImageLayout:
                            {
                                row = vi.Inflate(Resource.Layout.chat_item_image, null);
                                var vh = new B64ImageViewHolder();
                                vh.layout = row.FindViewById<RelativeLayout>(Resource.Id.chat_image_item_layout);
                                vh.imageAvatar = row.FindViewById(Resource.Id.chat_image_item_avatar) as ImageView;
                                vh.entryTime = row.FindViewById(Resource.Id.chat_image_item_user_time) as TextView;
                                vh.imageItem = row.FindViewById(Resource.Id.chat_item_image_item) as ImageView;
                                // Image rows get no click handlers. SetImageAvatar2 also writes
                                // MsgID into the avatar's Tag, and the next assignment repeats
                                // that value.
                                SetImageBase64(item, vh.imageItem);
                                SetImageAvatar2(item, vh.imageAvatar);
                                SetEntryUserTime(vh, item);
                                vh.imageAvatar.Tag = item.MsgID;
                                row.Tag = vh;
                            }
                            break;
                        case LayoutTypeEnum.DayDividerLayout:
                            {
                                row = vi.Inflate(Resource.Layout.chat_item_divider, null);
                                var vh = new MarkupTextViewHolder();
                                vh.layout = row.FindViewById<RelativeLayout>(Resource.Id.chat_item_divider_layout);
                                vh.markupText = row.FindViewById(Resource.Id.chat_item_divider_text) as TextView;
                                // A newly inflated divider row shows its text as given, without
                                // the Markdown and HTML conversion.
                                vh.markupText.SetText(item.MarkupText, TextView.BufferType.Normal);
                                row.Tag = vh;
                            }
                            break;
                        // An unhandled layout leaves row null, and that null is what GetView
                        // returns.
                        default:
                            EH.StdLog("Programmer error layout", log, 70000, null, true, null, ReflectionHelper.PrintNameVal(() => layout, false));
                            break;
                    }
                }
                else
                {
                    // Reuse path: the holder is taken from the Tag, and only the fields that
                    // differ between entries are set again.
                    int itemViewType = this.GetItemViewType(position);

                    switch (itemViewType)
                    {
                        case (int)LayoutTypeEnum.MarkupLayout:
                            {
                                var vh = (MarkupTextViewHolder)row.Tag;
                                SetMarkupTextSpannable(vh, item);
                                SetEntryUserTime(vh, item);
                                SetImageAvatar2(item, vh.imageAvatar);
                                vh.markupText.Tag = item.MsgID;
                            }
                            break;
                        case (int)LayoutTypeEnum.ImageLayout:
                            {
                                var vh = (B64ImageViewHolder)row.Tag;
                                SetImageBase64(item, vh.imageItem);
                                SetImageAvatar2(item, vh.imageAvatar);
                                SetEntryUserTime(vh, item);
                                vh.imageAvatar.Tag = item.MsgID;
                            }
                            break;
                        case (int)LayoutTypeEnum.MarkupOnlyLayout:
                            {
                                var vh = (MarkupTextViewHolder)row.Tag;
                                SetMarkupTextSpannable(vh, item);
                                vh.markupText.Tag = item.MsgID;
                            }
                            break;
                        case (int)LayoutTypeEnum.DayDividerLayout:
                            {
                                var vh = (MarkupTextViewHolder)row.Tag;
                                SetMarkupTextSpannable(vh, item);
                                vh.markupText.Tag = item.MsgID;
                            }
                            break;
                        default:
                            EH.StdLog("Programmer error ItemViewType", log, 70000, null, true, null, ReflectionHelper.PrintNameVal(() => itemViewType, false));
                            break;
                    }

                    // Only recycled rows are reset to a white background, while new rows keep
                    // their layout's own background.
                    row.SetBackgroundColor(Color.White);
                }
            }
            catch (Exception e)
            {
                // After an exception, row holds whatever was assigned before it: convertView, a
                // partly filled new row, or null.
                EH.StdLogException(log, e);
            }
            return row;
        }

        /// <summary>
        /// Takes the message id from the TextView's Tag. A missing Tag throws a
        /// NullReferenceException, which is caught here and logged.
        /// </summary>
        private void OnTextViewChatEntryLongClick(object sender, View.LongClickEventArgs e)
        {
            try
            {
                var view = sender as TextView;
                string id = view.Tag.ToString();
                _view.NotifyChatItemLongClicked(id);
            }
            catch (Exception ex)
            {
                EH.StdLogException(log, ex);
            }
        }

        /// <summary>
        /// Does the same as the long-click handler but calls NotifyChatItemClicked.
        /// </summary>
        private void OnTextViewChatEntryClick(object sender, EventArgs e)
        {
            try
            {
                var view = sender as TextView;
                string id = view.Tag.ToString();
                _view.NotifyChatItemClicked(id);
            }
            catch (Exception ex)
            {
                EH.StdLogException(log, ex);
            }
        }

        /// <summary>
        /// Shows the user name and header time separated by one space, so "u1" and "12:05" give "u1
        /// 12:05". It is called only for holders whose layout has a time view.
        /// </summary>
        void SetEntryUserTime(BaseViewHolder vh, ChatEntryForJS item)
        {
            try
            {
                vh.entryTime.Text = string.Format("{0} {1}", item.UserName, item.MessageHeaderDateTime);
            }
            catch (Exception e)
            {
                EH.StdLogException(log, e);
            }
        }

        void SetMarkupTextSpannable(MarkupTextViewHolder vh, ChatEntryForJS item)
        {
            try
            {
                // A null result from FromHtmlVerSafe clears the text.
                vh.markupText.SetText(FromHtmlVerSafe(item.MarkupText), TextView.BufferType.Spannable);
            }
            catch (Exception e)
            {
                EH.StdLogException(log, e);
            }
        }

        /// <summary>
        /// Decodes the image on the calling thread on every bind, with no caching. Invalid base64
        /// throws a FormatException, which is logged, and the view keeps its previous bitmap. Bytes
        /// that are valid base64 but not an image make DecodeByteArray return null, which clears
        /// the view.
        /// </summary>
        void SetImageBase64(ChatEntryForJS item, ImageView imgView)
        {
            try
            {
                byte[] bits = Convert.FromBase64String(item.Base64Data);
                Bitmap image = BitmapFactory.DecodeByteArray(bits, 0, bits.Length);
                imgView.SetImageBitmap(image);
            }
            catch (Exception e)
            {
                EH.StdLogException(log, e);
            }
        }

        /// <summary>
        /// Null input becomes an empty string. Newlines become "&lt;br /&gt;" before the Markdown
        /// step, so "a\nb" reaches MarkdownToHtml as "a&lt;br /&gt;b", with no newline characters
        /// left. The method returns null if any step throws.
        /// </summary>
        public static ISpanned FromHtmlVerSafe(string markupText)
        {
            ISpanned spanned = null;
            try
            {
                if (markupText == null)
                    markupText = string.Empty;
                markupText = markupText.Replace("\n", "<br />");

                markupText = markupText.MarkdownToHtml();

                // API level 24 added the FromHtml overload that takes flags and deprecated the
                // single-argument form, so older devices still call the old one.
                if ((int)Build.VERSION.SdkInt >= 24)
                {
                    spanned = Html.FromHtml(markupText, FromHtmlOptions.ModeLegacy);
                }
                else
                {
                    spanned = Html.FromHtml(markupText);
                }
            }
            catch (Exception e)
            {
                EH.StdLogException(log, e, ReflectionHelper.PrintNameVal(() => markupText, false));
            }
            return spanned;
        }

        /// <summary>
        /// A cached path sets the bitmap at once. An uncached path that exists on disk is decoded
        /// asynchronously, and an empty path clears the view. For a path that does not exist,
        /// nothing is set, so a recycled view keeps the avatar it already shows.
        /// </summary>
        void SetImageAvatar2(ChatEntryForJS item, ImageView imgView)
        {
            string logInfo = string.Empty;
            try
            {
                // The row's message id marks which entry the view shows now, so a decode that
                // ends after the view was reused for another row leaves it alone.
                string msgID = item.MsgID;
                imgView.Tag = msgID;
                if (StringExtension.NotNullEmpty(item.avatarPath))
                {
                    string overrideAvatarPath = string.Empty;

                    Bitmap bitmap = null;
                    // A cache hit avoids any file access. This includes oversized files, whose
                    // cache entry holds the default avatar bitmap.
                    if (m_thumbCache.TryGetValue(item.avatarPath, out bitmap))
                    {
                        imgView.SetImageBitmap(bitmap);
                    }
                    else
                    {
                        var file = new Java.IO.File(item.avatarPath);
                        if (file.Exists())
                        {
                            // A file over 256000 bytes, for example one of 300000, is not decoded.
                            // The entry's avatarPath is replaced by the default user thumbnail
                            // path, and the original path is remembered in overrideAvatarPath.
                            if (file.Length() > 256000)
                            {
                                log.WarnFormat("{0} a crazy large file was found, using default user bitmap for this avatar. This may occur several times", item.avatarPath);
                                overrideAvatarPath = item.avatarPath;
                                // This changes the shared entry itself, so later binds of the same
                                // entry look up and decode the default thumbnail path instead.
                                item.avatarPath = ClientShared.Instance.PlatformSpecificHandler.GetThumbnailPlatformPathForImageFile(WellKnownImages.DEFAULT_USER_ACTIVE, false);
                            }

                            // Is kept for the failure logs in this method and its continuation.
                            logInfo = item.avatarPath;

                            // The decode reads avatarPath, the default image when it was swapped.
                            // The continuation runs on the captured synchronization context, which
                            // must be the UI thread because it touches imgView.
                            BitmapFactory.DecodeFileAsync(item.avatarPath).ContinueWith((t) =>
                            {
                                // t.Result rethrows a failed decode as an AggregateException,
                                // which is logged here without touching the view.
                                try
                                {
                                    Bitmap loaded = t.Result;
                                    if (loaded != null)
                                    {
                                        if (string.Equals(msgID, imgView.Tag?.ToString()))
                                            imgView.SetImageBitmap(loaded);
                                        // The decoded bitmap is cached even if the view now shows
                                        // another entry. For a swapped file it is cached under the
                                        // original oversized path, so other entries with that path
                                        // hit the cache and skip the size check.
                                        if (StringExtension.NotNullEmpty(overrideAvatarPath))
                                            m_thumbCache[overrideAvatarPath] = loaded;
                                        else
                                            m_thumbCache[item.avatarPath] = loaded;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    EH.StdLog("Image load failed", log, 70000, ex, false, null, ReflectionHelper.PrintNameVal(() => logInfo, false));
                                }
                            }, SystemScheduler.FromCurrentSynchronizationContext());
                        }
                    }
                }
                else
                {
                    // Clears the bitmap so that a recycled view does not keep the previous entry's
                    // avatar.
                    imgView.SetImageBitmap(null);
                }
            }
            catch (Exception e)
            {
                // Catches synchronous failures, such as a null item or image view, and logs them
                // with the path being loaded when it was set.
                EH.StdLog("Image load failed", log, 70000, e, false, null, ReflectionHelper.PrintNameVal(() => logInfo, false));
            }
        }
    }
}
