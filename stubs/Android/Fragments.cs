// Stand-in for Mono.Android's framework fragments (Android.App.Fragment, FragmentManager, FragmentTransaction):
// transactions run on the UI thread after Commit, move fragments through their lifecycle with their
// activity, place their views in the container views, and keep a back stack that PopBackStack undoes.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Views;

namespace Android.App
{
    public class Fragment : Java.Lang.Object
    {
        /// <summary>
        /// 0 none, 1 created, 2 view created, 3 started, 4 resumed.
        /// </summary>
        internal int State { get; private set; }

        internal FragmentManager Manager { get; set; }

        internal int ContainerId { get; set; }

        public Bundle Arguments { get; set; }

        public Activity Activity => Manager?.Host;

        public FragmentManager FragmentManager => Manager;

        public View View { get; private set; }

        public string Tag { get; internal set; }

        public int Id => ContainerId;

        public bool IsAdded { get; internal set; }

        public bool IsRemoving { get; internal set; }

        public bool IsHidden { get; internal set; }

        public bool HasOptionsMenu { get; set; }

        /// <summary>
        /// Without an activity this throws NullReferenceException, whereas Android throws
        /// IllegalStateException saying the fragment is not attached to an activity.
        /// </summary>
        public Resources Resources => Activity.Resources;

        public LayoutInflater LayoutInflater => Activity.LayoutInflater;

        public void StartActivity(Intent intent) => Activity.StartActivity(intent);

        public void RegisterForContextMenu(View view) => view.ContextMenuCreator = OnCreateContextMenu;

        public virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;

        public virtual void OnStart()
        {
        }

        public virtual void OnResume()
        {
        }

        public virtual void OnPause()
        {
        }

        public virtual void OnStop()
        {
        }

        public virtual void OnDestroyView()
        {
        }

        public virtual void OnDestroy()
        {
        }

        public virtual void OnConfigurationChanged(Configuration newConfig)
        {
        }

        public virtual void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
        }

        public virtual void OnPrepareOptionsMenu(IMenu menu)
        {
        }

        public virtual void OnDestroyOptionsMenu()
        {
        }

        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        public virtual void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo) => Activity.OnCreateContextMenu(menu, v, menuInfo);

        public virtual bool OnContextItemSelected(IMenuItem item) => false;

        internal void MoveTo(int target)
        {
            if (State < 1 && target >= 1)
            {
                State = 1;
                // OnCreate and OnCreateView always get a null Bundle here, since this stub saves
                // no state, while Android passes the state saved before the fragment was
                // re-created.
                OnCreate(null);
            }

            if (State < 2 && target >= 2)
            {
                State = 2;
                PerformCreateView();
            }

            if (State < 3 && target >= 3)
            {
                State = 3;
                PerformStart();
            }

            if (State < 4 && target >= 4)
            {
                State = 4;
                OnResume();
            }

            if (State > 3 && target <= 3)
            {
                State = 3;
                OnPause();
            }

            if (State > 2 && target <= 2)
            {
                State = 2;
                OnStop();
            }

            if (State > 1 && target <= 1)
            {
                State = 1;
                OnDestroyView();
                PerformDestroyView();
            }

            if (State > 0 && target <= 0)
            {
                State = 0;
                OnDestroy();
            }
        }

        /// <summary>
        /// The view goes into the container view of the activity; a fragment without one keeps it.
        /// </summary>
        internal virtual void PerformCreateView()
        {
            var container = ContainerId == 0 ? null : Activity.FindViewById<ViewGroup>(ContainerId)
                ?? throw new InvalidOperationException($"No view found for id 0x{ContainerId:x} ({ResourceTable.NameOf(ContainerId)}) for fragment {GetType().Name}");
            View = OnCreateView(LayoutInflater, container, null);
            if (View == null)
                return;
            if (IsHidden)
                View.Visibility = ViewStates.Gone;
            container?.AddView(View);
        }

        internal virtual void PerformStart() => OnStart();

        internal virtual void PerformDestroyView()
        {
            View?.Parent?.RemoveView(View);
            View = null;
        }
    }

    public class FragmentManager : Java.Lang.Object
    {
        public const int PopBackStackInclusive = 1;
        readonly List<FragmentTransaction> backStack = new List<FragmentTransaction>();
        readonly List<FragmentTransaction> pending = new List<FragmentTransaction>();
        int lastId;

        internal FragmentManager(Activity host)
        {
            Host = host;
            host.Managers.Add(this);
        }

        public event EventHandler BackStackChanged;

        public int BackStackEntryCount => backStack.Count;

        internal Activity Host { get; }

        internal List<Fragment> Added { get; } = new List<Fragment>();

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

        public Fragment FindFragmentById(int id) => Added.LastOrDefault(fragment => fragment.ContainerId == id);

        public Fragment FindFragmentByTag(string tag) => Added.LastOrDefault(fragment => fragment.Tag == tag);

        public bool ExecutePendingTransactions()
        {
            var any = pending.Count > 0;
            while (pending.Count > 0)
            {
                var transaction = pending[0];
                pending.RemoveAt(0);
                if (Host.Destroyed)
                    continue;
                transaction.Run(false);
                if (transaction.Id >= 0)
                {
                    backStack.Add(transaction);
                    BackStackChanged?.Invoke(this, EventArgs.Empty);
                }
            }

            return any;
        }

        public void PopBackStack() => ActivityThread.Post(() => Pop(null, -1, 0));

        public void PopBackStack(int id, int flags) => ActivityThread.Post(() => Pop(null, id, flags));

        public bool PopBackStackImmediate(string name, int flags)
        {
            ExecutePendingTransactions();
            return Pop(name, -1, flags);
        }

        internal int NextId() => ++lastId;

        internal void Enqueue(FragmentTransaction transaction)
        {
            pending.Add(transaction);
            if (pending.Count == 1)
                ActivityThread.Post(() => ExecutePendingTransactions());
        }

        internal void MoveAll(int state) => Added.ToList().ForEach(fragment => fragment.MoveTo(state));

        /// <summary>
        /// Undoes the top entry; with a name or id, the entries above that one (and it too when inclusive);
        /// with neither but inclusive, all of them.
        /// </summary>
        bool Pop(string name, int id, int flags)
        {
            var inclusive = (flags & PopBackStackInclusive) != 0;
            int keep;
            if (name == null && id < 0)
            {
                keep = inclusive ? 0 : backStack.Count - 1;
            }
            else
            {
                var index = backStack.FindLastIndex(entry => id >= 0 ? entry.Id == id : entry.Name == name);
                if (index < 0)
                    return false;
                keep = inclusive ? index : index + 1;
            }

            if (keep < 0 || keep >= backStack.Count)
                return false;
            while (backStack.Count > keep)
            {
                var entry = backStack[backStack.Count - 1];
                backStack.RemoveAt(backStack.Count - 1);
                entry.Run(true);
            }

            BackStackChanged?.Invoke(this, EventArgs.Empty);
            return true;
        }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        readonly FragmentManager manager;
        readonly List<(char Kind, Fragment Fragment, List<Fragment> Replaced)> ops = new List<(char, Fragment, List<Fragment>)>();
        bool toBackStack;
        bool committed;

        internal FragmentTransaction(FragmentManager manager)
        {
            this.manager = manager;
        }

        internal string Name { get; private set; }

        internal int Id { get; private set; } = -1;

        internal int[] Animations { get; private set; }

        public FragmentTransaction Add(int containerViewId, Fragment fragment) => Add(containerViewId, fragment, null);

        public FragmentTransaction Add(Fragment fragment, string tag) => Add(0, fragment, tag);

        public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag)
        {
            fragment.ContainerId = containerViewId;
            fragment.Tag = tag ?? fragment.Tag;
            return Op('a', fragment);
        }

        public FragmentTransaction Replace(int containerViewId, Fragment fragment)
        {
            fragment.ContainerId = containerViewId;
            return Op('p', fragment);
        }

        public FragmentTransaction Remove(Fragment fragment) => Op('r', fragment);

        public FragmentTransaction Hide(Fragment fragment) => Op('h', fragment);

        public FragmentTransaction Show(Fragment fragment) => Op('s', fragment);

        public FragmentTransaction AddToBackStack(string name)
        {
            toBackStack = true;
            Name = name;
            return this;
        }

        public FragmentTransaction SetCustomAnimations(int enter, int exit, int popEnter, int popExit)
        {
            // The animations are only stored and no transaction plays them, while Android animates
            // the entering and leaving fragment views with them.
            Animations = new[] { enter, exit, popEnter, popExit };
            return this;
        }

        /// <summary>
        /// The transaction runs on the UI thread soon after; the id of its back stack entry, or -1.
        /// </summary>
        public int Commit()
        {
            // Only a second commit is refused here; Android also throws IllegalStateException for
            // a commit after the activity saved its state, which CommitAllowingStateLoss avoids.
            if (committed)
                throw new InvalidOperationException("commit already called");
            committed = true;
            Id = toBackStack ? manager.NextId() : -1;
            manager.Enqueue(this);
            return Id;
        }

        public int CommitAllowingStateLoss() => Commit();

        /// <summary>
        /// Does the operations, or undoes them in reverse order when the entry is popped.
        /// </summary>
        internal void Run(bool undo)
        {
            foreach (var (kind, fragment, replaced) in undo ? Enumerable.Reverse(ops).ToList() : ops)
            {
                switch (undo ? Undo(kind) : kind)
                {
                    case 'a':
                        Attach(fragment);
                        break;
                    case 'r':
                        Detach(fragment, !undo && toBackStack);
                        break;
                    case 'h':
                    case 's':
                        fragment.IsHidden = (undo ? Undo(kind) : kind) == 'h';
                        if (fragment.View != null)
                            fragment.View.Visibility = fragment.IsHidden ? ViewStates.Gone : ViewStates.Visible;
                        break;
                    case 'p' when !undo:
                        replaced.AddRange(manager.Added.Where(other => other.ContainerId == fragment.ContainerId));
                        replaced.ForEach(other => Detach(other, toBackStack));
                        Attach(fragment);
                        break;
                    case 'p':
                        Detach(fragment, false);
                        replaced.ForEach(Attach);
                        replaced.Clear();
                        break;
                }
            }
        }

        static char Undo(char kind) => kind switch { 'a' => 'r', 'r' => 'a', 'h' => 's', 's' => 'h', _ => kind };

        FragmentTransaction Op(char kind, Fragment fragment)
        {
            ops.Add((kind, fragment, new List<Fragment>()));
            return this;
        }

        void Attach(Fragment fragment)
        {
            if (!manager.Added.Contains(fragment))
                manager.Added.Add(fragment);
            fragment.Manager = manager;
            fragment.IsAdded = true;
            fragment.IsRemoving = false;
            fragment.MoveTo(manager.Host.State);
        }

        /// <summary>
        /// A fragment removed by a back stack entry keeps its instance, without its view, for the pop.
        /// </summary>
        void Detach(Fragment fragment, bool kept)
        {
            manager.Added.Remove(fragment);
            fragment.IsRemoving = true;
            fragment.IsAdded = false;
            fragment.MoveTo(kept ? 1 : 0);
            fragment.IsRemoving = false;
        }
    }
}
