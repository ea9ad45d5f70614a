// Stand-in for DevExpress.Maui.Editors' value editors (not available here): date, time, number and
// drop-down pickers as MAUI Views that hold their value in bindable properties and raise DateChanged /
// TimeChanged when it changes. The host's screen sets the value as the user would pick it.
using System.Collections;
using Microsoft.Maui.Controls;

namespace DevExpress.Maui.Editors;

public class DateEdit : View
{
    public static readonly BindableProperty DateProperty = EditorProperty.Create<DateTime?, DateEdit>(nameof(Date),
        propertyChanged: (b, _, _) => ((DateEdit)b).DateChanged?.Invoke(b, EventArgs.Empty));
    public static readonly BindableProperty MinDateProperty = EditorProperty.Create<DateTime?, DateEdit>(nameof(MinDate));
    public static readonly BindableProperty MaxDateProperty = EditorProperty.Create<DateTime?, DateEdit>(nameof(MaxDate));

    public DateTime? Date { get => (DateTime?)GetValue(DateProperty); set => SetValue(DateProperty, value); }
    public DateTime? MinDate { get => (DateTime?)GetValue(MinDateProperty); set => SetValue(MinDateProperty, value); }
    public DateTime? MaxDate { get => (DateTime?)GetValue(MaxDateProperty); set => SetValue(MaxDateProperty, value); }

    public event EventHandler? DateChanged;
}

// The time of day is kept as a DateTime, as the pages read it (Time.Value.Hour).
public class TimeEdit : View
{
    public static readonly BindableProperty TimeProperty = EditorProperty.Create<DateTime?, TimeEdit>(nameof(Time),
        propertyChanged: (b, _, _) => ((TimeEdit)b).TimeChanged?.Invoke(b, EventArgs.Empty));

    public DateTime? Time { get => (DateTime?)GetValue(TimeProperty); set => SetValue(TimeProperty, value); }

    public event EventHandler? TimeChanged;
}

public class NumericEdit : View
{
    public static readonly BindableProperty ValueProperty = EditorProperty.Create<decimal?, NumericEdit>(nameof(Value));
    public static readonly BindableProperty PlaceholderTextProperty = EditorProperty.Create<string?, NumericEdit>(nameof(PlaceholderText));
    public static readonly BindableProperty LabelTextProperty = EditorProperty.Create<string?, NumericEdit>(nameof(LabelText));

    public decimal? Value { get => (decimal?)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
    public string? PlaceholderText { get => (string?)GetValue(PlaceholderTextProperty); set => SetValue(PlaceholderTextProperty, value); }
    public string? LabelText { get => (string?)GetValue(LabelTextProperty); set => SetValue(LabelTextProperty, value); }
}

public class ComboBoxEdit : View
{
    public IList? ItemsSource { get; set; }
    public int SelectedIndex { get; set; } = -1;
    public object? SelectedItem => SelectedIndex >= 0 && SelectedIndex < (ItemsSource?.Count ?? 0) ? ItemsSource![SelectedIndex] : null;
}
