/*
 * Event arguments carrying one text message, set at construction and read-only.
 */
using System;

namespace BIMModule.Types.EventArgsExtensions
{
    public class MessageEventArgs : EventArgs
    {
        public string Message { get; }
        public MessageEventArgs(string message)
        {
            Message = message;
        }
    }
}
