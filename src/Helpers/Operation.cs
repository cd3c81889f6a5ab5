/*
 * Builds one operation from two or three, whose value the selector makes from all their results,
 * by nesting SelectMany calls that end in a Return.
 */
using System;
using GitHub.ViewModels.ComparisonGraph;

namespace GitHub.Helpers
{
    /// <summary>
    /// Joins operations: each runs after the one before it, on the same connection.
    /// </summary>
    public static class Operation
    {
        public static IOperation<TRet> Zip<T1, T2, TRet>(IOperation<T1> first, IOperation<T2> second, Func<T1, T2, TRet> selector)
        {
            // The cast gives the lambda the IOperation<TRet> return type that SelectMany's
            // transform needs.
            return first.SelectMany(a => second.SelectMany(b => (IOperation<TRet>)new Return<TRet>(selector(a, b))));
        }

        public static IOperation<TRet> Zip<T1, T2, T3, TRet>(IOperation<T1> first, IOperation<T2> second, IOperation<T3> third, Func<T1, T2, T3, TRet> selector)
        {
            return first.SelectMany(a => second.SelectMany(b => third.SelectMany(c => (IOperation<TRet>)new Return<TRet>(selector(a, b, c)))));
        }
    }
}
