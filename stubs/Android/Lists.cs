// Stand-in for Mono.Android's list widgets and adapters: a list asks its adapter for the rows it shows
// (ten from its first visible position), after the adapter is set or reports a change.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Database;
using Android.Views;

namespace Android.Widget
{
    public interface IListAdapter
    {
        int Count { get; }

        long GetItemId(int position);

        View GetView(int position, View convertView, ViewGroup parent);

        void RegisterDataSetObserver(DataSetObserver observer);

        void UnregisterDataSetObserver(DataSetObserver observer);
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
    {
        readonly List<DataSetObserver> observers = new List<DataSetObserver>();

        public abstract int Count { get; }

        public abstract long GetItemId(int position);

        public abstract View GetView(int position, View convertView, ViewGroup parent);

        public virtual void NotifyDataSetChanged()
        {
            foreach (var observer in observers.ToArray())
                observer.OnChanged();
        }

        public void RegisterDataSetObserver(DataSetObserver observer) => observers.Add(observer);

        public void UnregisterDataSetObserver(DataSetObserver observer) => observers.Remove(observer);
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }
    }

    public abstract class AdapterView : ViewGroup
    {
        protected AdapterView(Context context)
            : base(context)
        {
        }

        public event EventHandler<ItemClickEventArgs> ItemClick;

        public event EventHandler<ItemLongClickEventArgs> ItemLongClick;

        public int FirstVisiblePosition { get; protected set; }

        internal bool HasItemClick => ItemClick != null;

        internal abstract IListAdapter RowAdapter { get; }

        public long GetItemIdAtPosition(int position) => RowAdapter?.GetItemId(position) ?? long.MinValue;

        public int GetPositionForView(View view)
        {
            for (var row = view; row != null; row = row.Parent)
            {
                if (row.Parent == this)
                    return FirstVisiblePosition + IndexOfChild(row);
            }

            return -1;
        }

        public bool PerformItemClick(View view, int position, long id)
        {
            ItemClick?.Invoke(this, new ItemClickEventArgs(this, view, position, id));
            return ItemClick != null;
        }

        /// <summary>
        /// A long press on a row: the long-click handlers, then the context menu with the row's position.
        /// </summary>
        public bool ShowContextMenuForChild(View originalView)
        {
            var position = GetPositionForView(originalView);
            var row = GetChildAt(position - FirstVisiblePosition);
            var id = GetItemIdAtPosition(position);
            var args = new ItemLongClickEventArgs(this, row, position, id);
            ItemLongClick?.Invoke(this, args);
            return ItemLongClick != null && args.Handled || OpenContextMenu(new AdapterContextMenuInfo(row, position, id));
        }

        int IndexOfChild(View child)
        {
            for (var i = 0; i < ChildCount; i++)
            {
                if (GetChildAt(i) == child)
                    return i;
            }

            return -1;
        }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id)
            {
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public AdapterView Parent { get; }

            public View View { get; }

            public int Position { get; }

            public long Id { get; }
        }

        public class ItemLongClickEventArgs : ItemClickEventArgs
        {
            public ItemLongClickEventArgs(AdapterView parent, View view, int position, long id)
                : base(parent, view, position, id)
            {
            }

            public bool Handled { get; set; } = true;
        }

        public class AdapterContextMenuInfo : Java.Lang.Object, IContextMenuContextMenuInfo
        {
            public AdapterContextMenuInfo(View targetView, int position, long id)
            {
                TargetView = targetView;
                Position = position;
                Id = id;
            }

            public View TargetView { get; }

            public int Position { get; }

            public long Id { get; }
        }
    }

    public abstract class AbsListView : AdapterView
    {
        /// <summary>
        /// At most ten rows are ever made, whatever the list's height, where Android makes as many
        /// as fit on screen.
        /// </summary>
        internal const int ShownRows = 10;
        bool layoutPosted;

        protected AbsListView(Context context)
            : base(context)
        {
        }

        public event EventHandler<ScrollEventArgs> Scroll;

        public bool FastScrollEnabled { get; set; }

        public bool FastScrollAlwaysVisible { get; set; }

        public void SetSelection(int position)
        {
            FirstVisiblePosition = Math.Max(0, position);
            RequestLayout();
        }

        /// <summary>
        /// Jumps at once and ignores the offset, where Android animates the scroll and leaves the
        /// row offset pixels below the top.
        /// </summary>
        public void SmoothScrollToPositionFromTop(int position, int offset) => SetSelection(position);

        /// <summary>
        /// Rows are made on the next turn of the UI thread, as Android lays lists out.
        /// </summary>
        internal void RequestLayout()
        {
            if (layoutPosted)
                return;
            layoutPosted = true;
            ActivityThread.Post(Layout);
        }

        /// <summary>
        /// Asks the adapter for the rows shown from the first visible position, then reports the scroll.
        /// </summary>
        internal void Layout()
        {
            layoutPosted = false;
            RemoveAllViews();
            var count = RowAdapter?.Count ?? 0;
            FirstVisiblePosition = Math.Max(0, Math.Min(FirstVisiblePosition, count - ShownRows));
            for (var position = FirstVisiblePosition; position < Math.Min(count, FirstVisiblePosition + ShownRows); position++)
            {
                // Every row is asked for with no view to reuse, unlike Android, which passes
                // recycled views back to the adapter as convertView.
                if (RowAdapter.GetView(position, null, this) is View row)
                    AddView(row);
            }

            Scroll?.Invoke(this, new ScrollEventArgs(this, FirstVisiblePosition, ChildCount, count));
        }

        public class ScrollEventArgs : EventArgs
        {
            public ScrollEventArgs(AbsListView view, int firstVisibleItem, int visibleItemCount, int totalItemCount)
            {
                View = view;
                FirstVisibleItem = firstVisibleItem;
                VisibleItemCount = visibleItemCount;
                TotalItemCount = totalItemCount;
            }

            public AbsListView View { get; }

            public int FirstVisibleItem { get; }

            public int VisibleItemCount { get; }

            public int TotalItemCount { get; }
        }
    }

    public class ListView : AbsListView
    {
        readonly Observer observer;
        IListAdapter adapter;

        public ListView(Context context)
            : base(context)
        {
            observer = new Observer(this);
        }

        public IListAdapter Adapter
        {
            get => adapter;
            set
            {
                adapter?.UnregisterDataSetObserver(observer);
                adapter = value;
                adapter?.RegisterDataSetObserver(observer);
                FirstVisiblePosition = 0;
                RequestLayout();
            }
        }

        internal override IListAdapter RowAdapter => adapter;

        sealed class Observer : DataSetObserver
        {
            readonly ListView list;

            public Observer(ListView list)
            {
                this.list = list;
            }

            public override void OnChanged() => list.RequestLayout();
        }
    }
}
