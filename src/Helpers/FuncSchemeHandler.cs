/*
 * Adapts a delegate into a CefSharp scheme handler factory. Each call to Create returns a new
 * InnerFuncSchemeHandler that shares the same delegate, and that handler passes every request to
 * the delegate and copies the delegate's tuple (mime type first, stream second) into the ref
 * parameters.
 */
using CefSharp;
using System;
using System.IO;

namespace GitHub.Helpers
{
    public class FuncSchemeHandler : ISchemeHandlerFactory
    {
        class InnerFuncSchemeHandler : ISchemeHandler
        {
            readonly Func<IRequest, Tuple<string, Stream>> inner;

            public InnerFuncSchemeHandler(Func<IRequest, Tuple<string, Stream>> processRequest)
            {
                inner = processRequest;
            }

            public bool ProcessRequest(IRequest request, ref string mimeType, ref Stream stream)
            {
                var result = inner(request);
                // A null tuple from the delegate makes ProcessRequest return false and leaves
                // mimeType and stream unchanged.
                if (result == null)
                {
                    return false;
                }

                mimeType = result.Item1;
                stream = result.Item2;
                return true;
            }
        }

        readonly Func<ISchemeHandler> inner;

        public FuncSchemeHandler(Func<IRequest, Tuple<string, Stream>> processRequest)
        {
            // Each Create call builds a fresh handler, but they all capture the one processRequest
            // delegate.
            inner = () => new InnerFuncSchemeHandler(processRequest);
        }

        public ISchemeHandler Create()
        {
            return inner();
        }
    }
}
