/*
 * Creates a Service Bus queue if it is absent, then for each console line sends a message with a
 * random greeting and receives one back from the same queue, printing its greeting. Main must set
 * the shared static client before Send runs.
 */
using System;

using Microsoft.ServiceBus;
using Microsoft.ServiceBus.Messaging;

namespace QueuesHelloWorld
{
    class Program
    {
        private const string QueueName = "helloWorldQueue";

        private static QueueClient _qc;

        static void Main(string[] args)
        {
            TokenProvider tp = TokenProvider.CreateSharedSecretTokenProvider("owner", "<shared-secret-key>");
            
            Uri sbUri = ServiceBusEnvironment.CreateServiceUri("sb", "exampledemo3", string.Empty);
            NamespaceManager nm = new NamespaceManager(sbUri, tp);

            if (!nm.QueueExists(QueueName))
            {
                // A received message stays locked for five seconds, so Complete must happen within
                // that time.
                QueueDescription qd = new QueueDescription(QueueName) { LockDuration = TimeSpan.FromSeconds(5) };
                nm.CreateQueue(qd);
            }

            MessagingFactory mf = MessagingFactory.Create(sbUri, tp);
            _qc = mf.CreateQueueClient(QueueName);

            // Each line read sends and receives one message; only the exact text "quit" or the end of
            // input stops the loop.
            while ((Console.ReadLine() ?? "quit") != "quit")
            {
                Send();
            }
        }

        static void Send()
        {
            BrokeredMessage message = new BrokeredMessage();
            message.Properties.Add("Greeting", "Hej Example " + Guid.NewGuid().ToString());
            _qc.Send(message);

            // This takes the next message in the queue, which need not be the one just sent.
            BrokeredMessage received = _qc.Receive();
            Console.WriteLine(received.Properties["Greeting"]);
            try
            {
                received.Complete();
            } 
            catch(Exception)
            {
                // Releasing the lock lets the message be delivered again before the error
                // propagates.
                received.Abandon();
                throw;
            }
        }
    }
}
