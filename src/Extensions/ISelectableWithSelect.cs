/*
 * Declares a contract for objects that expose a parameterless Select action.
 */
namespace GitHub.Extensions
{
    public interface ISelectable
    {
        void Select();
    }
}
