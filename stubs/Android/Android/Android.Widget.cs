// Stand-in for Android.Widget (Mono.Android): text, image and layout views that keep what is set
// on them, and a spinner whose selection a caller (a test) changes with SetSelection.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Text;
using Android.Text.Method;
using Android.Util;
using Android.Views;
using Java.Lang;

namespace Android.Widget
{
	public class TextView : View
	{
		ICharSequence textFormatted = new Java.Lang.String("");

		public TextView(Context context) : base(context)
		{
		}

		public TextView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public TextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
		{
		}

		public TextView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
		{
		}

		protected TextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		public string Text
		{
			get => textFormatted.ToString();
			set => textFormatted = new Java.Lang.String(value);
		}

		/// <summary>
		/// The text with its spans (as Html.FromHtml made it); Text is its plain string.
		/// </summary>
		public ICharSequence TextFormatted
		{
			get => textFormatted;
			set => textFormatted = value ?? new Java.Lang.String("");
		}

		public string Hint { get; set; }

		/// <summary>
		/// Paints the text: its TextSize is the view's text size in pixels.
		/// </summary>
		public Paint Paint { get; } = new Paint { TextSize = 14 * 2.625f };

		/// <summary>
		/// In pixels, as Android reads it; setting it takes scaled pixels (sp).
		/// </summary>
		public float TextSize
		{
			get => Paint.TextSize;
			set => SetTextSize(ComplexUnitType.Sp, value);
		}

		public Typeface Typeface { get; set; }

		public TextUtils.TruncateAt Ellipsize { get; set; }

		public GravityFlags Gravity { get; set; }

		public InputTypes InputType { get; set; }

		public IMovementMethod MovementMethod { get; set; }

		public PaintFlags PaintFlags { get; set; }

		public Color TextColor { get; private set; } = Color.Black;

		public Color HintTextColor { get; private set; } = Color.Gray;

		public int Lines { get; private set; }

		public int MinHeight { get; private set; }

		public void SetTextSize(ComplexUnitType unit, float size)
			=> Paint.TextSize = unit == ComplexUnitType.Px ? size : size * Resources.DisplayMetrics.Density;

		public void SetTextColor(Color color) => TextColor = color;

		public void SetHintTextColor(Color color) => HintTextColor = color;

		public void SetLines(int lines) => Lines = lines;

		public void SetMinHeight(int minPixels) => MinHeight = minPixels;

		/// <summary>
		/// Makes the view exactly that many pixels wide.
		/// </summary>
		public void SetWidth(int pixels) => SetMeasuredDimension(pixels, MeasuredHeight);

		public bool MoveCursorToVisibleOffset() => false;
	}

	public class EditText : TextView
	{
		public EditText(Context context) : base(context)
		{
		}
	}

	public class Button : TextView
	{
		public Button(Context context) : base(context)
		{
		}
	}

	public class Switch : Button
	{
		public Switch(Context context) : base(context)
		{
		}

		public string TextOn { get; set; }

		public string TextOff { get; set; }
	}

	public class ImageView : View
	{
		public ImageView(Context context) : base(context)
		{
		}

		public ImageView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public ImageView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
		{
		}

		public ImageView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
		{
		}

		protected ImageView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		/// <summary>
		/// What the view shows; SetImageBitmap wraps the bitmap in a BitmapDrawable.
		/// </summary>
		public Drawable Drawable { get; private set; }

		public void SetImageBitmap(Bitmap bm) => Drawable = bm == null ? null : new BitmapDrawable(bm);

		public void SetImageDrawable(Drawable drawable) => Drawable = drawable;

		/// <summary>
		/// Nothing is drawn, so the scale type is not kept.
		/// </summary>
		public void SetScaleType(ScaleType scaleType)
		{
		}

		public sealed class ScaleType : Java.Lang.Object
		{
			public static ScaleType CenterCrop { get; } = new ScaleType();
			public static ScaleType FitCenter { get; } = new ScaleType();
		}
	}

	public class ImageButton : ImageView
	{
		public ImageButton(Context context) : base(context)
		{
		}
	}

	public class LinearLayout : ViewGroup
	{
		public LinearLayout(Context context) : base(context)
		{
		}
	}

	public class RelativeLayout : ViewGroup
	{
		public RelativeLayout(Context context) : base(context)
		{
		}
	}

	public interface ISpinnerAdapter
	{
		int Count { get; }
	}

	public abstract class BaseAdapter : Java.Lang.Object, ISpinnerAdapter
	{
		public abstract int Count { get; }

		public abstract View GetView(int position, View convertView, ViewGroup parent);

		public virtual View GetDropDownView(int position, View convertView, ViewGroup parent) => GetView(position, convertView, parent);

		/// <summary>
		/// Nothing is shown, so there is nothing to redraw.
		/// </summary>
		public void NotifyDataSetChanged()
		{
		}
	}

	/// <summary>
	/// Shows a copy of the items, one text view per item.
	/// </summary>
	public class ArrayAdapter<T> : BaseAdapter
	{
		readonly Context context;
		readonly List<T> items;

		public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects)
		{
			this.context = context;
			items = new List<T>(objects);
		}

		public override int Count => items.Count;

		public T GetItem(int position) => items[position];

		public void Add(T @object) => items.Add(@object);

		public void Clear() => items.Clear();

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			var view = convertView as TextView ?? new TextView(context) { LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent) };
			view.Text = items[position]?.ToString();
			return view;
		}
	}

	public enum SpinnerMode
	{
		Dropdown = 1
	}

	public class AdapterView : ViewGroup
	{
		public AdapterView(Context context) : base(context)
		{
		}

		public class ItemSelectedEventArgs : EventArgs
		{
			public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id)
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
	}

	public class Spinner : AdapterView
	{
		public Spinner(Context context, SpinnerMode mode) : base(context)
		{
		}

		public ISpinnerAdapter Adapter { get; set; }

		public int SelectedItemPosition { get; private set; } = -1;

		public event EventHandler<ItemSelectedEventArgs> ItemSelected;

		/// <summary>
		/// Selects the item and, when the selection changes, raises ItemSelected as a user's pick would.
		/// </summary>
		public void SetSelection(int position)
		{
			if (position == SelectedItemPosition)
				return;
			SelectedItemPosition = position;
			ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, null, position, position));
		}
	}
}
