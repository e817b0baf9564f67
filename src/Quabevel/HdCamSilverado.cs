/*
 * Reads the camera serial number from a device parameter and decides whether the serial has been
 * programmed, opening a connection for the check only when none is already open.
 */
using System;

namespace Quabevel
{
    public class HdCamSilverado : HdCamUsb
    {
        public HdCamSilverado(int device)
            : base(device)
        {}

        public HdCamSilverado(int device, string addr)
            : base(device, addr)
        {}

        public override string CameraSerialNumber
        {
            get
            {
                string cameraSerial = GetParameter("lucamserial");
                // An "INVALID" serial, in any case, comes back unchanged; any other value loses
                // its first three characters, so "ABC123" becomes "123".
                return cameraSerial.ToUpper() == "INVALID" ? cameraSerial : cameraSerial.Substring(3);
            }
        }

        public override bool IsSerialNumberProgrammed
        {
            get
            {
                string cameraProgrammed;
                // The starting state is kept so the finally block closes only a connection this
                // getter opened.
                bool isAlreadyConnected = IsConnected;
                if (!isAlreadyConnected)
                {
                    Connect();
                }
                try
                {
                    string cameraSerial = CameraSerialNumber.ToUpper();
                    cameraProgrammed = GetParameter("IsCameraSerialProgrammed");
                    // An invalid serial gives false whatever the programmed flag says.
                    if (cameraSerial == "INVALID")
                    {
                        return false;
                    }
                    if (cameraProgrammed.ToUpper() == "YES")
                    {
                        return true;
                    }
                }
                finally
                {
                    if (!isAlreadyConnected)
                    {
                        Disconnect();
                    }
                }
                // Reached when the serial is valid but the flag is not "YES".
                return false;
            }
        }
    }
}
