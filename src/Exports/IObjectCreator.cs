using System;

namespace GitHub.Exports
{
    /// <summary>
    /// A service provider that also tells whether it builds a type through the container.
    /// </summary>
    public interface IObjectCreator : IServiceProvider
    {
        bool CanCreate(Type type);
    }
}
