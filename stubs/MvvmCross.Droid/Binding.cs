// Stand-in for the MVVM framework's data binding on Android: binding contexts, the
// "local:MvxBind" language ("Target Source.Path, Converter=Name, ConverterParameter=x,
// Mode=TwoWay; ..."), fluent binding sets (CreateBindingSet/Bind/For/To/WithConversion/Apply),
// bound layout inflation (BindingInflate) and value converters found by name.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Windows.Input;
using Android.Content;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platform.Converters;
using MvvmCross.Platform.Core;
using MvvmCross.Platform.Platform;

namespace MvvmCross.Binding
{
	/// <summary>
	/// The stub has only these four modes. The MvvmCross enum also has OneWayToSource, so a
	/// local:MvxBind of Mode=OneWayToSource makes Enum.Parse in Parse throw here.
	/// </summary>
	public enum MvxBindingMode
	{
		Default,
		OneWay,
		TwoWay,
		OneTime
	}

	public class MvxBindingDescription
	{
		public string TargetName { get; set; }
		public string SourcePath { get; set; }
		public string ConverterName { get; set; }
		public object ConverterParameter { get; set; }
		public MvxBindingMode Mode { get; set; }

		/// <summary>Reads a local:MvxBind value: bindings separated by ';'.</summary>
		public static IEnumerable<MvxBindingDescription> Parse(string text)
		{
			foreach (var part in text.Split(';').Select(p => p.Trim()).Where(p => p.Length > 0))
			{
				var space = part.IndexOfAny(new[] { ' ', '\t', '\n', '\r' });
				var description = new MvxBindingDescription { TargetName = space < 0 ? part : part.Substring(0, space) };
				var clauses = (space < 0 ? "" : part.Substring(space + 1)).Split(',').Select(c => c.Trim()).ToList();
				description.SourcePath = clauses[0].Contains("=") ? "" : clauses[0];
				// Only Converter, ConverterParameter, Mode and Path are read. Any other key is
				// dropped without a message, FallbackValue among them, which the MvvmCross Swiss
				// syntax uses. The stub has no Tibet expressions or nested converter calls either,
				// so "Converter(Path)" becomes a plain source path.
				foreach (var clause in clauses.Where(c => c.Contains("=")))
				{
					var key = clause.Substring(0, clause.IndexOf('=')).Trim();
					var value = clause.Substring(clause.IndexOf('=') + 1).Trim().Trim('\'', '"');
					if (key == "Converter")
						description.ConverterName = value;
					else if (key == "ConverterParameter")
						description.ConverterParameter = value;
					else if (key == "Mode")
						description.Mode = (MvxBindingMode)Enum.Parse(typeof(MvxBindingMode), value);
					else if (key == "Path")
						description.SourcePath = value;
				}
				yield return description;
			}
		}
	}

	/// <summary>Value converters by name: "X" is the XValueConverter class (or XConverter).</summary>
	public static class MvxValueConverterRegistry
	{
		static readonly Dictionary<string, IMvxValueConverter> _converters = new Dictionary<string, IMvxValueConverter>();

		public static void Register(string name, IMvxValueConverter converter)
		{
			lock (_converters)
				_converters[name] = converter;
		}

		/// <summary>Registers every concrete converter class of the assemblies by its name less the suffix.</summary>
		public static void Fill(IEnumerable<Assembly> assemblies)
		{
			var types = assemblies.Distinct().SelectMany(a => a.GetTypes())
				.Where(t => typeof(IMvxValueConverter).IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters && t.GetConstructor(Type.EmptyTypes) != null);
			foreach (var type in types)
			{
				var name = type.Name;
				foreach (var suffix in new[] { "ValueConverter", "Converter" })
					if (name.EndsWith(suffix, StringComparison.Ordinal) && name.Length > suffix.Length)
					{
						Register(name.Substring(0, name.Length - suffix.Length), (IMvxValueConverter)Activator.CreateInstance(type));
						break;
					}
			}
		}

		public static IMvxValueConverter Find(string name)
		{
			IMvxValueConverter converter;
			lock (_converters)
				if (_converters.TryGetValue(name, out converter))
					return converter;
			MvxTrace.Trace("MvxBind: no value converter is called " + name);
			return null;
		}
	}

	/// <summary>Visible for true (and for a non-null, non-empty, non-zero value), Gone otherwise.</summary>
	public class MvxVisibilityValueConverter : IMvxValueConverter
	{
		public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return MvxBinding.IsTrue(value) ? ViewStates.Visible : ViewStates.Gone;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}

	public class MvxInvertedVisibilityValueConverter : MvxVisibilityValueConverter
	{
		public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return MvxBinding.IsTrue(value) ? ViewStates.Gone : ViewStates.Visible;
		}
	}

	/// <summary>
	/// One binding of a target (a view or any object) to a property path of the data context. The
	/// target follows every PropertyChanged along the path, on the UI thread. The target is the
	/// settable property of that name, else for a view: "Click" (a command run on tap),
	/// "Visible"/"Hidden" (a flag for its visibility) or "DrawableName" (an image view's drawable
	/// by resource name, with or without "res:"). EditText.Text and CompoundButton.Checked are
	/// two-way by default.
	/// </summary>
	public class MvxBinding : IDisposable
	{
		readonly object _target;
		readonly MvxBindingDescription _description;
		readonly IMvxValueConverter _converter;
		readonly string[] _path;
		readonly List<KeyValuePair<INotifyPropertyChanged, PropertyChangedEventHandler>> _watched = new List<KeyValuePair<INotifyPropertyChanged, PropertyChangedEventHandler>>();
		object _source;
		ICommand _command;
		bool _updatingTarget;
		bool _disposed;

		public MvxBinding(object target, MvxBindingDescription description)
		{
			_target = target;
			_description = description;
			// The stub splits the path on dots and nothing else. MvvmCross also reads indexed
			// paths such as Items[0]. Here "Items[0]" is looked up as a property of that literal
			// name, so GetValue traces that it is missing and yields null.
			_path = string.IsNullOrEmpty(description.SourcePath) || description.SourcePath == "." ? new string[0] : description.SourcePath.Split('.');
			if (description.ConverterName != null)
				_converter = MvxValueConverterRegistry.Find(description.ConverterName);

			var view = target as View;
			if (description.TargetName == "Click" && view != null && TargetProperty == null)
				view.Click += OnClick;
			var twoWay = description.Mode == MvxBindingMode.TwoWay || (description.Mode == MvxBindingMode.Default
				&& ((description.TargetName == "Text" && target is EditText) || (description.TargetName == "Checked" && target is CompoundButton)));
			if (twoWay && description.TargetName == "Text" && target is TextView)
				((TextView)target).TextChanged += OnTargetChanged;
			if (twoWay && description.TargetName == "Checked" && target is CompoundButton)
				((CompoundButton)target).CheckedChange += OnTargetChanged;
		}

		/// <summary>The default target of a fluent binding without For: Click for a button, Text for a text view.</summary>
		public static string DefaultTargetName(object target)
		{
			if (target is CompoundButton)
				return "Checked";
			if (target is Button)
				return "Click";
			if (target is TextView)
				return "Text";
			throw new InvalidOperationException("No default binding target for " + target.GetType().Name + ": name it with For");
		}

		public static bool IsTrue(object value)
		{
			if (value == null)
				return false;
			if (value is bool)
				return (bool)value;
			if (value is string)
				return ((string)value).Length > 0;
			if (value is int || value is long || value is double || value is float)
				return System.Convert.ToDouble(value) != 0;
			return true;
		}

		public void SetSource(object source)
		{
			Unwatch();
			_source = source;
			if (_disposed)
				return;
			Watch();
			UpdateTarget();
		}

		public void Dispose()
		{
			_disposed = true;
			Unwatch();
			var view = _target as View;
			if (view != null)
				view.Click -= OnClick;
			if (_target is TextView)
				((TextView)_target).TextChanged -= OnTargetChanged;
			if (_target is CompoundButton)
				((CompoundButton)_target).CheckedChange -= OnTargetChanged;
		}

		void Watch()
		{
			if (_description.Mode == MvxBindingMode.OneTime)
				return;
			var current = _source;
			foreach (var name in _path)
			{
				if (current == null)
					return;
				var notifying = current as INotifyPropertyChanged;
				if (notifying != null)
				{
					PropertyChangedEventHandler handler = (sender, e) => {
						if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == name)
							MvxMainThread.Run(Refresh);
					};
					notifying.PropertyChanged += handler;
					_watched.Add(new KeyValuePair<INotifyPropertyChanged, PropertyChangedEventHandler>(notifying, handler));
				}
				// The last value is read by UpdateTarget, which reports a failing getter.
				if (!ReferenceEquals(name, _path[_path.Length - 1]))
					current = GetValue(current, name);
			}
		}

		void Unwatch()
		{
			foreach (var pair in _watched)
				pair.Key.PropertyChanged -= pair.Value;
			_watched.Clear();
		}

		void Refresh()
		{
			if (_disposed)
				return;
			Unwatch();
			Watch();
			UpdateTarget();
		}

		object SourceValue()
		{
			var current = _source;
			foreach (var name in _path)
			{
				if (current == null)
					return null;
				current = GetValue(current, name);
			}
			return current;
		}

		/// <summary>A failing getter, converter or setter is reported, as the framework does, not thrown.</summary>
		void UpdateTarget()
		{
			try
			{
				_updatingTarget = true;
				var value = SourceValue();
				if (_converter != null)
					value = _converter.Convert(value, TargetType(), _description.ConverterParameter, CultureInfo.CurrentUICulture);
				SetTarget(value);
			}
			catch (Exception e)
			{
				Report(e);
			}
			finally
			{
				_updatingTarget = false;
			}
		}

		void Report(Exception e)
		{
			var inner = e is TargetInvocationException ? e.InnerException : e;
			var message = "MvxBind: " + _description.TargetName + " " + _description.SourcePath + " on " + _target.GetType().Name + " failed: " + inner.GetType().Name + ": " + inner.Message;
			MvxTrace.Trace(message);
			Console.Error.WriteLine(message);
		}

		/// <summary>A property of the target by the binding's name, which comes before the special targets.</summary>
		PropertyInfo TargetProperty
		{
			get { return FindProperty(_target.GetType(), _description.TargetName); }
		}

		Type TargetType()
		{
			if (TargetProperty != null)
				return TargetProperty.PropertyType;
			return _description.TargetName == "Click" ? typeof(ICommand) : _description.TargetName == "DrawableName" ? typeof(string) : typeof(bool);
		}

		void SetTarget(object value)
		{
			var property = TargetProperty;
			if (property != null && property.CanWrite)
			{
				property.SetValue(_target, Coerce(value, property.PropertyType));
				return;
			}
			var view = _target as View;
			if (view == null || property != null)
				throw new InvalidOperationException("no settable property " + _description.TargetName);
			switch (_description.TargetName)
			{
				case "Click":
					// The stub only stores the command, and OnClick checks CanExecute at the
					// moment of the tap. The MvvmCross click binding also listens to
					// CanExecuteChanged and sets the view's Enabled from CanExecute, which the
					// stub never does.
					_command = value as ICommand;
					break;
				case "Visible":
					view.Visibility = IsTrue(value) ? ViewStates.Visible : ViewStates.Gone;
					break;
				case "Hidden":
					view.Visibility = IsTrue(value) ? ViewStates.Gone : ViewStates.Visible;
					break;
				case "DrawableName":
					var name = value as string;
					if (name != null && name.StartsWith("res:"))
						name = name.Substring(4);
					((ImageView)view).SetImageResource(string.IsNullOrEmpty(name) ? 0 : view.Context.Resources.GetIdentifier(name, "drawable", null));
					break;
				default:
					throw new InvalidOperationException("no settable property " + _description.TargetName);
			}
		}

		void OnClick(object sender, EventArgs e)
		{
			if (_command != null && _command.CanExecute(null))
				_command.Execute(null);
		}

		/// <summary>The person changed the view: the value goes back to the source property.</summary>
		void OnTargetChanged(object sender, EventArgs e)
		{
			if (_updatingTarget || _disposed || _path.Length == 0)
				return;
			try
			{
				var value = FindProperty(_target.GetType(), _description.TargetName).GetValue(_target);
				var owner = _source;
				for (var i = 0; i < _path.Length - 1 && owner != null; i++)
					owner = GetValue(owner, _path[i]);
				var property = owner == null ? null : FindProperty(owner.GetType(), _path[_path.Length - 1]);
				if (property == null || !property.CanWrite)
					return;
				if (_converter != null)
					value = _converter.ConvertBack(value, property.PropertyType, _description.ConverterParameter, CultureInfo.CurrentUICulture);
				property.SetValue(owner, Coerce(value, property.PropertyType));
			}
			catch (Exception ex)
			{
				Report(ex);
			}
		}

		static object GetValue(object owner, string name)
		{
			var property = FindProperty(owner.GetType(), name);
			if (property == null)
			{
				MvxTrace.Trace("MvxBind: " + owner.GetType().Name + " has no property " + name);
				return null;
			}
			return property.GetValue(owner);
		}

		/// <summary>The public instance property of this name declared nearest to the type (a "new" one hides its base's).</summary>
		static PropertyInfo FindProperty(Type type, string name)
		{
			for (var t = type; t != null; t = t.BaseType)
			{
				var property = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
				if (property != null && property.GetIndexParameters().Length == 0)
					return property;
			}
			return null;
		}

		static object Coerce(object value, Type type)
		{
			var plain = Nullable.GetUnderlyingType(type) ?? type;
			if (value == null)
				return type.IsValueType && plain == type ? Activator.CreateInstance(type) : null;
			if (type.IsInstanceOfType(value))
				return value;
			if (type == typeof(string))
				return System.Convert.ToString(value, CultureInfo.CurrentCulture);
			if (plain.IsEnum)
				return value is string ? Enum.Parse(plain, (string)value) : Enum.ToObject(plain, value);
			if (value is string && ((string)value).Length == 0 && plain.IsValueType)
				return Activator.CreateInstance(type);
			return System.Convert.ChangeType(value, plain, CultureInfo.CurrentCulture);
		}
	}

	/// <summary>Inflates layouts and binds each view's local:MvxBind to a binding context.</summary>
	public static class MvxBindingInflater
	{
		public static View Inflate(Context context, int layoutId, IMvxBindingContext bindingContext)
		{
			var view = LayoutInflater.From(context).Inflate(layoutId, null, false);
			var views = new List<View>();
			Collect(view, views);
			foreach (var bound in views)
			{
				string text;
				if (bound.Attributes.TryGetValue("MvxBind", out text))
					foreach (var description in MvxBindingDescription.Parse(text))
						bindingContext.Add(new MvxBinding(bound, description));
			}
			return view;
		}

		static void Collect(View view, List<View> views)
		{
			views.Add(view);
			var group = view as ViewGroup;
			if (group != null)
				for (var i = 0; i < group.ChildCount; i++)
					Collect(group.GetChildAt(i), views);
		}
	}
}

namespace MvvmCross.Binding.BindingContext
{
	public interface IMvxBindingContext
	{
		/// <summary>Setting it rebinds every binding of the context to the new object.</summary>
		object DataContext { get; set; }

		void Add(MvxBinding binding);

		void ClearAllBindings();
	}

	public interface IMvxBindingContextOwner
	{
		IMvxBindingContext BindingContext { get; }
	}

	public class MvxBindingContext : IMvxBindingContext
	{
		readonly List<MvxBinding> _bindings = new List<MvxBinding>();
		object _dataContext;

		public object DataContext
		{
			get { return _dataContext; }
			set
			{
				_dataContext = value;
				foreach (var binding in _bindings.ToList())
					binding.SetSource(value);
			}
		}

		public void Add(MvxBinding binding)
		{
			_bindings.Add(binding);
			binding.SetSource(_dataContext);
		}

		public void ClearAllBindings()
		{
			foreach (var binding in _bindings)
				binding.Dispose();
			_bindings.Clear();
		}
	}

	public static class MvxBindingContextOwnerExtensions
	{
		public static MvxFluentBindingDescriptionSet<TOwner, TSource> CreateBindingSet<TOwner, TSource>(this TOwner owner) where TOwner : class, IMvxBindingContextOwner
		{
			return new MvxFluentBindingDescriptionSet<TOwner, TSource>(owner);
		}
	}

	public class MvxFluentBindingDescriptionSet<TOwner, TSource> where TOwner : class, IMvxBindingContextOwner
	{
		readonly TOwner _owner;
		readonly List<KeyValuePair<object, MvxBindingDescription>> _descriptions = new List<KeyValuePair<object, MvxBindingDescription>>();

		public MvxFluentBindingDescriptionSet(TOwner owner)
		{
			_owner = owner;
		}

		public MvxFluentBindingDescription<TTarget, TSource> Bind<TTarget>(TTarget target) where TTarget : class
		{
			var description = new MvxBindingDescription();
			_descriptions.Add(new KeyValuePair<object, MvxBindingDescription>(target, description));
			return new MvxFluentBindingDescription<TTarget, TSource>(description);
		}

		/// <summary>Adds the bindings to the owner's context, in the order they were described.</summary>
		public void Apply()
		{
			foreach (var pair in _descriptions)
			{
				if (pair.Value.TargetName == null)
					pair.Value.TargetName = MvxBinding.DefaultTargetName(pair.Key);
				_owner.BindingContext.Add(new MvxBinding(pair.Key, pair.Value));
			}
		}
	}

	/// <summary>
	/// This fluent description is smaller than the MvvmCross one. It has no OneWay, TwoWay, OneTime
	/// or Mode calls, no WithFallback, and no string overloads of For and To. A fluent binding
	/// therefore always keeps Default mode, and only Text on an EditText or Checked on a
	/// CompoundButton turns two-way.
	/// </summary>
	public class MvxFluentBindingDescription<TTarget, TSource>
	{
		readonly MvxBindingDescription _description;

		public MvxFluentBindingDescription(MvxBindingDescription description)
		{
			_description = description;
		}

		public MvxFluentBindingDescription<TTarget, TSource> For(Expression<Func<TTarget, object>> targetProperty)
		{
			_description.TargetName = PathOf(targetProperty.Body);
			return this;
		}

		public MvxFluentBindingDescription<TTarget, TSource> To(Expression<Func<TSource, object>> sourceProperty)
		{
			_description.SourcePath = PathOf(sourceProperty.Body);
			return this;
		}

		public MvxFluentBindingDescription<TTarget, TSource> WithConversion(string converterName, object converterParameter = null)
		{
			_description.ConverterName = converterName;
			_description.ConverterParameter = converterParameter;
			return this;
		}

		static string PathOf(Expression body)
		{
			var names = new List<string>();
			var unary = body as UnaryExpression;
			for (var member = (MemberExpression)(unary != null ? unary.Operand : body); member != null; member = member.Expression as MemberExpression)
				names.Insert(0, member.Member.Name);
			return string.Join(".", names);
		}
	}
}

namespace MvvmCross.Binding.Droid.BindingContext
{
	using MvvmCross.Binding.BindingContext;

	public static class MvxAndroidBindingContextHelpers
	{
		/// <summary>Inflates the layout with its bindings to the owner's view model.</summary>
		public static View BindingInflate(this IMvxBindingContextOwner owner, int resourceId, ViewGroup viewGroup)
		{
			var context = owner as Context ?? ((Android.Support.V4.App.Fragment)owner).Activity;
			var view = MvxBindingInflater.Inflate(context, resourceId, owner.BindingContext);
			if (viewGroup == null)
				return view;
			viewGroup.AddView(view);
			return viewGroup;
		}
	}
}
