// Stand-in for DevExpress.Maui.Editors' text editors (not available here): TextEdit is a MAUI Entry and
// MultilineEdit a MAUI Editor underneath, so typing, Text, TextChanged, Focused/Unfocused, CursorPosition,
// Keyboard and ReturnType behave as MAUI's. PlaceholderText sets the Entry's or Editor's Placeholder; the
// box's looks that the pages set (icons, borders, font sizes, label) are kept as plain bindable properties.
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace DevExpress.Maui.Editors;

public class TextEdit : Entry
{
    public static readonly BindableProperty PlaceholderTextProperty = EditorProperty.Create<string?, TextEdit>(nameof(PlaceholderText),
        propertyChanged: (b, _, n) => ((TextEdit)b).Placeholder = (string?)n);
    /// <summary>
    /// These properties are only stored. This stub draws no start icon, border, label or box
    /// padding, and TextFontSize does not change the Entry's FontSize, unlike DevExpress's
    /// TextEdit, which draws these looks around its box.
    /// </summary>
    public static readonly BindableProperty StartIconProperty = EditorProperty.Create<ImageSource?, TextEdit>(nameof(StartIcon));
    public static readonly BindableProperty StartIconColorProperty = EditorProperty.Create<Color?, TextEdit>(nameof(StartIconColor));
    public static readonly BindableProperty ClearIconColorProperty = EditorProperty.Create<Color?, TextEdit>(nameof(ClearIconColor));
    public static readonly BindableProperty TextFontSizeProperty = EditorProperty.Create<double, TextEdit>(nameof(TextFontSize));
    public static readonly BindableProperty LabelFontSizeProperty = EditorProperty.Create<double, TextEdit>(nameof(LabelFontSize));
    public static readonly BindableProperty BorderThicknessProperty = EditorProperty.Create<double, TextEdit>(nameof(BorderThickness));
    public static readonly BindableProperty DisabledBorderThicknessProperty = EditorProperty.Create<double, TextEdit>(nameof(DisabledBorderThickness));
    public static readonly BindableProperty BorderColorProperty = EditorProperty.Create<Color?, TextEdit>(nameof(BorderColor));
    public static readonly BindableProperty FocusedBorderColorProperty = EditorProperty.Create<Color?, TextEdit>(nameof(FocusedBorderColor));
    public static readonly BindableProperty DisabledBorderColorProperty = EditorProperty.Create<Color?, TextEdit>(nameof(DisabledBorderColor));
    public static readonly BindableProperty BoxPaddingProperty = EditorProperty.Create<Thickness, TextEdit>(nameof(BoxPadding));
    public static readonly BindableProperty IconVerticalAlignmentProperty = EditorProperty.Create<TextAlignment, TextEdit>(nameof(IconVerticalAlignment), TextAlignment.Center);
    public static readonly BindableProperty TextVerticalAlignmentProperty = EditorProperty.Create<TextAlignment, TextEdit>(nameof(TextVerticalAlignment), TextAlignment.Center);

    public string? PlaceholderText { get => (string?)GetValue(PlaceholderTextProperty); set => SetValue(PlaceholderTextProperty, value); }
    public ImageSource? StartIcon { get => (ImageSource?)GetValue(StartIconProperty); set => SetValue(StartIconProperty, value); }
    public Color? StartIconColor { get => (Color?)GetValue(StartIconColorProperty); set => SetValue(StartIconColorProperty, value); }
    public Color? ClearIconColor { get => (Color?)GetValue(ClearIconColorProperty); set => SetValue(ClearIconColorProperty, value); }
    public double TextFontSize { get => (double)GetValue(TextFontSizeProperty); set => SetValue(TextFontSizeProperty, value); }
    public double LabelFontSize { get => (double)GetValue(LabelFontSizeProperty); set => SetValue(LabelFontSizeProperty, value); }
    public double BorderThickness { get => (double)GetValue(BorderThicknessProperty); set => SetValue(BorderThicknessProperty, value); }
    public double DisabledBorderThickness { get => (double)GetValue(DisabledBorderThicknessProperty); set => SetValue(DisabledBorderThicknessProperty, value); }
    public Color? BorderColor { get => (Color?)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
    public Color? FocusedBorderColor { get => (Color?)GetValue(FocusedBorderColorProperty); set => SetValue(FocusedBorderColorProperty, value); }
    public Color? DisabledBorderColor { get => (Color?)GetValue(DisabledBorderColorProperty); set => SetValue(DisabledBorderColorProperty, value); }
    public Thickness BoxPadding { get => (Thickness)GetValue(BoxPaddingProperty); set => SetValue(BoxPaddingProperty, value); }
    public TextAlignment IconVerticalAlignment { get => (TextAlignment)GetValue(IconVerticalAlignmentProperty); set => SetValue(IconVerticalAlignmentProperty, value); }
    public TextAlignment TextVerticalAlignment { get => (TextAlignment)GetValue(TextVerticalAlignmentProperty); set => SetValue(TextVerticalAlignmentProperty, value); }
}

public class MultilineEdit : Editor
{
    public static readonly BindableProperty PlaceholderTextProperty = EditorProperty.Create<string?, MultilineEdit>(nameof(PlaceholderText),
        propertyChanged: (b, _, n) => ((MultilineEdit)b).Placeholder = (string?)n);

    public string? PlaceholderText { get => (string?)GetValue(PlaceholderTextProperty); set => SetValue(PlaceholderTextProperty, value); }
}

internal static class EditorProperty
{
    public static BindableProperty Create<TValue, TOwner>(string name, TValue defaultValue = default!,
        BindingMode mode = BindingMode.OneWay, BindableProperty.BindingPropertyChangedDelegate? propertyChanged = null)
        => BindableProperty.Create(name, typeof(TValue), typeof(TOwner), defaultValue, mode, propertyChanged: propertyChanged);
}
