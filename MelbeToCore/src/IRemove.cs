/*
 * Lets an implementer expose a removal action as an ICommand.
 */
using System.Windows.Input;

namespace MelbeTo.Core
{
    public interface IRemove
    {
        ICommand RemoveCommand { get; }
    }
}
