// Stand-in for the MAUI platform: the UI thread, its dispatcher, and handlers that keep pages live without native views.
using System.Collections.Concurrent;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Handlers;

namespace HeadlessHost;

/// <summary>The UI thread: one queue of work, also the SynchronizationContext so that awaits come back to it.</summary>
public sealed class UiThread : SynchronizationContext, IDispatcher, IDispatcherProvider, IDisposable
{
    readonly BlockingCollection<Action> queue = new();
    readonly Thread thread;
    int busy;
    long lastWork = Environment.TickCount64;
    public Action<Exception>? Error;

    public UiThread()
    {
        thread = new Thread(Loop) { IsBackground = true, Name = "UI" };
        thread.Start();
    }

    void Loop()
    {
        SetSynchronizationContext(this);
        foreach (var work in queue.GetConsumingEnumerable())
        {
            Interlocked.Increment(ref busy);
            try { work(); }
            catch (Exception e) { Error?.Invoke(e); }
            finally { lastWork = Environment.TickCount64; Interlocked.Decrement(ref busy); }
        }
    }

    /// <summary>True when nothing ran on the UI thread for the given time and nothing waits to run.</summary>
    public bool IsIdle(int ms) => queue.Count == 0 && busy == 0 && Environment.TickCount64 - lastWork >= ms;

    /// <summary>Runs the function on the UI thread and waits for its result.</summary>
    public T Invoke<T>(Func<T> f)
    {
        if (!IsDispatchRequired) return f();
        var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        Dispatch(() => { try { done.SetResult(f()); } catch (Exception e) { done.SetException(e); } });
        return done.Task.GetAwaiter().GetResult();
    }

    public bool IsDispatchRequired => Thread.CurrentThread != thread;
    public bool Dispatch(Action action) { try { queue.Add(action); return true; } catch (InvalidOperationException) { return false; } }
    public bool DispatchDelayed(TimeSpan delay, Action action) { _ = Task.Delay(delay).ContinueWith(_ => Dispatch(action)); return true; }
    public IDispatcherTimer CreateTimer() => new UiTimer(this);
    public IDispatcher? GetForCurrentThread() => this;
    public override void Post(SendOrPostCallback d, object? state) => Dispatch(() => d(state));
    public override void Send(SendOrPostCallback d, object? state) => Invoke(() => { d(state); return 0; });
    public override SynchronizationContext CreateCopy() => this;
    public void Dispose() => queue.CompleteAdding();

    sealed class UiTimer(UiThread ui) : IDispatcherTimer
    {
        Timer? timer;
        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning => timer != null;
        public event EventHandler? Tick;
        public void Start()
        {
            Stop();
            var period = IsRepeating && Interval > TimeSpan.Zero ? Interval : Timeout.InfiniteTimeSpan;
            timer = new Timer(_ => ui.Dispatch(() => { if (!IsRepeating) Stop(); Tick?.Invoke(this, EventArgs.Empty); }), null, Interval, period);
        }
        public void Stop() { timer?.Dispose(); timer = null; }
    }
}

/// <summary>The app's services as the platform's MauiContext sees them: headless handlers and the alert dialogs added.</summary>
sealed class HostServices(IServiceProvider app, HeadlessApp host) : IKeyedServiceProvider
{
    readonly HeadlessHandlers handlers = new();

    public object? GetService(Type type) => type == typeof(IMauiHandlersFactory) ? handlers : app.GetService(type);

    public object? GetKeyedService(Type type, object? key) => key switch
    {
        "Microsoft.Maui.Controls.DisplayAlert" => new Func<Page, AlertArguments, Task<bool>>(host.Alert),
        "Microsoft.Maui.Controls.DisplayPrompt" => new Func<Page, PromptArguments, Task<string>>(host.Prompt),
        "Microsoft.Maui.Controls.DisplayActionSheet" => new Func<Page, ActionSheetArguments, Task<string>>(host.ActionSheet),
        _ => (app as IKeyedServiceProvider)?.GetKeyedService(type, key),
    };

    public object GetRequiredKeyedService(Type type, object? key) =>
        GetKeyedService(type, key) ?? throw new InvalidOperationException($"No service {type} keyed {key}");
}

/// <summary>Gives every element a handler with no native view, so that pages count as shown.</summary>
sealed class HeadlessHandlers : IMauiHandlersFactory
{
    public Type? GetHandlerType(Type type) => typeof(IView).IsAssignableFrom(type) ? typeof(ViewStub) : typeof(ElementStub);
    public IElementHandler? GetHandler(Type type) => typeof(IView).IsAssignableFrom(type) ? new ViewStub() : new ElementStub();
    public IElementHandler? GetHandler<T>() where T : IElement => GetHandler(typeof(T));
    public IMauiHandlersCollection GetCollection() => throw new NotSupportedException();
    public object? GetService(Type type) => GetHandler(type);

    sealed class ViewStub() : ViewHandler<IView, object>(new PropertyMapper<IView, ViewStub>(), Commands)
    {
        // A navigation page's push or pop is done as soon as it is asked for.
        static readonly CommandMapper<IView, ViewStub> Commands = new()
        {
            ["RequestNavigation"] = (h, v, a) => ((IStackNavigation)v).NavigationFinished(((NavigationRequest)a!).NavigationStack),
        };

        protected override object CreatePlatformView() => new();
    }

    sealed class ElementStub() : ElementHandler<IElement, object>(new PropertyMapper<IElement, ElementStub>(), new CommandMapper<IElement, ElementStub>())
    {
        protected override object CreatePlatformElement() => new();
    }
}
