/*
 * Settings object for alarm level: alarm level, sensor-malfunction flag, software-version flag and
 * a high alarm current input that the constructor starts at 21.5.
 */
using Shared;
using Shared.Enums;

namespace Meldevio.Device.Dtm
{
    public class AlarmLevelSettings : ViewModelBase
    {
        public AlarmLevel AlarmLevel { get; set; }
        public bool SetErrorIfSensorMalfunction { get; set; }
        public bool IsSoftwareGreaterOrEqual2 { get; set; }
        public FloatInput HighAlarmCurrentInput { get; set; }

        public AlarmLevelSettings()
        {
            HighAlarmCurrentInput = new FloatInput() { Value = 21.5f };
        }
    }
}
