/*
 * Event data pairing a command operation type with its text and a binary-content flag, all fixed
 * by the constructor and read-only afterward.
 */
namespace TOF3DLibrary
{
    using System;

    public class CommandOperationEventArgs : EventArgs
    {
        public readonly CommandOperationType Operation;
        public readonly string Text;
        public readonly bool IsBinaryData;

        public CommandOperationEventArgs(CommandOperationType operation, string commandText, bool isBinaryData)
        {
            Operation = operation;
            Text = commandText;
            IsBinaryData = isBinaryData;
        }

    }
}
