/*
 * Declares the event data for sensor selection changes in the sensor list.
 */
using System;
using System.Collections.Concurrent;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Runtime.Remoting.Lifetime;

namespace TOFViewer
{
    public class SelectionEventArgs : EventArgs
    {
        /// <summary>
        /// SelectionSensor is an assignable field, unlike the readonly NewSelectionState and
        /// IsDoubleClick, so a handler can replace the entry that later handlers see.
        /// </summary>
        public IDisplayedSensorEntry SelectionSensor;

        public readonly bool NewSelectionState;
        public readonly bool IsDoubleClick;

        public SelectionEventArgs(IDisplayedSensorEntry selectionSensor, bool newSelectionState, bool isDoubleClick)
        {
            SelectionSensor = selectionSensor;
            NewSelectionState = newSelectionState;
            IsDoubleClick = isDoubleClick;
        }
    }
}
