namespace BribeRen.UI
{
    /// <summary>
    /// The three web views of the main window.
    /// </summary>
    public enum WebView
    {
        Normal,
        Expert,
        Order
    }

    /// <summary>
    /// The web view a navigation was asked for from.
    /// </summary>
    public enum NavigationSource
    {
        Normal,
        Expert,
        Order
    }
}
