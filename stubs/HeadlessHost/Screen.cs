// Part of the headless host (stand-in for the app's Windows head): does what a platform does for
// pages (Appearing, alerts, taps, text input) and shows the current page as numbered text.
using System.Collections;
using System.Reflection;
using System.Text;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;

namespace HeadlessHost;

public sealed class Screen
{
    private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
    private readonly TextWriter _out;
    private readonly List<object> _numbered = [];
    private readonly List<(string Question, Action<string> Answer)> _pending = [];
    private Window _window;
    private Page _shown;
    private bool _reading;

    public Screen(TextWriter output) => _out = output;

    public Window Window => _window;

    /// <summary>The pages shown so far, in order (type names).</summary>
    public List<string> Shown { get; } = [];

    /// <summary>The page a person would see: the top modal page, else the shell's or navigation's current page.</summary>
    public Page CurrentPage
    {
        get
        {
            var page = _window?.Navigation.ModalStack.LastOrDefault() ?? _window?.Page;
            while (true)
            {
                var next = page switch
                {
                    // The top of the current section's stack, else its content page, which a
                    // platform creates from the ShellContent; so does this.
                    Shell s => s.CurrentItem?.CurrentItem?.Stack.LastOrDefault(p => p != null)
                        ?? (s.CurrentItem?.CurrentItem?.CurrentItem as IShellContentController)?.GetOrCreateContent(),
                    NavigationPage n => n.CurrentPage,
                    TabbedPage t => t.CurrentPage,
                    FlyoutPage f => f.Detail,
                    _ => null,
                };
                if (next == null || next == page) return page;
                page = next;
            }
        }
    }

    /// <summary>Takes over the window's alerts and tells pages when they appear.</summary>
    public void Attach(Window window)
    {
        _window = window;
        var alerts = typeof(Window).Assembly.GetType("Microsoft.Maui.Controls.Platform.IAlertManager");
        var proxy = (AlertProxy)typeof(DispatchProxy).GetMethod(nameof(DispatchProxy.Create), 2, [])!
            .MakeGenericMethod(alerts, typeof(AlertProxy)).Invoke(null, null);
        proxy.Screen = this;
        typeof(Window).GetProperty("AlertManager", Any)!.SetValue(window, proxy);
        if (window.Page is Shell shell)
            shell.Navigated += (_, _) => Track();
        window.ModalPushed += (_, _) => Track();
        window.ModalPopped += (_, _) => Track();
        Track();
    }

    /// <summary>Sends Disappearing/Appearing when the visible page changed, as a platform does.</summary>
    public void Track()
    {
        // Reading the page may create it, and creating it may navigate (the library's page sends
        // a new user to the language setup), which calls this again: that call is left out, or
        // this one would then take the page on top off screen, which a platform never does.
        if (_reading) return;
        Page page;
        try { _reading = true; page = CurrentPage; }
        finally { _reading = false; }
        // Appearing is sent only when the topmost visible page changes, so the page beneath gets
        // Disappearing as a pushed page appears.
        if (page == _shown) return;
        var old = _shown;
        _shown = page;
        if (old != null) Invoke(old, "SendDisappearing");
        if (page == null) return;
        Shown.Add(page.GetType().Name);
        // Pages (the shell too) queue their alerts until the platform has them on screen.
        foreach (var shown in new[] { _window.Page, page })
            typeof(VisualElement).GetProperty("IsPlatformEnabled", Any)!.SetValue(shown, true);
        Invoke(page, "SendAppearing");
    }

    public void Notice(string text) => _out.WriteLine($"* {text}");

    /// <summary>A question the person answers with `answer TEXT`.</summary>
    public Task<string> AskAsync(string question)
    {
        var answer = new TaskCompletionSource<string>();
        _pending.Add((question, a => answer.TrySetResult(a)));
        Notice(question);
        return answer.Task;
    }

    // ---------------------------------------------------------------- rendering

    public string Render()
    {
        Track();
        _numbered.Clear();
        var sb = new StringBuilder();
        var page = CurrentPage;
        if (page == null) return "(no page)";
        var route = _window.Page is Shell shell ? shell.CurrentState?.Location?.ToString() : null;
        sb.AppendLine($"== {page.Title} ({page.GetType().Name}){(route != null ? " " + route : "")}{(_window.Navigation.ModalStack.Count > 0 ? " (modal)" : "")}");
        foreach (var item in page.ToolbarItems.Where(i => i.IsEnabled))
            sb.AppendLine($" {Number(item)} toolbar \"{item.Text}\"");
        Walk(page is ContentPage cp ? cp.Content : page, sb, 1);
        foreach (var (question, _) in _pending)
            sb.AppendLine($" ! {question}");
        return sb.ToString().TrimEnd();
    }

    private string Number(object target)
    {
        _numbered.Add(target);
        return $"[{_numbered.Count}]";
    }

    private void Walk(Element element, StringBuilder sb, int depth)
    {
        // An invisible or fully transparent element is left out together with its whole subtree.
        if (element == null || element is VisualElement { IsVisible: false } or VisualElement { Opacity: 0 }) return;
        // A platform raises Loaded once a view is on screen.
        if (element is VisualElement ve && !(bool)typeof(VisualElement).GetProperty("IsLoadedFired", Any)!.GetValue(ve))
            typeof(VisualElement).GetMethod("SendLoaded", Any, System.Type.EmptyTypes)!.Invoke(ve, null);
        var pad = new string(' ', depth);
        switch (element)
        {
            case Label l:
                var text = l.FormattedText?.ToString() ?? l.Text;
                if (!string.IsNullOrWhiteSpace(text)) sb.AppendLine($"{pad}{(Tappable(l) ? Number(l) + " " : "")}{text}");
                return;
            case Button b:
                sb.AppendLine($"{pad}{Number(b)} button \"{b.Text}\"{(b.IsEnabled ? "" : " (disabled)")}");
                return;
            case ImageButton ib:
                sb.AppendLine($"{pad}{Number(ib)} button \"{SemanticProperties.GetDescription(ib) ?? AutomationProperties.GetName(ib) ?? ib.Source?.ToString()}\"");
                return;
            case RadioButton rb:
                sb.AppendLine($"{pad}{Number(rb)} radio \"{rb.Content}\" {(rb.IsChecked ? "(x)" : "( )")}");
                return;
            case InputView input when input is Entry or Editor or SearchBar:
                var hidden = input is Entry { IsPassword: true } && !string.IsNullOrEmpty(input.Text) ? "••••" : input.Text;
                sb.AppendLine($"{pad}{Number(input)} {(input is SearchBar ? "search" : "entry")} \"{input.Placeholder}\": {hidden}");
                return;
            case Picker p:
                var options = p.Items.Count > 0 ? p.Items.Cast<object>() : p.ItemsSource?.Cast<object>() ?? [];
                sb.AppendLine($"{pad}{Number(p)} picker \"{p.Title}\": {Display(p, p.SelectedItem) ?? (p.SelectedIndex >= 0 && p.Items.Count > p.SelectedIndex ? p.Items[p.SelectedIndex] : "")}  [{string.Join(" | ", options.Select(o => Display(p, o)))}]");
                return;
            case Switch s:
                sb.AppendLine($"{pad}{Number(s)} switch {(s.IsToggled ? "on" : "off")}");
                return;
            case CheckBox c:
                sb.AppendLine($"{pad}{Number(c)} checkbox {(c.IsChecked ? "[x]" : "[ ]")}");
                return;
            case Slider or Stepper or DatePicker or TimePicker:
                sb.AppendLine($"{pad}{Number(element)} {element.GetType().Name.ToLowerInvariant()} {Value(element)}");
                return;
            case ProgressBar pb:
                sb.AppendLine($"{pad}progress {pb.Progress:0.00}");
                return;
            case WebView w:
                WebPage.Attach(w);
                sb.AppendLine($"{pad}{(w.Handler is WebPage ? Number(w) + " " : "")}web {(w.Source as UrlWebViewSource)?.Url ?? ((w.Source as HtmlWebViewSource)?.Html?.Length + " chars of html")}{(WebPage.Text(w) is { } shown ? ": " + shown : "")}");
                return;
            case ItemsView or ListView:
                RenderItems(element, sb, depth);
                return;
        }

        if (MenuItems(element) is { } menu && menu.Count > 0)
            sb.AppendLine($"{pad}{Number(element)} menu [{string.Join(" | ", menu.Cast<object>().Select(MenuText))}]");
        if (element is View v && Tappable(v))
            sb.AppendLine($"{pad}{Number(v)} tap");
        foreach (var child in Children(element))
            Walk(child, sb, depth + 1);
    }

    private void RenderItems(Element list, StringBuilder sb, int depth)
    {
        var pad = new string(' ', depth);
        var items = (list is ItemsView iv ? iv.ItemsSource : ((ListView)list).ItemsSource)?.Cast<object>().ToList() ?? [];
        var template = list is ItemsView i ? i.ItemTemplate : ((ListView)list).ItemTemplate;
        var views = new List<Element>();
        sb.AppendLine($"{pad}{Number(new ItemList(list, items, views))} list ({items.Count} items)");
        for (var k = 0; k < items.Count; k++)
        {
            // Each render builds every item's view anew from the template, with no recycling, so
            // item views keep no state between renders.
            var chosen = template is DataTemplateSelector selector ? selector.SelectTemplate(items[k], list) : template;
            var content = chosen?.CreateContent() as Element;
            if (content is ViewCell cell) content = cell.View;
            if (content is BindableObject bo) { bo.BindingContext = items[k]; }
            if (content != null) content.Parent = list;
            views.Add(content);
            sb.AppendLine($"{pad} {k + 1}.{(content == null ? " " + items[k] : "")}");
            if (content != null) Walk(content, sb, depth + 2);
        }
    }

    private static IEnumerable<Element> Children(Element element) => element switch
    {
        ContentView { Content: { } c } => [c],
        ScrollView { Content: { } c } => [c],
        Border { Content: { } c } => [c],
        Layout l => l.Children.OfType<Element>(),
        _ => ((IVisualTreeElement)element).GetVisualChildren().OfType<Element>(),
    };

    private static bool Tappable(View v) => v.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

    private static IList MenuItems(Element e) => e.GetType().GetProperty("MenuItems")?.GetValue(e) as IList;

    private static string MenuText(object item) => item.GetType().GetProperty("Text")?.GetValue(item)?.ToString() ?? item.ToString();

    private static string Display(Picker p, object item)
    {
        if (item == null) return null;
        if (p.ItemDisplayBinding is Binding b && !string.IsNullOrEmpty(b.Path))
            return item.GetType().GetProperty(b.Path)?.GetValue(item)?.ToString() ?? item as string;   // Items hold the shown texts
        return item.ToString();
    }

    private static object Value(Element e) => e switch
    {
        Slider s => s.Value,
        Stepper s => s.Value,
        DatePicker d => d.Date?.ToString("yyyy-MM-dd"),
        TimePicker t => t.Time,
        _ => null,
    };

    private sealed record ItemList(Element List, List<object> Items, List<Element> Views);

    // ---------------------------------------------------------------- commands

    /// <summary>Runs one typed command on the UI thread; returns what to print.</summary>
    public async Task<string> ExecuteAsync(string line)
    {
        line = line.Trim();
        var space = line.IndexOf(' ');
        var verb = (space < 0 ? line : line[..space]).ToLowerInvariant();
        var rest = space < 0 ? "" : line[(space + 1)..];
        switch (verb)
        {
            case "" : return null;
            case "show": return Render();
            case "tap":
                var (t, shown) = Split(rest);
                if (shown != "" && Target(t) is WebView web) WebPage.Click(web, shown);
                else await Tap(Target(rest));
                break;
            case "type":
                var (n, text) = Split(rest);
                Type(Target(n), text);
                break;
            case "pick":
                var (p, value) = Split(rest);
                Pick(Target(p), value);
                break;
            case "toggle":
                switch (Target(rest))
                {
                    case Switch s: s.IsToggled = !s.IsToggled; break;
                    case CheckBox c: c.IsChecked = !c.IsChecked; break;
                    default: throw new InvalidOperationException("not a switch");
                }
                break;
            case "item":
                var (l, k) = Split(rest);
                Item(Target(l), int.Parse(k));
                break;
            case "menu":
                var (m, mk) = Split(rest);
                Menu(Target(m), int.Parse(mk));
                break;
            case "go": await Shell.Current.GoToAsync(rest.Trim()); break;
            case "back": await Back(); break;
            case "answer": Answer(rest); break;
            default: return $"unknown command: {verb} (show, tap N, type N TEXT, pick N VALUE, toggle N, item N K, menu N K, go ROUTE, back, answer TEXT, quit)";
        }
        return null;
    }

    private object Target(string number)
    {
        // Numbers refer to the list built by the last Render, which clears it each time, so after
        // navigating, run show before using numbers.
        if (!int.TryParse(number.Trim(), out var n) || n < 1 || n > _numbered.Count)
            throw new InvalidOperationException($"no element {number.Trim()} on the page (use show)");
        return _numbered[n - 1];
    }

    private static (string, string) Split(string rest)
    {
        rest = rest.TrimStart();
        var space = rest.IndexOf(' ');
        return space < 0 ? (rest, "") : (rest[..space], rest[(space + 1)..]);
    }

    private async Task Tap(object target)
    {
        if (target is VisualElement { IsEnabled: false } or MenuItem { IsEnabled: false })
            throw new InvalidOperationException("it is disabled");
        switch (target)
        {
            case Microsoft.Maui.IButton b when target is not RadioButton: b.Clicked(); break;
            case RadioButton r: r.IsChecked = true; break;
            case ToolbarItem t: ((IMenuItemController)t).Activate(); break;
            case View v when Tappable(v):
                foreach (var g in v.GestureRecognizers.OfType<TapGestureRecognizer>())
                    g.GetType().GetMethod("SendTapped", Any)!.Invoke(g, g.GetType().GetMethod("SendTapped", Any)!.GetParameters().Length == 2 ? [v, null] : [v]);
                break;
            default: throw new InvalidOperationException("nothing to tap there");
        }
        await Task.Yield();
    }

    private static void Type(object target, string text)
    {
        if (target is WebView web) { WebPage.Type(web, text); return; }
        if (target is not InputView input) throw new InvalidOperationException("not a text field");
        input.Text = text;
        if (input is Entry entry) typeof(Entry).GetMethod("SendCompleted", Any)?.Invoke(entry, null);
        // The whole text is set at once and then Completed or the search action fires, as if Enter
        // followed the text.
        if (input is SearchBar search) ((ISearchBarController)search).OnSearchButtonPressed();
    }

    private static void Pick(object target, string value)
    {
        switch (target)
        {
            case Picker p:
                var options = p.Items.Count > 0 ? p.Items.Cast<object>().ToList() : p.ItemsSource?.Cast<object>().ToList() ?? [];
                var index = options.FindIndex(o => string.Equals(Display(p, o), value.Trim(), StringComparison.OrdinalIgnoreCase));
                // Options match by their shown text, ignoring case; otherwise a number is taken as
                // a 1-based position, so "pick 3 2" selects index 1 of element 3.
                if (index < 0 && int.TryParse(value, out var i)) index = i - 1;
                if (index < 0 || index >= options.Count) throw new InvalidOperationException($"no option \"{value}\"");
                p.SelectedIndex = index;
                break;
            case Slider s: s.Value = double.Parse(value); break;
            case Stepper s: s.Value = double.Parse(value); break;
            case DatePicker d: d.Date = DateTime.Parse(value); break;
            case TimePicker t: t.Time = TimeSpan.Parse(value); break;
            default: throw new InvalidOperationException("not a picker");
        }
    }

    private static void Item(object target, int k)
    {
        if (target is not ItemList list || k < 1 || k > list.Items.Count) throw new InvalidOperationException("no such item");
        var item = list.Items[k - 1];
        switch (list.List)
        {
            case SelectableItemsView sv: sv.SelectedItem = item; break;
            case ListView lv:
                lv.SelectedItem = item;
                // The row tap is raised with a null cell.
                lv.GetType().GetMethod("NotifyRowTapped", Any, [typeof(int), typeof(Cell)])?.Invoke(lv, [k - 1, null]);
                break;
            default: throw new InvalidOperationException("this list has no selection; tap the elements inside the item");
        }
    }

    private static void Menu(object target, int k)
    {
        var items = MenuItems((Element)target);
        if (items == null || k < 1 || k > items.Count) throw new InvalidOperationException("no such menu item");
        var item = items[k - 1];
        if (item is MenuItem mi) { ((IMenuItemController)mi).Activate(); return; }
        var command = item.GetType().GetProperty("Command")?.GetValue(item) as System.Windows.Input.ICommand;
        var parameter = item.GetType().GetProperty("CommandParameter")?.GetValue(item);
        if (command?.CanExecute(parameter) == true) command.Execute(parameter);
        item.GetType().GetMethod("Activate", Any)?.Invoke(item, null);
    }

    private async Task Back()
    {
        // Back closes a modal page first, and only when none is open does it go back in the shell
        // or the navigation stack.
        if (_window.Navigation.ModalStack.Count > 0) await _window.Navigation.PopModalAsync();
        else if (_window.Page is Shell shell) await shell.GoToAsync("..");
        else await _window.Page.Navigation.PopAsync();
    }

    private void Answer(string text)
    {
        if (_pending.Count == 0) throw new InvalidOperationException("nothing is asked");
        // Questions are answered in the order they were asked, oldest first.
        var (_, answer) = _pending[0];
        _pending.RemoveAt(0);
        answer(text.Trim());
    }

    private static void Invoke(object target, string method) => target.GetType().GetMethod(method, Any, System.Type.EmptyTypes)?.Invoke(target, null);

    // ---------------------------------------------------------------- alerts

    /// <summary>Implements MAUI's internal IAlertManager: alerts, action sheets and prompts wait for `answer`.</summary>
    public class AlertProxy : DispatchProxy
    {
        internal Screen Screen;

        protected override object Invoke(MethodInfo method, object[] args)
        {
            switch (args?.Length > 1 ? args[1] : null)
            {
                case AlertArguments a:
                    var buttons = string.Join(" / ", new[] { a.Accept, a.Cancel }.Where(b => b != null));
                    Screen.AskAsync($"alert \"{a.Title}\": {a.Message} [{buttons}]").ContinueWith(t =>
                        a.SetResult(a.Cancel == null || string.Equals(t.Result, a.Accept, StringComparison.OrdinalIgnoreCase) || t.Result is "ok" or "yes"));
                    break;
                case ActionSheetArguments s:
                    var choices = (s.Buttons ?? []).Concat([s.Destruction, s.Cancel]).Where(b => b != null);
                    // The choice is passed on as typed, without a check that it names one of the
                    // buttons, unlike a platform action sheet.
                    Screen.AskAsync($"choose \"{s.Title}\": [{string.Join(" | ", choices)}]").ContinueWith(t => s.SetResult(t.Result));
                    break;
                case PromptArguments p:
                    Screen.AskAsync($"prompt \"{p.Title}\": {p.Message} (answer TEXT; an empty answer cancels)").ContinueWith(t =>
                        p.SetResult(string.IsNullOrEmpty(t.Result) ? null : t.Result));
                    break;
            }
            return null;
        }
    }
}
