// Stand-in for the build host's messaging library: the message client, delivering to the in-process host.
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Messaging.Ssh;

namespace Xamarin.Messaging.Client
{
    public class MessagingClient
    {
        readonly IMessagingService service;

        public MessagingClient(IMessagingService service) => this.service = service;

        public Task<TResult> PostAsync<TMessage, TResult>(TMessage message, CancellationToken cancellationToken = default)
            => Task.Run(() => (TResult)Send(message), cancellationToken);

        /// <summary>The host answers at once and its agents need no launch, so both settings have no effect.</summary>
        public Task<TResult> PostAsync<TMessage, TResult>(TMessage message, bool autoLaunchAgent, int sendTimeout)
            => PostAsync<TMessage, TResult>(message);

        public Task PostAsync<TMessage>(TMessage message, CancellationToken cancellationToken = default)
            => Task.Run(() => Send(message), cancellationToken);

        object Send(object message)
        {
            if (!service.IsConnected)
                throw new InvalidOperationException("Not connected to the build host.");
            return BuildHost.Handle(message);
        }
    }

    public class AgentMonitor : IDisposable
    {
        readonly CancellationTokenSource cancellation = new CancellationTokenSource();

        public AgentMonitor(AgentInfo agent, IMessagingService service)
        {
        }

        public CancellationToken CancellationToken => cancellation.Token;

        public void Dispose() => cancellation.Cancel();
    }
}
