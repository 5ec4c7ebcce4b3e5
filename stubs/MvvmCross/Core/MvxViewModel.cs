// Stand-in for the MVVM framework's view model base: property change notification (raised on
// the main thread), navigation, and the Init/Start lifecycle driven by MvxViewModelLoader.
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using MvvmCross.Platform.Core;

namespace MvvmCross.Core.ViewModels
{
	public interface IMvxViewModel
	{
		void Init (IMvxBundle parameters);
		void Start ();
	}

	public abstract class MvxViewModel : MvxNavigatingObject, IMvxViewModel, INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>Hands the navigation values to InitFromBundle.</summary>
		public void Init (IMvxBundle parameters)
		{
			InitFromBundle (parameters);
		}

		protected virtual void InitFromBundle (IMvxBundle parameters)
		{
		}

		public virtual void Start ()
		{
		}

		protected void RaisePropertyChanged<T> (Expression<Func<T>> property)
		{
			var body = property.Body as UnaryExpression;
			var member = (MemberExpression)(body != null ? body.Operand : property.Body);
			RaisePropertyChanged (member.Member.Name);
		}

		protected void RaisePropertyChanged (string propertyName)
		{
			var args = new PropertyChangedEventArgs (propertyName);
			InvokeOnMainThread (() => PropertyChanged?.Invoke (this, args));
		}

		/// <summary>Tells bindings that every property may have changed.</summary>
		public void RaiseAllPropertiesChanged ()
		{
			RaisePropertyChanged (string.Empty);
		}

		protected void InvokeOnMainThread (Action action)
		{
			MvxMainThread.Run (action);
		}
	}
}
