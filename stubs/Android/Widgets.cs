// Stand-in for Mono.Android's Android.Widget, Android.Text and Android.Webkit: plain widgets that keep
// their text, state and handlers; nothing is drawn or measured.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Text.Method;
using Android.Util;
using Android.Views;

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        ClassText = 1,
        ClassNumber = 2,
        ClassPhone = 3,
        TextVariationUri = 16,
        TextVariationEmailAddress = 32,
        NumberFlagSigned = 4096,
        NumberFlagDecimal = 8192,
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(IEnumerable<char> text, int start, int beforeCount, int afterCount)
        {
            Text = text;
            Start = start;
            BeforeCount = beforeCount;
            AfterCount = afterCount;
        }

        public IEnumerable<char> Text { get; }

        public int Start { get; }

        public int BeforeCount { get; }

        public int AfterCount { get; }
    }

    public class AfterTextChangedEventArgs : EventArgs
    {
    }
}

namespace Android.Text.Method
{
    public interface IKeyListener
    {
    }

    public class TextKeyListener : Java.Lang.Object, IKeyListener
    {
        internal static readonly TextKeyListener Instance = new TextKeyListener();
    }
}

namespace Android.Webkit
{
    public class WebView : View
    {
        public WebView(Context context)
            : base(context)
        {
        }

        public string Url { get; private set; }

        public void LoadUrl(string url) => Url = url;
    }
}

namespace Android.Widget
{
    public enum Orientation
    {
        Horizontal = 0,
        Vertical = 1,
    }

    public enum ScrollbarPosition
    {
        Default = 0,
        Left = 1,
        Right = 2,
    }

    public class TextView : View
    {
        string text = string.Empty;

        public TextView(Context context)
            : base(context)
        {
        }

        public event EventHandler<TextChangedEventArgs> TextChanged;

        public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;

        public string Text
        {
            get => text;
            set
            {
                CheckThread();
                var before = text.Length;
                text = value ?? string.Empty;
                TextChanged?.Invoke(this, new TextChangedEventArgs(text, 0, before, text.Length));
                AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs());
            }
        }

        public string Hint { get; set; }

        public float TextSize { get; set; } = 14;

        public Typeface Typeface { get; set; }

        public int CurrentTextColor { get; private set; } = (int)Color.Black;

        public InputTypes InputType { get; set; } = InputTypes.ClassText;

        /// <summary>
        /// Null makes the text one the user cannot type into.
        /// </summary>
        public IKeyListener KeyListener { get; set; }

        public int MaxLines { get; private set; } = int.MaxValue;

        public int MinLines { get; private set; }

        public int MinWidth { get; private set; }

        public bool HorizontallyScrolling { get; private set; }

        public void SetTextColor(Color color) => CurrentTextColor = (int)color;

        public void SetSingleLine() => SetSingleLine(true);

        /// <summary>
        /// Only MaxLines changes here; Android's single-line mode also makes one line the minimum
        /// and turns horizontal scrolling on, or off again for false.
        /// </summary>
        public void SetSingleLine(bool singleLine) => MaxLines = singleLine ? 1 : int.MaxValue;

        public void SetMaxLines(int maxLines) => MaxLines = maxLines;

        public void SetMinLines(int minLines) => MinLines = minLines;

        /// <summary>
        /// Only a minimum width is recorded here, while Android's setWidth makes the width exactly
        /// this many pixels by setting both minimum and maximum.
        /// </summary>
        public void SetWidth(int pixels) => MinWidth = pixels;

        public void SetHorizontallyScrolling(bool whether) => HorizontallyScrolling = whether;

        internal override void ApplyAttributes(XmlAttributes attrs)
        {
            base.ApplyAttributes(attrs);
            Text = ResourceTable.Text(attrs.Get("text")) ?? Text;
            Hint = ResourceTable.Text(attrs.Get("hint")) ?? Hint;
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context)
            : base(context)
        {
            KeyListener = TextKeyListener.Instance;
        }
    }

    public class Button : TextView
    {
        public Button(Context context)
            : base(context)
        {
        }
    }

    public abstract class CompoundButton : Button
    {
        bool isChecked;

        protected CompoundButton(Context context)
            : base(context)
        {
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public bool Checked
        {
            get => isChecked;
            set
            {
                if (isChecked == value)
                    return;
                isChecked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
        }

        public virtual void Toggle() => Checked = !Checked;

        /// <summary>
        /// This stub returns true whatever the base click returns, whereas Android returns the base
        /// click's result.
        /// </summary>
        public override bool PerformClick()
        {
            Toggle();
            base.PerformClick();
            return true;
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked)
            {
                IsChecked = isChecked;
            }

            public bool IsChecked { get; }
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context)
            : base(context)
        {
        }
    }

    public class RadioButton : CompoundButton
    {
        public RadioButton(Context context)
            : base(context)
        {
        }

        public override void Toggle() => Checked = true;
    }

    public class ToggleButton : CompoundButton
    {
        public ToggleButton(Context context)
            : base(context)
        {
        }

        /// <summary>
        /// Checking or unchecking does not change Text here, whereas Android's ToggleButton
        /// switches its text to TextOn or TextOff.
        /// </summary>
        public string TextOn { get; set; } = "ON";

        public string TextOff { get; set; } = "OFF";
    }

    public class ImageView : View
    {
        public ImageView(Context context)
            : base(context)
        {
        }

        public Drawable Drawable { get; private set; }

        public void SetImageDrawable(Drawable drawable) => Drawable = drawable;

        public void SetImageResource(int resId) => Drawable = Resources.GetDrawable(resId);
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context)
            : base(context)
        {
        }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context)
            : base(context)
        {
        }

        public int Max { get; set; } = 100;

        /// <summary>
        /// Any value is kept here; Android clamps progress to the range from its minimum to Max.
        /// </summary>
        public int Progress { get; set; }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context)
            : base(context)
        {
        }

        public FrameLayout(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        /// <summary>
        /// The style attribute is ignored here; Android applies it as the default style.
        /// </summary>
        public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr)
            : base(context, attrs)
        {
        }

        protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height)
                : base(width, height)
            {
            }

            public LayoutParams(int width, int height, GravityFlags gravity)
                : base(width, height)
            {
                Gravity = gravity;
            }

            public LayoutParams(ViewGroup.LayoutParams source)
                : base(source)
            {
            }

            public GravityFlags Gravity { get; set; }
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context)
            : base(context)
        {
        }

        public Orientation Orientation { get; set; }

        protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams() => Orientation == Orientation.Vertical
            ? new LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent)
            : new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);

        internal override void ApplyAttributes(XmlAttributes attrs)
        {
            base.ApplyAttributes(attrs);
            if (attrs.Get("orientation") is string orientation)
                Orientation = orientation == "vertical" ? Orientation.Vertical : Orientation.Horizontal;
        }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height)
                : base(width, height)
            {
            }

            public LayoutParams(int width, int height, float weight)
                : base(width, height)
            {
                Weight = weight;
            }

            public float Weight { get; set; }
        }
    }

    public class TableLayout : LinearLayout
    {
        public TableLayout(Context context)
            : base(context)
        {
            Orientation = Orientation.Vertical;
        }
    }

    public class TableRow : LinearLayout
    {
        public TableRow(Context context)
            : base(context)
        {
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context)
            : base(context)
        {
        }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height)
                : base(width, height)
            {
            }
        }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context)
            : base(context)
        {
        }
    }

    public class HorizontalScrollView : FrameLayout
    {
        public HorizontalScrollView(Context context)
            : base(context)
        {
        }

        /// <summary>
        /// This stub jumps at once and does not clamp to the content width, where Android animates
        /// and clamps; y is ignored, as on Android.
        /// </summary>
        public void SmoothScrollTo(int x, int y) => ScrollX = x;
    }

    /// <summary>
    /// Shows only its displayed child.
    /// </summary>
    public class ViewFlipper : FrameLayout
    {
        public ViewFlipper(Context context)
            : base(context)
        {
        }

        /// <summary>
        /// The index is kept as given here; Android wraps an index past the last child to 0 and a
        /// negative one to the last child.
        /// </summary>
        public int DisplayedChild { get; set; }
    }

    public class TabHost : FrameLayout
    {
        public TabHost(Context context)
            : base(context)
        {
        }

        public interface ITabContentFactory
        {
            View CreateTabContent(string tag);
        }
    }

    /// <summary>
    /// Starts on today; Month counts from 0, as on Android.
    /// </summary>
    public class DatePicker : FrameLayout
    {
        public DatePicker(Context context)
            : base(context)
        {
            var today = DateTime.Today;
            UpdateDate(today.Year, today.Month - 1, today.Day);
        }

        public bool CalendarViewShown { get; set; } = true;

        public int Year { get; private set; }

        public int Month { get; private set; }

        public int DayOfMonth { get; private set; }

        public void UpdateDate(int year, int month, int dayOfMonth) => (Year, Month, DayOfMonth) = (year, month, dayOfMonth);
    }

    public class TimePicker : FrameLayout
    {
        public TimePicker(Context context)
            : base(context)
        {
            var now = DateTime.Now;
            CurrentHour = new Java.Lang.Integer(now.Hour);
            CurrentMinute = new Java.Lang.Integer(now.Minute);
        }

        public Java.Lang.Integer CurrentHour { get; set; }

        public Java.Lang.Integer CurrentMinute { get; set; }

        public bool Is24HourView { get; private set; }

        public void SetIs24HourView(Java.Lang.Boolean is24HourView) => Is24HourView = is24HourView.BooleanValue();
    }

    public class SearchView : LinearLayout
    {
        public SearchView(Context context)
            : base(context)
        {
        }

        public string Query { get; private set; } = string.Empty;

        /// <summary>
        /// submit is ignored here; Android submits the query when it is true.
        /// </summary>
        public void SetQuery(string query, bool submit) => Query = query ?? string.Empty;
    }
}
