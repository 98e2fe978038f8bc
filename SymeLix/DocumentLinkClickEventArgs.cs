using System;

namespace TorneNex.SymeLix
{
    /// <summary>
    /// Carries the target of the Hyperlink clicked in a ValleVanDocument.
    /// </summary>
    public class DocumentLinkClickEventArgs : EventArgs
    {
        public DocumentLinkClickEventArgs(string theReference)
        {
            Reference = theReference;
        }

        public string Reference { get; }

    } // Class
} // Namespace
