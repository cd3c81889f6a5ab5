using System;
using System.Reactive.Linq;
using GitHub.ViewModels.ComparisonGraph;

namespace GitHub.Helpers
{
    /// <summary>
    /// An operation that needs nothing from the repository: it yields its value.
    /// </summary>
    public class Return<TRet> : IOperation<TRet>
    {
        readonly TRet value;

        public Return(TRet value)
        {
            this.value = value;
        }

        public IOperation<TRet2> SelectMany<TRet2>(Func<TRet, IOperation<TRet2>> transform)
        {
            return transform(value);
        }

        public IObservable<TRet> Run(IConcurrentRepositoryConnection connection)
        {
            return Observable.Return(value);
        }
    }
}
