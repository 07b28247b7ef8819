/*
 * Holds plain device records: a Device carries its card type, name and driver handle, and a
 * Used_Device keeps the device type a slot expects. DeviceList and Used_DeviceList are plain
 * lists, and only Used_DeviceList keeps its MainForm.
 */
using System.Collections.Generic;

namespace SolventRecycler
{
    public class Device
    {
        public enum enum_DeviceType { MP9401, MP401, MP411 }

        public enum_DeviceType deviceType;
        /// <summary>
        /// The driver's handle of the card, -1 meaning no device.
        /// </summary>
        public int hDevice = -1;
        public string Name;

        /// <summary>
        /// Sets hDevice back to -1, the no-device value; a derived card can override this to add
        /// its own steps.
        /// </summary>
        public virtual void DisConnect() {
            hDevice = -1;
        }
    }

    /// <summary>
    /// Card types that this program never creates; UnLoadDevice names them.
    /// </summary>
    public class MP9401 : Device { }
    public class MP411 : Device { }

    public class DeviceList : List<Device>
    {
        public DeviceList(MainForm parent) { }
    }

    public class Used_Device
    {
        public Device.enum_DeviceType expectedDeviceType;
        public int PCInterfacePos;

        public Used_Device(Used_DeviceList used_DeviceList, Device.enum_DeviceType expectedDeviceType, MP401.enum_SubType subType, bool used) {
            this.expectedDeviceType = expectedDeviceType;
        }
    }

    public class Used_DeviceList : List<Used_Device>
    {
        public MainForm parent;

        public Used_DeviceList(MainForm parent) {
            this.parent = parent;
        }
    }
}
