// Stand-in for Xamarin.Forms.MessagingCenter: subscribers get each message sent under its name
// by a sender of the type they subscribed to.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Xamarin.Forms
{
    /// <summary>
    /// Holds each subscriber by a strong reference until Unsubscribe, where Xamarin.Forms keeps
    /// only a weak one. A subscription here also receives messages sent with a TSender that derives
    /// from its sender type, where Xamarin.Forms matches the exact type.
    /// </summary>
    public static class MessagingCenter
    {
        sealed class Subscription
        {
            public object Subscriber; public string Message; public Type Sender; public Type Args; public object Source;
            public Action<object, object> Callback;
        }

        static readonly List<Subscription> subscriptions = new List<Subscription>();

        public static void Send<TSender>(TSender sender, string message) where TSender : class =>
            Deliver(sender, message, typeof(TSender), null, null);

        public static void Send<TSender, TArgs>(TSender sender, string message, TArgs args) where TSender : class =>
            Deliver(sender, message, typeof(TSender), typeof(TArgs), args);

        public static void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source = null) where TSender : class =>
            Add(subscriber, message, typeof(TSender), null, source, (s, a) => callback((TSender)s));

        public static void Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback, TSender source = null) where TSender : class =>
            Add(subscriber, message, typeof(TSender), typeof(TArgs), source, (s, a) => callback((TSender)s, (TArgs)a));

        public static void Unsubscribe<TSender>(object subscriber, string message) where TSender : class =>
            Remove(subscriber, message, typeof(TSender), null);

        public static void Unsubscribe<TSender, TArgs>(object subscriber, string message) where TSender : class =>
            Remove(subscriber, message, typeof(TSender), typeof(TArgs));

        static void Add(object subscriber, string message, Type sender, Type args, object source, Action<object, object> callback)
        {
            lock (subscriptions)
                subscriptions.Add(new Subscription { Subscriber = subscriber, Message = message, Sender = sender, Args = args, Source = source, Callback = callback });
        }

        static void Remove(object subscriber, string message, Type sender, Type args)
        {
            lock (subscriptions)
                subscriptions.RemoveAll(s => s.Subscriber == subscriber && s.Message == message && s.Sender == sender && s.Args == args);
        }

        static void Deliver(object sender, string message, Type senderType, Type argsType, object args)
        {
            List<Subscription> targets;
            lock (subscriptions)
                targets = subscriptions.Where(s => s.Message == message && s.Args == argsType && s.Sender.IsAssignableFrom(senderType)
                                                   && (s.Source == null || s.Source == sender)).ToList();
            foreach (var s in targets) s.Callback(sender, args);
        }
    }
}
