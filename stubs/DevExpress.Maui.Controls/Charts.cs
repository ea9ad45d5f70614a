// Stand-in for DevExpress.Maui.Charts (not available here): a ChartView (bar series) and a PieChartView
// (pie series) that draw their points as text, one Label per point reading "argument: value (#colour)" in
// the point's colour, so the host's text screen shows series, points and colours. Each series takes its
// points from ItemsSource through ArgumentDataMember and ValueDataMember; a point's colour comes from the
// chart's Palette (one colour per series in a ChartView, one per point in a PieChartView).
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace DevExpress.Maui.Charts;

[ContentProperty(nameof(Series))]
public class ChartView : ContentView
{
    public static readonly BindableProperty PaletteProperty = BindableProperty.Create(nameof(Palette), typeof(Color[]),
        typeof(ChartView), null, propertyChanged: (b, _, _) => ((ChartView)b).Redraw());

    private readonly VerticalStackLayout _points = new();
    private readonly ObservableCollection<Series> _series = new();

    public ChartView()
    {
        Content = _points;
        _series.CollectionChanged += OnSeriesCollectionChanged;
    }

    public IList<Series> Series => _series;
    public Color[]? Palette { get => (Color[]?)GetValue(PaletteProperty); set => SetValue(PaletteProperty, value); }

    // Which palette entry colours a point.
    private protected virtual int PaletteIndex(int seriesIndex, int pointIndex) => seriesIndex;

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        foreach (var series in _series) SetInheritedBindingContext(series, BindingContext);
    }

    private void OnSeriesCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        foreach (Series series in e.OldItems ?? Array.Empty<Series>()) series.PropertyChanged -= OnSeriesPropertyChanged;
        foreach (Series series in e.NewItems ?? Array.Empty<Series>())
        {
            series.PropertyChanged += OnSeriesPropertyChanged;
            SetInheritedBindingContext(series, BindingContext);
        }
        Redraw();
    }

    private void OnSeriesPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e) => Redraw();

    private void Redraw()
    {
        _points.Children.Clear();
        var palette = Palette;
        for (var s = 0; s < _series.Count; s++)
        {
            var points = _series[s].Points();
            for (var p = 0; p < points.Count; p++)
            {
                var (argument, value) = points[p];
                // Without a Palette a point's label gets no colour and no hex in this stub, while
                // DevExpress's charts still colour their series from a default palette.
                var color = palette is { Length: > 0 } ? palette[PaletteIndex(s, p) % palette.Length] : null;
                _points.Children.Add(new Label
                {
                    Text = color == null ? $"{argument}: {value}" : $"{argument}: {value} ({color.ToArgbHex()})",
                    TextColor = color,
                });
            }
        }
    }
}

public class PieChartView : ChartView
{
    private protected override int PaletteIndex(int seriesIndex, int pointIndex) => pointIndex;
}

public abstract class Series : BindableObject
{
    public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable),
        typeof(Series), null);
    public static readonly BindableProperty ArgumentDataMemberProperty = BindableProperty.Create(nameof(ArgumentDataMember),
        typeof(string), typeof(Series), null);
    public static readonly BindableProperty ValueDataMemberProperty = BindableProperty.Create(nameof(ValueDataMember),
        typeof(string), typeof(Series), null);

    public IEnumerable? ItemsSource { get => (IEnumerable?)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
    public string? ArgumentDataMember { get => (string?)GetValue(ArgumentDataMemberProperty); set => SetValue(ArgumentDataMemberProperty, value); }
    public string? ValueDataMember { get => (string?)GetValue(ValueDataMemberProperty); set => SetValue(ValueDataMemberProperty, value); }

    // The points as text: (argument, value) per item of ItemsSource.
    internal List<(string Argument, string Value)> Points()
    {
        if (ItemsSource == null) return [];
        return ItemsSource.Cast<object?>()
            .Select(item => (Convert.ToString(Member(item, ArgumentDataMember)) ?? "", Convert.ToString(Member(item, ValueDataMember)) ?? ""))
            .ToList();
    }

    private static object? Member(object? item, string? name)
    {
        if (item == null || string.IsNullOrEmpty(name)) return null;
        return item.GetType().GetProperty(name)?.GetValue(item);
    }
}

public class BarSeries : Series
{
}

public class PieSeries : Series
{
}

public interface ICustomPointColorizer
{
    Color GetColor(ColoredPointInfo info);
    ILegendItemProvider? GetLegendItemProvider();
}

public interface ILegendItemProvider
{
}

public class ColoredPointInfo
{
    public string QualitativeArgument { get; } = "";
}
