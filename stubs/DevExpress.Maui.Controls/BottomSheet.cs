// Stand-in for DevExpress.Maui.Controls' BottomSheet (not available here): a ContentView that the pages
// open and close through State; it is visible exactly while State is not Hidden.
using Microsoft.Maui.Controls;

namespace DevExpress.Maui.Controls;

public enum BottomSheetState
{
    Hidden,
    FullExpanded,
}

public class BottomSheet : ContentView
{
    public static readonly BindableProperty StateProperty = BindableProperty.Create(nameof(State), typeof(BottomSheetState),
        typeof(BottomSheet), BottomSheetState.Hidden,
        propertyChanged: (b, _, n) => ((BottomSheet)b).IsVisible = (BottomSheetState)n != BottomSheetState.Hidden);

    public BottomSheet() => IsVisible = false;

    public BottomSheetState State { get => (BottomSheetState)GetValue(StateProperty); set => SetValue(StateProperty, value); }
}
