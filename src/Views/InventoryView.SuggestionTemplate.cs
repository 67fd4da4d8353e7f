/*
 * Builds in code the visual for one search suggestion row: a grid holding an icon, the suggestion
 * text and a bottom divider line. Each row binds to its suggestion item and, when tapped, runs
 * SelectSuggestionCommand on the nearest ancestor binding context of type InventoryViewModel,
 * passing that item.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using valtevik.ViewModels;

namespace valtevik.Views;

public partial class InventoryView : ContentPage
{
		private sealed partial class SuggestionTemplate
		{
				/// <summary>
				/// Builds a new Grid with new controls and bindings on each call, so no two rows
				/// share an element.
				/// </summary>
				internal object LoadDataTemplate()
				{
						var searchIcon = new Microsoft.Maui.Controls.Shapes.Path
						{
								Data = (Geometry)new PathGeometryConverter().ConvertFromInvariantString("M15.5 14h-.79l-.28-.27A6.471 6.471 0 0 0 16 9.5 6.5 6.5 0 1 0 9.5 16c1.61 0 3.09-.59 4.23-1.57l.27.28v.79l5 4.99L20.49 19l-4.99-5zm-6 0C7.01 14 5 11.99 5 9.5S7.01 5 9.5 5 14 7.01 14 9.5 11.99 14 9.5 14z"),
								Fill = new SolidColorBrush(Color.FromArgb("#CBD5E1")),
								WidthRequest = 15.0,
								HeightRequest = 15.0,
								Aspect = Stretch.Uniform,
								VerticalOptions = LayoutOptions.Center,
								Margin = new Thickness(0.0, 0.0, 10.0, 0.0)
						};
						Grid.SetColumn(searchIcon, 0);

						var suggestionLabel = new Label
						{
								FontSize = 13.0,
								TextColor = Color.FromArgb("#1E293B"),
								VerticalOptions = LayoutOptions.Center,
								LineBreakMode = LineBreakMode.TailTruncation
						};
						// The "." path binds to the whole item rather than a property of it.
						suggestionLabel.SetBinding(Label.TextProperty, new Binding("."));
						Grid.SetColumn(suggestionLabel, 1);

						var divider = new BoxView
						{
								HeightRequest = 1.0,
								BackgroundColor = Color.FromArgb("#F1F5F9"),
								VerticalOptions = LayoutOptions.End
						};
						// Spanning both columns and aligned to End, the divider runs along the
						// bottom of the full row.
						Grid.SetColumnSpan(divider, 2);

						var tapGestureRecognizer = new TapGestureRecognizer();
						// The row's own binding context is the suggestion item, so the relative
						// source climbs to the view model to find the command.
						tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("SelectSuggestionCommand", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(InventoryViewModel))));
						// The command receives the tapped suggestion item itself.
						tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

						// The Auto column fits the icon plus its 10-unit right margin, and the
						// Star column gives the rest to the label, which truncates at the tail.
						return new Grid
						{
								Padding = new Thickness(14.0, 12.0),
								ColumnDefinitions =
								{
										new ColumnDefinition(GridLength.Auto),
										new ColumnDefinition(GridLength.Star)
								},
								GestureRecognizers =
								{
										tapGestureRecognizer
								},
								Children =
								{
										searchIcon,
										suggestionLabel,
										divider
								}
						};
				}
		}
}
