// Stand-in for DevExpress.Maui.Editors' value editors (not available here): date, time, number and
// drop-down pickers as MAUI Views that hold their value in bindable properties and raise DateChanged /
// TimeChanged when it changes. The host's screen sets the value as the user would pick it.
using System.Collections;
using Microsoft.Maui.Controls;

namespace DevExpress.Maui.Editors;

public class DateEdit : View
{
    public static readonly BindableProperty DateProperty = EditorProperty.Create<DateTime?, DateEdit>(nameof(Date),
        mode: BindingMode.TwoWay, propertyChanged: (b, o, n) =>
            ((DateEdit)b).DateChanged?.Invoke(b, new ValueChangedEventArgs<DateTime?>((DateTime?)o, (DateTime?)n)));
    public static readonly BindableProperty MinDateProperty = EditorProperty.Create<DateTime?, DateEdit>(nameof(MinDate));
    public static readonly BindableProperty MaxDateProperty = EditorProperty.Create<DateTime?, DateEdit>(nameof(MaxDate));

    public DateTime? Date { get => (DateTime?)GetValue(DateProperty); set => SetValue(DateProperty, value); }
    public DateTime? MinDate { get => (DateTime?)GetValue(MinDateProperty); set => SetValue(MinDateProperty, value); }
    public DateTime? MaxDate { get => (DateTime?)GetValue(MaxDateProperty); set => SetValue(MaxDateProperty, value); }

    public event EventHandler<ValueChangedEventArgs<DateTime?>>? DateChanged;
}

// The time of day is kept as a DateTime, as the pages read it (Time.Value.Hour).
public class TimeEdit : View
{
    public static readonly BindableProperty TimeProperty = EditorProperty.Create<DateTime?, TimeEdit>(nameof(Time),
        mode: BindingMode.TwoWay, propertyChanged: (b, o, n) =>
            ((TimeEdit)b).TimeChanged?.Invoke(b, new ValueChangedEventArgs<DateTime?>((DateTime?)o, (DateTime?)n)));

    public DateTime? Time { get => (DateTime?)GetValue(TimeProperty); set => SetValue(TimeProperty, value); }

    public event EventHandler<ValueChangedEventArgs<DateTime?>>? TimeChanged;
}

public class NumericEdit : View
{
    public static readonly BindableProperty ValueProperty = EditorProperty.Create<decimal?, NumericEdit>(nameof(Value), mode: BindingMode.TwoWay);
    public static readonly BindableProperty PlaceholderTextProperty = EditorProperty.Create<string?, NumericEdit>(nameof(PlaceholderText));
    public static readonly BindableProperty LabelTextProperty = EditorProperty.Create<string?, NumericEdit>(nameof(LabelText));

    public decimal? Value { get => (decimal?)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
    public string? PlaceholderText { get => (string?)GetValue(PlaceholderTextProperty); set => SetValue(PlaceholderTextProperty, value); }
    public string? LabelText { get => (string?)GetValue(LabelTextProperty); set => SetValue(LabelTextProperty, value); }
}

// SelectedItem and SelectedIndex follow each other within ItemsSource; -1 / null is no selection.
public class ComboBoxEdit : View
{
    public static readonly BindableProperty ItemsSourceProperty = EditorProperty.Create<IList?, ComboBoxEdit>(nameof(ItemsSource),
        propertyChanged: (b, _, _) => ((ComboBoxEdit)b).SyncIndex());
    public static readonly BindableProperty SelectedItemProperty = EditorProperty.Create<object?, ComboBoxEdit>(nameof(SelectedItem),
        mode: BindingMode.TwoWay, propertyChanged: (b, _, _) => ((ComboBoxEdit)b).SyncIndex());
    public static readonly BindableProperty SelectedIndexProperty = EditorProperty.Create<int, ComboBoxEdit>(nameof(SelectedIndex), -1,
        BindingMode.TwoWay, (b, _, n) => ((ComboBoxEdit)b).SyncItem((int)n));

    public IList? ItemsSource { get => (IList?)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
    public object? SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
    public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }

    private void SyncIndex()
    {
        var index = ItemsSource?.IndexOf(SelectedItem) ?? -1;
        // An item that is not among the items is dropped, once there are items to look in.
        if (index < 0 && SelectedItem != null && ItemsSource != null) SelectedItem = null;
        else SelectedIndex = index;
    }

    private void SyncItem(int index)
    {
        if (ItemsSource == null) return;
        SelectedItem = index >= 0 && index < ItemsSource.Count ? ItemsSource[index] : null;
    }
}

public class ValueChangedEventArgs<T> : EventArgs
{
    internal ValueChangedEventArgs(T oldValue, T newValue)
    {
        OldValue = oldValue;
        NewValue = newValue;
    }

    public T OldValue { get; }
    public T NewValue { get; }
}
