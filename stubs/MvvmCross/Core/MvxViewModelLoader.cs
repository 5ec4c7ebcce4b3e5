// Stand-in for the MVVM framework's view model loader: IoC construction, Init by parameter name
// from the request's values, then Start.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using MvvmCross.Platform;

namespace MvvmCross.Core.ViewModels
{
	public class MvxViewModelLoader
	{
		public IMvxViewModel LoadViewModel (MvxViewModelRequest request)
		{
			var viewModel = (IMvxViewModel)Mvx.IocConstruct (request.ViewModelType);
			viewModel.Init (new MvxBundle (request.ParameterValues));
			CallInitMethods (viewModel, request.ParameterValues);
			viewModel.Start ();
			return viewModel;
		}

		/// <summary>
		/// Calls the public Init methods declared by the most derived class that declares any (an
		/// Init of a subclass replaces its base's, which it calls itself). Each parameter takes the
		/// value of the same name; a missing or empty one takes its default.
		/// </summary>
		static void CallInitMethods (IMvxViewModel viewModel, IDictionary<string, string> values)
		{
			for (var type = viewModel.GetType (); type != typeof (MvxViewModel) && type != null; type = type.BaseType) {
				var inits = type.GetMethods (BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
					.Where (m => m.Name == "Init").ToList ();
				if (inits.Count == 0)
					continue;
				foreach (var init in inits) {
					var arguments = init.GetParameters ().Select (p => ArgumentFor (p, values)).ToArray ();
					try {
						init.Invoke (viewModel, arguments);
					} catch (TargetInvocationException ex) {
						ExceptionDispatchInfo.Capture (ex.InnerException).Throw ();
					}
				}
				return;
			}
		}

		static object ArgumentFor (ParameterInfo parameter, IDictionary<string, string> values)
		{
			var type = Nullable.GetUnderlyingType (parameter.ParameterType) ?? parameter.ParameterType;
			string text;
			if (values == null || !values.TryGetValue (parameter.Name, out text) || text == null || (text.Length == 0 && type != typeof (string))) {
				if (parameter.HasDefaultValue)
					return parameter.DefaultValue;
				return parameter.ParameterType.IsValueType ? Activator.CreateInstance (parameter.ParameterType) : null;
			}
			if (type == typeof (string))
				return text;
			if (type == typeof (Guid))
				return Guid.Parse (text);
			if (type.IsEnum)
				return Enum.Parse (type, text, true);
			return Convert.ChangeType (text, type, CultureInfo.InvariantCulture);
		}
	}
}
