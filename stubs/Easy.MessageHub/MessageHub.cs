// Stand-in for the Easy.MessageHub package (IMessageHub / MessageHub): an in-process,
// thread-safe publish/subscribe hub. A published message goes to every subscription
// whose message type it is assignable to.
namespace Easy.MessageHub;

/// <summary>An in-process publish/subscribe hub.</summary>
public interface IMessageHub
{
    /// <summary>Hands <paramref name="message"/> to every subscription whose type it is assignable to.</summary>
    void Publish<T>(T message);

    /// <summary>Subscribes <paramref name="action"/> to messages assignable to <typeparamref name="T"/>; returns a token for <see cref="Unsubscribe"/>.</summary>
    Guid Subscribe<T>(Action<T> action);

    /// <summary>Removes the subscription with the given token; unknown tokens are ignored.</summary>
    void Unsubscribe(Guid token);
}

/// <summary>Default <see cref="IMessageHub"/>; safe to use from any thread.</summary>
public sealed class MessageHub : IMessageHub
{
    private sealed record Subscription(Guid Token, Type MessageType, Action<object?> Handler);

    private readonly object _gate = new();
    // Copy-on-write so publishing iterates a stable snapshot without holding the lock.
    private Subscription[] _subscriptions = [];

    public void Publish<T>(T message)
    {
        Subscription[] snapshot = Volatile.Read(ref _subscriptions);
        Type runtimeType = message?.GetType() ?? typeof(T);
        List<Exception>? errors = null;
        foreach (Subscription subscription in snapshot)
        {
            bool matches = message is null
                ? subscription.MessageType.IsAssignableFrom(typeof(T)) && (!subscription.MessageType.IsValueType || Nullable.GetUnderlyingType(subscription.MessageType) != null)
                : subscription.MessageType.IsAssignableFrom(runtimeType);
            if (!matches)
                continue;
            // One failing subscriber must not keep the message from the others.
            try { subscription.Handler(message); }
            catch (Exception ex) { (errors ??= []).Add(ex); }
        }
        if (errors is { Count: 1 })
            System.Runtime.ExceptionServices.ExceptionDispatchInfo.Throw(errors[0]);
        if (errors is not null)
            throw new AggregateException(errors);
    }

    public Guid Subscribe<T>(Action<T> action)
    {
        ArgumentNullException.ThrowIfNull(action);
        var subscription = new Subscription(Guid.NewGuid(), typeof(T), m => action((T)m!));
        lock (_gate)
            _subscriptions = [.. _subscriptions, subscription];
        return subscription.Token;
    }

    public void Unsubscribe(Guid token)
    {
        lock (_gate)
            _subscriptions = Array.FindAll(_subscriptions, s => s.Token != token);
    }
}
