namespace ZALDEFEN.BCP.Windows.Components
{
    /// <summary>
    /// Represents a ribbon type. 
    /// </summary>
    class Ribon
    {
        /// <summary>
        /// The code of the ribbon.
        /// </summary>
        public string RibonCode;

        /// <summary>
        /// The name of the ribbon.
        /// </summary>
        public string RibonName ;

        /// <summary>
        /// Even empty, this finalizer puts every instance on the finalization queue before its
        /// memory can be freed.
        /// </summary>
        ~Ribon()
        {
        }
    }
}
