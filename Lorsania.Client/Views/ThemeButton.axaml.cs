/*
 * Code-behind for a control that only loads its layout from markup.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Lorsania.Client.Services;

namespace Lorsania.Client.Views;

public partial class ThemeButton : UserControl
{
    public ThemeButton()
    {
        InitializeComponent();
    }
}
