// Stand-in for Mono.Android's Android.Views: plain views that keep their id, visibility, tag, background,
// children and handlers, and raise their events when the phone stand-in taps or types; menus and windows.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Widget;

namespace Android.Views
{
    /// <summary>
    /// The setters shown here only store their values, whereas Android also requests a new layout
    /// or redraw when they change.
    /// </summary>
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8,
    }

    [Flags]
    public enum GravityFlags
    {
        Left = 3,
        Top = 48,
    }

    public enum MeasureSpecMode
    {
        Unspecified = 0,
        Exactly = 0x40000000,
        AtMost = int.MinValue,
    }

    public enum KeyEventActions
    {
        Down = 0,
        Up = 1,
    }

    /// <summary>
    /// Letters are A (29) to Z (54), digits Num0 (7) to Num9 (16), as on Android.
    /// </summary>
    public enum Keycode
    {
        Unknown = 0,
        Num0 = 7,
        A = 29,
        Space = 62,
        Enter = 66,
    }

    public class KeyEvent : Java.Lang.Object
    {
        public KeyEvent(KeyEventActions action, Keycode code)
        {
            Action = action;
            KeyCode = code;
        }

        public KeyEventActions Action { get; }

        public Keycode KeyCode { get; }
    }

    public partial class View : Java.Lang.Object
    {
        static int lastGeneratedId;
        IOnKeyListener keyListener;

        public View(Context context)
        {
            Context = context;
        }

        public View(Context context, IAttributeSet attrs)
            : this(context)
        {
        }

        public event EventHandler Click;

        public interface IOnKeyListener
        {
            bool OnKey(View v, Keycode keyCode, KeyEvent e);
        }

        public Context Context { get; }

        public Resources Resources => Context.Resources;

        /// <summary>
        /// Id starts at 0, whereas an Android view without an id has View.NO_ID, which is -1.
        /// </summary>
        public int Id { get; set; }

        public ViewStates Visibility { get; set; }

        public Java.Lang.Object Tag { get; set; }

        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        public Drawable Background { get; set; }

        public float Elevation { get; set; }

        public ScrollbarPosition VerticalScrollbarPosition { get; set; }

        public int Left { get; set; }

        public int Top { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        public int ScrollX { get; set; }

        public int MeasuredWidth { get; private set; }

        public int MeasuredHeight { get; private set; }

        public int PaddingLeft { get; private set; }

        public int PaddingTop { get; private set; }

        public int PaddingRight { get; private set; }

        public int PaddingBottom { get; private set; }

        public bool HasOnClickListeners => Click != null;

        internal ViewGroup Parent { get; set; }

        /// <summary>
        /// As on Android, a view in an activity's window is touched only on the UI thread.
        /// </summary>
        internal void CheckThread()
        {
            var root = this;
            while (root.Parent != null)
                root = root.Parent;
            if (root.Id == Android.Resource.Id.Content && ActivityThread.UiThread != null && Thread.CurrentThread != ActivityThread.UiThread)
                throw new InvalidOperationException("Only the original thread that created a view hierarchy can touch its views.");
        }

        /// <summary>
        /// Set by RegisterForContextMenu: the activity's or fragment's OnCreateContextMenu.
        /// </summary>
        internal Action<IContextMenu, View, IContextMenuContextMenuInfo> ContextMenuCreator { get; set; }

        /// <summary>
        /// Counts up from 1 with no upper bound, whereas Android wraps back to 1 after 0x00FFFFFF
        /// so that generated ids stay clear of aapt's resource ids.
        /// </summary>
        public static int GenerateViewId() => Interlocked.Increment(ref lastGeneratedId);

        public View FindViewById(int id) => FindViewTraversal(id);

        public T FindViewById<T>(int id)
            where T : View => (T)FindViewById(id);

        public void SetBackgroundColor(Color color) => Background = new ColorDrawable(color);

        public void SetBackgroundResource(int resid) => Background = Resources.GetDrawable(resid);

        public void SetPadding(int left, int top, int right, int bottom) => (PaddingLeft, PaddingTop, PaddingRight, PaddingBottom) = (left, top, right, bottom);

        public void SetOnKeyListener(IOnKeyListener l) => keyListener = l;

        /// <summary>
        /// The key listener sees the key first; true from it means it used the key.
        /// </summary>
        public virtual bool DispatchKeyEvent(KeyEvent e) => keyListener != null && keyListener.OnKey(this, e.KeyCode, e);

        public virtual bool PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
            return Click != null;
        }

        /// <summary>
        /// No long-click listener is consulted, whereas Android tries the OnLongClickListener
        /// before it falls back to the context menu.
        /// </summary>
        public bool PerformLongClick() => ShowContextMenu();

        public bool ShowContextMenu() => OpenContextMenu(null);

        internal virtual View FindViewTraversal(int id) => Id == id ? this : null;

        /// <summary>
        /// Builds the context menu from this view and the views holding it that were registered
        /// for one, and opens it.
        /// </summary>
        internal bool OpenContextMenu(IContextMenuContextMenuInfo menuInfo)
        {
            var menu = new Menu();
            for (var view = this; view != null; view = view.Parent)
                view.ContextMenuCreator?.Invoke(menu, view, menuInfo);
            foreach (var item in menu.Items)
                item.MenuInfo = menuInfo;
            var activity = ActivityThread.TopActivity;
            return ActivityThread.ShowMenu(menu, item => activity.OnContextItemSelected(item) || activity.ShownFragments.Any(fragment => fragment.OnContextItemSelected(item)));
        }

        /// <summary>
        /// Reads the layout attributes all views take: id and visibility.
        /// </summary>
        internal virtual void ApplyAttributes(XmlAttributes attrs)
        {
            if (attrs.Get("id") is string id)
                Id = ResourceTable.Reference(id);
            Visibility = attrs.Get("visibility") switch { "gone" => ViewStates.Gone, "invisible" => ViewStates.Invisible, _ => Visibility };
        }

        /// <summary>
        /// The spec's size is taken whatever its mode, whereas Android's default uses the suggested
        /// minimum size for an Unspecified spec.
        /// </summary>
        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec) => SetMeasuredDimension(MeasureSpec.GetSize(widthMeasureSpec), MeasureSpec.GetSize(heightMeasureSpec));

        protected void SetMeasuredDimension(int measuredWidth, int measuredHeight) => (MeasuredWidth, MeasuredHeight) = (measuredWidth, measuredHeight);

        protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
        }

        public static class MeasureSpec
        {
            public static MeasureSpecMode GetMode(int measureSpec) => (MeasureSpecMode)(measureSpec & unchecked((int)0xc0000000));

            public static int GetSize(int measureSpec) => measureSpec & 0x3fffffff;

            public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => (size & 0x3fffffff) | (int)mode;
        }
    }

    public class ViewGroup : View
    {
        readonly List<View> children = new List<View>();

        public ViewGroup(Context context)
            : base(context)
        {
        }

        public ViewGroup(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public int ChildCount => children.Count;

        internal IReadOnlyList<View> Children => children;

        public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;

        public void AddView(View child) => AddView(child, child.LayoutParameters ?? GenerateDefaultLayoutParams());

        public void AddView(View child, LayoutParams @params)
        {
            CheckThread();
            if (child.Parent != null)
                throw new InvalidOperationException("The specified child already has a parent.");
            child.LayoutParameters = @params;
            child.Parent = this;
            children.Add(child);
        }

        public void RemoveView(View view)
        {
            if (children.Remove(view))
                view.Parent = null;
        }

        public void RemoveAllViews()
        {
            CheckThread();
            foreach (var child in children)
                child.Parent = null;
            children.Clear();
        }

        /// <summary>
        /// This has no effect here, whereas on Android it decides whether children are drawn
        /// outside the group's bounds.
        /// </summary>
        public void SetClipChildren(bool clipChildren)
        {
        }

        public void SetClipToPadding(bool clipToPadding)
        {
        }

        /// <summary>
        /// Layout parameters from a layout file's layout_width, layout_height and layout_weight.
        /// </summary>
        public virtual LayoutParams GenerateLayoutParams(IAttributeSet attrs)
        {
            var result = GenerateDefaultLayoutParams();
            if (attrs is XmlAttributes xml)
            {
                result.Width = Size(xml.Get("layout_width"), result.Width);
                result.Height = Size(xml.Get("layout_height"), result.Height);
                if (result is LinearLayout.LayoutParams linear && float.TryParse(xml.Get("layout_weight"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var weight))
                    linear.Weight = weight;
            }

            return result;
        }

        /// <summary>
        /// Android's base ViewGroup gives plain LayoutParams, while here every child given default
        /// parameters carries margins.
        /// </summary>
        protected virtual LayoutParams GenerateDefaultLayoutParams() => new MarginLayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);

        internal override View FindViewTraversal(int id) => Id == id ? this : children.Select(child => child.FindViewTraversal(id)).FirstOrDefault(view => view != null);

        int Size(string text, int fallback)
        {
            if (text == "match_parent" || text == "fill_parent")
                return LayoutParams.MatchParent;
            if (text == "wrap_content")
                return LayoutParams.WrapContent;
            var digits = text?.TrimEnd("dipx".ToCharArray());
            // Only whole numbers ending in dp, dip or px, or with no unit (read as dp), are
            // converted: 16dp gives 48. Values such as 16sp or 1.5dp fail to parse and keep the
            // fallback, whereas Android converts them.
            return int.TryParse(digits, out var value) ? (text.EndsWith("px", StringComparison.Ordinal) ? value : (int)(value * Resources.DisplayMetrics.Density)) : fallback;
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public LayoutParams(LayoutParams source)
                : this(source.Width, source.Height)
            {
            }

            public int Width { get; set; }

            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height)
                : base(width, height)
            {
            }

            public MarginLayoutParams(LayoutParams source)
                : base(source)
            {
                if (source is MarginLayoutParams margins)
                    SetMargins(margins.LeftMargin, margins.TopMargin, margins.RightMargin, margins.BottomMargin);
            }

            public int LeftMargin { get; set; }

            public int TopMargin { get; set; }

            public int RightMargin { get; set; }

            public int BottomMargin { get; set; }

            public void SetMargins(int left, int top, int right, int bottom) => (LeftMargin, TopMargin, RightMargin, BottomMargin) = (left, top, right, bottom);
        }
    }

    public class ContextThemeWrapper : Context
    {
        public ContextThemeWrapper()
        {
        }

        public ContextThemeWrapper(Context @base, int themeResId)
        {
            BaseContext = @base;
            ThemeResId = themeResId;
        }

        internal Context BaseContext { get; }

        internal int ThemeResId { get; }
    }

    [Flags]
    public enum WindowManagerFlags
    {
        DrawsSystemBarBackgrounds = int.MinValue,
    }

    [Flags]
    public enum SoftInput
    {
        AdjustResize = 16,
    }

    /// <summary>
    /// An activity's or dialog's window: its content is a FrameLayout with the id android.R.id.content.
    /// </summary>
    public partial class Window : Java.Lang.Object
    {
        internal Window(Context context)
        {
            Content = new FrameLayout(context) { Id = Android.Resource.Id.Content };
        }

        internal FrameLayout Content { get; }

        internal WindowManagerFlags Flags { get; private set; }

        internal SoftInput SoftInputMode { get; private set; }

        public void AddFlags(WindowManagerFlags flags) => Flags |= flags;

        public void SetSoftInputMode(SoftInput mode) => SoftInputMode = mode;

        public void SetBackgroundDrawable(Drawable drawable) => Content.Background = drawable;

        public void SetBackgroundDrawableResource(int resId) => Content.SetBackgroundResource(resId);
    }

    public enum ShowAsAction
    {
        Never = 0,
        Always = 2,
    }

    public interface IContextMenuContextMenuInfo
    {
    }

    public interface IMenu
    {
        IMenuItem Add(string title);

        void Clear();
    }

    public interface IContextMenu : IMenu
    {
    }

    public interface IMenuItem
    {
        int ItemId { get; }

        IContextMenuContextMenuInfo MenuInfo { get; }

        IMenuItem SetIcon(Drawable icon);

        void SetShowAsAction(ShowAsAction actionEnum);
    }

    public class MenuInflater : Java.Lang.Object
    {
    }

    /// <summary>
    /// An options or context menu, as the phone shows it.
    /// </summary>
    sealed class Menu : Java.Lang.Object, IContextMenu
    {
        internal readonly List<MenuItem> Items = new List<MenuItem>();

        public IMenuItem Add(string title)
        {
            var item = new MenuItem(title);
            Items.Add(item);
            return item;
        }

        public void Clear() => Items.Clear();
    }

    sealed class MenuItem : Java.Lang.Object, IMenuItem
    {
        public MenuItem(string title)
        {
            Title = title;
        }

        public string Title { get; }

        public int ItemId { get; init; }

        public IContextMenuContextMenuInfo MenuInfo { get; set; }

        public Drawable Icon { get; private set; }

        public ShowAsAction ShowAsAction { get; private set; }

        public IMenuItem SetIcon(Drawable icon)
        {
            Icon = icon;
            return this;
        }

        public void SetShowAsAction(ShowAsAction actionEnum) => ShowAsAction = actionEnum;
    }
}

namespace Android.Views.InputMethods
{
    public partial class InputMethodManager : Java.Lang.Object
    {
    }
}
