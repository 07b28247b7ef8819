/*
 * Wraps the card's driver for the program. The constructor opens a handle at the configured
 * position, and DisConnect later releases it. A probe opens and closes a position only to learn
 * whether a card answers there. Outputs are kept one byte per channel in dOutStates and packed
 * into a port integer, which callers pass to MP401_DO. Inputs are read as one whole port and cut
 * down to a single bit.
 */
using System.Runtime.InteropServices;

namespace SolventRecycler
{
    /// <summary>
    /// The MP401 card through its driver MP401.dll. Bit i of a port is channel i.
    /// </summary>
    public class MP401 : Device
    {
        public enum enum_SubType { ch6_24bit }

        [DllImport("MP401.dll")] static extern int MP401_OPEN(int pos);
        [DllImport("MP401.dll")] static extern void MP401_CLOSE(int hDevice);
        [DllImport("MP401.dll")] public static extern void MP401_DO(int hDevice, int port);
        [DllImport("MP401.dll")] static extern int MP401_DI(int hDevice);

        /// <summary>
        /// One entry for each of the 8 digital outputs, 0 meaning off.
        /// </summary>
        public byte[] dOutStates = new byte[8];

        public MP401(DeviceList deviceList, Used_Device used_Device) {
            deviceType = enum_DeviceType.MP401;
            hDevice = MP401_OPEN(used_Device.PCInterfacePos);
        }

        public static bool ExistanceAndAvailable(int pos) {
            int h = MP401_OPEN(pos);
            // A result of -1 from the open call means no card answers at this position; otherwise
            // the handle is closed again, so the probe leaves nothing open.
            if (h == -1) return false;
            MP401_CLOSE(h);
            return true;
        }

        public void ClearDOutStates(byte[] states, byte value) {
            for (int i = 0; i < states.Length; i += 1) states[i] = value;
        }

        /// <summary>
        /// Sets bit i for each nonzero entry i, whatever its value; for example, entries 0 and 5
        /// set give 1 + 32 = 33.
        /// </summary>
        public int GetDoutState_Port(byte[] states) {
            int port = 0;
            for (int i = 0; i < states.Length; i += 1) {
                if (states[i] != 0) port |= 1 << i;
            }
            return port;
        }

        public int GetDI(int ch) {
            // Reads the whole input port again on each call, shifts channel ch down to bit 0 and
            // masks it, so the result is 0 or 1; for example, 253 is 11111101, which gives channel
            // 0 → 1 and channel 1 → 0.
            return (MP401_DI(hDevice) >> ch) & 1;
        }

        public override void DisConnect() {
            // The handle is closed only when it is not -1, and the base disconnect runs in either
            // case.
            if (hDevice != -1) MP401_CLOSE(hDevice);
            base.DisConnect();
        }
    }
}
