/*
 * Converts an Adminbereich value into a WPF Geometry for drawing as an icon in a one-way binding.
 * Convert picks a path-markup string for the value in a switch, then parses it with
 * Geometry.Parse. Any value that is not an Adminbereich, including null, yields Geometry.Empty,
 * and so does a string that fails to parse. Values without their own arm fall back to the same
 * path as SettingsMixin. ConvertBack is unsupported.
 */
namespace MibeNix;

using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

using MibeNix.Contracts.Companies;

public sealed class AdminbereichZuSymbol : IValueConverter
{
    /// <summary>
    /// Each call parses the string again, so every binding update returns a new Geometry instance.
    /// </summary>
    public object Convert(
        object value,
        Type targetType,
        object parameter,
        CultureInfo culture)
    {
        // A null value or a value of another type fails this pattern and gives an empty shape
        // instead of an exception, so the bound element draws nothing.
        if (value is not Adminbereich adminbereich)
        {
            return Geometry.Empty;
        }

        // Strings use WPF path markup. M starts a figure, L, H and V draw lines, A draws arcs, C
        // draws curves and Z closes a figure. Lowercase letters take coordinates relative to the
        // previous point, and one string can hold several figures, each opened by its own M. The
        // discard arm repeats the SettingsMixin string, so an unlisted enum value, such as a cast
        // integer, still gets that icon.
        string symbolText = adminbereich switch
        {
            Adminbereich.DispatcherMixin => "M 4,20 V 4 M 4,20 H 20 M 8,20 V 13 M 12.4,20 V 8.4 M 16.8,20 V 11",
            Adminbereich.HudMixin => "M 2,12 A 10,10 0 1 0 22,12 A 10,10 0 1 0 2,12 Z M12 2a14.5 14.5 0 0 0 0 20 14.5 14.5 0 0 0 0-20 M2 12h20",
            Adminbereich.NotificationMixin => "M 12,3 L 21.5,19.4 H 2.5 Z M 12,9.4 V 14.6 M 12,16.8 V 17",
            Adminbereich.EmployeeInfoMixin => "m3.173 8.18 11-5a2 2 0 0 1 2.647.993L18.56 8 M6 10V8 M6 14v1 M6 19v2 M 4,8 H 20 A 2,2 0 0 1 22,10 V 19 A 2,2 0 0 1 20,21 H 4 A 2,2 0 0 1 2,19 V 10 A 2,2 0 0 1 4,8 Z",
            Adminbereich.WorkoutTwinMixin => "M10 15H6a4 4 0 0 0-4 4v2 M14.305 16.53l.923-.382 M15.228 13.852l-.923-.383 M16.852 12.228l-.383-.923 M16.852 17.772l-.383.924 M19.148 12.228l.383-.923 M19.53 18.696l-.382-.924 M20.772 13.852l.924-.383 M20.772 16.148l.924.383 M 15,15 A 3,3 0 1 0 21,15 A 3,3 0 1 0 15,15 Z M 5,7 A 4,4 0 1 0 13,7 A 4,4 0 1 0 5,7 Z",
            Adminbereich.LepPreanmeldungMixin => "M2 6h4 M2 10h4 M2 14h4 M2 18h4 M 6,2 H 18 A 2,2 0 0 1 20,4 V 20 A 2,2 0 0 1 18,22 H 6 A 2,2 0 0 1 4,20 V 4 A 2,2 0 0 1 6,2 Z M15 2v20 M15 7h5 M15 12h5 M15 17h5",
            Adminbereich.DriverMusicMixin => "M 3.4,17.2 L 14.6,6 L 18,9.4 L 6.8,20.6 L 3.4,20.6 Z M 16,4.6 L 17.8,2.8 A 1.7,1.7 0 0 1 20.2,2.8 L 21.2,3.8 A 1.7,1.7 0 0 1 21.2,6.2 L 19.4,8 Z",
            Adminbereich.DriverManagementMixin => "M18 21V10a1 1 0 0 0-1-1H7a1 1 0 0 0-1 1v11 M22 19a2 2 0 0 1-2 2H4a2 2 0 0 1-2-2V8a2 2 0 0 1 1.132-1.803l7.95-3.974a2 2 0 0 1 1.837 0l7.948 3.974A2 2 0 0 1 22 8z M6 13h12 M6 17h12",
            Adminbereich.FuhrparkMixin => "M14 18V6a2 2 0 0 0-2-2H4a2 2 0 0 0-2 2v11a1 1 0 0 0 1 1h2 M15 18H9 M19 18h2a1 1 0 0 0 1-1v-3.65a1 1 0 0 0-.22-.624l-3.48-4.35A1 1 0 0 0 17.52 8H14 M 15,18 A 2,2 0 1 0 19,18 A 2,2 0 1 0 15,18 Z M 5,18 A 2,2 0 1 0 9,18 A 2,2 0 1 0 5,18 Z",
            Adminbereich.TelemetrieMixin => "M4 22V4a1 1 0 0 1 .4-.8A6 6 0 0 1 8 2c3 0 5 2 7.333 2q2 0 3.067-.8A1 1 0 0 1 20 4v10a1 1 0 0 1-.4.8A6 6 0 0 1 16 16c-3 0-5-2-8-2a6 6 0 0 0-4 1.528",
            Adminbereich.SettingsMixin => "M 12,9.2 A 2.8,2.8 0 1 0 12,14.8 A 2.8,2.8 0 1 0 12,9.2 Z M 10.6,2.8 H 13.4 L 13.9,5.4 L 16.1,6.4 L 18.3,5 L 20.3,7.6 L 18.7,9.6 L 19,12 L 18.7,14.4 L 20.3,16.4 L 18.3,19 L 16.1,17.6 L 13.9,18.6 L 13.4,21.2 H 10.6 L 10.1,18.6 L 7.9,17.6 L 5.7,19 L 3.7,16.4 L 5.3,14.4 L 5,12 L 5.3,9.6 L 3.7,7.6 L 5.7,5 L 7.9,6.4 L 10.1,5.4 Z",
            Adminbereich.ControlMixin => "M11 6a13 13 0 0 0 8.4-2.8A1 1 0 0 1 21 4v12a1 1 0 0 1-1.6.8A13 13 0 0 0 11 14H5a2 2 0 0 1-2-2V8a2 2 0 0 1 2-2z M6 14a12 12 0 0 0 2.4 7.2 2 2 0 0 0 3.2-2.4A8 8 0 0 1 10 14 M8 6v8",
            Adminbereich.LizenzMixin => "M 5,11 H 19 A 2,2 0 0 1 21,13 V 20 A 2,2 0 0 1 19,22 H 5 A 2,2 0 0 1 3,20 V 13 A 2,2 0 0 1 5,11 Z M7 11V7a5 5 0 0 1 10 0v4",
            Adminbereich.AdministrationMixin => "M 6,21 V 6.4 C 6,4.2 7.5,3 9.4,3 C 11.4,3 12.8,4.3 12.8,6.1 C 12.8,7.9 11.5,9 9.6,9 H 12 C 14.2,9 15.7,10.3 15.7,12.4 C 15.7,14.6 14.1,16 11.8,16 C 9.4,16 8,14.6 8,14.6",
            Adminbereich.LoggingMixin => "M16 14v2.2l1.6 1 M16 4h2a2 2 0 0 1 2 2v.832 M8 4H6a2 2 0 0 0-2 2v14a2 2 0 0 0 2 2h2 M 10,16 A 6,6 0 1 0 22,16 A 6,6 0 1 0 10,16 Z M 9,2 H 15 A 1,1 0 0 1 16,3 V 5 A 1,1 0 0 1 15,6 H 9 A 1,1 0 0 1 8,5 V 3 A 1,1 0 0 1 9,2 Z",
            Adminbereich.FeedbackMixin => "M9 3h6 M10 3v6.3a2 2 0 0 1-.4 1.2L4.5 18a2 2 0 0 0 1.6 3.2h11.8a2 2 0 0 0 1.6-3.2l-5.1-7.5a2 2 0 0 1-.4-1.2V3 M8.5 14.5h7",
            Adminbereich.UpdateMixin => "M 3,5 A 9,3 0 1 0 21,5 A 9,3 0 1 0 3,5 Z M3 5V19A9 3 0 0 0 21 19V5 M3 12A9 3 0 0 0 21 12",
            Adminbereich.ChangelogMixin => "M 4,4 H 20 V 16 H 13 L 9,20 V 16 H 4 Z M 8,8 H 16 M 8,12 H 13",
            _ => "M 12,9.2 A 2.8,2.8 0 1 0 12,14.8 A 2.8,2.8 0 1 0 12,9.2 Z M 10.6,2.8 H 13.4 L 13.9,5.4 L 16.1,6.4 L 18.3,5 L 20.3,7.6 L 18.7,9.6 L 19,12 L 18.7,14.4 L 20.3,16.4 L 18.3,19 L 16.1,17.6 L 13.9,18.6 L 13.4,21.2 H 10.6 L 10.1,18.6 L 7.9,17.6 L 5.7,19 L 3.7,16.4 L 5.3,14.4 L 5,12 L 5.3,9.6 L 3.7,7.6 L 5.7,5 L 7.9,6.4 L 10.1,5.4 Z",
        };

        // FormatException is the failure caught for a malformed string, and returning
        // Geometry.Empty keeps a bad entry from breaking the binding.
        try
        {
            return Geometry.Parse(symbolText);
        }
        catch (FormatException)
        {
            return Geometry.Empty;
        }
    }

    /// <summary>
    /// Throws on every call, so bindings that use this converter must not write back, which means
    /// OneWay or OneTime only.
    /// </summary>
    public object ConvertBack(
        object value,
        Type targetType,
        object parameter,
        CultureInfo culture) =>
        throw new NotSupportedException();
}
