namespace ZALDEFEN.BCP.Windows.Components
{
    /// <summary>
    /// Represents a sensor type. 
    /// </summary>
    class Sensor
    {
        /// <summary>
        /// The sensor code
        /// </summary>
        public string SensorCode;

        /// <summary>
        /// The sensor name.
        /// </summary>
        public string SensorName;

        /// <summary>
        /// The sensor value; -1 when not set.
        /// </summary>
        public int SensorValue = -1;

        /// <summary>
        /// The empty body runs no cleanup, so removing it would only change when the garbage
        /// collector reclaims each instance.
        /// </summary>
        ~Sensor()
        {
        }
    }
}
