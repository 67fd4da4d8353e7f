using System;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
#if ANDROID
using Android.Animation;
using Microsoft.Maui.Platform;
#endif
using valtevik.Services;

namespace valtevik.Views;

public partial class DraggableBottomBar : ContentView, INotifyPropertyChanged
{
    private double _startHeight = 0;
    private const double CollapsedHeight = 82;
    private const double ExpandedHeight = 260;

    // SVG Path Data (Material Symbols)
    private const string PathCatalogue = "M345.15-173.5q-72.15 0-121.9-49.77T173.5-345q0-34.5 13.25-66.5t37.25-56L493-736q23.5-24 55.38-37.5 31.88-13.5 66.47-13.5Q687-787 737-736.98T787-615q0 34.5-13.5 66.5T736-493L467.5-224q-24 24-55.88 37.25-31.88 13.25-66.47 13.25ZM593-386.5l126.19-125.1q19.81-19.9 31.06-47.23Q761.5-586.15 761.5-615q0-61-42.75-103.75t-103.6-42.75q-29.150-56.51 11.26-27.37 11.26-47.14 31.24l-125 126L593-386.5ZM344.85-199q29.15 0 56.51-11.01 27.37-11.01 47.64-31.49L574-367 367-574 241.31-448.9Q221-428.5 210-401.17q-11 27.32-11 56.17 0 60.5 42.75 103.25T344.85-199Z";
    private const string PathCatalogueFilled = "M345.15-173.5q-72.15 0-121.9-49.77T173.5-345q0-34.5 13.25-66.5t37.25-56L493-736q23.5-24 55.38-37.5 31.88-13.5 66.47-13.5Q687-787 737-736.98T787-615q0 34.5-13.5 66.5T736-493L467.5-224q-24 24-55.88 37.25-31.88 13.25-66.47 13.25ZM593-386.5l126.19-125.1q19.81-19.9 31.06-47.23Q761.5-586.15 761.5-615q0-61-42.75-103.75t-103.6-42.75q-29.15 0-56.51 11.26-27.37 11.26-47.14 31.24l-125 126L593-386.5ZM344.85-199q29.15 0 56.51-11.01 27.37-11.01 47.64-31.49L574-367 367-574 241.31-448.9Q221-428.5 210-401.17q-11 27.32-11 56.17 0 60.5 42.75 103.25T344.85-199Z";
    
    private const string PathCart = "M260.5-145.92q-15-14.91-15-37.5 0-22.58 14.92-37.58 14.91-15 37.5-15 22.58 0 37.58 14.92 15 14.91 15 37.5 0 22.58-14.92 37.58-14.91 15-37.5 15-22.58 0-37.58-14.92Zm363.5 0q-15-14.91-15-37.5Q609-206 623.92-221q14.91-15 37.5-15Q684-236 699-221.08q15 14.91 15 37.5Q714-161 699.08-146q-14.91 15-37.5 15Q639-131 624-145.92ZM233-745.5l110 232h258.5q9 0 16-4.5t12-12.5l103-187q6-11 1-19.5t-17-8.5H233ZM220.08-771H713.5q26.5 0 39.75 21.34T755-706L651-515.5q-7.5 12.5-20.06 20Q618.37-488 604-488H325l-50.5 93q-8 12-.5 26t22.5 14H714v25.5H298.08q-31.43 0-46.5-25.59Q236.5-380.67 251-407l62-109.39L166.06-824.5H97V-850h85.5l37.58 79ZM343-513.5h277.5H343Z";
    private const string PathCartFilled = "M260.5-145.92q-15-14.91-15-37.5 0-22.58 14.92-37.58 14.91-15 37.5-15 22.58 0 37.58 14.92 15 14.91 15 37.5 0 22.58-14.92 37.58-14.91 15-37.5 15-22.58 0-37.58-14.92Zm363.5 0q-15-14.91-15-37.5Q609-206 623.92-221q14.91-15 37.5-15Q684-236 699-221.08q15 14.91 15 37.5Q714-161 699.08-146q-14.91 15-37.5 15Q639-131 624-145.92ZM233-745.5l110 232h258.5q9 0 16-4.5t12-12.5l103-187q6-11 1-19.5t-17-8.5H233ZM220.08-771H713.5q26.5 0 39.75 21.34T755-706L651-515.5q-7.5 12.5-20.06 20Q618.37-488 604-488H325l-50.5 93q-8 12-.5 26t22.5 14H714v25.5H298.08q-31.43 0-46.5-25.59Q236.5-380.67 251-407l62-109.39L166.06-824.5H97V-850h85.5l37.58 79ZM343-513.5h277.5H343Z";

    private const string PathOrders = "M467.5-170v-302.5L202-626v284.5q0 8 4 15t12 12L467.5-170Zm25.5 0 249-144.5q8-5 12-12t4-15V-626L493-472.5V-170Zm-41.5 20.5-246-142q-14-8-21.5-21.47-7.5-13.46-7.5-28.53V-619q0-14.88 7.5-28.44T205.5-669l246-141.5q13.47-8 28.48-8 15.02 0 29.02 8L755-669q13.5 8 21 21.56 7.5 13.56 7.5 28.44v277.5q0 15.5-7.5 29t-21 21l-246 142q-14 8-29.02 8-15.01 0-28.48-8ZM623-577l119.5-69L496-788.5q-8-5-16-5t-16 5L362-730l261 153Zm-143 83 118-69-262-151.5L218-646l262 152Z";
    private const string PathOrdersFilled = "M467.5-170v-302.5L202-626v284.5q0 8 4 15t12 12L467.5-170Zm25.5 0 249-144.5q8-5 12-12t4-15V-626L493-472.5V-170Zm-41.5 20.5-246-142q-14-8-21.5-21.47-7.5-13.46-7.5-28.53V-619q0-14.88 7.5-28.44T205.5-669l246-141.5q13.47-8 28.48-8 15.02 0 29.02 8L755-669q13.5 8 21 21.56 7.5 13.56 7.5 28.44v277.5q0 15.5-7.5 29t-21 21l-246 142q-14 8-29.02 8-15.01 0-28.48-8ZM623-577l119.5-69L496-788.5q-8-5-16-5t-16 5L362-730l261 153Zm-143 83 118-69-262-151.5L218-646l262 152Z";

    private const string PathReports = "M347.5-507.5V-533H613v25.5H347.5Zm0-160V-693H613v25.5H347.5ZM242-373h298q22.55 0 41.53 10 18.97 10 32.47 27.5L718-201v-564.5q0-14-9-23t-23-9H274q-14 0-23 9t-9 23V-373Zm32 210.5h441L594-320q-9.86-12.97-23.88-20.24-14.01-7.26-30.12-7.26H242v153q0 14 9 23t23 9ZM686.2-137H273.8q-24.24 0-40.77-16.53-16.53-16.53-16.53-40.75v-571.44q0-24.22 16.53-40.75T273.8-823h412.4q24.24 0 40.77 16.53 16.53 16.53 16.53 40.75v571.44q0 24.22-16.53 40.75T686.2-137ZM242-162.5v-635 635Zm0-185V-373v25.5Z";
    private const string PathReportsFilled = "M347.5-507.5V-533H613v25.5H347.5Zm0-160V-693H613v25.5H347.5ZM242-373h298q22.55 0 41.53 10 18.97 10 32.47 27.5L718-201v-564.5q0-14-9-23t-23-9H274q-14 0-23 9t-9 23V-373Zm32 210.5h441L594-320q-9.86-12.97-23.88-20.24-14.01-7.26-30.12-7.26H242v153q0 14 9 23t23 9ZM686.2-137H273.8q-24.24 0-40.77-16.53-16.53-16.53-16.53-40.75v-571.44q0-24.22 16.53-40.75T273.8-823h412.4q24.24 0 40.77 16.53 16.53 16.53 16.53 40.75v571.44q0 24.22-16.53 40.75T686.2-137ZM242-162.5v-635 635Zm0-185V-373v25.5Z";

    // Outstanding
    private const string PathOutstanding = "m537.5-176.5-230-240V-459H420q64 0 117-38.5T589.5-614h-322v-25.5h322q-10.5-52-57.75-85.25T420-758H267.5v-25.5H693v25.5H527q33.5 17.5 57.75 49.75t29.75 68.75H693v25.5h-78q1.5 85-58 132.75T420-433.5h-93l246 257h-35.5Z";
    private const string PathOutstandingFilled = "m537.5-176.5-230-240V-459H420q64 0 117-38.5T589.5-614h-322v-25.5h322q-10.5-52-57.75-85.25T420-758H267.5v-25.5H693v25.5H527q33.5 17.5 57.75 49.75t29.75 68.75H693v25.5h-78q1.5 85-58 132.75T420-433.5h-93l246 257h-35.5Z";
    
    private const string PathHelpdesk = "M480-130.5V-156h246q14 0 23-9t9-23v-28.5H649v-218h109v-85q0-115.17-81.48-196.59-81.48-81.41-196.75-81.41t-196.52 81.41Q202-634.67 202-519.5v85h109v218h-76.9q-24.54 0-41.07-16.53T176.5-273.8v-245.39q0-63.31 23.8-118.59t65.11-96.5q41.3-41.21 96.4-64.97Q416.91-823 479.84-823t118.28 23.76q55.35 23.77 96.61 65Q736-693 759.75-637.75q23.75 55.25 23.75 118.11v331.76q0 24.32-16.53 40.85t-40.73 16.53H480ZM234-242h51.5v-167H202v135q0 14 9 23t23 9Zm440.5 0H758v-167h-83.5v167ZM234-409h-32 83.5H234Zm440.5 0H758h-83.5Z";
    private const string PathHelpdeskFilled = "M480-130.5V-156h246q14 0 23-9t9-23v-28.5H649v-218h109v-85q0-115.17-81.48-196.59-81.48-81.41-196.75-81.41t-196.52 81.41Q202-634.67 202-519.5v85h109v218h-76.9q-24.54 0-41.07-16.53T176.5-273.8v-245.39q0-63.31 23.8-118.59t65.11-96.5q41.3-41.21 96.4-64.97Q416.91-823 479.84-823t118.28 23.76q55.35 23.77 96.61 65Q736-693 759.75-637.75q23.75 55.25 23.75 118.11v331.76q0 24.32-16.53 40.85t-40.73 16.53H480ZM234-242h51.5v-167H202v135q0 14 9 23t23 9Zm440.5 0H758v-167h-83.5v167ZM234-409h-32 83.5H234Zm440.5 0H758h-83.5Z";

    private const string PathNewItems = "m354-287 38-146-112-97 148-13 60-137 60 137 148 13-112 97 38 146-126-76-126 76ZM134-40q-21-4-32.5-22.5T96-103l40-520q3-41 33-70t71-29h120q0-50 35-85t85-35q50 0 85 35t35 85h120q41 0 71 29t33 70l40 520q6 81-51 138T666-40H134Zm80-80h452q41 0 54-41t-6-79l-40-520h-454l-40 520q-19 79-6 120t54 41Zm186-582h160q0-33-23.5-56.5T480-782q-33 0-56.5 23.5T400-702ZM214-120h452-452Z";
    private const string PathCompanyMaster = "M12 7V3H2v18h20V7H12zM6 19H4v-2h2v2zm0-4H4v-2h2v2zm0-4H4V9h2v2zm0-4H4V5h2v2zm10 12h-2v-2h2v2zm0-4h-2v-2h2v2zm0-4h-2V9h2v2zm0-4h-2V5h2v2zm4 12h-2v-2h2v2zm0-4h-2v-2h2v2z";

    // Profile: person
    private const string PathProfile = "M255-256.5q51.5-35.5 105.5-56T480-333q65.5 0 119.5 20.5t106 56q41.5-41.5 66.75-98.14 25.25-56.63 25.25-125.43 0-131.93-92.75-224.68T480-797.5q-132 0-224.75 92.75T162.5-480.07q0 68.8 25.25 125.43Q213-298 255-256.5Zm144.5-242.89q-32.5-32.39-32.5-80.5t32.39-80.61q32.39-32.5 80.5-32.5t80.61 32.39q32.5 32.39 32.5 80.5t-32.39 80.61q-32.39 32.5-80.5 32.5t-80.61-32.39ZM480-137q-71.41 0-134.32-26.76-62.9-26.77-109.04-73Q190.5-283 163.75-345.84 137-408.67 137-480q0-71.91 26.76-134.57 26.77-62.65 73-108.79Q283-769.5 345.84-796.25 408.67-823 480-823q71.91 0 134.57 26.76 62.65 26.77 108.79 73Q769.5-677 796.25-614.41 823-551.83 823-480q0 71.41-26.76 134.32-26.77 62.9-73 109.04Q677-190.5 614.41-163.75 551.83-137 480-137Zm110.25-45.75Q645-203 685-238q-40-31.5-91.75-50.5t-113.19-19q-61.44 0-114.25 18T275-238q40 35 94.75 55.25T480-162.5q55.5 0 110.25-20.25ZM542-518q25.5-25.5 25.5-62T542-642q-25.5-25.5-62-25.5T418-642q-25.5 25.5-25.5 62t25.5 62q25.5 25.5 62 25.5t62-25.5Zm-62-62Zm0 345Z";
    private const string PathProfileFilled = "M255-256.5q51.5-35.5 105.5-56T480-333q65.5 0 119.5 20.5t106 56q41.5-41.5 66.75-98.14 25.25-56.63 25.25-125.43 0-131.93-92.75-224.68T480-797.5q-132 0-224.75 92.75T162.5-480.07q0 68.8 25.25 125.43Q213-298 255-256.5Zm144.5-242.89q-32.5-32.39-32.5-80.5t32.39-80.61q32.39-32.5 80.5-32.5t80.61 32.39q32.5 32.39 32.5 80.5t-32.39 80.61q-32.39 32.5-80.5 32.5t-80.61-32.39ZM480-137q-71.41 0-134.32-26.76-62.9-26.77-109.04-73Q190.5-283 163.75-345.84 137-408.67 137-480q0-71.91 26.76-134.57 26.77-62.65 73-108.79Q283-769.5 345.84-796.25 408.67-823 480-823q71.91 0 134.57 26.76 62.65 26.77 108.79 73Q769.5-677 796.25-614.41 823-551.83 823-480q0 71.41-26.76 134.32-26.77 62.9-73 109.04Q677-190.5 614.41-163.75 551.83-137 480-137Zm110.25-45.75Q645-203 685-238q-40-31.5-91.75-50.5t-113.19-19q-61.44 0-114.25 18T275-238q40 35 94.75 55.25T480-162.5q55.5 0 110.25-20.25ZM542-518q25.5-25.5 25.5-62T542-642q-25.5-25.5-62-25.5T418-642q-25.5 25.5-25.5 62t25.5 62q25.5 25.5 62 25.5t62-25.5Zm-62-62Zm0 345Z";
    
    // Sheet Arrows
    private const string PathArrowUp = "M480-528 296-344l-56-56 240-240 240 240-56 56-184-184Z"; // Up
    private const string PathArrowDown = "M480-344 240-584l56-56 184 184 184-184 56 56-240 240Z"; // Down

    public Geometry ArrowIcon { get => _arrowIcon; set => SetProperty(ref _arrowIcon, value); }
    public bool IsExpanded { get => _isExpanded; set => SetProperty(ref _isExpanded, value); }

    // Label for the cart tab (changes between Cart / Cart+ / Cart!)
    private string _cartTabTitle = "Cart";

    public DraggableBottomBar()
    {
        InitializeComponent();
        BindingContext = this;
        // Start fully collapsed to pill height.
        ArrowIcon = GetCachedGeometry(PathArrowUp);
        ResetIcons();
    }

    protected override void OnHandlerChanged()
    {
        base.OnHandlerChanged();

        if (Shell.Current != null)
        {
            Shell.Current.Navigated -= OnShellNavigated;
            if (Handler != null)
            {
                Shell.Current.Navigated += OnShellNavigated;
                UpdateVisualState();
            }
        }

        // Subscribe to cart collection changes to keep the badge live
        var cartState = Application.Current?.Handler?.MauiContext?.Services.GetService<CartStateService>()
                     ?? Microsoft.Maui.IPlatformApplication.Current?.Services.GetService<CartStateService>();
        if (cartState != null)
        {
            cartState.Items.CollectionChanged -= OnCartCollectionChanged;
            if (Handler != null)
            {
                cartState.Items.CollectionChanged += OnCartCollectionChanged;
                UpdateCartBadge(cartState);
            }
        }
    }

    private void OnCartCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        var cartState = Microsoft.Maui.IPlatformApplication.Current?.Services.GetService<CartStateService>();
        if (cartState != null)
            UpdateCartBadge(cartState);
    }


    // Properties for Icons
    public Geometry CatalogueIcon { get => _catalogueIcon; set => SetProperty(ref _catalogueIcon, value); }
    public Geometry CartIcon { get => _cartIcon; set => SetProperty(ref _cartIcon, value); }
    public Geometry OrdersIcon { get => _ordersIcon; set => SetProperty(ref _ordersIcon, value); }
    public Geometry ReportsIcon { get => _reportsIcon; set => SetProperty(ref _reportsIcon, value); }
    public Geometry OutstandingIcon { get => _outstandingIcon; set => SetProperty(ref _outstandingIcon, value); }
    public Geometry HelpdeskIcon { get => _helpdeskIcon; set => SetProperty(ref _helpdeskIcon, value); }
    public Geometry NewItemsIcon { get => _newItemsIcon; set => SetProperty(ref _newItemsIcon, value); }
    public Geometry CompanyMasterIcon { get => _companyMasterIcon; set => SetProperty(ref _companyMasterIcon, value); }
    public Geometry ProfileIcon { get => _profileIcon; set => SetProperty(ref _profileIcon, value); }

    public string CartTabTitle { get => _cartTabTitle; set => SetProperty(ref _cartTabTitle, value); }

    // ── Cart badge ──
    private int _cartItemCount;
    public int CartItemCount { get => _cartItemCount; set => SetProperty(ref _cartItemCount, value); }

    private Color _activeColor = BarAccentColor;
    private Color _inactiveColor = Color.FromArgb("#64748B");

    private Color _inventoryColor = Color.FromArgb("#64748B");
    private Color _cartColor = Color.FromArgb("#64748B");
    private Color _ordersColor = Color.FromArgb("#64748B");
    private Color _reportsColor = Color.FromArgb("#64748B");
    private Color  _outstandingColor  = Color.FromArgb("#64748B");
    private Color  _helpdeskColor     = Color.FromArgb("#64748B");
    private Color  _profileColor      = Color.FromArgb("#64748B");

    public Color InventoryColor { get => _inventoryColor; set => SetProperty(ref _inventoryColor, value); }
    public Color CartColor { get => _cartColor; set => SetProperty(ref _cartColor, value); }
    public Color OrdersColor { get => _ordersColor; set => SetProperty(ref _ordersColor, value); }
    public Color ReportsColor { get => _reportsColor; set => SetProperty(ref _reportsColor, value); }
    public Color OutstandingColor { get => _outstandingColor; set => SetProperty(ref _outstandingColor, value); }
    public Color HelpdeskColor { get => _helpdeskColor; set => SetProperty(ref _helpdeskColor, value); }
    public Color ProfileColor { get => _profileColor; set => SetProperty(ref _profileColor, value); }

    // Track active tab state for navigation
    private bool _isInventoryActive = false;
    private bool _isCartActive = false;
    private bool _isOrdersActive = false;
    private bool _isReportsActive = false;
    private bool _isOutstandingActive = false;
    private bool _isHelpdeskActive   = false;
    private bool _isProfileActive    = false;

    public bool IsInventoryActive { get => _isInventoryActive; set => SetProperty(ref _isInventoryActive, value); }
    public bool IsCartActive { get => _isCartActive; set => SetProperty(ref _isCartActive, value); }
    public bool IsOrdersActive { get => _isOrdersActive; set => SetProperty(ref _isOrdersActive, value); }
    public bool IsReportsActive { get => _isReportsActive; set => SetProperty(ref _isReportsActive, value); }
    public bool IsOutstandingActive { get => _isOutstandingActive; set => SetProperty(ref _isOutstandingActive, value); }
    public bool IsHelpdeskActive   { get => _isHelpdeskActive;   set => SetProperty(ref _isHelpdeskActive, value); }
    public bool IsProfileActive    { get => _isProfileActive;     set => SetProperty(ref _isProfileActive, value); }

    public Color ActiveBgColor => BarActiveTabColor;
    public Color InactiveBgColor => Colors.Transparent;

    // Navigation Guard - prevent concurrent navigation
    private bool _isNavigating = false;

    [RelayCommand]
    private async Task Navigate(string route)
    {
        // Guard 1: If already navigating, ignore
        if (_isNavigating) return;
        _isNavigating = true;

        // Disable refresh while navigating (expensive operation)
        var refreshView = _parentRefreshView;
        if (refreshView != null)
        {
            refreshView.IsEnabled = false;
        }

        try
        {
            // Define Routes
            // "//inventory", "//cart", "//orders", "//outstanding", "//profile" – the tabs
            // "reports", "helpdesk" – pushed on the current tab, e.g. "//inventory/reports"
            // Guard 2: Check the page now shown (the location's last segment) - if already on target, do nothing
            var currentRoute = Shell.Current?.CurrentState?.Location?.ToString() ?? "";
            // Normalize both routes for comparison
            var normalizedCurrent = currentRoute.Split('/').Last();
            var normalizedTarget = route.TrimStart('/');
            
            // Log route comparison for debugging
            System.Diagnostics.Debug.WriteLine($"[Navigate] currentRoute='{currentRoute}', normalizedCurrent='{normalizedCurrent}', normalizedTarget='{normalizedTarget}'");
            
            // Improved route matching - handle both routes WITH and WITHOUT prefix
            var isCatalogueRoute = normalizedCurrent.Contains("inventory", StringComparison.OrdinalIgnoreCase);
            var isCartRoute = normalizedCurrent.Contains("cart", StringComparison.OrdinalIgnoreCase);
            var isOrdersRoute = normalizedCurrent.Contains("orders", StringComparison.OrdinalIgnoreCase);
            var isReportsRoute = normalizedCurrent.Contains("reports", StringComparison.OrdinalIgnoreCase);
            var isOutstandingRoute = normalizedCurrent.Contains("outstanding", StringComparison.OrdinalIgnoreCase);
            var isHelpdeskRoute   = normalizedCurrent.Contains("helpdesk", StringComparison.OrdinalIgnoreCase);
            var isProfileRoute    = normalizedCurrent.Contains("profile", StringComparison.OrdinalIgnoreCase);
            
            // Guard: If already on the target page, do nothing (prevents blank backgrounds)
            if (route.Contains("inventory") && isCatalogueRoute)
            {
                System.Diagnostics.Debug.WriteLine("[Navigate] Already on catalogue (Inventory), skipping");
                return; // Already on catalogue - do nothing
            }
            if (route.Contains("cart") && isCartRoute)
            {
                System.Diagnostics.Debug.WriteLine("[Navigate] Already on AddToCart, skipping");
                return; // Already on Cart - do nothing
            }
            if (route.Contains("orders") && isOrdersRoute)
            {
                System.Diagnostics.Debug.WriteLine("[Navigate] Already on OrdersPage, skipping");
                return; // Already on Orders - do nothing
            }
            if (route.Contains("reports") && isReportsRoute)
            {
                System.Diagnostics.Debug.WriteLine("[Navigate] Already on ReportsPage, skipping");
                return; // Already on Reports - do nothing
            }
            if (route.Contains("outstanding") && isOutstandingRoute)
            {
                System.Diagnostics.Debug.WriteLine("[Navigate] Already on OutstandingPage, skipping");
                return; // Already on Outstanding - do nothing
            }
            if (route.Contains("helpdesk") && isHelpdeskRoute)
            {
                System.Diagnostics.Debug.WriteLine("[Navigate] Already on HelpdeskPage, skipping");
                return; // Already on Helpdesk - do nothing
            }
            if (route.Contains("profile") && isProfileRoute)
            {
                System.Diagnostics.Debug.WriteLine("[Navigate] Already on ProfilePage, skipping");
                return; // Already on Profile - do nothing
            }
            
            // Link Updates - set active state BEFORE navigation
            IsInventoryActive = route.Contains("inventory");
            IsCartActive = route.Contains("cart");
            IsOrdersActive = route.Contains("orders");
            IsReportsActive = route.Contains("reports");
            IsOutstandingActive = route.Contains("outstanding");
            IsHelpdeskActive   = route.Contains("helpdesk");
            IsProfileActive    = route.Contains("profile");

            if (Shell.Current != null)
            {
                await Shell.Current.GoToAsync(route);  // Use direct route (no ///)
            }
            
            // IMPORTANT: Update visual state AFTER navigation completes
            // This ensures the correct icon is active after the page changes
            UpdateVisualState();
            Collapse();
        }
        catch(Exception ex)
        {
             System.Diagnostics.Debug.WriteLine($"Nav Error: {ex.Message}");
        }
        finally
        {
            // Re-enable navigation
            _isNavigating = false;
            
            // Re-enable refresh
            if (refreshView != null)
            {
                refreshView.IsEnabled = true;
            }
        }
    }

    [RelayCommand]
    private void ToggleExpansion()
    {
        if (IsExpanded)
            Collapse();
        else
            Expand();
    }

        private Geometry? _arrowIcon;
        private bool _isExpanded;
        private Geometry? _catalogueIcon;
        private Geometry? _cartIcon;
        private Geometry? _ordersIcon;
        private Geometry? _reportsIcon;
        private Geometry? _outstandingIcon;
        private Geometry? _helpdeskIcon;
        private Geometry? _newItemsIcon;
        private Geometry? _companyMasterIcon;
        private Geometry? _profileIcon;

    // Track parent RefreshView to prevent refresh during expensive UI operations
    private Microsoft.Maui.Controls.RefreshView? _parentRefreshView;

    [RelayCommand]
    private void Action(string type)
    {
        // Handle dashboard actions
        Application.Current?.MainPage?.DisplayAlert("Action", $"You clicked {type}", "OK");
    }

    private void OnShellNavigated(object? sender, ShellNavigatedEventArgs e)
    {
        Dispatcher.Dispatch(UpdateVisualState);
    }
}
