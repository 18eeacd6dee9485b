// Stand-in for Dragablz (not served by any registry): the tab control whose tabs can be dragged
// out in the original; here a plain TabControl, tabs stay in place.
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://dragablz.net/winfx/xaml/dragablz", "Dragablz")]

namespace Dragablz
{
    public class TabablzControl : TabControl
    {
    }
}
