/*
 * Pairs a window with an action that can be assigned to it.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace BribeRen.UI
{
    public interface IActionWindow
    {
        Action Action { get; set; }
        Window Window { get; }
    }
}
