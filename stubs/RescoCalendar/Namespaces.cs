// Stand-in for the Resco namespaces that callers import but use nothing from (not served).
namespace Resco
{
    static class NamespaceMarker
    {
    }
}

namespace Resco.Controls
{
    static class NamespaceMarker
    {
    }
}

namespace Resco.Controls.AdvancedList
{
    static class NamespaceMarker
    {
    }
}

namespace Resco.Controls.CommonControls
{
    static class NamespaceMarker
    {
    }
}
