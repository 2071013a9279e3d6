/*
 * Immutable event data for port state changes: an event type plus, depending on the constructor, a
 * received byte buffer with length and payload type, an error string, or a command object.
 */
namespace TOF3DLibrary
{
    using System;

    public class CommandPortEventArgs : EventArgs
    {
        /// <summary>
        /// Stays null from the event-type-only and buffer constructors; the command constructor
        /// sets it to empty.
        /// </summary>
        public string ErrString { get; }
        private readonly CommandPortEventType _EventType;
        public CommandPortEventType EventType { get { return _EventType; } }

        private readonly byte[] _RXBuffer;
        public byte[] RXBuffer { get { return _RXBuffer; } }

        private readonly int _RXBufferLength;
        public int RXBufferLength { get { return _RXBufferLength; } }

        private readonly ushort _RXPayloadType;
        /// <summary>
        /// Stored as ushort and widened on read, so the value always lies between 0 and 65535.
        /// </summary>
        public int RXPayloadType { get { return _RXPayloadType; } }

        private readonly CommandData _cmd;
        public CommandData Cmd { get { return _cmd; } }

        public CommandPortEventArgs(CommandPortEventType eventType)
        {
            _EventType = eventType;
            _RXBuffer = null;
            _RXBufferLength = 0;
            _RXPayloadType = 0;
        }

        public CommandPortEventArgs(CommandPortEventType eventType, string errstr)
        {
            _EventType = eventType;
            _RXBuffer = null;
            _RXBufferLength = 0;
            _RXPayloadType = 0;
            ErrString = errstr;
        }

        public CommandPortEventArgs(CommandPortEventType eventType, CommandData cmd)
        {
            _EventType = eventType;
            _cmd = cmd;
            _RXBuffer = null;
            _RXBufferLength = 0;
            _RXPayloadType = 0;
            ErrString = "";
        }


        /// <summary>
        /// The array is kept by reference, not copied, so readers see later writes by the sender;
        /// the ports here pass 1000 as payload type.
        /// </summary>
        public CommandPortEventArgs(CommandPortEventType eventType, byte[] rxBuffer, int rxBufferLength, ushort rxPayloadType)
        {
            _EventType = eventType;
            _RXBuffer = rxBuffer;
            _RXBufferLength = rxBufferLength;
            _RXPayloadType = rxPayloadType;
        }
    }
}
