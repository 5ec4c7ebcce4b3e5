// Stand-in for the MVVM framework's commands (ICommand over delegates).
using System;
using System.Windows.Input;

namespace MvvmCross.Core.ViewModels
{
	public class MvxCommand : ICommand
	{
		readonly Action _execute;

		public MvxCommand (Action execute)
		{
			_execute = execute;
		}

		/// <summary>The commands are always executable, so this never fires.</summary>
		public event EventHandler CanExecuteChanged { add { } remove { } }

		public bool CanExecute (object parameter)
		{
			return true;
		}

		public void Execute (object parameter)
		{
			_execute ();
		}
	}

	public class MvxCommand<T> : ICommand
	{
		readonly Action<T> _execute;

		public MvxCommand (Action<T> execute)
		{
			_execute = execute;
		}

		/// <summary>The commands are always executable, so this never fires.</summary>
		public event EventHandler CanExecuteChanged { add { } remove { } }

		public bool CanExecute (object parameter)
		{
			return true;
		}

		public void Execute (object parameter)
		{
			_execute (parameter == null ? default (T) : (T)parameter);
		}
	}
}
