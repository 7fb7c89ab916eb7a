using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;

namespace Lorsania.Client.Localization;

/// <summary>
/// Extensión de marcado para los textos fijos: <c>{loc:T Key=Main_Title}</c> — atajo
/// compacto (enlaza con <see cref="Loc.Instance"/>).
/// </summary>
public class TExtension : MarkupExtension
{
    /// <summary>
    /// Used as the binding path "[Key]", so it must match a key in the Strings dictionaries
    /// exactly, case included.
    /// </summary>
    public string Key { get; set; } = "";

    /// <summary>
    /// Serves the named form {loc:T Key=Main_Title}, which needs a parameterless constructor.
    /// </summary>
    public TExtension() { }
    /// <summary>
    /// Serves the positional form {loc:T Main_Title}.
    /// </summary>
    public TExtension(string key) => Key = key;

    /// <summary>
    /// Binds through the string indexer of Loc.Instance. OneWay lets the control follow updates the
    /// source raises without writing back to it.
    /// </summary>
    public override object ProvideValue(System.IServiceProvider serviceProvider) =>
        new ReflectionBindingExtension("[" + Key + "]")
        {
            Mode = Avalonia.Data.BindingMode.OneWay,
            Source = Loc.Instance,
        }.ProvideValue(serviceProvider);
}
