/*
 * Lets a host show and relocalize a bottom-panel user control.
 */
using System.Windows;
using System.Windows.Controls;

namespace BribeRen.UI
{
    public interface IBottomPanel
    {
        UserControl UserControl { get; }
        void Localize();
    }
}
