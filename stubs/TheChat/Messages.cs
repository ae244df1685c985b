// Stands in for TheChat's messages: what a client sends to a channel (group) of the chat hub and
// receives from it.
using System;

namespace TheChat.Messages
{
    /// <summary>A message of the chat: who sent it; TypeInfo tells its kind.</summary>
    public class ChatMessage
    {
        public string Sender { get; set; }

        public Type TypeInfo => GetType();
    }

    /// <summary>A client joins a channel: Group is the channel's name.</summary>
    public class UserConnectedMessage : ChatMessage
    {
        public string Group { get; set; }

        public UserConnectedMessage(string sender, string group)
        {
            Sender = sender;
            Group = group;
        }
    }

    /// <summary>A text sent to a channel.</summary>
    public class SimpleTextMessage : ChatMessage
    {
        public string Text { get; set; }
    }
}

namespace TheChat.Core.EventHandlers
{
    public class MessageEventArgs : EventArgs
    {
        public TheChat.Messages.ChatMessage Message { get; set; }
    }
}
