/*
 * Holds one RTOS thread's message-pool and queue statistics, taken from a comma-separated response
 * line. ParseResponse splits the text on commas and braces and needs exactly 17 fields: a thread
 * name and 16 integers. The first call, with initialResponse true, records the thread name and
 * both maximum depths. Later calls accept only a line with the same name, compared
 * case-insensitively, and refresh the counters that change. ParseResponse reports failure with
 * false instead of throwing.
 */
using System;
using System.Windows.Controls;

namespace TOFViewer
{
    public class RTOSThreadEntry
    {
        public String ThreadID = "";
        public int MaximumPoolDepth;
        public int PoolDepth;
        public int PoolWaterMark;
        public int TotalPoolEmpties;
        public int TotalPoolTakes;
        public int TotalPoolGives;
        public int MaximumQueueDepth;
        public int QueueDepth;
        public int QueueWaterMark;
        public int TotalQueuePosts;
        public int TotalQueueGives;
        public int LatestQueueBlockingMsec;
        public int LongestQueueBlockingMsec;
        public int LatestQueueProcessingMsec;
        public int LongestQueueProcessingMsec;
        public int ActiveMessageID;

        public Boolean ParseResponse(String responseText, Boolean initialResponse)
        {
            // Expecting:  LivePipeline, 6, 3, 3, 0, 10, 10, 3, 2, 2, 10, 10, 11, 124, 11, 542, 5014
            String[] parameters = responseText.Split(new char[] { ',', '{', '}' });
            // A count other than 17 is rejected before any field is touched.
            if (parameters.Length != 17)
            {
                return false;
            }

            if (initialResponse == true)
            {
                // ThreadID and each field are assigned in order before a later conversion can
                // fail, so a false result can still leave this entry partly updated.
                this.ThreadID = parameters[0];
                try
                {
                    // Convert.ToInt32 accepts the spaces left after each comma, as in " 6", so the
                    // fields need no trimming.
                    this.MaximumPoolDepth = Convert.ToInt32(parameters[1]);
                    this.PoolDepth = Convert.ToInt32(parameters[2]);
                    this.PoolWaterMark = Convert.ToInt32(parameters[3]);
                    this.TotalPoolEmpties = Convert.ToInt32(parameters[4]);
                    this.TotalPoolTakes = Convert.ToInt32(parameters[5]);
                    this.TotalPoolGives = Convert.ToInt32(parameters[6]);
                    this.MaximumQueueDepth = Convert.ToInt32(parameters[7]);
                    this.QueueDepth = Convert.ToInt32(parameters[8]);
                    this.QueueWaterMark = Convert.ToInt32(parameters[9]);
                    this.TotalQueuePosts = Convert.ToInt32(parameters[10]);
                    this.TotalQueueGives = Convert.ToInt32(parameters[11]);
                    this.LatestQueueBlockingMsec = Convert.ToInt32(parameters[12]);
                    this.LongestQueueBlockingMsec = Convert.ToInt32(parameters[13]);
                    this.LatestQueueProcessingMsec = Convert.ToInt32(parameters[14]);
                    this.LongestQueueProcessingMsec = Convert.ToInt32(parameters[15]);
                    this.ActiveMessageID = Convert.ToInt32(parameters[16]);
                }
                catch (System.Exception)
                {
                    return false;
                }
            }
            else
            {
                // If no initial parse has succeeded, ThreadID is still "", so only a line with an
                // empty first field can match.
                if (parameters[0].ToUpper() != this.ThreadID.ToUpper())
                {
                    return false;
                }
                try
                {
                    // Fields 1 and 7, the maximum pool and queue depths, are skipped here, so they
                    // keep the values from the initial response.
                    this.PoolDepth = Convert.ToInt32(parameters[2]);
                    this.PoolWaterMark = Convert.ToInt32(parameters[3]);
                    this.TotalPoolEmpties = Convert.ToInt32(parameters[4]);
                    this.TotalPoolTakes = Convert.ToInt32(parameters[5]);
                    this.TotalPoolGives = Convert.ToInt32(parameters[6]);
                    this.QueueDepth = Convert.ToInt32(parameters[8]);
                    this.QueueWaterMark = Convert.ToInt32(parameters[9]);
                    this.TotalQueuePosts = Convert.ToInt32(parameters[10]);
                    this.TotalQueueGives = Convert.ToInt32(parameters[11]);
                    this.LatestQueueBlockingMsec = Convert.ToInt32(parameters[12]);
                    this.LongestQueueBlockingMsec = Convert.ToInt32(parameters[13]);
                    this.LatestQueueProcessingMsec = Convert.ToInt32(parameters[14]);
                    this.LongestQueueProcessingMsec = Convert.ToInt32(parameters[15]);
                    this.ActiveMessageID = Convert.ToInt32(parameters[16]);
                }
                catch (System.Exception)
                {
                    return false;
                }
            }

            // True means every field this mode reads was parsed and stored.
            return true;
        }

    }
}
