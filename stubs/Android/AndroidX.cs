// Stand-in for the AndroidX libraries the app uses: AppCompatActivity with its support fragment
// manager, RecyclerView (lays out every item through the adapter and draws its decorations),
// PercentRelativeLayout and ContextCompat.
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Host;
using Android.Util;
using Android.Views;

namespace AndroidX.Fragment.App
{
    public class Fragment : Android.App.Fragment
    {
    }

    public class FragmentManager : Android.App.FragmentManager
    {
        internal FragmentManager(Android.App.Activity activity) : base(activity) { }
    }
}

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : Android.App.Activity
    {
        public AndroidX.Fragment.App.FragmentManager SupportFragmentManager => (AndroidX.Fragment.App.FragmentManager)FragmentManager;

        internal override Android.App.FragmentManager CreateFragmentManager() { return new AndroidX.Fragment.App.FragmentManager(this); }
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        public static int GetColor(Context context, int id) { return Phone.Current.Values.Color(id); }
        /// <summary>
        /// Returns a blank ColorDrawable whatever the id, whereas the library loads the drawable
        /// resource.
        /// </summary>
        public static Drawable GetDrawable(Context context, int id) { return new ColorDrawable(); }
    }
}

namespace AndroidX.PercentLayout.Widget
{
    public class PercentRelativeLayout : ViewGroup
    {
        public PercentRelativeLayout(Context context) : base(context) { }
        public PercentRelativeLayout(Context context, IAttributeSet attrs) : base(context) { }
    }
}

namespace AndroidX.RecyclerView.Widget
{
    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public LinearLayoutManager(Context context) { }
    }

    public class RecyclerView : ViewGroup
    {
        readonly List<ItemDecoration> decorations = new List<ItemDecoration>();
        Adapter adapter;

        public RecyclerView(Context context) : base(context) { }
        public RecyclerView(Context context, IAttributeSet attrs) : base(context) { }

        /// <summary>
        /// The layout manager is ignored here, where the library uses it to measure and position
        /// the rows.
        /// </summary>
        public void SetLayoutManager(LayoutManager layout) { }
        public void AddItemDecoration(ItemDecoration decor) { decorations.Add(decor); Layout(); }

        public void SetAdapter(Adapter adapter)
        {
            this.adapter = adapter;
            adapter.observer = this;
            Layout();
        }

        /// <summary>Every item gets a holder bound at its position, then the decorations draw.</summary>
        internal void Layout()
        {
            RemoveAllViews();
            if (adapter == null) return;
            for (int i = 0; i < adapter.ItemCount; i++)
            {
                // Creates and binds a new holder for every item, always with view type 0, while
                // the library binds only visible rows, reuses holders and asks GetItemViewType.
                var holder = adapter.OnCreateViewHolder(this, 0);
                holder.ItemView.LayoutParameters = new LayoutParams();
                adapter.OnBindViewHolder(holder, i);
                AddView(holder.ItemView);
            }
            var canvas = new Canvas();
            foreach (var decor in decorations)
                decor.OnDraw(canvas, this, new State());
        }

        public abstract class LayoutManager : Java.Lang.Object
        {
        }

        public class State : Java.Lang.Object
        {
        }

        public new class LayoutParams : MarginLayoutParams
        {
        }

        public abstract class ItemDecoration : Java.Lang.Object
        {
            public virtual void OnDraw(Canvas c, RecyclerView parent, State state) { }
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(View itemView) { ItemView = itemView; }
            public View ItemView { get; }
        }

        public abstract class Adapter : Java.Lang.Object
        {
            internal RecyclerView observer;

            public abstract int ItemCount { get; }
            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);
            public abstract void OnBindViewHolder(ViewHolder holder, int position);

            /// <summary>
            /// Each notification rebuilds every row, while the library updates only the items it
            /// names.
            /// </summary>
            public void NotifyDataSetChanged() { observer?.Layout(); }
            public void NotifyItemInserted(int position) { observer?.Layout(); }
            public void NotifyItemRangeInserted(int positionStart, int itemCount) { observer?.Layout(); }
            public void NotifyItemRemoved(int position) { observer?.Layout(); }
            public void NotifyItemMoved(int fromPosition, int toPosition) { observer?.Layout(); }
        }
    }
}
