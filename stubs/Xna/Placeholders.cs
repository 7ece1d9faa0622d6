// Stand-in for XNA 3.1's GamerServices and Net namespaces, which the game only imports: one empty type each.
namespace Microsoft.Xna.Framework.GamerServices
{
    public static class Guide { }
}

namespace Microsoft.Xna.Framework.Net
{
    public class NetworkSession { }
}
