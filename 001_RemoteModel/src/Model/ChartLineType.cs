namespace RemoteModel.Model
{
    /// <summary>
    /// Line types in a chart.
    /// </summary>
    public enum ChartLineType
    {
        /// <summary>
        /// Detector level line type.
        /// </summary>
        DetectorLevel,

        /// <summary>
        /// Flow one line type.
        /// </summary>
        Flow1,

        /// <summary>
        /// Flow two line type.
        /// </summary>
        Flow2,

        /// <summary>
        /// Flow three line type.
        /// </summary>
        Flow3,

        /// <summary>
        /// Flow four line type.
        /// </summary>
        Flow4,

        /// <summary>
        /// Fire one line type.
        /// </summary>
        Fire1,

        /// <summary>
        /// Fire two line type.
        /// </summary>
        Fire2,

        /// <summary>
        /// Pre alarm line type.
        /// </summary>
        PreAlarm,

        /// <summary>
        /// Aux alarm line type.
        /// </summary>
        AuxAlarm,

        /// <summary>
        /// Temperature line type.
        /// </summary>
        Temperature,
    }
}
