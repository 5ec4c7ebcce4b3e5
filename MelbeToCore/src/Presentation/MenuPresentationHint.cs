/*
 * Carries no data. Presenters can only tell it apart by its type.
 */
using MvvmCross.Core.ViewModels;

namespace MelbeTo.Core.Presentation
{
	public class MenuPresentationHint : MvxPresentationHint
	{
		public MenuPresentationHint()
		{	
		}
	}
}
