namespace Valritix.Auto.Setup
{
    /// <summary>
    /// 注意: 不能相加
    /// 
    /// </summary>
    public enum JobPRFlowType
    {
        /// <summary>
        /// 设定，不需要Complete
        /// </summary>
        SettingUp,
        /// <summary>
        /// 基底设定，不需要Complete
        /// </summary>
        SubstrateSettingup,

        /// <summary>
        /// Inspection and the two complete types have no comments; the doc above says values must
        /// not be combined.
        /// </summary>
        Inspection,

        SubstrateComplete,

        ProcessComplete
    }
}
