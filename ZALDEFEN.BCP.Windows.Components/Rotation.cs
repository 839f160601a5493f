namespace ZALDEFEN.BCP.Windows.Components
{
    /// <summary>
    /// Represents a rotation. 
    /// </summary>
    class Rotation
    {
        /// <summary>
        /// The direction code.
        /// </summary>
        public string RotateCode;

        /// <summary>
        /// The direction name.
        /// </summary>
        public string RotateName;

        /// <summary>
        /// The body does nothing; its presence alone sends each instance through the finalizer
        /// queue.
        /// </summary>
        ~Rotation()
        {
        }
    }
}
