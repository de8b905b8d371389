// Stand-in for FiveMinuteChat's chat server: an in-process log of the messages sent, for the host and tests to read.
using System;
using System.Collections.Generic;

namespace FiveMinuteChat
{
    public static class ChatLog
    {
        public static readonly List<string> Sent = new List<string>();
        public static event Action<string> MessageSent;

        public static void Add(string message)
        {
            Sent.Add(message);
            if (MessageSent != null) MessageSent(message);
        }

        public static void Clear() { Sent.Clear(); }
    }
}
