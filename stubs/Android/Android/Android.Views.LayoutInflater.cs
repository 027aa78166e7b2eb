// Stand-in for Android.Views.LayoutInflater (Mono.Android): builds the views of a layout from
// the app's layout files, embedded as "layout/<name>.xml" next to its Resource class.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Widget;

namespace Android.Views
{
	public class LayoutInflater : Java.Lang.Object
	{
		static readonly XNamespace android = "http://schemas.android.com/apk/res/android";
		static readonly ConcurrentDictionary<int, (Assembly Assembly, Type Resource, string Name)> layouts = new ConcurrentDictionary<int, (Assembly, Type, string)>();

		readonly Context context;

		LayoutInflater(Context context)
		{
			this.context = context;
		}

		public static LayoutInflater From(Context context) => new LayoutInflater(context);

		/// <summary>
		/// Builds the layout's views; with attachToRoot the root view is added to root and root returned.
		/// </summary>
		public View Inflate(int resource, ViewGroup root, bool attachToRoot)
		{
			var layout = layouts.GetOrAdd(resource, FindLayout);
			XElement element;
			using (var stream = layout.Assembly.GetManifestResourceStream("layout/" + layout.Name + ".xml"))
				element = XDocument.Load(stream).Root;
			var view = Create(element, layout.Resource);
			if (root != null && attachToRoot)
			{
				root.AddView(view, view.LayoutParameters);
				return root;
			}
			return view;
		}

		/// <summary>
		/// The layout's name: the constant equal to id in the nested Layout class of a loaded
		/// assembly's Resource class, where that assembly embeds layout files.
		/// </summary>
		static (Assembly, Type, string) FindLayout(int id)
		{
			foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic && a.GetManifestResourceNames().Any(n => n.StartsWith("layout/"))))
				foreach (var resource in assembly.GetTypes().Where(t => t.Name == "Resource"))
				{
					var field = resource.GetNestedType("Layout")?.GetFields().FirstOrDefault(f => f.IsLiteral && f.GetRawConstantValue() is int value && value == id);
					if (field != null)
						return (assembly, resource, field.Name);
				}
			throw new ArgumentException($"No layout has the id {id}.");
		}

		View Create(XElement element, Type resource)
		{
			var name = element.Name.LocalName;
			var type = name.Contains('.')
				? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name, false, true)).FirstOrDefault(t => t != null)
				: new[] { "Android.Widget.", "Android.Views.", "Android.Webkit." }.Select(p => typeof(View).Assembly.GetType(p + name)).FirstOrDefault(t => t != null);
			if (type == null)
				throw new InvalidOperationException($"No view class for <{name}>.");
			var view = (View)Activator.CreateInstance(type, context);

			var id = (string)element.Attribute(android + "id");
			if (id != null && (id.StartsWith("@+id/") || id.StartsWith("@id/")))
				view.Id = (int)resource.GetNestedType("Id").GetField(id.Substring(id.IndexOf('/') + 1)).GetRawConstantValue();
			var width = (string)element.Attribute(android + "layout_width");
			var height = (string)element.Attribute(android + "layout_height");
			if (width != null || height != null)
				view.LayoutParameters = new ViewGroup.LayoutParams(Size(width), Size(height));
			var visibility = (string)element.Attribute(android + "visibility");
			if (visibility != null)
				view.Visibility = Enum.Parse<ViewStates>(visibility, true);
			if (view is TextView textView)
			{
				var text = (string)element.Attribute(android + "text");
				if (text != null)
					textView.Text = text;
				var textSize = (string)element.Attribute(android + "textSize");
				if (textSize != null)
					textView.SetTextSize(Util.ComplexUnitType.Px, Pixels(textSize));
			}

			if (view is ViewGroup group)
				foreach (var child in element.Elements())
				{
					var childView = Create(child, resource);
					group.AddView(childView, childView.LayoutParameters);
				}
			return view;
		}

		/// <summary>
		/// match_parent/fill_parent = -1, wrap_content = -2, else Pixels rounded.
		/// </summary>
		static int Size(string value)
		{
			switch (value)
			{
				case null:
				case "wrap_content":
					return ViewGroup.LayoutParams.WrapContent;
				case "match_parent":
				case "fill_parent":
					return ViewGroup.LayoutParams.MatchParent;
				default:
					return (int)(Pixels(value) + 0.5f);
			}
		}

		/// <summary>
		/// "Ndp", "Ndip" and "Nsp" in pixels at the stand-in density; "Npx" as is.
		/// </summary>
		static float Pixels(string value)
		{
			var amount = float.Parse(value.TrimEnd("dipsx".ToCharArray()), System.Globalization.CultureInfo.InvariantCulture);
			return value.EndsWith("px") ? amount : amount * Content.Res.Resources.System.DisplayMetrics.Density;
		}
	}
}
