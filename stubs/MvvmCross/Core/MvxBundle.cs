// Stand-in for the MVVM framework's navigation data: bundles of string values, navigation
// requests and presentation hints.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace MvvmCross.Core.ViewModels
{
	public interface IMvxBundle
	{
		IDictionary<string, string> Data { get; }
	}

	public class MvxBundle : IMvxBundle
	{
		public MvxBundle () : this (null)
		{
		}

		public MvxBundle (IDictionary<string, string> data)
		{
			Data = data ?? new Dictionary<string, string> ();
		}

		public IDictionary<string, string> Data { get; private set; }

		/// <summary>
		/// The public properties of an object (e.g. an anonymous one) as invariant strings;
		/// null values are left out.
		/// </summary>
		public static MvxBundle FromObject (object values)
		{
			var bundle = new MvxBundle ();
			if (values == null)
				return bundle;
			foreach (var property in values.GetType ().GetProperties ()) {
				var value = property.GetValue (values);
				if (value != null)
					bundle.Data [property.Name] = Convert.ToString (value, CultureInfo.InvariantCulture);
			}
			return bundle;
		}
	}

	public class MvxViewModelRequest
	{
		public MvxViewModelRequest (Type viewModelType, IMvxBundle parameterBundle, IMvxBundle presentationBundle, object requestedBy)
		{
			ViewModelType = viewModelType;
			ParameterValues = parameterBundle?.Data ?? new Dictionary<string, string> ();
			RequestedBy = requestedBy;
		}

		public Type ViewModelType { get; private set; }

		/// <summary>Handed to the view model's Init parameters by name.</summary>
		public IDictionary<string, string> ParameterValues { get; private set; }

		public object RequestedBy { get; private set; }
	}

	/// <summary>Base of the hints a presenter interprets (ChangePresentation).</summary>
	public abstract class MvxPresentationHint
	{
	}
}
