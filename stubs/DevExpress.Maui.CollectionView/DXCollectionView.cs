// Stand-in for DevExpress.Maui.CollectionView (not available here): a list that shows ItemsSource through
// ItemTemplate (SelectedItemTemplate for the selected item) as real MAUI child views, one row per item in a
// VerticalStackLayout, each row's BindingContext being its item. It filters rows by FilterExpression,
// keeps SelectedItem, and raises Tap and SelectionChanged when a
// row's TapGestureRecognizer fires. PullToRefresh is raised by the host's screen through RaisePullToRefresh.
using System.Collections;
using DevExpress.Data.Filtering;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace DevExpress.Maui.CollectionView;

public class DXCollectionView : ContentView
{
    public static readonly BindableProperty ItemsSourceProperty = RebuildsRows(nameof(ItemsSource), typeof(IEnumerable));
    public static readonly BindableProperty ItemTemplateProperty = RebuildsRows(nameof(ItemTemplate), typeof(DataTemplate));
    public static readonly BindableProperty SelectedItemTemplateProperty = RebuildsRows(nameof(SelectedItemTemplate), typeof(DataTemplate));
    public static readonly BindableProperty FilterExpressionProperty = RebuildsRows(nameof(FilterExpression), typeof(CriteriaOperator));
    public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem),
        typeof(object), typeof(DXCollectionView), null, BindingMode.TwoWay, propertyChanged: OnSelectedItemChanged);
    public static readonly BindableProperty SelectionModeProperty = BindableProperty.Create(nameof(SelectionMode),
        typeof(SelectionMode), typeof(DXCollectionView), SelectionMode.None);
    public static readonly BindableProperty ItemSpacingProperty = BindableProperty.Create(nameof(ItemSpacing),
        typeof(double), typeof(DXCollectionView), 0d,
        propertyChanged: (b, _, n) => ((DXCollectionView)b)._rows.Spacing = (double)n);
    public static readonly BindableProperty IsPullToRefreshEnabledProperty = BindableProperty.Create(nameof(IsPullToRefreshEnabled),
        typeof(bool), typeof(DXCollectionView), false);
    public static readonly BindableProperty IsRefreshingProperty = BindableProperty.Create(nameof(IsRefreshing),
        typeof(bool), typeof(DXCollectionView), false);
    public static readonly BindableProperty IndicatorColorProperty = BindableProperty.Create(nameof(IndicatorColor),
        typeof(Color), typeof(DXCollectionView), null);
    public static readonly BindableProperty IsScrollBarVisibleProperty = BindableProperty.Create(nameof(IsScrollBarVisible),
        typeof(bool), typeof(DXCollectionView), true);

    /// <summary>
    /// Rows sit in a VerticalStackLayout with no ScrollView around it, so this stub never scrolls
    /// and IsScrollBarVisible and IndicatorColor are only stored, unlike DevExpress's
    /// DXCollectionView, which scrolls its rows.
    /// </summary>
    private readonly VerticalStackLayout _rows = new();

    public DXCollectionView() => Content = _rows;

    public IEnumerable? ItemsSource { get => (IEnumerable?)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
    public DataTemplate? ItemTemplate { get => (DataTemplate?)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
    public DataTemplate? SelectedItemTemplate { get => (DataTemplate?)GetValue(SelectedItemTemplateProperty); set => SetValue(SelectedItemTemplateProperty, value); }
    public CriteriaOperator? FilterExpression { get => (CriteriaOperator?)GetValue(FilterExpressionProperty); set => SetValue(FilterExpressionProperty, value); }
    public object? SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
    public SelectionMode SelectionMode { get => (SelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
    public double ItemSpacing { get => (double)GetValue(ItemSpacingProperty); set => SetValue(ItemSpacingProperty, value); }
    public bool IsPullToRefreshEnabled { get => (bool)GetValue(IsPullToRefreshEnabledProperty); set => SetValue(IsPullToRefreshEnabledProperty, value); }
    public bool IsRefreshing { get => (bool)GetValue(IsRefreshingProperty); set => SetValue(IsRefreshingProperty, value); }
    public Color? IndicatorColor { get => (Color?)GetValue(IndicatorColorProperty); set => SetValue(IndicatorColorProperty, value); }
    public bool IsScrollBarVisible { get => (bool)GetValue(IsScrollBarVisibleProperty); set => SetValue(IsScrollBarVisibleProperty, value); }

    public event EventHandler<CollectionViewGestureEventArgs>? Tap;
    public event EventHandler<CollectionViewSelectionChangedEventArgs>? SelectionChanged;
    public event EventHandler? PullToRefresh;

    // For the host's screen: the user pulled the list down. Does nothing while pull-to-refresh is disabled.
    public void RaisePullToRefresh()
    {
        if (!IsPullToRefreshEnabled) return;
        IsRefreshing = true;
        PullToRefresh?.Invoke(this, EventArgs.Empty);
    }

    private static BindableProperty RebuildsRows(string name, Type type) => BindableProperty.Create(name, type,
        typeof(DXCollectionView), null, propertyChanged: (b, _, _) => ((DXCollectionView)b).RequestRebuild());

    private static void OnSelectedItemChanged(BindableObject bindable, object? oldValue, object? newValue)
    {
        var view = (DXCollectionView)bindable;
        if (view.SelectedItemTemplate != null) view.RequestRebuild();
        view.SelectionChanged?.Invoke(view, new CollectionViewSelectionChangedEventArgs(
            newValue == null ? [] : [newValue]));
    }

    // The rows are views, so like the device it throws when ItemsSource or the rows change off the UI thread.
    private void RequestRebuild()
    {
        if (!Microsoft.Maui.ApplicationModel.MainThread.IsMainThread)
            throw new InvalidOperationException("Only the original thread that created a view hierarchy can touch its views.");
        Rebuild();
    }

    private void Rebuild()
    {
        _rows.Children.Clear();
        if (ItemsSource is not { } source) return;
        var filter = FilterExpression;
        foreach (var item in source.Cast<object?>().ToList())
            if (filter == null || filter.Fits(item)) _rows.Children.Add(CreateRow(item));
    }

    private View CreateRow(object? item)
    {
        var template = SelectedItemTemplate != null && item != null && Equals(item, SelectedItem) ? SelectedItemTemplate : ItemTemplate;
        var row = (View)template!.CreateContent();
        row.BindingContext = item;
        row.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => OnRowTapped(item)) });
        return row;
    }

    private void OnRowTapped(object? item)
    {
        if (SelectionMode != SelectionMode.None) SelectedItem = item;
        Tap?.Invoke(this, new CollectionViewGestureEventArgs(item));
    }
}

public class CollectionViewGestureEventArgs : EventArgs
{
    internal CollectionViewGestureEventArgs(object? item) => Item = item;

    public object? Item { get; }
}

public class CollectionViewSelectionChangedEventArgs : EventArgs
{
    /// <summary>
    /// Only AddedItems is carried here, holding just the new SelectedItem or nothing when it is
    /// cleared, whereas DevExpress's selection args also report RemovedItems.
    /// </summary>
    internal CollectionViewSelectionChangedEventArgs(IReadOnlyList<object> addedItems) => AddedItems = addedItems;

    public IReadOnlyList<object> AddedItems { get; }
}
