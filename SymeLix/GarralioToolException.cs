using System;

namespace TorneNex.SymeLix
{
    /// <summary>
    /// The exception that the SymeLix tools throw, mostly wrapping the failure underneath.
    /// </summary>
    public class GarralioToolException : Exception
    {
        public GarralioToolException(string theMessage)
            : base(theMessage)
        {
        }

        public GarralioToolException(string theMessage, Exception theInnerException)
            : base(theMessage, theInnerException)
        {
        }
    } // Class
} // Namespace
