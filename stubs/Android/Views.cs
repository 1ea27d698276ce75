// Stand-in of the Android framework for running the app off-device: views keep state, nothing is
// drawn. The layout inflater builds views from Resources/layout/*.axml.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Util;
using Android.Views;

namespace Android
{
	/// <summary>The framework's own resource ids that the app uses.</summary>
	public sealed class Resource
	{
		public sealed class Attribute { public const int SelectableItemBackground = 0x0101030e; }
		public sealed class Color { public const int Transparent = 0x0106000d; }
	}
}

namespace Android.Util
{
	public interface IAttributeSet { }

	public enum ComplexUnitType { Sp = 2 }

	/// <summary>A density of 1: one dp is one pixel.</summary>
	public class DisplayMetrics : Java.Lang.Object
	{
		public float Density { get { return 1f; } }
	}
}

namespace Android.Graphics
{
	public struct Color
	{
		public byte A, R, G, B;
		public Color(int argb) { A = (byte)(argb >> 24); R = (byte)(argb >> 16); G = (byte)(argb >> 8); B = (byte)argb; }

		/// <summary>#RRGGBB or #AARRGGBB.</summary>
		public static Color ParseColor(string colorString)
		{
			// Only hex digits are read. A color name such as "red", which Android's parseColor
			// accepts, throws a FormatException here.
			uint v = uint.Parse(colorString.TrimStart('#'), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
			return new Color((int)(colorString.Length == 7 ? v | 0xff000000 : v));
		}
	}
}

namespace Android.Graphics.Drawables
{
	public class Drawable : Java.Lang.Object { }
}

namespace Android.Text
{
	/// <summary>Simplified: returns the replacement of source[start..end) put over dest[dstart..dend), or null to keep it.</summary>
	public interface IInputFilter
	{
		string Filter(string source, int start, int end, string dest, int dstart, int dend);
	}

	public class InputFilterLengthFilter : Java.Lang.Object, IInputFilter
	{
		readonly int max;
		public InputFilterLengthFilter(int max) { this.max = max; }
		public string Filter(string source, int start, int end, string dest, int dstart, int dend)
		{
			int keep = max - (dest.Length - (dend - dstart));
			if (keep <= 0) return "";
			// Unlike Android's LengthFilter, the cut may split a surrogate pair. Android drops a
			// high surrogate left at the end.
			return keep >= end - start ? null : source.Substring(start, keep);
		}
	}

	[Flags] public enum InputTypes { ClassNumber = 2 }

	public class AfterTextChangedEventArgs : EventArgs { }
}

namespace Android.Views
{
	public enum ViewStates { Visible = 0, Gone = 8 }

	[Flags] public enum GravityFlags { Left = 3, Center = 17, Bottom = 80 }

	public enum TextAlignment { Center = 4 }

	public interface IViewParent { }

	public class View : Java.Lang.Object
	{
		public const int NoId = -1;

		public interface IOnClickListener { void OnClick(View v); }

		IOnClickListener listener;
		EventHandler click;

		public View(Context context) { Context = context; }
		public View(Context context, IAttributeSet attrs) : this(context) { }
		public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context) { }

		public Context Context { get; private set; }
		public int Id { get; set; } = NoId;
		public object Tag { get; set; }
		public ViewStates Visibility { get; set; }
		public bool Clickable { get; set; }
		public ViewGroup.LayoutParams LayoutParameters { get; set; }
		public IViewParent Parent { get; internal set; }
		public Drawable Foreground { get; set; }
		public TextAlignment TextAlignment { get; set; }
		public int NextFocusDownId { get; set; } = NoId;

		/// <summary>One click listener a view, as on Android: Click and SetOnClickListener replace each other.</summary>
		public event EventHandler Click
		{
			add { listener = null; click += value; Clickable = true; }
			remove { click -= value; }
		}

		public void SetOnClickListener(IOnClickListener l)
		{
			click = null;
			listener = l;
			Clickable = true;
		}

		public virtual bool PerformClick()
		{
			if (listener != null) listener.OnClick(this);
			else if (click != null) click(this, EventArgs.Empty);
			else return false;
			return true;
		}

		public void SetBackgroundResource(int resid) { }
		/// <summary>
		/// Always true, while Android returns false for a view that cannot take focus. No focus is
		/// recorded.
		/// </summary>
		public bool RequestFocus() { return true; }

		public View FindViewById(int id) { return id == NoId ? null : Find(v => v.Id == id); }
		public T FindViewById<T>(int id) where T : View { return (T)FindViewById(id); }
		public View FindViewWithTag(object tag) { return Find(v => Equals(v.Tag, tag)); }
		internal virtual View Find(Func<View, bool> match) { return match(this) ? this : null; }
	}

	public class ViewGroup : View, IViewParent
	{
		internal readonly List<View> Children = new List<View>();

		public ViewGroup(Context context) : base(context) { }
		public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

		public View GetChildAt(int index) { return index >= 0 && index < Children.Count ? Children[index] : null; }

		public virtual void AddView(View child)
		{
			if (child.Parent != null) throw new InvalidOperationException("The specified child already has a parent. You must call removeView() on the child's parent first.");
			child.Parent = this;
			Children.Add(child);
		}

		public virtual void RemoveAllViews()
		{
			foreach (View c in Children) c.Parent = null;
			Children.Clear();
		}

		internal override View Find(Func<View, bool> match)
		{
			if (match(this)) return this;
			foreach (View c in Children)
			{
				View v = c.Find(match);
				if (v != null) return v;
			}
			return null;
		}

		public class LayoutParams : Java.Lang.Object
		{
			public const int MatchParent = -1, WrapContent = -2;
			public LayoutParams(int width, int height) { }
		}

		public class MarginLayoutParams : LayoutParams
		{
			public MarginLayoutParams(int width, int height) : base(width, height) { }
			public int LeftMargin { get; set; }
			public int RightMargin { get; set; }
		}
	}

	/// <summary>Builds views from Resources/layout/NAME.axml: tag → view type, id, text, hint.</summary>
	public class LayoutInflater : Java.Lang.Object
	{
		readonly Context context;
		LayoutInflater(Context context) { this.context = context; }

		public static LayoutInflater From(Context context) { return new LayoutInflater(context); }

		public View Inflate(int resource, ViewGroup root) { return Inflate(resource, root, root != null); }

		public View Inflate(int resource, ViewGroup root, bool attachToRoot)
		{
			View view = Create(Android.Device.Current.Res.Layout(resource));
			// With attachToRoot false the root is ignored. Android still uses it to make the
			// view's layout parameters.
			if (root == null || !attachToRoot) return view;
			root.AddView(view);
			return root;
		}

		View Create(XElement e)
		{
			ResourceTable res = Android.Device.Current.Res;
			Type type = res.ViewType(e.Name.LocalName);
			ConstructorInfo ctor = type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) });
			View v = ctor != null ? (View)ctor.Invoke(new object[] { context, null }) : (View)Activator.CreateInstance(type, context);
			string id = ResourceTable.Attr(e, "id");
			if (id != null && id.StartsWith("@+id/") || id != null && id.StartsWith("@id/")) v.Id = res.Id("id", id.Substring(id.IndexOf('/') + 1));
			Android.Widget.TextView tv = v as Android.Widget.TextView;
			if (tv != null && ResourceTable.Attr(e, "text") != null) tv.Text = res.Resolve(ResourceTable.Attr(e, "text"));
			if (tv != null && ResourceTable.Attr(e, "hint") != null) tv.Hint = res.Resolve(ResourceTable.Attr(e, "hint"));
			if (v is ViewGroup)
				foreach (XElement c in e.Elements()) ((ViewGroup)v).AddView(Create(c));
			return v;
		}
	}
}

namespace Android.Widget
{
	public class TextView : View
	{
		string text = "";
		IInputFilter[] filters = new IInputFilter[0];

		public TextView(Context context) : base(context) { }
		public TextView(Context context, IAttributeSet attrs) : base(context, attrs) { }

		/// <summary>Raised on every change of Text, programmatic ones included, as a TextWatcher is.</summary>
		public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;

		/// <summary>Never null; setting it applies the input filters, as setText does.</summary>
		public string Text
		{
			get { return text; }
			set
			{
				string t = value ?? "";
				foreach (IInputFilter f in filters) t = f.Filter(t, 0, t.Length, "", 0, 0) ?? t;
				text = t;
				if (AfterTextChanged != null) AfterTextChanged(this, new AfterTextChangedEventArgs());
			}
		}

		public void SetText(int resid) { Text = Context.GetString(resid); }
		public string Hint { get; set; }
		public GravityFlags Gravity { get; set; }
		public InputTypes InputType { get; set; }
		/// <summary>
		/// The color and the size are not kept, so the print shows neither.
		/// </summary>
		public void SetTextColor(Color color) { }
		public void SetTextSize(ComplexUnitType unit, float size) { }
		public void SetFilters(IInputFilter[] filters) { this.filters = filters ?? new IInputFilter[0]; }
	}

	public class EditText : TextView
	{
		public EditText(Context context) : base(context) { Clickable = true; }
		public EditText(Context context, IAttributeSet attrs) : base(context, attrs) { Clickable = true; }

		public void SetSelection(int index)
		{
			// The index is checked against the bounds and then dropped, and no selection is kept.
			if (index < 0 || index > Text.Length) throw new ArgumentOutOfRangeException("index", "setSelection " + index + " out of bounds");
		}
	}

	public class Button : TextView
	{
		public Button(Context context, IAttributeSet attrs) : base(context, attrs) { Clickable = true; }
	}

	public class CheckBox : Button
	{
		public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public bool Checked { get; set; }

		/// <summary>Toggles, then calls the click listener, as a CompoundButton does.</summary>
		public override bool PerformClick()
		{
			Checked = !Checked;
			return base.PerformClick();
		}
	}

	public class ImageView : View
	{
		public ImageView(Context context) : base(context) { }
		public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		internal int ImageResource;
		internal string ImageUrl;
		public void SetImageResource(int resId) { ImageResource = resId; ImageUrl = null; }
		internal void SetImageUrl(string url) { ImageUrl = url; ImageResource = 0; }
	}

	public class FrameLayout : ViewGroup
	{
		public FrameLayout(Context context) : base(context) { }
		public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public new class LayoutParams : MarginLayoutParams { public LayoutParams(int width, int height) : base(width, height) { } }
	}

	public class ScrollView : FrameLayout
	{
		public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}

	public class LinearLayout : ViewGroup
	{
		public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public new class LayoutParams : MarginLayoutParams { public LayoutParams(int width, int height) : base(width, height) { } }
	}

	public enum LayoutRules { LeftOf = 0, RightOf = 1, AlignRight = 7, AlignParentLeft = 9, AlignParentRight = 11, CenterVertical = 15 }

	public class RelativeLayout : ViewGroup
	{
		public RelativeLayout(Context context) : base(context) { }
		public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public RelativeLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

		public new class LayoutParams : MarginLayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height) { }
			public void AddRule(LayoutRules verb) { }
			public void AddRule(LayoutRules verb, int subject) { }
		}
	}

	public enum ToastLength { Short = 0, Long = 1 }

	/// <summary>Recorded as "toast: TEXT" when shown.</summary>
	public class Toast : Java.Lang.Object
	{
		readonly string text;
		Toast(string text) { this.text = text; }
		public static Toast MakeText(Context context, string text, ToastLength duration) { return new Toast(text); }
		public static Toast MakeText(Context context, int resId, ToastLength duration) { return new Toast(context.GetString(resId)); }
		public void Show() { Android.Device.Current.Event("toast: " + text); }
	}
}
