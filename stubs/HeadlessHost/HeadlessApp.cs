// Stand-in for the MAUI platform: starts the app in a window, shows its pages and plays the user's part, one command at a time.
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Platform;

namespace HeadlessHost;

/// <summary>The app running headless. Only one at a time in a process: MAUI and the Essentials keep static state.</summary>
public sealed class HeadlessApp : IDisposable
{
    record Item(string Line, object Target, View? Owner = null);

    readonly UiThread ui = new();
    readonly StringBuilder output = new();
    readonly Queue<string> answers = new();
    readonly TextWriter? live;
    readonly Func<string?>? ask;
    readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> itemViews = new();
    readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> extras = new();
    readonly MauiContext context = null!;
    long deadline;
    Page? shown;

    /// <summary>The app's window (touch it only on the UI thread, e.g. through Ui.Invoke).</summary>
    public Window Window { get; } = null!;
    public UiThread Ui => ui;

    /// <summary>Starts the app with DIR as its data folder. Printed lines also go to <paramref name="live"/> as they come;
    /// <paramref name="ask"/> gives an answer (an alert's, a file pick's) when none was queued with Answer.</summary>
    public HeadlessApp(string dataDir, TextWriter? live = null, Func<string?>? ask = null)
    {
        this.live = live;
        this.ask = ask;
        dataDir = Path.GetFullPath(dataDir);
        Directory.CreateDirectory(dataDir);
        new Device(this, dataDir).Install();
        DispatcherProvider.SetCurrent(ui);
        ui.Error = e => Print("ERROR " + Describe(e));
        (context, Window) = ui.Invoke(() =>
        {
            var maui = LeftForYou.MauiProgram.CreateMauiApp();
            var ctx = new MauiContext(new HostServices(maui.Services, this));
            var app = (IApplication)maui.Services.GetRequiredService<IApplication>();
            new object().SetApplicationHandler(app, ctx);
            var window = (Window)app.CreateWindow(new ActivationState(ctx));
            new object().SetWindowHandler(window, ctx);
            return (ctx, window);
        });
        WaitIdle();
    }

    /// <summary>Queues answers for the next alerts, prompts, action sheets and file picks.</summary>
    public void Answer(params string[] lines) { lock (answers) foreach (var l in lines) answers.Enqueue(l); }

    /// <summary>Runs one command line, waits until the app is idle, and returns what was printed since the last call.</summary>
    public string Run(string command)
    {
        Print("> " + command);
        poolBaseline = BusyPoolThreads();
        try { ui.Invoke(() => Do(command.Trim().Split(' ', 3))); }
        catch (Exception e) { Print("ERROR " + Describe(e)); }
        WaitIdle();
        lock (output) { var s = output.ToString(); output.Clear(); return s; }
    }

    public void Dispose() => ui.Dispose();

    internal void Print(string line)
    {
        lock (output) output.AppendLine(line);
        live?.WriteLine(line);
    }

    internal string? NextAnswer()
    {
        string? a;
        lock (answers) a = answers.Count > 0 ? answers.Dequeue() : null;
        if (a == null && ask != null)
        {
            a = ask();
            deadline = Environment.TickCount64 + 5000;
        }
        if (a != null) Print("> " + a);
        return a;
    }

    internal Task<bool> Alert(Page page, AlertArguments a)
    {
        // No dialog appears: the alert is printed and settled by the next answer, which gives true
        // only when there is an Accept button and the answer is yes or Accept's text, ignoring
        // case, so a missing answer means false.
        Print($"ALERT {a.Title} | {a.Message} | {string.Join(" / ", new[] { a.Accept, a.Cancel }.Where(b => b != null))}");
        var s = NextAnswer();
        return Task.FromResult(a.Accept != null && (Is(s, "yes") || Is(s, a.Accept)));
    }

    internal Task<string> Prompt(Page page, PromptArguments a)
    {
        // The prompt's text box is never shown: the next answer stands for what the user typed,
        // and a missing answer, cancel or the Cancel text gives null.
        Print($"ALERT {a.Title} | {a.Message} | {a.Accept} / {a.Cancel}");
        var s = NextAnswer();
        return Task.FromResult(s == null || Is(s, "cancel") || Is(s, a.Cancel) ? null! : s);
    }

    internal Task<string> ActionSheet(Page page, ActionSheetArguments a)
    {
        var buttons = a.Buttons.Append(a.Destruction).Where(b => b != null).ToList();
        Print($"ALERT {a.Title} |  | {string.Join(" / ", buttons.Append(a.Cancel).Where(b => b != null))}");
        var s = NextAnswer();
        return Task.FromResult(buttons.FirstOrDefault(b => Is(s, b)) ?? a.Cancel);
    }

    static bool Is(string? a, string? b) => a != null && string.Equals(a.Trim(), b, StringComparison.OrdinalIgnoreCase);

    static string Describe(Exception e)
    {
        e = e is TargetInvocationException or AggregateException ? e.GetBaseException() : e;
        return Environment.GetEnvironmentVariable("HEADLESS_TRACE") != null ? e.ToString() : $"{e.GetType().Name}: {e.Message}";
    }

    /// <summary>Waits until the UI thread had nothing to do for a while (at most a few seconds), keeping the shown page live.</summary>
    int poolBaseline = BusyPoolThreads();

    static int BusyPoolThreads()
    {
        ThreadPool.GetMaxThreads(out var max, out _);
        ThreadPool.GetAvailableThreads(out var available, out _);
        return max - available;
    }

    void WaitIdle()
    {
        deadline = Environment.TickCount64 + 5000;
        long poolChanged = 0;
        while (Environment.TickCount64 < deadline)
        {
            Thread.Sleep(10);
            // Pool threads busy beyond those busy before the command (a test runner's own) are the app's work.
            if (BusyPoolThreads() > poolBaseline || ThreadPool.PendingWorkItemCount > 0)
                poolChanged = Environment.TickCount64;
            try
            {
                if (ui.IsIdle(150) && Environment.TickCount64 - poolChanged >= 150 && !ui.Invoke(Sync)) return;
            }
            catch (Exception e)
            {
                Print("ERROR " + Describe(e));
                return;
            }
        }
    }

    Page? Root => Window.Navigation.ModalStack.LastOrDefault() ?? Window.Page;

    static Page Leaf(Page p) => p switch
    {
        Shell s => s.CurrentPage is { } c && c != s ? Leaf(c) : s,
        NavigationPage n when n.CurrentPage != null => Leaf(n.CurrentPage),
        FlyoutPage f => Leaf(f.Detail),
        TabbedPage t when t.CurrentPage != null => Leaf(t.CurrentPage),
        _ => p,
    };

    /// <summary>What a platform does when the shown page changes: handlers for what is shown, Shell content created, Appearing sent.</summary>
    bool Sync()
    {
        if (Root is Shell { CurrentItem.CurrentItem.CurrentItem: IShellContentController content }) content.GetOrCreateContent();
        var leaf = Root is { } root ? Leaf(root) : null;
        var changed = Attach(Window) | (leaf != null && Attach(leaf));
        if (leaf != shown)
        {
            shown?.SendDisappearing();
            shown = leaf;
            changed = true;
        }
        Root?.SendAppearing();
        leaf?.SendAppearing();
        return changed;
    }

    static readonly MethodInfo FlushPendingActions = typeof(Page).GetMethod(nameof(FlushPendingActions), BindingFlags.Instance | BindingFlags.NonPublic)!;

    bool Attach(Element e)
    {
        var changed = false;
        if (e is IElement { Handler: null } ie)
        {
            ie.ToHandler(context);
            // Alerts a page asked for before it had a handler wait for it, as on a platform.
            if (e is Page page) FlushPendingActions.Invoke(page, [page, EventArgs.Empty]);
            changed = true;
        }
        foreach (var c in ((IVisualTreeElement)e).GetVisualChildren().OfType<Element>()) changed |= Attach(c);
        return changed;
    }

    int Do(string[] c)
    {
        switch (c[0])
        {
            case "show":
                var page = Root is { } r ? Leaf(r) : null;
                if (page == null) { Print("== (no page)"); break; }
                var rtl = ((IVisualElementController)page).EffectiveFlowDirection.HasFlag(EffectiveFlowDirection.RightToLeft) ? ", RTL" : "";
                Print($"== {page.Title} ({page.GetType().Name}{rtl})");
                var n = 0;
                foreach (var item in Screen()) Print($"[{++n}] {item.Line}");
                break;
            case "back":
                if (Window.Navigation.ModalStack.Count > 0) _ = Window.Navigation.PopModalAsync();
                else if (Root?.SendBackButtonPressed() != true) Print("ERROR nothing to go back to");
                break;
            case "quit" or "":
                break;
            case "tap" or "type" or "pick" or "check" when c.Length > 1 && int.TryParse(c[1], out var i):
                var list = Screen();
                if (i < 1 || i > list.Count) throw new ArgumentException($"no element {i}");
                Act(c[0], list[i - 1], c.Length > 2 ? c[2] : "");
                break;
            default:
                throw new ArgumentException($"unknown command: {string.Join(' ', c)}");
        }
        return 0;
    }

    void Act(string command, Item item, string text)
    {
        if ((item.Owner ?? item.Target) is VisualElement { IsEnabled: false }) throw new InvalidOperationException($"{item.Line} is disabled");
        switch (command, item.Target)
        {
            case ("tap", Button b): ((IButton)b).Clicked(); break;
            case ("tap", ToolbarItem t): ((IMenuItemController)t).Activate(); break;
            case ("tap", ShellSection s): ((IShellController)Window.Page!).OnFlyoutItemSelected(s); break;
            case ("tap", TapGestureRecognizer g):
                // The tap goes straight to the recognizer, with the owning view as sender and no
                // position, without the hit-testing a platform would do.
                typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(g, [item.Owner, null]);
                break;
            case ("type", InputView v):
                ((IView)v).IsFocused = true;
                v.Text = text;
                ((IView)v).IsFocused = false;
                break;
            case ("pick", Picker p):
                var index = p.Items.IndexOf(text);
                if (index < 0) throw new ArgumentException($"no item {text}");
                p.SelectedIndex = index;
                break;
            case ("check", CheckBox x): x.IsChecked = !x.IsChecked; break;
            default: throw new ArgumentException($"cannot {command} {item.Line}");
        }
    }

    /// <summary>The shown page's visible elements, in order.</summary>
    List<Item> Screen()
    {
        var list = new List<Item>();
        if (Root is not { } root) return list;
        var page = Leaf(root);
        foreach (var t in page.ToolbarItems) list.Add(new($"Toolbar: {t.Text}", t));
        Walk(page, list);
        if (root is Shell shell)
            foreach (var s in shell.Items.SelectMany(i => i.Items).Where(s => s.IsVisible))
                list.Add(new($"Tab: {s.Title}", s));
        return list;
    }

    void Walk(Element e, List<Item> list)
    {
        if (e is VisualElement { IsVisible: false }) return;
        var tap = (e as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
        switch (e)
        {
            case Label l when tap == null:
                list.Add(new($"Label: {Text(l)}", l));
                foreach (var s in l.FormattedText?.Spans ?? [])
                    if (s.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is { } g) list.Add(new($"Tap: {s.Text}", g, l));
                return;
            case Entry x: list.Add(new($"Entry({x.Placeholder}): {x.Text}", x)); return;
            case Editor x: list.Add(new($"Editor: {x.Text}", x)); return;
            case Button x: list.Add(new($"Button: {x.Text}", x)); return;
            case CheckBox x: list.Add(new($"CheckBox: [{(x.IsChecked ? "x" : " ")}]", x)); return;
            case Picker x: list.Add(new($"Picker({x.Title}): {(x.SelectedIndex >= 0 ? x.Items[x.SelectedIndex] : "")} | {string.Join("; ", x.Items)}", x)); return;
        }
        if (tap != null) list.Add(new($"Tap: {SemanticProperties.GetDescription(e) ?? AutomationProperties.GetName(e) ?? FirstText(e)}", tap, (View)e));
        if (e is Label) return;
        var children = e is ItemsView iv ? ItemViews(iv) : ((IVisualTreeElement)e).GetVisualChildren().OfType<Element>();
        foreach (var c in children) Walk(c, list);
    }

    static string Text(Label l) => l.FormattedText is { } f ? string.Concat(f.Spans.Select(s => s.Text)) : l.Text ?? "";

    static string? FirstText(Element e) => e switch
    {
        Label l => Text(l),
        Button b => b.Text,
        _ => ((IVisualTreeElement)e).GetVisualChildren().OfType<Element>().Select(FirstText).FirstOrDefault(t => !string.IsNullOrEmpty(t)),
    };

    /// <summary>A collection view's header, items (through their templates, kept while the item stays) or empty view, and footer.</summary>
    List<View> ItemViews(ItemsView iv)
    {
        var old = itemViews.GetValue(iv, _ => new(ReferenceEqualityComparer.Instance));
        var views = new Dictionary<object, View>(ReferenceEqualityComparer.Instance);
        foreach (var item in iv.ItemsSource?.Cast<object>() ?? [])
            views[item] = old.Remove(item, out var v) ? v : Make(iv, iv.ItemTemplate, item);
        foreach (var v in old.Values) iv.RemoveLogicalChild(v);
        old.Clear();
        foreach (var (k, v) in views) old[k] = v;
        var list = views.Values.ToList();
        if (list.Count == 0 && (iv.EmptyView ?? iv.EmptyViewTemplate) != null) list.Add(Extra(iv, iv.EmptyView, iv.EmptyViewTemplate));
        if (iv is StructuredItemsView s)
        {
            if ((s.Header ?? s.HeaderTemplate) != null) list.Insert(0, Extra(iv, s.Header, s.HeaderTemplate));
            if ((s.Footer ?? s.FooterTemplate) != null) list.Add(Extra(iv, s.Footer, s.FooterTemplate));
        }
        return list;
    }

    View Extra(ItemsView iv, object? value, DataTemplate? template)
    {
        if (value is View v && template == null)
        {
            if (v.Parent == null) iv.AddLogicalChild(v);
            return v;
        }
        var made = extras.GetValue(iv, _ => new());
        if (!made.TryGetValue(value ?? template!, out var view)) made[value ?? template!] = view = Make(iv, template, value);
        return view;
    }

    static View Make(ItemsView iv, DataTemplate? template, object? item)
    {
        if (template is DataTemplateSelector selector) template = selector.SelectTemplate(item, iv);
        var view = template?.CreateContent() as View ?? new Label { Text = item?.ToString() };
        view.BindingContext = item;
        iv.AddLogicalChild(view);
        return view;
    }
}
