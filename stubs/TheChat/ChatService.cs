// Stands in for TheChat's ChatService: the connection to the chat hub, over the served SignalR
// client. The hub is the one in stubs/backend (https://chat.example/chathub): JoinChannel(group)
// puts the connection in a channel, and the hub sends "SimpleTextMessage"(sender, text) to it.
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR.Client;
using TheChat.Core.EventHandlers;
using TheChat.Messages;

namespace TheChat.Core.Services
{
    public class ChatService
    {
        public const string Indirizzo = "https://chat.example/chathub";

        private HubConnection _connessione;

        public event EventHandler<MessageEventArgs> OnReceivedMessage;

        /// <summary>Connects to the hub (once; again after a drop).</summary>
        public async Task InitAsync(string utente)
        {
            if (_connessione == null)
            {
                _connessione = new HubConnectionBuilder().WithUrl(Indirizzo + "?utente=" + Uri.EscapeDataString(utente ?? "")).Build();
                _connessione.On<string, string>("SimpleTextMessage", (mittente, testo) =>
                    OnReceivedMessage?.Invoke(this, new MessageEventArgs { Message = new SimpleTextMessage { Sender = mittente, Text = testo } }));
            }
            if (_connessione.State == HubConnectionState.Disconnected)
            {
                try
                {
                    await _connessione.StartAsync();
                }
                catch (Exception)
                {
                    // Not reachable: CheckConnection says DI, and the caller tries again.
                }
            }
        }

        public async Task JoinChannelAsync(UserConnectedMessage messaggio)
        {
            if (_connessione?.State == HubConnectionState.Connected)
                await _connessione.InvokeAsync("JoinChannel", messaggio.Group);
        }

        /// <summary>The connection's state: CO connected, DI disconnected, CN connecting, RC reconnecting.</summary>
        public Task<string> CheckConnection()
        {
            switch (_connessione?.State)
            {
                case HubConnectionState.Connected: return Task.FromResult("CO");
                case HubConnectionState.Connecting: return Task.FromResult("CN");
                case HubConnectionState.Reconnecting: return Task.FromResult("RC");
                default: return Task.FromResult("DI");
            }
        }

        public async Task DisconnectAsync()
        {
            if (_connessione != null)
                await _connessione.StopAsync();
        }
    }
}
