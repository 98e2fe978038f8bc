/*
 * Exposes one lazily created IllustrationsProvider, which hands the folder "Illustrations" and the
 * file "Illustrations.xml" to the BibliographyProvider base constructor.
 */
namespace TorneNex.SymeLix
{
    /// <summary>
    /// The references of the illustrations, Data\Illustrations\Illustrations.xml.
    /// </summary>
    public class IllustrationsProvider : BibliographyProvider
    {
        #region Singleton

        private static IllustrationsProvider myInstance = null;

        #endregion Singleton

        #region Construction and Finalization - Singleton Pattern with late construction ----

        private IllustrationsProvider()
            : base("Illustrations", "Illustrations.xml")
        {
        }

        /// <summary>
        /// The new modifier hides the base class's Instance, so code typed as IllustrationsProvider
        /// gets this object; the first read builds it and later reads return the same one.
        /// </summary>
        public static new IllustrationsProvider Instance
        {
            get
            {
                if (myInstance == null)
                    myInstance = new IllustrationsProvider();
                return myInstance;
            }
        }

        #endregion Construction and Finalization ---------------------------

    } // Class
} // Namespace
