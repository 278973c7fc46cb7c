/*
 * Declares enums for picking a named sound, a stream kind, which codecs to list and the processing
 * unit. The Sounds values are consecutive integers rather than separate bits.
 */
using System;

using calvaVan.Global;

namespace calvaVan.Apps
{
    /// <summary>
    /// Members count up from ALARM01 = 0. CHIMES is therefore 10, RINGOUT 25 and TADA 31. Inserting
    /// or reordering a member shifts every later value wherever these numbers are stored or
    /// compared.
    /// </summary>
    [Flags]
    public enum Sounds
    {
        ALARM01 = 0,

        ALARM02,

        ALARM03,

        ALARM04,

        ALARM05,

        ALARM06,

        ALARM07,

        ALARM08,

        ALARM09,

        ALARM10,

        CHIMES,

        CHORD,

        DING,

        NOTIFY,

        RECYCLE,

        RING01,

        RING02,

        RING03,

        RING04,

        RING05,

        RING06,

        RING07,

        RING08,

        RING09,

        RING10,

        RINGOUT,

        SPEECH_DISAMBIGUATION,

        SPEECH_MISRECOGNITION,

        SPEECH_OFF,

        SPEECH_ON,

        SPEECH_SLEEP,

        TADA,

        WINDOWS_BACKGROUND,

        WINDOWS_BALLOON,

        WINDOWS_BATTERY_CRITICAL,

        WINDOWS_BATTERY_LOW,

        WINDOWS_CRITICAL_STOP,

        WINDOWS_DEFAULT,

        WINDOWS_DING,

        WINDOWS_ERROR,

        WINDOWS_EXCLAMATION,

        WINDOWS_FEED_DISCOVERED,

        WINDOWS_FOREGROUND,

        WINDOWS_HARDWARE_FAIL,

        WINDOWS_HARDWARE_INSERT,

        WINDOWS_HARDWARE_REMOVE,

        WINDOWS_INFORMATION_BAR,

        WINDOWS_LOGOFF_SOUND,

        WINDOWS_LOGON,

        WINDOWS_MENU_COMMAND,

        WINDOWS_MESSAGE_NUDGE,

        WINDOWS_MINIMIZE,

        WINDOWS_NAVIGATION_START,

        WINDOWS_NOTIFY_CALENDAR,

        WINDOWS_NOTIFY_EMAIL,

        WINDOWS_NOTIFY_MESSAGING,

        WINDOWS_NOTIFY_SYSTEM_GENERIC,

        WINDOWS_NOTIFY,

        WINDOWS_POP_UP_BLOCKED,

        WINDOWS_PRINT_COMPLETE,

        WINDOWS_PROXIMITY_CONNECTION,

        WINDOWS_PROXIMITY_NOTIFICATION,

        WINDOWS_RECYCLE,

        WINDOWS_RESTORE,

        WINDOWS_RINGIN,

        WINDOWS_RINGOUT,

        WINDOWS_SHUTDOWN,

        WINDOWS_STARTUP,

        WINDOWS_UNLOCK,

        WINDOWS_USER_ACCOUNT_CONTROL
    }

    public enum StreamType
    {
        Video,
        Audio
    }

    public enum CodecType
    {
        /// <summary>
        /// All is 0 and so is the default value of the type.
        /// </summary>
        All,
        Decoder,
        Encoder
    }

    /// <summary>
    /// Cpu is 0 and Gpu is 1, so Gpu is the only bit that can be set; a zero value means Cpu.
    /// </summary>
    [Flags]
    public enum ProcessingUnit
    {
        Cpu,
        Gpu,
    }
}
