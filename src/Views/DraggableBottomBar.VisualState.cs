using System.ComponentModel;
using System.Runtime.CompilerServices;
using Microsoft.Maui.Controls.Shapes;
using valtevik.Services;
namespace valtevik.Views;

public partial class DraggableBottomBar : ContentView, INotifyPropertyChanged
{
    /// <summary>
    /// Recomputes every tab and card highlight from the current Shell route. All icons are reset
    /// first, so only the matched tab shows its active state.
    /// </summary>
    void UpdateVisualState()
    {
        // Always reset icons to Filled (Inactive) state initially
        ResetIcons();

        // 1. Track the currently active Shell route tab
        if (Shell.Current?.CurrentState == null) return;

        // The route is lowercased so the lowercase keys below match regardless of casing.
        var currentRoute = Shell.Current.CurrentState.Location.ToString().ToLower();

        // 2. Set default boolean targets and text colors
        InventoryColor = _inactiveColor;
        // Every tab is set inactive before matching, so at most one tab ends up active.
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
            CatalogueIcon = GetCachedGeometry("M345.15-173.5q-72.15 0-121.9-49.77T173.5-345q0-34.5 13.25-66.5t37.25-56L493-736q23.5-24 55.38-37.5 31.88-13.5 66.47-13.5Q687-787 737-736.98T787-615q0 34.5-13.5 66.5T736-493L467.5-224q-24 24-55.88 37.25-31.88 13.25-66.47 13.25ZM593-386.5l126.19-125.1q19.81-19.9 31.06-47.23Q761.5-586.15 761.5-615q0-61-42.75-103.75t-103.6-42.75q-29.15 0-56.51 11.26-27.37 11.26-47.14 31.24l-125 126L593-386.5ZM344.85-199q29.15 0 56.51-11.01 27.37-11.01 47.64-31.49L574-367 367-574 241.31-448.9Q221-428.5 210-401.17q-11 27.32-11 56.17 0 60.5 42.75 103.25T344.85-199Z");
            InventoryColor = _activeColor;
            IsInventoryActive = true;
        }
        else if (currentRoute.Contains("cart"))
        {
            CartIcon = GetCachedGeometry("M260.5-145.92q-15-14.91-15-37.5 0-22.58 14.92-37.58 14.91-15 37.5-15 22.58 0 37.58 14.92 15 14.91 15 37.5 0 22.58-14.92 37.58-14.91 15-37.5 15-22.58 0-37.58-14.92Zm363.5 0q-15-14.91-15-37.5Q609-206 623.92-221q14.91-15 37.5-15Q684-236 699-221.08q15 14.91 15 37.5Q714-161 699.08-146q-14.91 15-37.5 15Q639-131 624-145.92ZM233-745.5l110 232h258.5q9 0 16-4.5t12-12.5l103-187q6-11 1-19.5t-17-8.5H233ZM220.08-771H713.5q26.5 0 39.75 21.34T755-706L651-515.5q-7.5 12.5-20.06 20Q618.37-488 604-488H325l-50.5 93q-8 12-.5 26t22.5 14H714v25.5H298.08q-31.43 0-46.5-25.59Q236.5-380.67 251-407l62-109.39L166.06-824.5H97V-850h85.5l37.58 79ZM343-513.5h277.5H343Z");
            CartColor = _activeColor;
            IsCartActive = true;
        }
        else if (currentRoute.Contains("orders"))
        {
            OrdersIcon = GetCachedGeometry("M467.5-170v-302.5L202-626v284.5q0 8 4 15t12 12L467.5-170Zm25.5 0 249-144.5q8-5 12-12t4-15V-626L493-472.5V-170Zm-41.5 20.5-246-142q-14-8-21.5-21.47-7.5-13.46-7.5-28.53V-619q0-14.88 7.5-28.44T205.5-669l246-141.5q13.47-8 28.48-8 15.02 0 29.02 8L755-669q13.5 8 21 21.56 7.5 13.56 7.5 28.44v277.5q0 15.5-7.5 29t-21 21l-246 142q-14 8-29.02 8-15.01 0-28.48-8ZM623-577l119.5-69L496-788.5q-8-5-16-5t-16 5L362-730l261 153Zm-143 83 118-69-262-151.5L218-646l262 152Z");
            OrdersColor = _activeColor;
            IsOrdersActive = true;
        }
        else if (currentRoute.Contains("reports"))
        {
            ReportsIcon = GetCachedGeometry("M347.5-507.5V-533H613v25.5H347.5Zm0-160V-693H613v25.5H347.5ZM242-373h298q22.55 0 41.53 10 18.97 10 32.47 27.5L718-201v-564.5q0-14-9-23t-23-9H274q-14 0-23 9t-9 23V-373Zm32 210.5h441L594-320q-9.86-12.97-23.88-20.24-14.01-7.26-30.12-7.26H242v153q0 14 9 23t23 9ZM686.2-137H273.8q-24.24 0-40.77-16.53-16.53-16.53-16.53-40.75v-571.44q0-24.22 16.53-40.75T273.8-823h412.4q24.24 0 40.77 16.53 16.53 16.53 16.53 40.75v571.44q0 24.22-16.53 40.75T686.2-137ZM242-162.5v-635 635Zm0-185V-373v25.5Z");
            ReportsColor = _activeColor;
            IsReportsActive = true;
        }
        else if (currentRoute.Contains("outstanding"))
        {
            OutstandingIcon = GetCachedGeometry("m537.5-176.5-230-240V-459H420q64 0 117-38.5T589.5-614h-322v-25.5h322q-10.5-52-57.75-85.25T420-758H267.5v-25.5H693v25.5H527q33.5 17.5 57.75 49.75t29.75 68.75H693v25.5h-78q1.5 85-58 132.75T420-433.5h-93l246 257h-35.5Z");
            OutstandingColor = _activeColor;
            IsOutstandingActive = true;
        }
        else if (currentRoute.Contains("helpdesk"))
        {
            HelpdeskIcon = GetCachedGeometry("M480-130.5V-156h246q14 0 23-9t9-23v-28.5H649v-218h109v-85q0-115.17-81.48-196.59-81.48-81.41-196.75-81.41t-196.52 81.41Q202-634.67 202-519.5v85h109v218h-76.9q-24.54 0-41.07-16.53T176.5-273.8v-245.39q0-63.31 23.8-118.59t65.11-96.5q41.3-41.21 96.4-64.97Q416.91-823 479.84-823t118.28 23.76q55.35 23.77 96.61 65Q736-693 759.75-637.75q23.75 55.25 23.75 118.11v331.76q0 24.32-16.53 40.85t-40.73 16.53H480ZM234-242h51.5v-167H202v135q0 14 9 23t23 9Zm440.5 0H758v-167h-83.5v167ZM234-409h-32 83.5H234Zm440.5 0H758h-83.5Z");
            HelpdeskColor = _activeColor;
            IsHelpdeskActive = true;
        }
        else if (currentRoute.Contains("profile"))
        {
            ProfileIcon = GetCachedGeometry("M255-256.5q51.5-35.5 105.5-56T480-333q65.5 0 119.5 20.5t106 56q41.5-41.5 66.75-98.14 25.25-56.63 25.25-125.43 0-131.93-92.75-224.68T480-797.5q-132 0-224.75 92.75T162.5-480.07q0 68.8 25.25 125.43Q213-298 255-256.5Zm144.5-242.89q-32.5-32.39-32.5-80.5t32.39-80.61q32.39-32.5 80.5-32.5t80.61 32.39q32.5 32.39 32.5 80.5t-32.39 80.61q-32.39 32.5-80.5 32.5t-80.61-32.39ZM480-137q-71.41 0-134.32-26.76-62.9-26.77-109.04-73Q190.5-283 163.75-345.84 137-408.67 137-480q0-71.91 26.76-134.57 26.77-62.65 73-108.79Q283-769.5 345.84-796.25 408.67-823 480-823q71.91 0 134.57 26.76 62.65 26.77 108.79 73Q769.5-677 796.25-614.41 823-551.83 823-480q0 71.41-26.76 134.32-26.77 62.9-73 109.04Q677-190.5 614.41-163.75 551.83-137 480-137Zm110.25-45.75Q645-203 685-238q-40-31.5-91.75-50.5t-113.19-19q-61.44 0-114.25 18T275-238q40 35 94.75 55.25T480-162.5q55.5 0 110.25-20.25ZM542-518q25.5-25.5 25.5-62T542-642q-25.5-25.5-62-25.5T418-642q-25.5 25.5-25.5 62t25.5 62q25.5 25.5 62 25.5t62-25.5Zm-62-62Zm0 345Z");
            ProfileColor = _activeColor;
            IsProfileActive = true;
        }

        // 4. Iterate through top square cards and update dynamic Border background, stroke, and title text colors
        if (QuickAccessGrid != null)
        {
            // Cards are matched independently of the tabs above, so several cards can be active if
            // their keys all appear in the route.
            foreach (var child in QuickAccessGrid.Children)
            {
                if (child is Border card)
                {
                    // Only the first TapGestureRecognizer is read. A card without one, or whose
                    // CommandParameter is not a non-empty string, keeps its current colours.
                    var tapRecognizer = card.GestureRecognizers.FirstOrDefault(g => g is TapGestureRecognizer) as TapGestureRecognizer;
                    if (tapRecognizer?.CommandParameter is string routeKey && !string.IsNullOrEmpty(routeKey))
                    {
                        // The key is lowercased to match the lowercased route, for example
                        // "Orders" matches "//orders/detail".
                        bool isCardActive = currentRoute.Contains(routeKey.ToLower());

                        // Card Background & Border: Pale sage light green (#E6F4EC)
                        card.BackgroundColor = isCardActive ? Color.FromArgb("#E6F4EC") : Color.FromArgb("#F8FAFC");
                        card.Stroke = isCardActive ? Color.FromArgb("#086338") : Color.FromArgb("#E2E8F0");

                        if (card.Content is VerticalStackLayout layout)
                        {
                            // Only the first Label in the card's stack is recoloured as the title.
                            if (layout.Children.FirstOrDefault(c => c is Label) is Label titleLabel)
                            {
                                titleLabel.TextColor = isCardActive ? Color.FromArgb("#086338") : Color.FromArgb("#1E293B");
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Restores every icon to its default geometry before UpdateVisualState picks the active one.
    /// </summary>
    void ResetIcons()
    {
        // Fetch cached Geometry lines instead of building them inline
        CatalogueIcon = GetCachedGeometry("M345.15-173.5q-72.15 0-121.9-49.77T173.5-345q0-34.5 13.25-66.5t37.25-56L493-736q23.5-24 55.38-37.5 31.88-13.5 66.47-13.5Q687-787 737-736.98T787-615q0 34.5-13.5 66.5T736-493L467.5-224q-24 24-55.88 37.25-31.88 13.25-66.47 13.25ZM593-386.5l126.19-125.1q19.81-19.9 31.06-47.23Q761.5-586.15 761.5-615q0-61-42.75-103.75t-103.6-42.75q-29.15 0-56.51 11.26-27.37 11.26-47.14 31.24l-125 126L593-386.5ZM344.85-199q29.15 0 56.51-11.01 27.37-11.01 47.64-31.49L574-367 367-574 241.31-448.9Q221-428.5 210-401.17q-11 27.32-11 56.17 0 60.5 42.75 103.25T344.85-199Z");
        CartIcon = GetCachedGeometry("M260.5-145.92q-15-14.91-15-37.5 0-22.58 14.92-37.58 14.91-15 37.5-15 22.58 0 37.58 14.92 15 14.91 15 37.5 0 22.58-14.92 37.58-14.91 15-37.5 15-22.58 0-37.58-14.92Zm363.5 0q-15-14.91-15-37.5Q609-206 623.92-221q14.91-15 37.5-15Q684-236 699-221.08q15 14.91 15 37.5Q714-161 699.08-146q-14.91 15-37.5 15Q639-131 624-145.92ZM233-745.5l110 232h258.5q9 0 16-4.5t12-12.5l103-187q6-11 1-19.5t-17-8.5H233ZM220.08-771H713.5q26.5 0 39.75 21.34T755-706L651-515.5q-7.5 12.5-20.06 20Q618.37-488 604-488H325l-50.5 93q-8 12-.5 26t22.5 14H714v25.5H298.08q-31.43 0-46.5-25.59Q236.5-380.67 251-407l62-109.39L166.06-824.5H97V-850h85.5l37.58 79ZM343-513.5h277.5H343Z");
        OrdersIcon = GetCachedGeometry("M467.5-170v-302.5L202-626v284.5q0 8 4 15t12 12L467.5-170Zm25.5 0 249-144.5q8-5 12-12t4-15V-626L493-472.5V-170Zm-41.5 20.5-246-142q-14-8-21.5-21.47-7.5-13.46-7.5-28.53V-619q0-14.88 7.5-28.44T205.5-669l246-141.5q13.47-8 28.48-8 15.02 0 29.02 8L755-669q13.5 8 21 21.56 7.5 13.56 7.5 28.44v277.5q0 15.5-7.5 29t-21 21l-246 142q-14 8-29.02 8-15.01 0-28.48-8ZM623-577l119.5-69L496-788.5q-8-5-16-5t-16 5L362-730l261 153Zm-143 83 118-69-262-151.5L218-646l262 152Z");
        ReportsIcon = GetCachedGeometry("M347.5-507.5V-533H613v25.5H347.5Zm0-160V-693H613v25.5H347.5ZM242-373h298q22.55 0 41.53 10 18.97 10 32.47 27.5L718-201v-564.5q0-14-9-23t-23-9H274q-14 0-23 9t-9 23V-373Zm32 210.5h441L594-320q-9.86-12.97-23.88-20.24-14.01-7.26-30.12-7.26H242v153q0 14 9 23t23 9ZM686.2-137H273.8q-24.24 0-40.77-16.53-16.53-16.53-16.53-40.75v-571.44q0-24.22 16.53-40.75T273.8-823h412.4q24.24 0 40.77 16.53 16.53 16.53 16.53 40.75v571.44q0 24.22-16.53 40.75T686.2-137ZM242-162.5v-635 635Zm0-185V-373v25.5Z");
        OutstandingIcon = GetCachedGeometry("m537.5-176.5-230-240V-459H420q64 0 117-38.5T589.5-614h-322v-25.5h322q-10.5-52-57.75-85.25T420-758H267.5v-25.5H693v25.5H527q33.5 17.5 57.75 49.75t29.75 68.75H693v25.5h-78q1.5 85-58 132.75T420-433.5h-93l246 257h-35.5Z");
        HelpdeskIcon = GetCachedGeometry("M480-130.5V-156h246q14 0 23-9t9-23v-28.5H649v-218h109v-85q0-115.17-81.48-196.59-81.48-81.41-196.75-81.41t-196.52 81.41Q202-634.67 202-519.5v85h109v218h-76.9q-24.54 0-41.07-16.53T176.5-273.8v-245.39q0-63.31 23.8-118.59t65.11-96.5q41.3-41.21 96.4-64.97Q416.91-823 479.84-823t118.28 23.76q55.35 23.77 96.61 65Q736-693 759.75-637.75q23.75 55.25 23.75 118.11v331.76q0 24.32-16.53 40.85t-40.73 16.53H480ZM234-242h51.5v-167H202v135q0 14 9 23t23 9Zm440.5 0H758v-167h-83.5v167ZM234-409h-32 83.5H234Zm440.5 0H758h-83.5Z");
        ProfileIcon = GetCachedGeometry("M255-256.5q51.5-35.5 105.5-56T480-333q65.5 0 119.5 20.5t106 56q41.5-41.5 66.75-98.14 25.25-56.63 25.25-125.43 0-131.93-92.75-224.68T480-797.5q-132 0-224.75 92.75T162.5-480.07q0 68.8 25.25 125.43Q213-298 255-256.5Zm144.5-242.89q-32.5-32.39-32.5-80.5t32.39-80.61q32.39-32.5 80.5-32.5t80.61 32.39q32.5 32.39 32.5 80.5t-32.39 80.61q-32.39 32.5-80.5 32.5t-80.61-32.39ZM480-137q-71.41 0-134.32-26.76-62.9-26.77-109.04-73Q190.5-283 163.75-345.84 137-408.67 137-480q0-71.91 26.76-134.57 26.77-62.65 73-108.79Q283-769.5 345.84-796.25 408.67-823 480-823q71.91 0 134.57 26.76 62.65 26.77 108.79 73Q769.5-677 796.25-614.41 823-551.83 823-480q0 71.41-26.76 134.32-26.77 62.9-73 109.04Q677-190.5 614.41-163.75 551.83-137 480-137Zm110.25-45.75Q645-203 685-238q-40-31.5-91.75-50.5t-113.19-19q-61.44 0-114.25 18T275-238q40 35 94.75 55.25T480-162.5q55.5 0 110.25-20.25ZM542-518q25.5-25.5 25.5-62T542-642q-25.5-25.5-62-25.5T418-642q-25.5 25.5-25.5 62t25.5 62q25.5 25.5 62 25.5t62-25.5Zm-62-62Zm0 345Z");
        
        // Reset path variables for New Items and Company Master to Sharp look
        NewItemsIcon = GetCachedGeometry(PathNewItems);
        CompanyMasterIcon = GetCachedGeometry(PathCompanyMaster);
    }

    /// <summary>
    /// Pushes the cart count to the badge. An empty cart shows "Cart" and 3 items show "Cart (3)".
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
        // The cache is keyed by the full path string, so identical strings share one Geometry
        // instance instead of being parsed again.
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
        // Parsing with the invariant culture keeps the decimal points in path data valid on
        // devices whose locale uses a comma.
        return (Geometry)converter.ConvertFromInvariantString(pathData);
    }

    /// <summary>
    /// Drag handler: tracks the finger while running, then snaps to the nearer of the two heights
    /// when released.
    /// </summary>
    void OnPanUpdated(object sender, PanUpdatedEventArgs e)
    {
        switch (e.StatusType)
        {
            case GestureStatus.Started:
                // The height at touch-down is the base that all later TotalY offsets are applied
                // to.
                _startHeight = SheetBorder.HeightRequest;
                // Content is shown as soon as a drag starts, so it is visible while the sheet
                // grows from collapsed.
                ExpandedContent.IsVisible = true;
                break;

            case GestureStatus.Running:
                // TotalY is negative when dragging up, so subtracting it grows the sheet. Start
                // 100 and TotalY -50 give 150.
                double newHeight = _startHeight - e.TotalY;
                // Out-of-range heights are skipped, not clamped, so a fast drag can leave the
                // sheet short of a limit until the release snap corrects it.
                if (newHeight >= CollapsedHeight && newHeight <= ExpandedHeight)
                {
                    SheetBorder.HeightRequest = newHeight;
                }
                break;

            case GestureStatus.Completed:
            // A cancelled gesture snaps like a finished one, so the sheet never rests at an
            // in-between height.
            case GestureStatus.Canceled:
                // The threshold is the midpoint. With heights 80 and 400 it is 240, and a release
                // exactly at 240 collapses because the test is strict.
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

    /// <summary>
    /// IsExpanded and the content switch on immediately, so the content is visible for the whole
    /// expand animation.
    /// </summary>
    void Expand()
    {
        // A collapse still running would otherwise fight over the height and, when it ends,
        // clear IsExpanded and hide the content of the expanded sheet.
        this.AbortAnimation("Collapse");
        IsExpanded = true;
        ArrowIcon = PathToGeometry(PathArrowDown);
        ExpandedContent.IsVisible = true;

        // The animation starts from the current height, so a released drag continues from where
        // the finger left it. It ticks every 16 ms for 250 ms.
        new Animation(v => SheetBorder.HeightRequest = v, SheetBorder.HeightRequest, ExpandedHeight)
            .Commit(this, "Expand", 16, 250, Easing.SpringOut);
    }

    void Collapse()
    {
        this.AbortAnimation("Expand");
        ArrowIcon = PathToGeometry(PathArrowUp);

        // Collapse starts from the current height and uses the same 16 ms rate and 250 ms length
        // as Expand.
        new Animation(v => SheetBorder.HeightRequest = v, SheetBorder.HeightRequest, CollapsedHeight)
            .Commit(this, "Collapse", 16, 250, Easing.SpringIn, (v, c) =>
            {
                // The expanded state and content are cleared only when the animation finishes, so
                // the content stays visible while the sheet shrinks.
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

    protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
    {
        // Unchanged values raise no PropertyChanged event and return false, so callers can skip
        // dependent work.
        if (EqualityComparer<T>.Default.Equals(storage, value))
            return false;

        storage = value;
        OnPropertyChanged(propertyName);
        return true;
    }
    #endregion
}
