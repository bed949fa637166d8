
/*
 * Holds a ScheduledDeviceItem, exposed through the public olddeviceitem field.
 */
namespace MVScheduler
{
    public class OldTaskScheduledDevice
    {
        public ScheduledDeviceItem olddeviceitem;

        public OldTaskScheduledDevice(ScheduledDeviceItem deviceitem)
        {
            olddeviceitem = deviceitem;
        }
    }
}
