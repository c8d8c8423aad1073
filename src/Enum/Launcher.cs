using System;

namespace Valritix.Auto.Enum
{
    public enum FlowLaunchStates
    {
        //初始化成功
        Idle,
        //运行中
        Running,
        //停机中
        Stopping,
        //已停机
        Stopped,

        /// <summary>
        /// The obsolete members keep their implicit values, so the numbers of later members do not
        /// shift.
        /// </summary>
        [Obsolete]
        EmergencyStopping,
        //急停
        EmergencyStoped,
        //错误
        Error,
        //等待暂停
        [Obsolete]
        ToPause,
        //暂停中
        Pausing,
        //暂停已暂停
        Paused = 64,
        /// <summary>
        /// 启动中
        /// </summary>
        [Obsolete]
        Start = 128,
    }

    public enum FlowAction
    {
        //启动
        Start,
        //停机
        Stop,
        //停机完毕
        StopFinish,
        //暂停
        Pause,
        //暂停完毕
        PauseFinish,
        //取消暂停
        Resume,
        //急停
        EmergencyStop,
        //错误
        Error,
        /// <summary>
        /// Reset has no comment; it follows Error in order.
        /// </summary>
        Reset
    }
}
