/*
 * Avalonia window whose code only builds its layout from the paired markup.
 */
using Avalonia.Controls;

namespace Lorsania.Client.Views;

public partial class LoginWindow : Window
{
    public LoginWindow()
    {
        // Creates the markup's controls; named controls are unusable before this call.
        InitializeComponent();
    }
}
