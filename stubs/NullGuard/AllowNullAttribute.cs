// Stand-in for NullGuard (a build-time weaver that is not served here): only the attribute that the
// program's code puts on members. Without the weaver it marks intent and does nothing.
using System;

namespace NullGuard
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.ReturnValue | AttributeTargets.Field)]
    public sealed class AllowNullAttribute : Attribute
    {
    }
}
