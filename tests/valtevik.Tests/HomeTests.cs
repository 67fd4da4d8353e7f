/*
 * Checks that Home rotates its promo ads on a timer and that its shortcut commands open
 * NewItemsView, CompanyMasterView and HelpdeskView, each left again with "..".
 */
using valtevik.ViewModels;
using valtevik.Views;

namespace valtevik.Tests;

public class HomeTests
{
    [Fact]
    public async Task Home_rotates_the_promo_ads_and_its_buttons_open_their_pages()
    {
        var run = await AppRun.StartAsync();
        var shell = await run.SignInAsync();
        var page = await run.GoToAsync<HomeView>("//home");
        var vm = (DashboardViewModel)page.BindingContext;

        await AppRun.Until(() => vm.Ads.Count == 2);
        Assert.All(vm.Ads, ad => Assert.Equal("Promo", ad.AdType));
        var carousel = AppRun.Views<CarouselView>(page).Single();
        // The first rotation is awaited for up to 8 s, and the carousel must follow the view
        // model's position.
        await AppRun.Until(() => vm.CurrentAdPosition == 1 && carousel.Position == 1, 8000);

        await vm.GoToNewItemsCommand.ExecuteAsync(null);
        await AppRun.WaitFor(() => shell.CurrentPage as NewItemsView);
        await shell.GoToAsync("..");
        await vm.GoToCompanyMasterCommand.ExecuteAsync(null);
        await AppRun.WaitFor(() => shell.CurrentPage as CompanyMasterView);
        await shell.GoToAsync("..");
        await vm.GoToHelpdeskCommand.ExecuteAsync(null);
        await AppRun.WaitFor(() => shell.CurrentPage as HelpdeskView);

        // Shown a fourth time, Home still rotates once per 5 s.
        var ads = vm.Ads;
        await shell.GoToAsync("..");
        // Returning reloads the ads into a new collection; counting starts only after that.
        await AppRun.Until(() => vm.Ads != ads);
        var changes = 0;
        vm.PropertyChanged += (_, e) => changes += e.PropertyName == nameof(vm.CurrentAdPosition) ? 1 : 0;
        // A 5.5 s window allows one change, or two if a tick lands near its start; more than that
        // fails.
        await Task.Delay(5500);
        Assert.InRange(changes, 1, 2);
    }
}
