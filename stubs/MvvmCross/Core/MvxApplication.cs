// Stand-in for the MVVM framework's application object and app start.
using System;
using System.Collections.Generic;
using System.Linq;
using MvvmCross.Platform;

namespace MvvmCross.Core.ViewModels
{
	public interface IMvxAppStart
	{
		void Start (object hint = null);
	}

	public abstract class MvxApplication
	{
		/// <summary>Registers the app's services; the platform calls it once at start.</summary>
		public virtual void Initialize ()
		{
		}

		/// <summary>The platform's launcher resolves IMvxAppStart and calls Start.</summary>
		protected void RegisterAppStart (IMvxAppStart appStart)
		{
			Mvx.RegisterSingleton<IMvxAppStart> (appStart);
		}

		/// <summary>The concrete classes with a public constructor in the application's assembly.</summary>
		protected IEnumerable<Type> CreatableTypes ()
		{
			return GetType ().Assembly.GetTypes ()
				.Where (t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters && t.GetConstructors ().Length > 0);
		}
	}
}
