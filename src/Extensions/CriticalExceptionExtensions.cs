using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Primitives;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;

namespace GitHub.Extensions
{
    public static class CriticalExceptionExtensions
    {
        /// <summary>
        /// Exceptions after which the process is not in a state to carry on.
        /// </summary>
        public static bool IsFatalException(this Exception exception)
        {
            return exception is OutOfMemoryException
                || exception is StackOverflowException
                || exception is AccessViolationException
                || exception is AppDomainUnloadedException
                || exception is ThreadAbortException;
        }

        /// <summary>
        /// Fatal exceptions, and those that show the runtime or its security broke rather than the
        /// operation; code that catches everything lets these through.
        /// </summary>
        public static bool IsCriticalException(this Exception exception)
        {
            return exception.IsFatalException()
                || exception is SEHException
                || exception is SecurityException
                || exception is BadImageFormatException
                || exception is InvalidProgramException;
        }

        /// <summary>
        /// MEF wraps an exception thrown while composing a part; this gives the first exception
        /// underneath, or the exception itself when it is no composition failure.
        /// </summary>
        public static Exception UnwrapCompositionException(this Exception exception)
        {
            var current = exception;
            while (true)
            {
                var composition = current as CompositionException;
                if (composition != null)
                {
                    var error = composition.Errors.FirstOrDefault(e => e.Exception != null);
                    if (error == null) return current;
                    current = error.Exception;
                    continue;
                }

                var part = current as ComposablePartException;
                if (part != null && part.InnerException != null)
                {
                    current = part.InnerException;
                    continue;
                }

                return current;
            }
        }
    }
}
