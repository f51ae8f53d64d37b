// Stand-in for CefSharp (not served by any registry here): FlexiDesktop only imports the namespace CefSharp,
// which needs one type to exist.
namespace CefSharp
{
    /// <summary>Holder of the browser engine's global state; FlexiDesktop calls none of it.</summary>
    public static class Cef
    {
    }
}
