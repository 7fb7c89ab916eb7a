using System.ComponentModel.Design;
using Avalonia.Controls;
using Lorsania.Client.ViewModels;

namespace Lorsania.Client.Views;

public partial class MainWindow : Window
{
    public MainWindow()
    {
        // The localized bindings need a service provider, though none of its services.
        Build(new ServiceContainer(), this);
    }

    /// <summary>
    /// Hands the window's storage provider to the view model for its file and folder pickers.
    /// </summary>
    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        if (DataContext is MainWindowViewModel vm)
        {
            vm.SetStorageProvider(StorageProvider);
        }
    }
}
