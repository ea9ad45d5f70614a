// Stands in for the Android device's display and touch screen: prints the current page as text and
// carries out the user's typed commands on it, as touches and keystrokes through MAUI's own controls.
// Runs on the device's UI thread.
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using DevExpress.Maui.CollectionView;
using DevExpress.Maui.Controls;
using DevExpress.Maui.Editors;
using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace AndroidHost;

static class Screen
{
    public const string Help = """
        commands (a <name> is an element's x:Name; quote a name or text with spaces: "User name"):
          type <name|placeholder> <text>   type into an entry or editor; set a date (yyyy-MM-dd), time (HH:mm),
                                           number or a choice (its number from 1, or its text)
          tap <name|text>                  tap a button, image button, toolbar item, tab, or a tappable element
                                           (a label inside one taps it)
          row [list] <n>                   tap row n (from 1) of a list
          swipe [carousel] <n>             swipe a carousel to item n (from 1)
          refresh [list]                   pull a list down to refresh it
                                           (without a name: the first list or carousel on the screen)
          back                             the system back button
          answer <button>                  answer the open dialog
          screen                           print the screen again
          help                             this text
          quit                             close the app and turn the device off
        """;

    static readonly ConditionalWeakTable<CarouselView, Dictionary<object, View>> CarouselItems = new();
    static readonly MethodInfo SendTapped = typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.NonPublic | BindingFlags.Instance)!;

    // ---- What the screen shows ----

    public static string Render(AndroidDevice device)
    {
        var s = new StringBuilder();
        var page = device.CurrentPageOnUi;
        s.AppendLine($"== {page?.Title} ({page?.GetType().Name ?? "no page"}) ==");
        if (page?.ToolbarItems.Count > 0) s.AppendLine("toolbar: " + string.Join(" ", page.ToolbarItems.Select(t => $"[{Tag("", Name(t), t.Text)}]")));
        if (Tabs(device).Count > 1 && page != null && Shell.GetTabBarIsVisible(page))
            s.AppendLine("tabs: " + string.Join(" ", Tabs(device).Select(t => $"[{t.Title}{(t == ((Shell)device.Window!.Page!).CurrentItem.CurrentItem ? "*" : "")}]")));
        if (page != null) Show(page, "", s);
        lock (device.Dialogs)
            foreach (var d in device.Dialogs.Take(1))
            {
                s.AppendLine($"+-- dialog: {d.Title}");
                if (!string.IsNullOrEmpty(d.Message)) s.AppendLine("| " + d.Message.Replace("\n", "\n| "));
                s.AppendLine("| " + string.Join(" ", d.Buttons.Select(b => $"[{b}]")));
            }
        lock (device.Lines)
            if (device.Lines.Count > 0) s.AppendLine("-- device --").AppendLine(string.Join("\n", device.Lines));
        return s.ToString().TrimEnd('\n');
    }

    static void Show(Element e, string indent, StringBuilder s)
    {
        var name = Name(e);
        switch (e)
        {
            case DXCollectionView list:
                var rows = Rows(list);
                s.AppendLine($"{indent}list {name}:{(rows.Count == 0 ? " (empty)" : "")}");
                for (var i = 0; i < rows.Count; i++) s.AppendLine($"{indent}  {i + 1}. {string.Join(" | ", Texts(rows[i]))}");
                return;
            case CarouselView carousel:
                var items = Items(carousel);
                s.AppendLine($"{indent}carousel {name} {carousel.Position + 1}/{items.Count}:");
                if (CarouselItem(carousel) is { } item) Show(item, indent + "  ", s);
                return;
            case BottomSheet:
                s.AppendLine($"{indent}sheet {name}:");
                indent += "  ";
                break;
            case Label label:
                if (label.Text is { Length: > 0 } text) s.AppendLine(indent + text);
                return;
            case Button button:
                s.AppendLine($"{indent}[{Tag("button", name, button.Text)}]{(button.IsEnabled ? "" : " (disabled)")}");
                return;
            case ImageButton:
                s.AppendLine($"{indent}[{Tag("imagebutton", name, null)}]");
                return;
            case Image image:
                if (image.Source is { } source)
                    s.AppendLine($"{indent}[{Tag("image", name, source is FileImageSource f ? f.File : "stream")}]");
                return;
            case ProgressBar bar:
                s.AppendLine($"{indent}[{Tag("progress", name, $"{bar.Progress * 100:0}% {ColorName(bar.ProgressColor)}")}]");
                return;
            case InputView input:
                var shown = string.IsNullOrEmpty(input.Text) ? $"({input.Placeholder})"
                    : input is Entry { IsPassword: true } ? new string('*', input.Text.Length) : $"\"{input.Text}\"";
                s.AppendLine($"{indent}[{Tag("entry", name, shown)}]");
                return;
            case WebView web:
                s.AppendLine($"{indent}[{Tag("web", name, (web.Source as UrlWebViewSource)?.Url)}]");
                return;
            case DateEdit or TimeEdit or NumericEdit or ComboBoxEdit:
                s.AppendLine($"{indent}[{Tag(e.GetType().Name.Replace("Edit", "").ToLowerInvariant(), name, Value(e))}]");
                return;
        }
        if (IsTappable(e))
        {
            s.AppendLine($"{indent}[{Tag("tap", name, null)}]");
            indent += "  ";
        }
        foreach (var child in Children(e)) Show(child, indent, s);
    }

    static string Value(Element e) => e switch
    {
        DateEdit d => d.Date?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) ?? "()",
        TimeEdit t => t.Time?.ToString("HH:mm", CultureInfo.InvariantCulture) ?? "()",
        NumericEdit n => n.Value?.ToString(CultureInfo.InvariantCulture) ?? $"({n.PlaceholderText})",
        ComboBoxEdit c => $"{c.SelectedItem ?? "()"} of " + string.Join(" | ", c.ItemsSource?.Cast<object>() ?? []),
        _ => "",
    };

    /// <summary>A colour by its name in Colors ("White"), or its hex value.</summary>
    static string? ColorName(Microsoft.Maui.Graphics.Color? c) =>
        typeof(Colors).GetFields().FirstOrDefault(f => Equals(f.GetValue(null), c))?.Name ?? c?.ToArgbHex();

    /// <summary>The texts a row shows: its labels.</summary>
    static IEnumerable<string> Texts(Element e) => e switch
    {
        Label l => l.Text is { Length: > 0 } t ? [t] : [],
        _ => Children(e).SelectMany(Texts),
    };

    /// <summary>The visible children, as the platform would draw them; a carousel shows its current item.</summary>
    static IEnumerable<Element> Children(Element e) => e is CarouselView c
        ? CarouselItem(c) is { } item ? [item] : []
        : ((IVisualTreeElement)e).GetVisualChildren().OfType<VisualElement>().Where(v => v.IsVisible);

    static List<View> Rows(DXCollectionView list) =>
        [.. Children(list).SelectMany(Children).OfType<View>()];

    static List<object> Items(CarouselView c) => c.ItemsSource?.Cast<object>().ToList() ?? [];

    /// <summary>The carousel's current item through its ItemTemplate, made once per item as the platform's adapter does.</summary>
    static View? CarouselItem(CarouselView c)
    {
        var items = Items(c);
        if (c.Position < 0 || c.Position >= items.Count) return null;
        var made = CarouselItems.GetOrCreateValue(c);
        var item = items[c.Position];
        if (!made.TryGetValue(item, out var view))
        {
            var template = c.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, c) : c.ItemTemplate;
            view = template?.CreateContent() as View ?? new Label { Text = item.ToString() };
            view.BindingContext = item;
            c.AddLogicalChild(view);
            made[item] = view;
        }
        return view;
    }

    static bool IsTappable(Element e) => e is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

    static string Name(Element e) => e.StyleId ?? "";

    /// <summary>"kind name: text", leaving out what is empty.</summary>
    static string Tag(string kind, string name, string? text)
    {
        var head = $"{kind} {name}".Trim();
        return string.IsNullOrEmpty(text) ? head : name == "" ? $"{head} {text}".Trim() : $"{head}: {text}";
    }

    static List<ShellSection> Tabs(AndroidDevice device) =>
        device.Window?.Page is Shell { CurrentItem: { } item } ? [.. item.Items.Where(t => t.IsVisible)] : [];

    // ---- What the user does ----

    /// <summary>Carries out one command; returns what it has to say (an error, help), or null.</summary>
    public static string? Execute(AndroidDevice device, string command)
    {
        var words = Split(command);
        if (words.Count == 0) return null;
        var page = device.CurrentPageOnUi;
        string Rest(int from) => string.Join(" ", words.Skip(from));
        bool dialogOpen;
        lock (device.Dialogs) dialogOpen = device.Dialogs.Count > 0;
        switch (words[0].ToLowerInvariant())
        {
            case "help": return Help;
            case "screen": return null;
            case "quit": device.Stop(); return "the device is off";
            case "answer":
                Dialog? dialog;
                lock (device.Dialogs) dialog = device.Dialogs.FirstOrDefault();
                if (dialog == null) return "! no dialog is open";
                var button = dialog.Buttons.FirstOrDefault(b => Same(b, Rest(1)));
                if (button == null) return $"! the dialog has no button '{Rest(1)}'";
                lock (device.Dialogs) device.Dialogs.Remove(dialog);
                dialog.Answer(button);
                return null;
        }
        if (dialogOpen) return "! a dialog is open: answer it first";
        if (page == null) return "! no page is shown";
        switch (words[0].ToLowerInvariant())
        {
            case "back":
                // When nothing handles back, only a line is printed. The app keeps running and its
                // page stays shown, where Android would put the app in the background.
                if (!(device.Window?.Page ?? page).SendBackButtonPressed()) Console.WriteLine("[system] back: the app goes to the background");
                return null;
            case "tap" when words.Count > 1:
                return Tap(device, page, Rest(1));
            case "type" when words.Count > 1:
                var input = Find(page, e => e is InputView or DateEdit or TimeEdit or NumericEdit or ComboBoxEdit
                    && (Same(Name(e), words[1]) || Same((e as InputView)?.Placeholder, words[1]) || Same((e as NumericEdit)?.PlaceholderText, words[1])));
                return input == null ? $"! no entry '{words[1]}' on the screen" : Type(input, Rest(2));
            case "row" when int.TryParse(words[^1], out var n) && words.Count is 2 or 3:
                if (Named<DXCollectionView>(page, words) is not { } list) return $"! no list '{words[1]}' on the screen";
                var rows = Rows(list);
                if (n < 1 || n > rows.Count) return $"! list {words[1]} has {rows.Count} rows";
                TapView(rows[n - 1]);
                return null;
            case "swipe" when int.TryParse(words[^1], out var to) && words.Count is 2 or 3:
                if (Named<CarouselView>(page, words) is not { } carousel) return $"! no carousel '{words[1]}' on the screen";
                var items = Items(carousel);
                if (to < 1 || to > items.Count) return $"! carousel {words[1]} has {items.Count} items";
                // Position and CurrentItem are set outright, with no scrolling in between. So no
                // Scrolled events are raised, unlike a finger swipe across a carousel on Android.
                carousel.Position = to - 1;
                carousel.CurrentItem = items[to - 1];
                return null;
            case "refresh" when words.Count is 1 or 2:
                if (Named<DXCollectionView>(page, [.. words, "0"]) is not { } pulled) return "! no such list on the screen";
                pulled.RaisePullToRefresh();
                return null;
        }
        return $"! unknown command '{command}' (try help)";
    }

    static string? Tap(AndroidDevice device, Page page, string target)
    {
        if (page.ToolbarItems.FirstOrDefault(t => Same(t.Text, target) || Same(Name(t), target)) is IMenuItemController tool)
        {
            tool.Activate();
            return null;
        }
        if (Tabs(device).FirstOrDefault(t => Same(t.Title, target)) is { } tab)
        {
            ((IShellItemController)tab.Parent).ProposeSection(tab);
            return null;
        }
        var hit = Find(page, e => Same(Name(e), target) || e switch
        {
            Label l => Same(l.Text, target),
            Button b => Same(b.Text, target),
            _ => false,
        });
        // A label is not tappable itself: the touch goes to the tappable element around it.
        for (var e = hit; e != null && e != page; e = e.Parent)
            if (e is Button or ImageButton || IsTappable(e))
            {
                if (e is VisualElement { IsEnabled: false }) return $"! '{target}' is disabled";
                // Only Clicked is raised here. A real touch on an Android button also raises
                // Pressed and Released around it.
                if (e is IButton button) button.Clicked();
                else TapView((View)e);
                return null;
            }
        return hit == null ? $"! nothing named or showing '{target}' on the screen" : $"! '{target}' is not tappable";
    }

    static void TapView(View view)
    {
        foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
            SendTapped.Invoke(tap, [view, null]);
    }

    static string? Type(Element e, string text)
    {
        var inv = CultureInfo.InvariantCulture;
        try
        {
            switch (e)
            {
                // The whole text is set in one step, so TextChanged fires once rather than after
                // each keystroke. No Focused, Unfocused or Completed event is raised, unlike
                // typing on the device's keyboard.
                case InputView i: i.Text = text; break;
                case DateEdit d: d.Date = DateTime.ParseExact(text, "yyyy-MM-dd", inv); break;
                case TimeEdit t: t.Time = DateTime.Today + TimeSpan.ParseExact(text, @"hh\:mm", inv); break;
                case NumericEdit n: n.Value = text == "" ? null : decimal.Parse(text, inv); break;
                case ComboBoxEdit c:
                    var items = c.ItemsSource?.Cast<object>().ToList() ?? [];
                    var index = items.FindIndex(x => Same(x?.ToString(), text));
                    c.SelectedIndex = index >= 0 ? index : int.Parse(text, inv) - 1;
                    break;
            }
            return null;
        }
        catch (FormatException) { return $"! '{text}' is not a value for {Name(e)}"; }
    }

    /// <summary>The list or carousel that a command names ("row cvUsers 2"), or the first on the screen ("row 2").</summary>
    static T? Named<T>(Page page, List<string> words) where T : Element =>
        Find(page, e => e is T && (words.Count == 2 || Same(Name(e), words[1]))) as T;

    /// <summary>The first visible element, in screen order, that matches.</summary>
    static Element? Find(Element root, Func<Element, bool> match)
    {
        if (match(root)) return root;
        foreach (var child in Children(root))
            if (Find(child, match) is { } hit) return hit;
        return null;
    }

    static bool Same(string? a, string? b) => a != null && b != null && string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);

    /// <summary>Splits at spaces, keeping "quoted words" together.</summary>
    static List<string> Split(string command)
    {
        var words = new List<string>();
        var word = new StringBuilder();
        var quoted = false;
        foreach (var c in command.Trim() + " ")
        {
            if (c == '"') quoted = !quoted;
            else if (c == ' ' && !quoted) { if (word.Length > 0) words.Add(word.ToString()); word.Clear(); }
            else word.Append(c);
        }
        return words;
    }
}
