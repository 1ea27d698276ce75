// Stand-in of the Android framework, support libraries and Picasso for running the app
// off-device: lists build their rows from their adapters when the Device prints or taps them;
// nothing is drawn and no image is downloaded.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.Views.Animations
{
	/// <summary>Stand-in: the app imports this namespace but uses nothing from it.</summary>
	public static class NamespaceStandIn { }
}

namespace Android.Support.V4.View
{
	/// <summary>Stand-in: the app imports this namespace but uses nothing from it.</summary>
	public static class NamespaceStandIn { }
}

namespace Android.Widget
{
	public interface IListAdapter
	{
		int Count { get; }
		long GetItemId(int position);
		View GetView(int position, View convertView, ViewGroup parent);
		bool IsEnabled(int position);
	}

	public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
	{
		internal event Action Changed;
		public abstract int Count { get; }
		public abstract Java.Lang.Object GetItem(int position);
		public abstract long GetItemId(int position);
		public abstract View GetView(int position, View convertView, ViewGroup parent);
		public virtual bool IsEnabled(int position) { return true; }
		public virtual int GetItemViewType(int position) { return 0; }
		public virtual int ViewTypeCount { get { return 1; } }
		public void NotifyDataSetChanged() { if (Changed != null) Changed(); }
	}

	public class AdapterView : ViewGroup
	{
		public AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public event EventHandler<ItemClickEventArgs> ItemClick;
		internal void OnItemClick(View view, int position, long id) { if (ItemClick != null) ItemClick(this, new ItemClickEventArgs(this, view, position, id)); }

		public class ItemClickEventArgs : EventArgs
		{
			public ItemClickEventArgs(AdapterView parent, View view, int position, long id) { Position = position; }
			public int Position { get; private set; }
		}
	}

	public class AbsListView : AdapterView
	{
		public AbsListView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public new class LayoutParams : ViewGroup.LayoutParams { public LayoutParams(int width, int height) : base(width, height) { } }
	}

	/// <summary>Its rows are GetView(position, null, this), kept until the adapter changes or is notified.</summary>
	public class ListView : AbsListView
	{
		IListAdapter adapter;
		List<View> rows;

		public ListView(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public IListAdapter Adapter
		{
			get { return adapter; }
			set
			{
				if (adapter is BaseAdapter) ((BaseAdapter)adapter).Changed -= Invalidate;
				adapter = value;
				if (adapter is BaseAdapter) ((BaseAdapter)adapter).Changed += Invalidate;
				rows = null;
			}
		}

		void Invalidate() { rows = null; }

		internal IList<View> Rows()
		{
			if (adapter == null) return new View[0];
			if (rows != null) return rows;
			List<View> list = new List<View>();
			for (int i = 0; i < adapter.Count; i++)
			{
				View v = adapter.GetView(i, null, this);
				if (v != null && v.Parent == null) v.Parent = this;
				list.Add(v);
			}
			return rows = list;
		}
	}
}

namespace Android.Webkit
{
	public class WebView : View
	{
		public WebView(Context context) : base(context) { }
		internal string Data;
		public void LoadData(string data, string mimeType, string encoding) { Data = data; }
	}
}

namespace Android.Support.V7.Widget
{
	/// <summary>Its rows: for each position OnCreateViewHolder then OnBindViewHolder, the holders kept until SetAdapter or NotifyDataSetChanged.</summary>
	public class RecyclerView : ViewGroup
	{
		Adapter adapter;
		List<ViewHolder> holders;

		public RecyclerView(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public bool HasFixedSize { get; set; }
		public void SetLayoutManager(LayoutManager layout) { }
		public Adapter GetAdapter() { return adapter; }

		public void SetAdapter(Adapter adapter)
		{
			if (this.adapter != null) this.adapter.Views.Remove(this);
			this.adapter = adapter;
			if (adapter != null) adapter.Views.Add(this);
			holders = null;
		}

		internal IList<View> Rows()
		{
			if (adapter == null) return new View[0];
			if (holders == null)
			{
				List<ViewHolder> list = new List<ViewHolder>();
				for (int i = 0; i < adapter.ItemCount; i++)
				{
					ViewHolder h = adapter.OnCreateViewHolder(this, adapter.GetItemViewType(i));
					if (h.ItemView.Parent == null) h.ItemView.Parent = this;
					h.LayoutPosition = i;
					adapter.OnBindViewHolder(h, i);
					list.Add(h);
				}
				holders = list;
			}
			return holders.ConvertAll(h => h.ItemView);
		}

		public abstract class Adapter : Java.Lang.Object
		{
			internal readonly List<RecyclerView> Views = new List<RecyclerView>();
			public abstract int ItemCount { get; }
			public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);
			public abstract void OnBindViewHolder(ViewHolder holder, int position);
			public virtual int GetItemViewType(int position) { return 0; }
			public void NotifyDataSetChanged() { foreach (RecyclerView v in Views) v.holders = null; }
		}

		public abstract class ViewHolder : Java.Lang.Object
		{
			protected ViewHolder(View itemView) { ItemView = itemView; }
			public View ItemView { get; private set; }
			public int LayoutPosition { get; internal set; }
		}

		public abstract class LayoutManager : Java.Lang.Object { }
	}

	public class LinearLayoutManager : RecyclerView.LayoutManager
	{
		public LinearLayoutManager(Context context) { }
	}

	public class CardView : FrameLayout
	{
		public CardView(Context context) : base(context) { }
		public float MaxCardElevation { get; set; }
	}

	public class Toolbar : ViewGroup
	{
		public Toolbar(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public void SetContentInsetsAbsolute(int contentInsetLeft, int contentInsetRight) { }
	}

	public class AppCompatEditText : EditText
	{
		public AppCompatEditText(Context context) : base(context) { }
	}

	public class AppCompatTextView : TextView
	{
		public AppCompatTextView(Context context) : base(context) { }
	}
}

namespace Android.Support.V4.Widget
{
	using View = global::Android.Views.View;

	/// <summary>Both the content and the drawer are always in the print; the drawer is never open.</summary>
	public class DrawerLayout : ViewGroup
	{
		public const int StateDragging = 1;

		public interface IDrawerListener
		{
			void OnDrawerStateChanged(int newState);
		}

		public DrawerLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public void SetDrawerListener(IDrawerListener listener) { }
		public bool IsDrawerOpen(int drawerGravity) { return false; }
	}

	public class SwipeRefreshLayout : ViewGroup
	{
		public SwipeRefreshLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public event EventHandler Refresh;
		public bool Refreshing { get; set; }
		internal void OnRefresh() { if (Refresh != null) Refresh(this, EventArgs.Empty); }
	}
}

namespace Square.Picasso
{
	/// <summary>Records the path on the image view (printed as its image); nothing is downloaded.</summary>
	public class Picasso : Java.Lang.Object
	{
		static readonly Picasso instance = new Picasso();

		public static Picasso With(Context context)
		{
			if (context == null) throw new ArgumentException("Context must not be null.");
			return instance;
		}

		public RequestCreator Load(string path)
		{
			if (path != null && path.Trim().Length == 0) throw new ArgumentException("Path must not be empty.");
			return new RequestCreator(path);
		}
	}

	public class RequestCreator : Java.Lang.Object
	{
		readonly string path;
		internal RequestCreator(string path) { this.path = path; }
		public void Into(ImageView target) { target.SetImageUrl(path); }
	}
}
