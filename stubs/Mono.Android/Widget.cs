// Stand-in for Xamarin's Android.Views and Android.Widget (Mono.Android; no Android workload exists here): the views
// that the device inflates from the app's layouts, with the events the app handles.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Android.Content;

namespace Android.Views
{
	/// <summary>
	/// Android also has Invisible (4); this stub defines only Visible and Gone, and nothing here
	/// treats other values as hiding a view.
	/// </summary>
	public enum ViewStates { Visible = 0, Gone = 8 }

	public class View
	{
		public View(Context context) { Context = context; }

		public Context Context { get; }
		public int Id { get; set; }
		public bool Enabled { get; set; } = true;
		public ViewStates Visibility { get; set; }

		public View FindViewById(int id) => Tree().FirstOrDefault(v => v.Id == id);
		public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

		internal IEnumerable<View> Tree() => new[] { this }.Concat((this as ViewGroup)?.Children.SelectMany(c => c.Tree()) ?? Enumerable.Empty<View>());
		/// <summary>What the device's screen shows after the view's id.</summary>
		internal virtual string Describe() => "";
	}

	public class ViewGroup : View
	{
		internal readonly List<View> Children = new List<View>();

		public ViewGroup(Context context) : base(context) { }
	}

	public class LayoutInflater
	{
		readonly Context context;

		internal LayoutInflater(Context context) { this.context = context; }

		/// <summary>
		/// The root argument is ignored, unlike Android, where a non-null root gets the inflated
		/// views attached and is what the call returns.
		/// </summary>
		public View Inflate(int resource, ViewGroup root) => context.Device.Inflate(resource, context);
	}
}

namespace Android.Text
{
	public class AfterTextChangedEventArgs : EventArgs { }
}

namespace Android.Widget
{
	using Android.Views;

	public enum ToastLength { Short = 0, Long = 1 }

	public class Toast
	{
		readonly Context context;
		readonly string text;

		Toast(Context context, string text)
		{
			this.context = context;
			this.text = text;
		}

		/// <summary>
		/// The duration is ignored, so Long and Short toasts look the same on the device's screen,
		/// unlike Android, which shows them for different lengths of time.
		/// </summary>
		public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(context, text);
		public void Show() => context.Device.ShowToast(text);
	}

	public class LinearLayout : ViewGroup
	{
		public LinearLayout(Context context) : base(context) { }
	}

	public class TextView : View
	{
		string text = "";

		public TextView(Context context) : base(context) { }

		public string Text
		{
			get => text;
			set
			{
				text = value ?? "";
				TextChanged();
			}
		}

		internal virtual void TextChanged() { }
		internal override string Describe() => ": \"" + text + "\"";
	}

	public class EditText : TextView
	{
		public EditText(Context context) : base(context) { }

		public event EventHandler<Android.Text.AfterTextChangedEventArgs> AfterTextChanged;
		internal override void TextChanged() => AfterTextChanged?.Invoke(this, new Android.Text.AfterTextChangedEventArgs());
	}

	public class Button : TextView
	{
		EventHandler click;
		internal Action OwnClick;

		public Button(Context context) : base(context) { }

		/// <summary>A handler added here replaces the button's own action, as setting a click listener does.</summary>
		public event EventHandler Click
		{
			add { click += value; OwnClick = null; }
			remove { click -= value; }
		}

		internal void PerformClick()
		{
			if (OwnClick != null)
				OwnClick();
			else
				click?.Invoke(this, EventArgs.Empty);
		}
	}

	public class CheckBox : Button
	{
		public CheckBox(Context context) : base(context) { }

		public bool Checked { get; set; }
		internal override string Describe() => (Checked ? " [x]" : " [ ]") + base.Describe();
	}

	public class AdapterView : ViewGroup
	{
		public AdapterView(Context context) : base(context) { }

		public ArrayAdapter Adapter { get; set; }

		public class ItemSelectedEventArgs : EventArgs
		{
			internal ItemSelectedEventArgs(int position) { Position = position; }
			public int Position { get; }
		}

		public class ItemClickEventArgs : EventArgs
		{
			internal ItemClickEventArgs(int position) { Position = position; }
			public int Position { get; }
		}
	}

	/// <summary>Reports its selection once after the screen is first laid out, and each change after that.</summary>
	public class Spinner : AdapterView
	{
		int selection;
		bool laidOut;

		public Spinner(Context context) : base(context) { }

		public event EventHandler<ItemSelectedEventArgs> ItemSelected;
		public object SelectedItem => Adapter?.Items[selection];

		public void SetSelection(int position)
		{
			if (Adapter == null || position < 0 || position >= Adapter.Count || position == selection)
				return;
			selection = position;
			if (laidOut)
				ItemSelected?.Invoke(this, new ItemSelectedEventArgs(selection));
		}

		internal void LayOut()
		{
			if (laidOut || Adapter == null || Adapter.Count == 0)
				return;
			laidOut = true;
			ItemSelected?.Invoke(this, new ItemSelectedEventArgs(selection));
		}

		internal override string Describe() => ": [" + SelectedItem + "] of " + string.Join(" | ", Adapter?.Items.Cast<object>() ?? Enumerable.Empty<object>());
	}

	public class ListView : AdapterView
	{
		public ListView(Context context) : base(context) { }

		public bool TextFilterEnabled { get; set; }
		public event EventHandler<ItemClickEventArgs> ItemClick;

		internal void PerformItemClick(int position) => ItemClick?.Invoke(this, new ItemClickEventArgs(position));
	}

	public class ArrayAdapter
	{
		readonly Context adapterContext;
		internal readonly IList Items;

		internal ArrayAdapter(Context context, IList objects)
		{
			adapterContext = context;
			Items = objects;
		}

		/// <summary>
		/// The item layout id is ignored; each row is always a plain TextView built by GetView.
		/// </summary>
		public static ArrayAdapter CreateFromResource(Context context, int textArrayResId, int textViewResId) => new ArrayAdapter(context, context.Device.StringArray(textArrayResId));

		public int Count => Items.Count;
		/// <summary>
		/// Empty in this stub, unlike Android, which uses the given layout for the spinner's
		/// drop-down rows.
		/// </summary>
		public void SetDropDownViewResource(int resource) { }
		public int GetPosition(object item) => Items.IndexOf(item);
		public virtual View GetView(int position, View convertView, ViewGroup parent) => new TextView(adapterContext) { Text = Items[position].ToString() };
	}

	public class ArrayAdapter<T> : ArrayAdapter
	{
		public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects) : base(context, new List<T>(objects)) { }

		public T GetItem(int position) => (T)Items[position];
	}
}
