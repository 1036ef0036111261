/*
 * Event data carrying the number of a created part, fixed at construction.
 */
using System;

namespace ZendaRen.SpravkaBK.Reporting
{
    public class PartCreatedEventArgs : EventArgs
    {
        public int PartNumber { get; private set; }

        public PartCreatedEventArgs(int partNumber)
        {
            PartNumber = partNumber;
        }
    }
}
