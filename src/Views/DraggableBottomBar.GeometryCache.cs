/*
 * Holds a string-keyed Geometry cache shared by every DraggableBottomBar instance, as one part of
 * the partial class.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Controls.PlatformConfiguration.AndroidSpecific;
using System.Linq;

namespace valtevik.Views;

public partial class DraggableBottomBar : ContentView
{
    /// <summary>
    /// Being static, one dictionary serves all bars; readonly stops reassigning the field, but
    /// entries can still be added or replaced.
    /// </summary>
    private static readonly Dictionary<string, Geometry> GeometryCache = new();

}
