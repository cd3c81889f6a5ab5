// Stand-in for Nustache.Core's Render (not served here): renders a Mustache template with the served Stubble.Core.
using Stubble.Core;
using Stubble.Core.Builders;

namespace Nustache.Core
{
    public static class Render
    {
        static readonly StubbleVisitorRenderer renderer = new StubbleBuilder().Build();

        public static string StringToString(string template, object data)
        {
            return renderer.Render(template, data);
        }
    }
}
