namespace valtevik.Services;

/// <summary>
/// Rotates the Products page's ad section every 5 seconds once started: page 0 (home ads),
/// 1 (shop ads), 2 (product ads), then 0 again.
/// </summary>
public static class AdDisplayService
{
    private static readonly TimeSpan RotationInterval = TimeSpan.FromSeconds(5);
    private static Timer _timer;
    private static int _currentPage;

    public static event EventHandler<int> CurrentAdPageChanged;

    /// <summary>
    /// A second start leaves the running rotation as it is.
    /// </summary>
    public static void Start()
    {
        _timer ??= new Timer(_ =>
        {
            _currentPage = (_currentPage + 1) % 3;
            CurrentAdPageChanged?.Invoke(null, _currentPage);
        }, null, RotationInterval, RotationInterval);
    }
}
