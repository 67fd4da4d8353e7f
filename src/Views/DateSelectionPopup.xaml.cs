/*
 * Shows a popup of year, month and day pickers prefilled from a given date, and closes with the
 * chosen DateTime on confirm or null on cancel or failure. The constructor fills the pickers and
 * the click handlers read them back.
 */
using CommunityToolkit.Maui.Views;
using System.Globalization;

namespace valtevik.Views;

public partial class DateSelectionPopup : Popup
{
    public DateSelectionPopup(string title, DateTime initialDate)
    {
        InitializeComponent(); // Generated from XAML

        TitleLabel.Text = title;

        // Populate years (e.g., from 2 years ago to present day)
        var years = new List<string>();
        for (int i = DateTime.Today.Year - 2; i <= DateTime.Today.Year; i++)
            years.Add(i.ToString());
        YearPicker.ItemsSource = years;

        // Populate months
        var months = DateTimeFormatInfo.CurrentInfo.MonthNames.Take(12).ToList();
        MonthPicker.ItemsSource = months;

        // Populate days (up to 31)
        var days = new List<string>();
        for (int i = 1; i <= 31; i++)
            days.Add(i.ToString());
        DayPicker.ItemsSource = days;

        // Set initial values
        YearPicker.SelectedItem = initialDate.Year.ToString();
        // SelectedIndex is zero-based, so the month is shifted down here and back up by one on
        // confirm.
        MonthPicker.SelectedIndex = initialDate.Month - 1;
        DayPicker.SelectedItem = initialDate.Day.ToString();
    }

    void OnConfirmClicked(object? sender, EventArgs e)
    {
        try
        {
            int year = int.Parse(YearPicker.SelectedItem.ToString()!);
            int month = MonthPicker.SelectedIndex + 1;
            int day = int.Parse(DayPicker.SelectedItem.ToString()!);

            // Safety fallback for month lengths
            int daysInMonth = DateTime.DaysInMonth(year, month);
            // Every month offers days up to 31, so a day past the month's end is clamped, e.g. 31
            // February 2024 becomes 29 February.
            if (day > daysInMonth)
                day = daysInMonth;

            Close(new DateTime(year, month, day));
        }
        catch
        {
            // An empty picker, such as when initialDate's year is outside the three listed years,
            // makes reading it throw, so the popup returns null.
            Close(null);
        }
    }

    void OnCancelClicked(object? sender, EventArgs e)
    {
        Close(null);
    }
}
