/*
 * Carries the exception that DeclarationInitializer reports through its Error event.
 */
using System;

namespace ZendaRen.SpravkaBK.Reporting
{
    public class ErrorEventArgs : EventArgs
    {
        public Exception Error { get; private set; }

        public ErrorEventArgs(Exception error)
        {
            Error = error;
        }
    }
}
