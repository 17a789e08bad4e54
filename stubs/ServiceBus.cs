// Stands in for the Service Bus client library and namespace: queues live in this process's
// memory, and the shared secret is not checked.
using System;
using System.Collections.Generic;
using Microsoft.ServiceBus.Messaging;

namespace Microsoft.ServiceBus
{
    public class TokenProvider
    {
        public static TokenProvider CreateSharedSecretTokenProvider(string issuerName, string issuerSecret) => new TokenProvider();
    }

    public static class ServiceBusEnvironment
    {
        public static Uri CreateServiceUri(string scheme, string serviceNamespace, string servicePath) =>
            new Uri(scheme + "://" + serviceNamespace + "/" + servicePath);
    }

    public class NamespaceManager
    {
        internal static readonly Dictionary<(Uri, string), QueueDescription> Queues = new Dictionary<(Uri, string), QueueDescription>();
        private readonly Uri _address;

        public NamespaceManager(Uri address, TokenProvider tokenProvider) { _address = address; }

        public bool QueueExists(string path) => Queues.ContainsKey((_address, path));

        /// <summary>
        /// A duplicate path throws ArgumentException here, not the real
        /// MessagingEntityAlreadyExistsException.
        /// </summary>
        public void CreateQueue(QueueDescription description) => Queues.Add((_address, description.Path), description);
    }
}

namespace Microsoft.ServiceBus.Messaging
{
    public class QueueDescription
    {
        internal readonly string Path;
        internal readonly List<BrokeredMessage> Messages = new List<BrokeredMessage>();

        public QueueDescription(string path) { Path = path; }

        public TimeSpan LockDuration { get; set; }
    }

    public class MessagingFactory
    {
        private Uri _address;

        public static MessagingFactory Create(Uri address, TokenProvider tokenProvider) => new MessagingFactory { _address = address };

        public QueueClient CreateQueueClient(string path) => new QueueClient { _queue = NamespaceManager.Queues[(_address, path)] };
    }

    public class QueueClient
    {
        internal QueueDescription _queue;

        public void Send(BrokeredMessage message)
        {
            message.Queue = _queue;
            _queue.Messages.Add(message);
        }

        /// <summary>
        /// Returns null at once when no message is free, whereas the real client first waits for a
        /// server timeout.
        /// </summary>
        public BrokeredMessage Receive()
        {
            BrokeredMessage message = _queue.Messages.Find(m => m.LockedUntil <= DateTime.UtcNow);
            if (message != null) message.LockedUntil = DateTime.UtcNow + _queue.LockDuration;
            return message;
        }
    }

    public class BrokeredMessage
    {
        internal QueueDescription Queue;
        internal DateTime LockedUntil;

        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();

        public void Complete()
        {
            // Throws InvalidOperationException where the real library throws
            // MessageLockLostException.
            if (LockedUntil <= DateTime.UtcNow) throw new InvalidOperationException("The message's lock has run out.");
            Queue.Messages.Remove(this);
        }

        public void Abandon() => LockedUntil = DateTime.MinValue;
    }
}
