// Stand-in for the polar chart elements that qualificationIndicatorsView.xaml takes from the
// DevExpress.Maui.Controls namespace (not available here): just the types and properties that XAML sets, so
// the page loads. The chart itself is the text ChartView of DevExpress.Maui.Charts; a series without
// ItemsSource, as in that page, draws nothing.
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace DevExpress.Maui.Controls;

public class ChartView : DevExpress.Maui.Charts.ChartView
{
    public IList<TextAnnotation> Annotations { get; } = new List<TextAnnotation>();
    public PolarDiagram? Diagram { get; set; }
}

public class PolarBarStackedSeries : DevExpress.Maui.Charts.Series
{
    public PolarAngularAxisY? AngleAxisY { get; set; }
    public PolarRadialAxisX? RadiusAxisX { get; set; }
    public PolarBarSeriesStackedBehavior? Behavior { get; set; }
}

public class PolarBarSeriesStackedBehavior
{
    public CornerRadius BarCornerRadius { get; set; }
    public double Padding { get; set; }
    public double BarWidth { get; set; }
}

public enum AnnotationAlignment
{
    Near,
    Center,
    Far,
}

public class TextAnnotation : Element
{
    public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(object), typeof(TextAnnotation));
    public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(object), typeof(TextAnnotation));

    public Point Point { get; set; }
    public object? Title { get => GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
    public string? Font { get; set; }
    public object? Value { get => GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
    public AnnotationAlignment HorizontalAlignment { get; set; }
}

public class PolarDiagram
{
    public Thickness Padding { get; set; }
    public PolarAngularAxisY? AngularAxisY { get; set; }
    public PolarRadialAxisX? RadialAxisX { get; set; }
}

public class PolarAngularAxisY : Element
{
    public Color? BackgroundColor { get; set; }
}

public class PolarRadialAxisX : Element
{
    public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(object), typeof(PolarRadialAxisX));

    public object? Title { get => GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
    public AxisVisibility? Visibility { get; set; }
}

public class AxisVisibility
{
}
