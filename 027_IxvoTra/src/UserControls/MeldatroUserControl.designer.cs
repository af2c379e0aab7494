#pragma warning disable 1591

namespace IxvoTra.UserControls
{
    partial class MeldatroUserControl
    {
    }
}
#pragma warning restore 1591
