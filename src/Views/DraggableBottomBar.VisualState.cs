/*
 * Derives the bottom bar's look from the current Shell route, lets the user drag the sheet between
 * a collapsed and an expanded height, and raises property-change notifications for its bindings.
 * UpdateVisualState first calls ResetIcons, then marks at most one tab active, then restyles the
 * quick-access cards whose tap parameter appears in the route. Icon geometry goes through a shared
 * GeometryCache keyed by path string, while the arrow icons are parsed fresh each time. Pan
 * gestures change SheetBorder.HeightRequest and, on release, snap through Expand or Collapse, each
 * of which aborts the other's named animation first.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Microsoft.Maui.Controls.Shapes;
using valtevik.Services;
namespace valtevik.Views;

public partial class DraggableBottomBar : ContentView, INotifyPropertyChanged
{
    /// <summary>
    /// Each call starts from reset icons and inactive colors and flags, so the result does not
    /// depend on what an earlier call set.
    /// </summary>
    void UpdateVisualState()
    {
        // Always reset icons to Filled (Inactive) state initially
        ResetIcons();

        // 1. Track the currently active Shell route tab
        if (Shell.Current?.CurrentState == null) return;

        // Lowercasing makes the keyword checks below case-insensitive; for example
        // "//Inventory/Details" becomes "//inventory/details" and hits the inventory branch.
        var currentRoute = Shell.Current.CurrentState.Location.ToString().ToLower();

        // 2. Set default boolean targets and text colors
        InventoryColor = _inactiveColor;
        CartColor = _inactiveColor;
        OrdersColor = _inactiveColor;
        ReportsColor = _inactiveColor;
        OutstandingColor = _inactiveColor;
        HelpdeskColor = _inactiveColor;
        ProfileColor = _inactiveColor;

        IsInventoryActive = false;
        IsCartActive = false;
        IsOrdersActive = false;
        IsReportsActive = false;
        IsOutstandingActive = false;
        IsHelpdeskActive = false;
        IsProfileActive = false;

        // 3. Swap to Outlined Icons and active text color if route matches
        if (currentRoute.Contains("inventory"))
        {
            CatalogueIcon = GetCachedGeometry(PathCatalogueFilled);
            InventoryColor = _activeColor;
            IsInventoryActive = true;
        }
        else if (currentRoute.Contains("cart"))
        {
            CartIcon = GetCachedGeometry(PathCart);
            CartColor = _activeColor;
            IsCartActive = true;
        }
        else if (currentRoute.Contains("orders"))
        {
            OrdersIcon = GetCachedGeometry(PathOrders);
            OrdersColor = _activeColor;
            IsOrdersActive = true;
        }
        else if (currentRoute.Contains("reports"))
        {
            ReportsIcon = GetCachedGeometry(PathReports);
            ReportsColor = _activeColor;
            IsReportsActive = true;
        }
        else if (currentRoute.Contains("outstanding"))
        {
            OutstandingIcon = GetCachedGeometry(PathOutstanding);
            OutstandingColor = _activeColor;
            IsOutstandingActive = true;
        }
        else if (currentRoute.Contains("helpdesk"))
        {
            HelpdeskIcon = GetCachedGeometry(PathHelpdesk);
            HelpdeskColor = _activeColor;
            IsHelpdeskActive = true;
        }
        else if (currentRoute.Contains("profile"))
        {
            ProfileIcon = GetCachedGeometry(PathProfile);
            ProfileColor = _activeColor;
            IsProfileActive = true;
        }

        // 4. Iterate through top square cards and update dynamic Border background, stroke, and title text colors
        if (QuickAccessGrid != null)
        {
            // Cards are matched by the string CommandParameter on their tap recognizer; children
            // that are not Border or have no such parameter keep their current styling. Unlike the
            // tabs, several cards can be active at once if all their keys occur in the route.
            foreach (var child in QuickAccessGrid.Children)
            {
                if (child is Border card)
                {
                    var tapRecognizer = card.GestureRecognizers.FirstOrDefault(g => g is TapGestureRecognizer) as TapGestureRecognizer;
                    if (tapRecognizer?.CommandParameter is string routeKey && !string.IsNullOrEmpty(routeKey))
                    {
                        bool isCardActive = currentRoute.Contains(routeKey.ToLower());

                        // Card Background & Border: Pale sage light green (#E6F4EC)
                        card.BackgroundColor = isCardActive ? Color.FromArgb("#E6F4EC") : BarTileColor;
                        card.Stroke = isCardActive ? BarAccentColor : BarStrokeColor;

                        if (card.Content is VerticalStackLayout layout)
                        {
                            // Only the first Label in the card's stack is recolored.
                            if (layout.Children.FirstOrDefault(c => c is Label) is Label titleLabel)
                            {
                                titleLabel.TextColor = isCardActive ? BarAccentColor : BarTileTextColor;
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Gives every tab its filled geometry; New Items and Company Master have no active variant in
    /// UpdateVisualState, so they are always set here.
    /// </summary>
    void ResetIcons()
    {
        // Fetch cached Geometry lines instead of building them inline
        CatalogueIcon = GetCachedGeometry(PathCatalogueFilled);
        CartIcon = GetCachedGeometry(PathCartFilled);
        OrdersIcon = GetCachedGeometry(PathOrdersFilled);
        ReportsIcon = GetCachedGeometry(PathReportsFilled);
        OutstandingIcon = GetCachedGeometry(PathOutstandingFilled);
        HelpdeskIcon = GetCachedGeometry(PathHelpdeskFilled);
        ProfileIcon = GetCachedGeometry(PathProfileFilled);
        
        // Reset path variables for New Items and Company Master to Sharp look
        NewItemsIcon = GetCachedGeometry(PathNewItems);
        CompanyMasterIcon = GetCachedGeometry(PathCompanyMaster);
    }

    /// <summary>
    /// Title follows the item count: 3 items gives "Cart (3)", zero gives plain "Cart".
    /// </summary>
    void UpdateCartBadge(CartStateService service)
    {
        var count = service.Items.Count;
        CartItemCount = count;
        CartTabTitle = count > 0 ? $"Cart ({count})" : "Cart";
    }

    // Caches path-to-geometry conversions for optimal scroll thread performance!
    Geometry GetCachedGeometry(string pathData)
    {
        // Keyed by the exact path string, so each distinct string is parsed once and later calls
        // return the same Geometry instance.
        if (GeometryCache.TryGetValue(pathData, out var cached))
        {
            return cached;
        }

        var geom = PathToGeometry(pathData);
        GeometryCache[pathData] = geom;
        return geom;
    }

    Geometry PathToGeometry(string pathData)
    {
        var converter = new Microsoft.Maui.Controls.Shapes.PathGeometryConverter();
        // Parses path markup using the invariant culture, and the result is cast to Geometry.
        return (Geometry)converter.ConvertFromInvariantString(pathData);
    }

    void OnPanUpdated(object sender, PanUpdatedEventArgs e)
    {
        switch (e.StatusType)
        {
            case GestureStatus.Started:
                // TotalY is measured from the start of the gesture, so the height at that moment
                // is kept as the base for every Running update.
                _startHeight = SheetBorder.HeightRequest;
                ExpandedContent.IsVisible = true;
                break;

            case GestureStatus.Running:
                // Dragging upward gives a negative TotalY and a taller sheet: start 100, TotalY
                // -50 gives 150. Values outside the range are ignored rather than clamped, so the
                // height stays at the last in-range value.
                double newHeight = _startHeight - e.TotalY;
                if (newHeight >= CollapsedHeight && newHeight <= ExpandedHeight)
                {
                    SheetBorder.HeightRequest = newHeight;
                }
                break;

            case GestureStatus.Completed:
            case GestureStatus.Canceled:
                // Snaps at the midpoint; with heights of 80 and 400, anything above 240 expands
                // and anything else collapses.
                if (SheetBorder.HeightRequest > (CollapsedHeight + (ExpandedHeight - CollapsedHeight) / 2))
                {
                    Expand();
                }
                else
                {
                    Collapse();
                }
                break;
        }
    }

    void Expand()
    {
        // A collapse still running would otherwise fight over the height and, when it ends,
        // clear IsExpanded and hide the content of the expanded sheet.
        this.AbortAnimation("Collapse");
        // This is set after the abort because the aborted collapse's finish callback clears it;
        // setting it first would be undone.
        IsExpanded = true;
        ArrowIcon = PathToGeometry(PathArrowDown);
        ExpandedContent.IsVisible = true;

        // Animates from the current height, so a snap after a drag continues from where the finger
        // stopped; it runs at a 16 ms frame interval for 250 ms.
        new Animation(v => SheetBorder.HeightRequest = v, SheetBorder.HeightRequest, ExpandedHeight)
            .Commit(this, "Expand", 16, 250, Easing.SpringOut);
    }

    void Collapse()
    {
        // IsExpanded and the content visibility change only in the finish callback, so the
        // expanded content stays visible while the sheet shrinks.
        this.AbortAnimation("Expand");
        ArrowIcon = PathToGeometry(PathArrowUp);

        new Animation(v => SheetBorder.HeightRequest = v, SheetBorder.HeightRequest, CollapsedHeight)
            .Commit(this, "Collapse", 16, 250, Easing.SpringIn, (v, c) =>
            {
                IsExpanded = false;
                ExpandedContent.IsVisible = false;
            });
    }

    #region INotifyPropertyChanged
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// CallerMemberName fills in the calling property's name when none is passed.
    /// </summary>
    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Returns false and raises nothing when the default comparer finds the values equal, so
    /// callers can skip dependent work.
    /// </summary>
    protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(storage, value))
            return false;

        storage = value;
        OnPropertyChanged(propertyName);
        return true;
    }
    #endregion
}
