// Stands in for the SkiaSharp.Extended.UI package's Lottie animation view, which needs SkiaSharp's
// MAUI handlers. Nothing draws here: the view holds the animation file and settings the XAML gives it.
using Microsoft.Maui.Controls;

namespace SkiaSharp.Extended.UI.Controls;

public enum SKLottieRepeatMode { Restart, Reverse }

public class SKLottieView : View
{
    public string? Source { get; set; }
    public int RepeatCount { get; set; }
    public SKLottieRepeatMode RepeatMode { get; set; }
    public bool IsAnimationEnabled { get; set; }
}
