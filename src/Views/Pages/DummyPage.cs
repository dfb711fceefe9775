/*
 * A Page with no content and no behavior of its own.
 */
using System.Windows.Controls;

namespace ValleVia.Views.Pages;

public class DummyPage : Page
{
    public DummyPage()
    {
    }
}
