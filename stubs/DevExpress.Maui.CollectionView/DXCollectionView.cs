// Stand-in for DevExpress.Maui.CollectionView (not available here): a list that shows ItemsSource through
// ItemTemplate (SelectedItemTemplate for the selected item) as real MAUI child views, one row per item in a
// VerticalStackLayout, each row's BindingContext being its item. It filters rows by FilterExpression,
// follows INotifyCollectionChanged sources, keeps SelectedItem, and raises Tap and SelectionChanged when a
// row's TapGestureRecognizer fires. PullToRefresh is raised by the host's screen through RaisePullToRefresh.
using System.Collections;
using System.Collections.Specialized;
using DevExpress.Data.Filtering;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;

namespace DevExpress.Maui.CollectionView;

public class DXCollectionView : ContentView
{
    public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource),
        typeof(IEnumerable), typeof(DXCollectionView), null, propertyChanged: OnItemsSourceChanged);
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
        typeof(bool), typeof(DXCollectionView), false, BindingMode.TwoWay);
    public static readonly BindableProperty IndicatorColorProperty = BindableProperty.Create(nameof(IndicatorColor),
        typeof(Color), typeof(DXCollectionView), null);
    public static readonly BindableProperty IsScrollBarVisibleProperty = BindableProperty.Create(nameof(IsScrollBarVisible),
        typeof(bool), typeof(DXCollectionView), true);

    private readonly VerticalStackLayout _rows = new();
    private INotifyCollectionChanged? _observed;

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

    private static void OnItemsSourceChanged(BindableObject bindable, object? oldValue, object? newValue)
    {
        var view = (DXCollectionView)bindable;
        if (view._observed != null) view._observed.CollectionChanged -= view.OnSourceCollectionChanged;
        view._observed = newValue as INotifyCollectionChanged;
        if (view._observed != null) view._observed.CollectionChanged += view.OnSourceCollectionChanged;
        view.RequestRebuild();
    }

    private void OnSourceCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e) => RequestRebuild();

    private static void OnSelectedItemChanged(BindableObject bindable, object? oldValue, object? newValue)
    {
        var view = (DXCollectionView)bindable;
        if (view.SelectedItemTemplate != null) view.RequestRebuild();
        view.SelectionChanged?.Invoke(view, new CollectionViewSelectionChangedEventArgs(
            oldValue == null ? [] : [oldValue], newValue == null ? [] : [newValue]));
    }

    // The pages sometimes set ItemsSource from a worker thread; the rows are then rebuilt on the UI thread.
    private void RequestRebuild()
    {
        IDispatcher? dispatcher = null;
        try { dispatcher = Dispatcher; } catch (InvalidOperationException) { }
        if (dispatcher is { IsDispatchRequired: true }) dispatcher.Dispatch(Rebuild);
        else Rebuild();
    }

    private void Rebuild()
    {
        _rows.Children.Clear();
        if (ItemsSource is not { } source) return;
        var filter = FilterExpression;
        var index = 0;
        foreach (var item in source.Cast<object?>().ToList())
        {
            if (filter == null || filter.Fits(item)) _rows.Children.Add(CreateRow(item, index));
            index++;
        }
    }

    private View CreateRow(object? item, int index)
    {
        var template = SelectedItemTemplate != null && item != null && Equals(item, SelectedItem) ? SelectedItemTemplate : ItemTemplate;
        if (template is DataTemplateSelector selector) template = selector.SelectTemplate(item, this);
        var content = template?.LoadTemplate != null ? template.CreateContent() : null;
        // A template may wrap its view in a ViewCell; a missing or empty template shows the item's text.
#pragma warning disable CS0618 // ViewCell is obsolete, but a template may still hold one
        var row = content as View ?? (content as ViewCell)?.View ?? new Label { Text = item?.ToString() };
#pragma warning restore CS0618
        row.BindingContext = item;
        row.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => OnRowTapped(item, index)) });
        return row;
    }

    private void OnRowTapped(object? item, int index)
    {
        if (SelectionMode != SelectionMode.None) SelectedItem = item;
        Tap?.Invoke(this, new CollectionViewGestureEventArgs(item, index));
    }
}

public class CollectionViewGestureEventArgs : EventArgs
{
    internal CollectionViewGestureEventArgs(object? item, int itemHandle)
    {
        Item = item;
        ItemHandle = itemHandle;
    }

    public object? Item { get; }
    // The item's position in ItemsSource.
    public int ItemHandle { get; }
}

public class CollectionViewSelectionChangedEventArgs : EventArgs
{
    internal CollectionViewSelectionChangedEventArgs(IReadOnlyList<object> removedItems, IReadOnlyList<object> addedItems)
    {
        RemovedItems = removedItems;
        AddedItems = addedItems;
    }

    public IReadOnlyList<object> AddedItems { get; }
    public IReadOnlyList<object> RemovedItems { get; }
}
