using System.Windows.Data;
using System.Windows.Markup;
using ValleVia.Services;

namespace ValleVia.Extensions;

[MarkupExtensionReturnType(typeof(string))]
public class GPALocExtension : MarkupExtension
{
    public string? Key { get; set; }

    // Empty constructor mandatory for XAML parser
    public GPALocExtension()
    {
    }

    // Optional convenience constructor
    public GPALocExtension(string key) => Key = key;

    /// <summary>
    /// Returns a OneWay binding to the service indexer, not a fixed string, so the text updates
    /// when the language service raises change notifications. A null Key gives the path "[]".
    /// </summary>
    public override object? ProvideValue(IServiceProvider serviceProvider)
    {
        // Create a Binding dynamically
        Binding binding = new Binding($"[{Key}]") // bind to indexer
        {
            Source = GPALanguageService.Instance,
            Mode = BindingMode.OneWay
        };

        // Return the binding's provided value
        return binding.ProvideValue(serviceProvider);
    }
}
