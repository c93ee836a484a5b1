// Stand-in for Mono.Android's Android.App activities, application and dialogs: activities run their
// lifecycle as ActivityThread starts, covers and finishes them; dialogs are shown by the phone stand-in.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }

        public bool MainLauncher { get; set; }

        public string Icon { get; set; }

        public string Theme { get; set; }

        public bool NoHistory { get; set; }

        public ConfigChanges ConfigurationChanges { get; set; }

        public LaunchMode LaunchMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class ApplicationAttribute : Attribute
    {
        public string Label { get; set; }

        public string Icon { get; set; }

        public string Theme { get; set; }
    }

    public class Application : Context
    {
        public static Context Context => ActivityThread.Application;

        public Application()
        {
        }

        /// <summary>
        /// Both arguments are ignored in this stub, whereas in Xamarin.Android this constructor
        /// ties the object to the given Java reference.
        /// </summary>
        protected Application(IntPtr javaReference, JniHandleOwnership transfer)
        {
        }

        public virtual void OnCreate()
        {
        }
    }

    public partial class Activity : ContextThemeWrapper
    {
        FragmentManager fragmentManager;

        public Activity()
        {
            Window = new Window(this);
        }

        public Intent Intent { get; set; }

        public string Title { get; set; }

        public bool IsFinishing { get; private set; }

        public Window Window { get; }

        public ScreenOrientation RequestedOrientation { get; set; }

        public LayoutInflater LayoutInflater => LayoutInflater.From(this);

        public MenuInflater MenuInflater { get; } = new MenuInflater();

        public FragmentManager FragmentManager => fragmentManager ??= new FragmentManager(this);

        /// <summary>
        /// 0 before create and after destroy, 2 created, 3 started, 4 resumed; the fragment states match.
        /// </summary>
        internal int State { get; private set; }

        internal bool Destroyed { get; private set; }

        internal List<FragmentManager> Managers { get; } = new List<FragmentManager>();

        internal IEnumerable<Fragment> ShownFragments => Managers.SelectMany(manager => manager.Added).Where(fragment => !fragment.IsHidden).ToList();

        public void SetContentView(int layoutResID)
        {
            Window.Content.RemoveAllViews();
            LayoutInflater.Inflate(layoutResID, Window.Content, true);
        }

        public void SetContentView(View view)
        {
            Window.Content.RemoveAllViews();
            Window.Content.AddView(view);
        }

        public View FindViewById(int id) => Window.Content.FindViewById(id);

        public T FindViewById<T>(int id)
            where T : View => (T)FindViewById(id);

        public virtual void Finish()
        {
            IsFinishing = true;
            ActivityThread.Finish(this);
        }

        /// <summary>
        /// Nothing to do: the phone builds the options menu each time it is opened.
        /// </summary>
        public void InvalidateOptionsMenu()
        {
        }

        public void RegisterForContextMenu(View view) => view.ContextMenuCreator = OnCreateContextMenu;

        /// <summary>
        /// Builds the options menu from the activity and the fragments shown with a menu, and opens it.
        /// </summary>
        public void OpenOptionsMenu()
        {
            var menu = new Menu();
            var fragments = ShownFragments.Where(fragment => fragment.HasOptionsMenu).ToList();
            OnCreateOptionsMenu(menu);
            fragments.ForEach(fragment => fragment.OnCreateOptionsMenu(menu, MenuInflater));
            OnPrepareOptionsMenu(menu);
            fragments.ForEach(fragment => fragment.OnPrepareOptionsMenu(menu));
            ActivityThread.ShowMenu(menu, item => OnOptionsItemSelected(item) || fragments.Any(fragment => fragment.OnOptionsItemSelected(item)));
        }

        public virtual void OnBackPressed() => Finish();

        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;

        public virtual bool OnPrepareOptionsMenu(IMenu menu) => true;

        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        public virtual void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo)
        {
        }

        public virtual bool OnContextItemSelected(IMenuItem item) => false;

        public virtual void OnWindowFocusChanged(bool hasFocus)
        {
        }

        public virtual bool OnSearchRequested() => false;

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        /// <summary>
        /// Runs the lifecycle from the state the activity is in to the one asked for, taking its
        /// fragments along.
        /// </summary>
        internal void MoveTo(int target)
        {
            if (State < 2 && target >= 2 && !Destroyed)
                Enter(2, () => OnCreate(null));
            if (State < 3 && target >= 3 && !Destroyed)
                Enter(3, Starting);
            if (State < 4 && target >= 4 && !Destroyed)
            {
                Enter(4, Resuming);
                OnWindowFocusChanged(true);
            }

            if (State > 3 && target <= 3)
            {
                OnWindowFocusChanged(false);
                Leave(3, OnPause);
            }

            if (State > 2 && target <= 2)
                Leave(2, Stopping);
            if (State > 0 && target <= 0)
            {
                Destroyed = true;
                Leave(0, OnDestroy);
                ActivityThread.Dialogs.RemoveAll(dialog => dialog.Context == this);
            }
        }

        void Enter(int state, Action callback)
        {
            callback();
            State = state;
            Managers.ForEach(manager => manager.MoveAll(state));
        }

        void Leave(int state, Action callback)
        {
            State = state;
            Managers.ForEach(manager => manager.MoveAll(state));
            callback();
        }
    }

    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        public Dialog(Context context)
        {
            Context = context;
            Window = new Window(context);
        }

        public event EventHandler CancelEvent;

        public Context Context { get; }

        public Window Window { get; }

        public bool IsShowing { get; private set; }

        internal string Title { get; private set; }

        /// <summary>
        /// Set by a DialogFragment, which hears of the dismiss.
        /// </summary>
        internal Action Dismissed { get; set; }

        public void SetTitle(string title) => Title = title;

        public void SetContentView(View view)
        {
            Window.Content.RemoveAllViews();
            Window.Content.AddView(view);
        }

        public void Show()
        {
            if (IsShowing)
                return;
            IsShowing = true;
            ActivityThread.Dialogs.Add(this);
        }

        /// <summary>
        /// From another thread the dismiss is posted to the UI thread, as on Android.
        /// </summary>
        public void Dismiss()
        {
            if (ActivityThread.UiThread != null && Thread.CurrentThread != ActivityThread.UiThread)
            {
                ActivityThread.Post(Dismiss);
                return;
            }

            if (!IsShowing)
                return;
            IsShowing = false;
            ActivityThread.Dialogs.Remove(this);
            Dismissed?.Invoke();
        }

        public void Cancel()
        {
            if (IsShowing)
                CancelEvent?.Invoke(this, EventArgs.Empty);
            Dismiss();
        }
    }

    public class AlertDialog : Dialog
    {
        protected AlertDialog(Context context)
            : base(context)
        {
        }

        internal string Message { get; private set; }

        internal List<(int Which, string Text, EventHandler<DialogClickEventArgs> Handler)> Buttons { get; } = new List<(int, string, EventHandler<DialogClickEventArgs>)>();

        public void SetMessage(string message) => Message = message;

        public void SetButton(string text, EventHandler<DialogClickEventArgs> handler) => SetButton(-1, text, handler);

        public void SetButton2(string text, EventHandler<DialogClickEventArgs> handler) => SetButton(-2, text, handler);

        public void SetButton3(string text, EventHandler<DialogClickEventArgs> handler) => SetButton(-3, text, handler);

        /// <summary>
        /// A button's tap: its handler runs, then the dialog closes.
        /// </summary>
        internal void Press(string text)
        {
            var button = Buttons.FirstOrDefault(b => b.Text == text);
            if (button.Text == null)
                throw new ArgumentException($"the dialog has no button {text}");
            button.Handler?.Invoke(this, new DialogClickEventArgs(button.Which));
            Dismiss();
        }

        void SetButton(int which, string text, EventHandler<DialogClickEventArgs> handler)
        {
            Buttons.RemoveAll(b => b.Which == which);
            Buttons.Add((which, text, handler));
        }

        public class Builder : Java.Lang.Object
        {
            readonly Context context;

            public Builder(Context context)
            {
                this.context = context;
            }

            public AlertDialog Create() => new AlertDialog(context);
        }
    }

    public class ProgressDialog : AlertDialog
    {
        public ProgressDialog(Context context)
            : base(context)
        {
        }
    }
}
