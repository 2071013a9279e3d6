/*
 * Shows one RTOS thread's mailbox metrics as four vertical bar graphs: pool depth, queue depth,
 * blocking time and processing time. The constructor builds the bars in that fixed order, adds
 * them to the stack panel and keeps them in a list. UpdateResults reads the current numbers from
 * the held thread entry and passes them to each bar by list index, and Render asks every bar to
 * redraw. The parent viewer re-parses the same entry object before each UpdateResults call. Clear
 * detaches the bars and drops the entry, so UpdateResults must not be called after it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace TOFViewer
{
    /// <summary>
    /// Interaction logic for RTOSThreadSummaryUserControl.xaml
    /// </summary>
    public partial class RTOSThreadSummaryUserControl : UserControl
    {

        #region Private Data


        /// <summary>
        /// Shared with the parent viewer, which parses fresh values into this same object. This
        /// control only reads it.
        /// </summary>
        private RTOSThreadEntry     _ThreadEntry;
        /// <summary>
        /// Kept in creation order. UpdateResults addresses the bars as indexes 0 to 3, so pool,
        /// queue, block and process must stay in this order.
        /// </summary>
        private List<RTOSBarSegmentUserControl> _UserControls = new List<RTOSBarSegmentUserControl>(); 


        #endregion



        #region Constructor


        /// <summary>
        /// threadEntry must not be null, because ThreadID and the maximum depths are read from it
        /// here.
        /// </summary>
        public RTOSThreadSummaryUserControl( RTOSThreadEntry threadEntry )
        {
            InitializeComponent();

            // Remember the RTOS Thread Entry we want to show
            _ThreadEntry = threadEntry;

            // Display the name of the thread
            _MailboxNameText.Text = threadEntry.ThreadID;

            // Create Pool Depth Bar Graph
            RTOSBarSegmentUserControl poolBarSegmentUserControl = new RTOSBarSegmentUserControl();
            poolBarSegmentUserControl.HorizontalAlignment       = HorizontalAlignment.Center;
            poolBarSegmentUserControl.VerticalAlignment         = VerticalAlignment.Bottom;
            poolBarSegmentUserControl.Width                     = 24;
            poolBarSegmentUserControl.Height                    = 450;
            // The entry's maximum pool depth is read only here, at construction. Later parses do
            // not pass it to the bar again.
            poolBarSegmentUserControl.Initialize("Pool", "(msg)", 40, _ThreadEntry.MaximumPoolDepth );
            _UserControls.Add(poolBarSegmentUserControl);
            _BarSegmentsStackPanel.Children.Add(poolBarSegmentUserControl);

            // Create Queue Depth Bar Graph
            RTOSBarSegmentUserControl queBarSegmentUserControl = new RTOSBarSegmentUserControl();
            queBarSegmentUserControl.HorizontalAlignment = HorizontalAlignment.Center;
            queBarSegmentUserControl.VerticalAlignment = VerticalAlignment.Bottom;
            queBarSegmentUserControl.Width = 24;
            queBarSegmentUserControl.Height = 450;
            // Adds a one-unit gap to the left. The pool bar has none because it is first in the
            // panel.
            queBarSegmentUserControl.Margin = new Thickness(1, 0, 0, 0);
            queBarSegmentUserControl.Initialize("Que", "(msg)", 40, _ThreadEntry.MaximumQueueDepth);
            _UserControls.Add(queBarSegmentUserControl);
            _BarSegmentsStackPanel.Children.Add(queBarSegmentUserControl);

            // Create Blocking Time Bar Graph
            RTOSBarSegmentUserControl blockBarSegmentUserControl = new RTOSBarSegmentUserControl();
            blockBarSegmentUserControl.HorizontalAlignment = HorizontalAlignment.Center;
            blockBarSegmentUserControl.VerticalAlignment = VerticalAlignment.Bottom;
            blockBarSegmentUserControl.Width = 24;
            blockBarSegmentUserControl.Height = 450;
            blockBarSegmentUserControl.Margin = new Thickness(1, 0, 0, 0);
            // Unlike the pool and queue bars, the blocking and processing bars take fixed numbers
            // here rather than values from the entry.
            blockBarSegmentUserControl.Initialize("Blk", "(ms)", 1050, 1000 );
            _UserControls.Add(blockBarSegmentUserControl);
            _BarSegmentsStackPanel.Children.Add(blockBarSegmentUserControl);

            // Create Process Time Bar Graph
            RTOSBarSegmentUserControl procBarSegmentUserControl = new RTOSBarSegmentUserControl();
            procBarSegmentUserControl.HorizontalAlignment = HorizontalAlignment.Center;
            procBarSegmentUserControl.VerticalAlignment = VerticalAlignment.Bottom;
            procBarSegmentUserControl.Width = 24;
            procBarSegmentUserControl.Height = 450;
            procBarSegmentUserControl.Margin = new Thickness(1, 0, 0, 0);
            procBarSegmentUserControl.Initialize("Exe", "(ms)", 1050, 1000);
            _UserControls.Add(procBarSegmentUserControl);
            _BarSegmentsStackPanel.Children.Add(procBarSegmentUserControl);

        }



        #endregion



        #region Public Methods


        /// <summary>
        /// After this the list is empty and the entry is null. Render then does nothing, but
        /// UpdateResults would fail on the null entry.
        /// </summary>
        public void Clear()
        {
            _BarSegmentsStackPanel.Children.Clear();
            _UserControls.Clear();
            _ThreadEntry = null;
        }


        public void Render()
        {
            foreach ( RTOSBarSegmentUserControl barUserControl in _UserControls )
            {
                barUserControl.Render();
            }
        }


        /// <summary>
        /// Each bar gets a live value, a second value (the watermark for pool and queue, the
        /// longest time for block and process) and a tooltip. For example, with PoolDepth 3 and
        /// PoolWaterMark 7, bar 0 receives Update(3, 7, "Pool Status: Live Depth=3, ..."). The
        /// {n:D} format needs integral values.
        /// </summary>
        public void UpdateResults()
        {
            // Update POOL statistic
            String poolToolTipText = String.Format("Pool Status: Live Depth={0:D}, Max Depth={1:D}, Watermark={2:D}, MaxTakes={3:D}, MaxGives={4:D}, Empties={5:D}",
                _ThreadEntry.PoolDepth, _ThreadEntry.MaximumPoolDepth, _ThreadEntry.PoolWaterMark, _ThreadEntry.TotalPoolTakes, _ThreadEntry.TotalPoolGives, _ThreadEntry.TotalPoolEmpties );
            _UserControls[0].Update( _ThreadEntry.PoolDepth, _ThreadEntry.PoolWaterMark, poolToolTipText);

            // Update QUEUE statistic
            String queueToolTipText = String.Format("Queue Status: Live Depth={0:D}, Max Depth={1:D}, Watermark={2:D}, MaxPosts={3:D}, MaxGives={4:D}",
                 _ThreadEntry.QueueDepth, _ThreadEntry.MaximumQueueDepth, _ThreadEntry.QueueWaterMark, _ThreadEntry.TotalQueuePosts, _ThreadEntry.TotalQueueGives );
            _UserControls[1].Update(_ThreadEntry.QueueDepth, _ThreadEntry.QueueWaterMark, queueToolTipText);

            // Update Block Time statistic
            String blockToolTipText = String.Format("Queue Blocking: Latest={0:D} msec,  Maximum = {1:D} msec", _ThreadEntry.LatestQueueBlockingMsec, _ThreadEntry.LongestQueueBlockingMsec);
            // The second value here is the longest blocking time seen, not a watermark.
            _UserControls[2].Update(_ThreadEntry.LatestQueueBlockingMsec, _ThreadEntry.LongestQueueBlockingMsec, blockToolTipText);

            // Update Process Time statistic
            String processToolTipText = String.Format("Queue Execution: Latest={0:D} msec,   Maximum = {1:D} msec, MessageID = {2:D}",
                _ThreadEntry.LatestQueueProcessingMsec, _ThreadEntry.LongestQueueProcessingMsec, _ThreadEntry.ActiveMessageID);
            _UserControls[3].Update(_ThreadEntry.LatestQueueProcessingMsec, _ThreadEntry.LongestQueueProcessingMsec, processToolTipText);
        }


        #endregion
    }
}
