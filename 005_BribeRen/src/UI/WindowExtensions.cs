/*
 * Window extensions. One uses user32 calls to strip title-bar buttons from a WPF window: it clears
 * style bits in the window's style word, and for the close button it removes the last system-menu
 * entry. The others show a modal dialog after setting its Owner, either for an existing window or
 * for a new instance of a window type. HideTitleButtons needs the native handle, so callers invoke
 * it from SourceInitialized.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Controls;

namespace BribeRen.UI
{
    public static class WindowExtensions
    {
        /// <summary>
        /// Win32 values: GWL_STYLE selects the window style word; the WS_* bits control the
        /// maximize box, the minimize box and the system menu; MF_BYPOSITION makes RemoveMenu treat
        /// its argument as an item index.
        /// </summary>
        private const int GwlStyle = -16,
                          WsMaximizeBox = 0x10000,
                          WsMinimizeBox = 0x20000,
                          WsSysMenu = 0x80000,
                          MfByposition = 0x400;

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hwnd, int index);

        [DllImport("user32.dll")]        
        private static extern int SetWindowLong(IntPtr hwnd, int index, int value);

        [DllImport("User32")]
        private static extern int RemoveMenu(IntPtr hMenu, int nPosition, int wFlags);

        [DllImport("User32")]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        [DllImport("User32")]
        private static extern int GetMenuItemCount(IntPtr hMenu);

        /// <summary>
        /// Each flag that is true removes that button; false leaves the current style as it is. A
        /// null window does nothing.
        /// </summary>
        public static void HideTitleButtons(this Window window, bool iconButton = true, bool minimizeButton = true, bool maximizeButton = true, bool closeButton = true)
        {
            if (window != null)
            {
                // The handle is zero before the window's source exists, which is why callers run
                // this in SourceInitialized.
                IntPtr hwnd = new WindowInteropHelper(window).Handle;
                int value = GetWindowLong(hwnd, GwlStyle);
                
                if(minimizeButton)
                    value = value & ~WsMinimizeBox;

                if(maximizeButton)
                    value = value & ~WsMaximizeBox;

                // Clearing WS_SYSMENU removes the caption icon and its system menu, and with them
                // all caption buttons, including close.
                if(iconButton)
                    value = value & ~WsSysMenu;

                SetWindowLong(hwnd, GwlStyle, value);

                if (closeButton)
                {
                    IntPtr hmenu = GetSystemMenu(hwnd, false);
                    int menuItemCount = GetMenuItemCount(hmenu);
                    // Removes the last system-menu entry, which in the standard menu is Close;
                    // without that entry the title-bar close button is disabled.
                    RemoveMenu(hmenu, menuItemCount - 1, MfByposition);

                }
            }
        }

        /// <summary>
        /// A null dialog returns null without showing anything; otherwise the owner is attached
        /// before the blocking ShowDialog call.
        /// </summary>
        public static bool? ShowDialog(this Window dialog, Window owner)
        {
            if (dialog != null)
            {
                dialog.Owner = owner;
                return dialog.ShowDialog();
            }
            return null;
        }

        public static bool? OpenDialog<T>(this Window owner) where T : Window, new()
        {
            // A fresh instance of T is built with its Owner already set, then shown modally; its
            // dialog result is returned.
            T dialog = new T { Owner = owner };
            return dialog.ShowDialog();
        }
    }
}
