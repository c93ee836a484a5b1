// Stand-in for the root namespace of MvvmBase (not served), which callers import but use nothing from.
namespace MvvmBase
{
    static class NamespaceMarker
    {
    }
}
