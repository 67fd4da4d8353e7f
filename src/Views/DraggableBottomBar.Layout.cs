/*
 * Builds the bottom sheet's whole visual tree in code: a root grid whose pan gesture goes to
 * OnPanUpdated, a top-rounded border that starts at CollapsedHeight, a five-tab row, a hidden
 * quick-access section, and a small toggle button. Every changing value comes from bindings on the
 * BindingContext, such as NavigateCommand with a route as its parameter, per-tab active flags,
 * icon geometry and colours, CartItemCount, ToggleExpansionCommand and ArrowIcon. The two private
 * helpers build a single tab or tile, and InitializeComponent places each one by column index.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using System.ComponentModel;
using valtevik.Converters;
using Path = Microsoft.Maui.Controls.Shapes.Path;

namespace valtevik.Views
{
    public partial class DraggableBottomBar : ContentView, INotifyPropertyChanged
    {
        private static readonly Color BarAccentColor = Color.FromArgb("#086338");
        private static readonly Color BarStrokeColor = Color.FromArgb("#E2E8F0");
        private static readonly Color BarActiveTabColor = Color.FromArgb("#DCFCE7");
        private static readonly Color BarTileColor = Color.FromArgb("#F8FAFC");
        private static readonly Color BarTileTextColor = Color.FromArgb("#1E293B");
        private static readonly Color BarBadgeColor = Color.FromArgb("#EF4444");

        /// <summary>
        /// These three are assigned only inside InitializeComponent and stay null until it has run.
        /// </summary>
        private Border SheetBorder;
        private VerticalStackLayout ExpandedContent;
        private Grid QuickAccessGrid;

        /// <summary>
        /// The toggle grid is added after SheetBorder with ZIndex 99 and a top margin of -16, so it
        /// straddles the sheet's upper edge at the right. The cart badge uses a margin of (18, -4)
        /// to sit up and to the right of the cart icon. ExpandedContent starts hidden, so only the
        /// 65-high tab row shows at first.
        /// </summary>
        private void InitializeComponent()
        {
            var intToBoolConverter = new IntToBoolConverter();
            Resources = new ResourceDictionary();
            Resources.Add("IntToBoolConverter", intToBoolConverter);
            BackgroundColor = Colors.Transparent;
            HorizontalOptions = LayoutOptions.Fill;
            VerticalOptions = LayoutOptions.End;

            var rootGrid = new Grid { VerticalOptions = LayoutOptions.End };
            var panGesture = new PanGestureRecognizer();
            panGesture.PanUpdated += OnPanUpdated;
            rootGrid.GestureRecognizers.Add(panGesture);

            SheetBorder = new Border
            {
                StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(16, 16, 0, 0) },
                StrokeThickness = 1.5,
                Stroke = new SolidColorBrush(BarStrokeColor),
                BackgroundColor = Colors.White,
                HeightRequest = CollapsedHeight,
                VerticalOptions = LayoutOptions.End,
                Padding = new Thickness(0),
                Shadow = new Shadow
                {
                    Brush = new SolidColorBrush(Colors.Black),
                    Offset = new Point(0, -2),
                    Radius = 10f,
                    Opacity = 0.1f
                }
            };

            var sheetGrid = new Grid();
            var sheetStack = new VerticalStackLayout { Spacing = 0, Margin = new Thickness(0, 10, 0, 0) };

            var tabsGrid = new Grid { HeightRequest = 65, VerticalOptions = LayoutOptions.Start };
            for (int column = 0; column < 5; column++)
            {
                tabsGrid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
            }

            tabsGrid.Children.Add(CreateNavigationTab(0, "//inventory", "IsInventoryActive", "CatalogueIcon", "InventoryColor", "Products"));

            var cartTab = CreateNavigationTab(1, "//cart", "IsCartActive", "CartIcon", "CartColor", "Cart");
            var cartBadge = new Border
            {
                BackgroundColor = BarBadgeColor,
                Stroke = Brush.White,
                StrokeThickness = 1.5,
                StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(10) },
                HeightRequest = 20,
                WidthRequest = 20,
                Margin = new Thickness(18, -4, 0, 0),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                ZIndex = 100,
                Shadow = new Shadow
                {
                    Brush = new SolidColorBrush(Colors.Black),
                    Offset = new Point(0, 2),
                    Radius = 4f,
                    Opacity = 0.4f
                }
            };
            cartBadge.SetBinding(VisualElement.IsVisibleProperty, new Binding("CartItemCount", converter: intToBoolConverter));
            var cartBadgeLabel = new Label
            {
                TextColor = Colors.White,
                FontSize = 10,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                TranslationX = 0.5,
                TranslationY = -0.5
            };
            cartBadgeLabel.SetBinding(Label.TextProperty, new Binding("CartItemCount"));
            cartBadge.Content = cartBadgeLabel;
            cartTab.Children.Add(cartBadge);
            tabsGrid.Children.Add(cartTab);

            tabsGrid.Children.Add(CreateNavigationTab(2, "//orders", "IsOrdersActive", "OrdersIcon", "OrdersColor", "Orders"));
            tabsGrid.Children.Add(CreateNavigationTab(3, "//outstanding", "IsOutstandingActive", "OutstandingIcon", "OutstandingColor", "Outstanding"));
            tabsGrid.Children.Add(CreateNavigationTab(4, "//profile", "IsProfileActive", "ProfileIcon", "ProfileColor", "Profile"));
            sheetStack.Children.Add(tabsGrid);

            ExpandedContent = new VerticalStackLayout
            {
                IsVisible = false,
                Padding = new Thickness(20, 30, 20, 20),
                Spacing = 25
            };
            ExpandedContent.Children.Add(new Label
            {
                Text = "Quick Access",
                FontSize = 16,
                FontAttributes = FontAttributes.Bold,
                TextColor = BarAccentColor
            });

            QuickAccessGrid = new Grid { ColumnSpacing = 8 };
            for (int column = 0; column < 4; column++)
            {
                QuickAccessGrid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
            }
            QuickAccessGrid.Children.Add(CreateQuickAccessTile(0, "reports", "ReportsIcon", "Reports"));
            QuickAccessGrid.Children.Add(CreateQuickAccessTile(1, "NewItemsView", "NewItemsIcon", "New Items"));
            QuickAccessGrid.Children.Add(CreateQuickAccessTile(2, "CompanyMasterView", "CompanyMasterIcon", "Company"));
            QuickAccessGrid.Children.Add(CreateQuickAccessTile(3, "helpdesk", "HelpdeskIcon", "Helpdesk"));
            ExpandedContent.Children.Add(QuickAccessGrid);

            sheetStack.Children.Add(ExpandedContent);
            sheetGrid.Children.Add(sheetStack);
            SheetBorder.Content = sheetGrid;
            rootGrid.Children.Add(SheetBorder);

            var toggleGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, -16, 16, 0),
                HeightRequest = 32,
                WidthRequest = 40,
                BackgroundColor = Colors.Transparent,
                ZIndex = 99
            };
            var toggleGesture = new TapGestureRecognizer();
            toggleGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ToggleExpansionCommand"));
            toggleGrid.GestureRecognizers.Add(toggleGesture);

            var toggleBorder = new Border
            {
                StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(12) },
                StrokeThickness = 1,
                Stroke = new SolidColorBrush(BarStrokeColor),
                BackgroundColor = Colors.White,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(6, 4),
                Shadow = new Shadow
                {
                    Brush = new SolidColorBrush(Colors.Black),
                    Offset = new Point(0, 2),
                    Radius = 4f,
                    Opacity = 0.1f
                }
            };
            var arrowIcon = new Path
            {
                Fill = new SolidColorBrush(BarAccentColor),
                WidthRequest = 16,
                HeightRequest = 16,
                Aspect = Stretch.Uniform,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            arrowIcon.SetBinding(Path.DataProperty, new Binding("ArrowIcon"));
            toggleBorder.Content = arrowIcon;
            toggleGrid.Children.Add(toggleBorder);
            rootGrid.Children.Add(toggleGrid);

            Content = rootGrid;
        }

        /// <summary>
        /// The paths are binding paths on the inherited BindingContext. activePath drives the
        /// indicator, the pill background and the bold label, and route is passed to
        /// NavigateCommand when the tab is tapped.
        /// </summary>
        private static Grid CreateNavigationTab(int column, string route, string activePath, string iconPath, string colorPath, string title)
        {
            var tab = new Grid();
            // Column must fall within 0–4 to match the five star columns of the tab row.
            Grid.SetColumn(tab, column);

            var tapGesture = new TapGestureRecognizer { CommandParameter = route };
            tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("NavigateCommand"));
            tab.GestureRecognizers.Add(tapGesture);

            var indicator = new BoxView
            {
                HeightRequest = 3,
                BackgroundColor = BarAccentColor,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(14, 0)
            };
            indicator.SetBinding(VisualElement.IsVisibleProperty, new Binding(activePath));
            tab.Children.Add(indicator);

            var stack = new VerticalStackLayout
            {
                Spacing = 4,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 6, 0, 0)
            };

            var iconBorder = new Border
            {
                StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(20) },
                StrokeThickness = 0,
                Padding = new Thickness(12, 6),
                HorizontalOptions = LayoutOptions.Center,
                BackgroundColor = Colors.Transparent
            };
            // While the activePath value matches "True", the pill gets the light active colour.
            // When it stops matching, the setter reverts to Transparent.
            iconBorder.Triggers.Add(new DataTrigger(typeof(Border))
            {
                Binding = new Binding(activePath),
                Value = "True",
                Setters = { new Setter { Property = VisualElement.BackgroundColorProperty, Value = BarActiveTabColor } }
            });

            var icon = new Path
            {
                HeightRequest = 22,
                WidthRequest = 22,
                Aspect = Stretch.Uniform,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            icon.SetBinding(Path.DataProperty, new Binding(iconPath));
            // The same colorPath drives the icon fill and the label text colour, so the two change
            // together.
            icon.SetBinding(Shape.FillProperty, new Binding(colorPath));
            iconBorder.Content = icon;
            stack.Children.Add(iconBorder);

            var label = new Label
            {
                Text = title,
                FontSize = 11,
                HorizontalOptions = LayoutOptions.Center
            };
            label.SetBinding(Label.TextColorProperty, new Binding(colorPath));
            label.Triggers.Add(new DataTrigger(typeof(Label))
            {
                Binding = new Binding(activePath),
                Value = "True",
                Setters = { new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold } }
            });
            stack.Children.Add(label);

            tab.Children.Add(stack);
            return tab;
        }

        /// <summary>
        /// A tile tap sends route to the same NavigateCommand the tabs use. Unlike a tab, a tile
        /// has no active state, and its icon fill is fixed to the accent colour.
        /// </summary>
        private static Border CreateQuickAccessTile(int column, string route, string iconPath, string title)
        {
            var tile = new Border
            {
                StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(20) },
                StrokeThickness = 1,
                Stroke = new SolidColorBrush(BarStrokeColor),
                Padding = new Thickness(8),
                BackgroundColor = BarTileColor
            };
            // Column must fall within 0–3 to match the four star columns of QuickAccessGrid.
            Grid.SetColumn(tile, column);

            var tapGesture = new TapGestureRecognizer { CommandParameter = route };
            tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("NavigateCommand"));
            tile.GestureRecognizers.Add(tapGesture);

            var stack = new VerticalStackLayout
            {
                Spacing = 6,
                HorizontalOptions = LayoutOptions.Center
            };

            var icon = new Path
            {
                Fill = new SolidColorBrush(BarAccentColor),
                HeightRequest = 22,
                WidthRequest = 22,
                Aspect = Stretch.Uniform,
                HorizontalOptions = LayoutOptions.Center
            };
            icon.SetBinding(Path.DataProperty, new Binding(iconPath));
            stack.Children.Add(icon);

            stack.Children.Add(new Label
            {
                Text = title,
                VerticalOptions = LayoutOptions.Center,
                FontAttributes = FontAttributes.Bold,
                TextColor = BarTileTextColor,
                FontSize = 10,
                HorizontalOptions = LayoutOptions.Center
            });

            tile.Content = stack;
            return tile;
        }
    }
}
