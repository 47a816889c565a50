using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BribeRen.UI
{
    public interface IMainPanel
    {
        UserControl UserControl { get; }
        BaseBoxWithPlaceholder SearchBox { get; }
    }

    /// <summary>
    /// The panel above the web views: the search box with its button, and the settings button.
    /// </summary>
    public class MainPanel : UserControl, IMainPanel
    {
        private readonly TextBoxWithPlaceholder searchBox = new TextBoxWithPlaceholder();

        public UserControl UserControl { get { return this; } }

        public BaseBoxWithPlaceholder SearchBox { get { return searchBox; } }

        public MainPanel()
        {
            Height = 50;
            Background = Shared.Colors.mainWindowColorBackground.ToSolidColorBrush();

            searchBox.Placeholder = "SearchPlaceholder".Localized();
            searchBox.PlaceholderColor = Shared.Colors.lightColor;
            searchBox.TextColor = Shared.Colors.textColorSecondary;
            searchBox.FontSize = Shared.Dimensions.GeneralTextFontSize;
            searchBox.Width = 250;
            searchBox.VerticalAlignment = VerticalAlignment.Center;
            searchBox.KeyDown += (sender, args) =>
            {
                if (args.Key == Key.Enter)
                {
                    MainWindow.Instance.HandleSearchButton();
                }
            };

            var searchButton = new Label { Content = "SearchButtonTitle", Cursor = Cursors.Hand, Margin = new Thickness(10, 0, 0, 0) };
            searchButton.SetupAsTextButton();
            searchButton.MouseDown += (sender, args) => MainWindow.Instance.HandleSearchButton();

            var settingsButton = new Label { Content = "SettingsTitle", Cursor = Cursors.Hand, Margin = new Thickness(0, 0, 10, 0) };
            settingsButton.SetupAsTextButton();
            settingsButton.MouseDown += (sender, args) => MainWindow.Instance.HandleSettingsButton();

            var panel = new DockPanel { LastChildFill = false, Margin = new Thickness(10, 5, 10, 5) };
            DockPanel.SetDock(settingsButton, Dock.Right);
            panel.Children.Add(settingsButton);
            panel.Children.Add(searchBox);
            panel.Children.Add(searchButton);
            Content = panel;
        }
    }
}
