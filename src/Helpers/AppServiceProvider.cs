using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reflection;
using Caliburn.Micro;
using GitHub.Exports;
using ReactiveUI;

namespace GitHub.Helpers
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IServiceProvider))]
    public class AppServiceProvider : IObjectCreator, System.IServiceProvider
    {
        /// <summary>
        /// Remembers, for up to 50 types, whether a type comes from the container. That is true for
        /// interfaces and for classes with a constructor marked ImportingConstructor.
        /// </summary>
        static readonly MemoizingMRUCache<Type, bool> isInjectableCache = 
            new MemoizingMRUCache<Type, bool>((t, _) =>
            {
                return t.IsInterface || t.GetConstructors().SelectMany(c => c.GetCustomAttributes(typeof(ImportingConstructorAttribute), false)).Any();
            }, 50);

        /// <summary>
        /// Gets the service object of the specified type.
        /// </summary>
        /// <returns>
        /// A service object of type <paramref name="serviceType"/>.
        /// -or-
        /// null if there is no service object of type <paramref name="serviceType"/>.
        /// </returns>
        /// <param name="serviceType">An object that specifies the type of service object to get. 
        ///             </param><filterpriority>2</filterpriority>
        public object GetService(Type serviceType)
        {
            bool isInjectable;
            // ReactiveUI's memoizing cache does not lock on its own, so every lookup takes this
            // lock.
            lock (isInjectableCache)
            {
                isInjectable = isInjectableCache.Get(serviceType);
            }
            // Any other type is built with its public parameterless constructor, which throws if
            // the type has none.
            return isInjectable ? IoC.GetInstance(serviceType, null) : Activator.CreateInstance(serviceType);
        }

        /// <summary>
        /// Determines whether this instance can create the object requested.
        /// </summary>
        /// <param name="type"/>
        public bool CanCreate(Type type)
        {
            lock (isInjectableCache)
            {
                return isInjectableCache.Get(type);
            }
        }
    }
}
