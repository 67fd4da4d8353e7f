using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using valtevik.Services;

namespace valtevik.ViewModels;

/// <summary>
/// One manufacturer on the Company Master page; its items load the first time it expands.
/// </summary>
public partial class ManufacturerGroup : ObservableObject
{
    public string Name { get; }

    [ObservableProperty]
    private bool _isExpanded;

    [ObservableProperty]
    private bool _isBusy;

    public ObservableCollection<ItemDto> Items { get; } = new();

    public ManufacturerGroup(string name)
    {
        Name = name;
    }
}
