// Stand-in for Blazored.Modal: options, parameters, results, the modal service and its DI registration.
using Blazored.Modal.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;

namespace Blazored.Modal
{
    /// <summary>How an opened modal appears.</summary>
    public enum ModalAnimationType { None, FadeInOut }

    /// <summary>Display options for one modal.</summary>
    public class ModalOptions
    {
        /// <summary>Hide the × button in the header.</summary>
        public bool HideCloseButton { get; set; }
        /// <summary>When true a click on the backdrop does nothing; otherwise it cancels the modal.</summary>
        public bool DisableBackgroundCancel { get; set; }
        public ModalAnimationType AnimationType { get; set; } = ModalAnimationType.None;
    }

    /// <summary>Named parameters handed to the component shown in a modal.</summary>
    public class ModalParameters
    {
        internal Dictionary<string, object> Values { get; } = new(StringComparer.Ordinal);

        public ModalParameters Add(string parameterName, object value)
        {
            Values[parameterName] = value;
            return this;
        }
    }

    /// <summary>One open modal: what it shows and how it ends.</summary>
    public sealed class ModalReference : IModalReference
    {
        private readonly TaskCompletionSource<ModalResult> _result = new(TaskCreationOptions.RunContinuationsAsynchronously);

        internal ModalReference(ModalService service, string title, Type componentType, ModalParameters parameters, ModalOptions options)
            => (Service, Title, ComponentType, Parameters, Options) = (service, title, componentType, parameters, options);

        internal ModalService Service { get; }
        internal Guid Id { get; } = Guid.NewGuid();
        internal string Title { get; }
        internal Type ComponentType { get; }
        internal ModalParameters Parameters { get; }
        internal ModalOptions Options { get; }

        public Task<ModalResult> Result => _result.Task;

        internal void Complete(ModalResult result) => _result.TrySetResult(result);
    }

    public static class BlazoredModalServiceCollectionExtensions
    {
        /// <summary>Registers the scoped <see cref="IModalService"/> that <see cref="CascadingBlazoredModal"/> displays.</summary>
        public static IServiceCollection AddBlazoredModal(this IServiceCollection services)
            => services.AddScoped<IModalService, ModalService>();
    }
}

namespace Blazored.Modal.Services
{
    /// <summary>How a modal ended: <see cref="Cancelled"/>, or closed with <see cref="Data"/>.</summary>
    public class ModalResult
    {
        private ModalResult(object? data, bool cancelled) => (Data, Cancelled) = (data, cancelled);

        public object? Data { get; }
        public bool Cancelled { get; }

        public static ModalResult Ok(object? data) => new(data, false);
        public static ModalResult Cancel() => new(null, true);
    }

    /// <summary>A shown modal; <see cref="Result"/> completes when it is closed or cancelled.</summary>
    public interface IModalReference
    {
        Task<ModalResult> Result { get; }
    }

    /// <summary>Opens modals in the app's <see cref="CascadingBlazoredModal"/>.</summary>
    public interface IModalService
    {
        IModalReference Show<T>(string title) where T : IComponent;
        IModalReference Show<T>(string title, ModalParameters parameters) where T : IComponent;
        IModalReference Show<T>(string title, ModalParameters parameters, ModalOptions options) where T : IComponent;
    }

    /// <summary>Keeps the stack of open modals for one circuit.</summary>
    public class ModalService : IModalService
    {
        private readonly object _gate = new();
        private List<ModalReference> _open = [];

        /// <summary>Raised whenever a modal is opened or closed.</summary>
        internal event Action? Changed;

        internal IReadOnlyList<ModalReference> Open { get { lock (_gate) return _open; } }

        public IModalReference Show<T>(string title) where T : IComponent
            => Show<T>(title, new ModalParameters(), new ModalOptions());

        public IModalReference Show<T>(string title, ModalParameters parameters) where T : IComponent
            => Show<T>(title, parameters, new ModalOptions());

        public IModalReference Show<T>(string title, ModalParameters parameters, ModalOptions options) where T : IComponent
        {
            var reference = new ModalReference(this, title, typeof(T), parameters ?? new(), options ?? new());
            lock (_gate)
                _open = [.. _open, reference];
            Changed?.Invoke();
            return reference;
        }

        internal void Close(ModalReference reference, ModalResult result)
        {
            lock (_gate)
                _open = _open.Where(r => r != reference).ToList();
            Changed?.Invoke();
            reference.Complete(result);
        }
    }
}
