/*
 * Empty MvvmCross presentation hint; its type alone is the signal to presenters.
 */
using MvvmCross.Core.ViewModels;

namespace MelbeTo.Core
{
    public class ClearBackStackHint : MvxPresentationHint
    {
        public ClearBackStackHint() : base( )
        {
            
        }
    }

}
