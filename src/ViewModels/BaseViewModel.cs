using CommunityToolkit.Mvvm.ComponentModel;
using valtevik.Services;

namespace valtevik.ViewModels;

public partial class BaseViewModel : ObservableObject
{
    [ObservableProperty]
    private string _title = string.Empty;

    /// <summary>
    /// IsNotBusy is derived, so every IsBusy change must also raise a notification for it.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsNotBusy))]
    private bool _isBusy;

    [ObservableProperty]
    private UserProfile _profile;

    public bool IsNotBusy => !IsBusy;
}
