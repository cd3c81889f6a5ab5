/*
 * Declares a member-less class, so instances carry no data beyond their type.
 */
namespace GitHub.Models
{
    public class PersistReposMessage
    {

    }
}
