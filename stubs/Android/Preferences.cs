// Stand-in for Mono.Android's Android.Preferences: a preference fragment shows its preferences as views
// (a check box for a CheckBoxPreference, a tappable title for a Preference) kept in the app's default
// shared preferences.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.Preferences
{
    /// <summary>
    /// The preferences are laid out once, in a plain vertical LinearLayout rather than the ListView
    /// Android uses, so a PreferenceScreen set after the view exists is not shown.
    /// </summary>
    public abstract class PreferenceFragment : Android.App.Fragment
    {
        public PreferenceManager PreferenceManager { get; } = new PreferenceManager();

        public PreferenceScreen PreferenceScreen { get; set; }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var list = new LinearLayout(Activity) { Orientation = Orientation.Vertical };
            PreferenceScreen?.Show(list);
            return list;
        }
    }

    public class PreferenceManager : Java.Lang.Object
    {
        public PreferenceScreen CreatePreferenceScreen(Context context) => new PreferenceScreen(context);
    }

    public class Preference : Java.Lang.Object
    {
        public Preference(Context context)
        {
            Context = context;
        }

        public event EventHandler<PreferenceClickEventArgs> PreferenceClick;

        public Context Context { get; }

        public string Title { get; set; }

        public string Key { get; set; }

        internal virtual View CreateView()
        {
            var view = new TextView(Context) { Text = Title };
            // Handled is always true and nothing reads it back, whereas in Xamarin.Android the
            // handler's Handled value is what the click listener returns.
            view.Click += (s, e) => PreferenceClick?.Invoke(this, new PreferenceClickEventArgs(true, this));
            return view;
        }

        public class PreferenceClickEventArgs : EventArgs
        {
            public PreferenceClickEventArgs(bool handled, Preference preference)
            {
                Handled = handled;
                Preference = preference;
            }

            public bool Handled { get; set; }

            public Preference Preference { get; }
        }
    }

    public class CheckBoxPreference : Preference
    {
        public CheckBoxPreference(Context context)
            : base(context)
        {
        }

        internal override View CreateView()
        {
            var preferences = SharedPreferencesFile.Default;
            var box = new CheckBox(Context) { Text = Title, Checked = preferences.GetBoolean(Key, false) };
            box.CheckedChange += (s, e) => preferences.Edit().PutBoolean(Key, e.IsChecked).Apply();
            return box;
        }
    }

    public class PreferenceScreen : Preference
    {
        readonly List<Preference> preferences = new List<Preference>();
        ViewGroup shownIn;

        internal PreferenceScreen(Context context)
            : base(context)
        {
        }

        public ISharedPreferences SharedPreferences => SharedPreferencesFile.Default;

        public bool AddPreference(Preference preference)
        {
            preferences.Add(preference);
            shownIn?.AddView(preference.CreateView());
            return true;
        }

        internal void Show(ViewGroup list)
        {
            shownIn = list;
            preferences.ForEach(preference => list.AddView(preference.CreateView()));
        }
    }
}
