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
    /// Shared across all bar instances because it is static.
    /// </summary>
    private static readonly Dictionary<string, Geometry> GeometryCache = new();
    
    [RelayCommand]
    private async Task Navigate(string route)
    {
        // Guard runs before the flag is set, so an empty route or a second tap while a navigation
        // is in flight returns at once and leaves no highlight change.
        if (string.IsNullOrEmpty(route) || _isNavigating) return;
        _isNavigating = true;

        try
        {
            // --- DYNAMIC UI CHANGE: Update Colors ---
            if (QuickAccessGrid != null)
            {
                foreach (var child in QuickAccessGrid.Children)
                {
                    if (child is Border border)
                    {
                        // A button's route is read back from its tap recognizer's
                        // CommandParameter; a border with no tap recognizer gets a null route and
                        // is therefore always drawn unselected.
                        var tap = border.GestureRecognizers.FirstOrDefault(g => g is TapGestureRecognizer) as TapGestureRecognizer;
                        var btnRoute = tap?.CommandParameter as string;

                        if (border.Content is VerticalStackLayout content)
                        {
                            var label = content.Children.FirstOrDefault(c => c is Label) as Label;

                            // Plain string equality, so the highlight matches only when the
                            // button's parameter is exactly the route passed in, case included.
                            bool isSelected = btnRoute == route;

                            // Colors:
                            // Selected: Active Green BG (#E6F4EC), Border Green (#086338), Text Dark Green (#086338)
                            // Unselected: Light Gray BG (#F8FAFC), Border Gray (#E2E8F0), Text Dark Slate (#1E293B)
                            
                            border.BackgroundColor = isSelected ? Color.FromArgb("#E6F4EC") : Color.FromArgb("#F8FAFC");
                            border.Stroke = isSelected ? Color.FromArgb("#086338") : Color.FromArgb("#E2E8F0");
                            
                            if (label != null)
                            {
                                label.TextColor = isSelected ? Color.FromArgb("#086338") : Color.FromArgb("#1E293B");
                            }
                        }
                    }
                }
            }

            // --- 1. ROBUST NAVIGATION ---
            // Ensure route has precise formatting for Shell
            if (route == "NewItemsView" || route == "CompanyMasterView" || route == "helpdesk") 
            {
                await Shell.Current.GoToAsync(route); // Simple route navigation usually works best for known registered routes
            }
            else 
            {
                // Fallback for complex URLs if needed
                await Shell.Current.GoToAsync($"///{route}"); 
            }
        }
        finally
        {
            // --- 2. DELAY & FREEZE RELEASE ---
            // Keep the lock for a moment so the "Page Appearing" animation 
            // doesn't conflict with our new tap command.
            await Task.Delay(500); 
            // The flag clears even when GoToAsync throws, because it sits in finally after the 500
            // ms delay; without finally one failed navigation would block every later tap.
            _isNavigating = false;
        }
    }
}
