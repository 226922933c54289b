// Stand-in for Prism's event aggregation (Prism.Events): events published to subscribers on the
// publisher's thread, the UI thread (the SynchronizationContext the aggregator was made on) or a
// background thread, with weak or strong references and optional filters.
using System.Reflection;

namespace Prism.Events
{
   public enum ThreadOption { PublisherThread, UIThread, BackgroundThread }

   public interface IEventAggregator
   {
      TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
   }

   public class EventAggregator : IEventAggregator
   {
      private readonly Dictionary<Type, EventBase> _events = new Dictionary<Type, EventBase>();
      private readonly SynchronizationContext _context = SynchronizationContext.Current;

      public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
      {
         lock (_events)
         {
            if (!_events.TryGetValue(typeof(TEventType), out var existing))
            {
               existing = new TEventType { SynchronizationContext = _context };
               _events[typeof(TEventType)] = existing;
            }
            return (TEventType)existing;
         }
      }
   }

   public class SubscriptionToken : IEquatable<SubscriptionToken>, IDisposable
   {
      private readonly Guid _id = Guid.NewGuid();
      private Action<SubscriptionToken> _unsubscribe;

      public SubscriptionToken(Action<SubscriptionToken> unsubscribe) { _unsubscribe = unsubscribe; }

      public bool Equals(SubscriptionToken other) => other != null && _id == other._id;
      public override bool Equals(object obj) => Equals(obj as SubscriptionToken);
      public override int GetHashCode() => _id.GetHashCode();

      public void Dispose()
      {
         _unsubscribe?.Invoke(this);
         _unsubscribe = null;
      }
   }

   /// <summary>A subscriber's action held strongly or weakly.</summary>
   internal sealed class ActionReference
   {
      private readonly Delegate _strong;
      private readonly WeakReference _target;
      private readonly MethodInfo _method;

      public ActionReference(Delegate action, bool keepAlive)
      {
         if (keepAlive || action.Target == null)
            _strong = action;
         else
         {
            _target = new WeakReference(action.Target);
            _method = action.GetMethodInfo();
         }
         DelegateType = action.GetType();
      }

      public Type DelegateType { get; }

      public Delegate Target
      {
         get
         {
            if (_strong != null) return _strong;
            var target = _target.Target;
            return target == null ? null : _method.CreateDelegate(DelegateType, target);
         }
      }
   }

   internal sealed class Subscription
   {
      public SubscriptionToken Token;
      public ActionReference Action;
      public ActionReference Filter;
      public ThreadOption Option;
   }

   public abstract class EventBase
   {
      private readonly List<Subscription> _subscriptions = new List<Subscription>();

      public SynchronizationContext SynchronizationContext { get; set; }

      /// <summary>
      /// Accepts ThreadOption.UIThread even when SynchronizationContext is null, and such a
      /// subscriber is later called on the publisher's thread; Prism throws
      /// InvalidOperationException at subscription in that case.
      /// </summary>
      internal SubscriptionToken InternalSubscribe(Delegate action, ThreadOption option, bool keepAlive, Delegate filter)
      {
         if (action == null) throw new ArgumentNullException(nameof(action));
         var token = new SubscriptionToken(Unsubscribe);
         lock (_subscriptions)
         {
            _subscriptions.Add(new Subscription
            {
               Token = token,
               Action = new ActionReference(action, keepAlive),
               Filter = filter == null ? null : new ActionReference(filter, keepAlive),
               Option = option
            });
         }
         return token;
      }

      public virtual void Unsubscribe(SubscriptionToken token)
      {
         lock (_subscriptions)
            _subscriptions.RemoveAll(s => s.Token.Equals(token));
      }

      public virtual bool Contains(SubscriptionToken token)
      {
         lock (_subscriptions)
            return _subscriptions.Any(s => s.Token.Equals(token));
      }

      /// <summary>
      /// Removes every subscription whose live action equals the given delegate, whereas Prism's
      /// Unsubscribe(Action) removes only the first match.
      /// </summary>
      internal void InternalUnsubscribe(Delegate action)
      {
         lock (_subscriptions)
            _subscriptions.RemoveAll(s => Equals(s.Action.Target, action));
      }

      internal bool InternalContains(Delegate action)
      {
         lock (_subscriptions)
            return _subscriptions.Any(s => Equals(s.Action.Target, action));
      }

      private static object Invoke(Delegate target, object[] arguments)
      {
         try { return target.DynamicInvoke(arguments); }
         catch (TargetInvocationException e) when (e.InnerException != null)
         {
            System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            throw;
         }
      }

      /// <summary>Calls every live subscriber whose filter accepts the arguments; drops the dead ones.</summary>
      internal void InternalPublish(object[] arguments)
      {
         List<Subscription> current;
         lock (_subscriptions)
         {
            _subscriptions.RemoveAll(s => s.Action.Target == null);
            current = _subscriptions.ToList();
         }
         foreach (var subscription in current)
         {
            var action = subscription.Action.Target;
            if (action == null) continue;
            if (subscription.Filter != null)
            {
               var filter = subscription.Filter.Target;
               if (filter == null || !(bool)Invoke(filter, arguments)) continue;
            }
            switch (subscription.Option)
            {
               // Runs the action inline when the publisher is already on the captured context and
               // posts it only from other threads; Prism's UI-thread subscriptions always post, so
               // there the action is always queued on the context.
               case ThreadOption.UIThread when SynchronizationContext != null && SynchronizationContext.Current != SynchronizationContext:
                  SynchronizationContext.Post(_ => Invoke(action, arguments), null);
                  break;
               case ThreadOption.BackgroundThread:
                  Task.Run(() => Invoke(action, arguments));
                  break;
               default:
                  Invoke(action, arguments);
                  break;
            }
         }
      }
   }

   public class PubSubEvent : EventBase
   {
      public SubscriptionToken Subscribe(Action action) => Subscribe(action, ThreadOption.PublisherThread);
      public SubscriptionToken Subscribe(Action action, bool keepSubscriberReferenceAlive) => Subscribe(action, ThreadOption.PublisherThread, keepSubscriberReferenceAlive);
      public SubscriptionToken Subscribe(Action action, ThreadOption threadOption) => Subscribe(action, threadOption, false);
      public SubscriptionToken Subscribe(Action action, ThreadOption threadOption, bool keepSubscriberReferenceAlive) => InternalSubscribe(action, threadOption, keepSubscriberReferenceAlive, null);
      public virtual void Publish() => InternalPublish(Array.Empty<object>());
      public virtual void Unsubscribe(Action subscriber) => InternalUnsubscribe(subscriber);
      public virtual bool Contains(Action subscriber) => InternalContains(subscriber);
   }

   public class PubSubEvent<TPayload> : EventBase
   {
      public SubscriptionToken Subscribe(Action<TPayload> action) => Subscribe(action, ThreadOption.PublisherThread);
      public SubscriptionToken Subscribe(Action<TPayload> action, bool keepSubscriberReferenceAlive) => Subscribe(action, ThreadOption.PublisherThread, keepSubscriberReferenceAlive);
      public SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption) => Subscribe(action, threadOption, false);
      public SubscriptionToken Subscribe(Action<TPayload> action, Predicate<TPayload> filter) => Subscribe(action, ThreadOption.PublisherThread, false, filter);
      public SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption, bool keepSubscriberReferenceAlive) => Subscribe(action, threadOption, keepSubscriberReferenceAlive, null);
      public virtual SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption, bool keepSubscriberReferenceAlive, Predicate<TPayload> filter) => InternalSubscribe(action, threadOption, keepSubscriberReferenceAlive, filter);
      public virtual void Publish(TPayload payload) => InternalPublish(new object[] { payload });
      public virtual void Unsubscribe(Action<TPayload> subscriber) => InternalUnsubscribe(subscriber);
      public virtual bool Contains(Action<TPayload> subscriber) => InternalContains(subscriber);
   }
}
