using System;

namespace Quabevel
{
    public class HdCamSolar : HdCamUsb
    {
        public HdCamSolar(int device)
            : base(device)
        {}

        public HdCamSolar(int device, string addr)
            : base(device, addr)
        {}

        public override string CameraSerialNumber
        {
            get
            {
                return GetParameter("lucamserial");
            }
        }

        public override bool IsSerialNumberProgrammed
        {
            get
            {
                string cameraProgrammed;
                // Only a connection opened here is closed in the finally block, so a caller's open
                // connection is left as it was.
                bool isAlreadyConnected = IsConnected;
                if (!isAlreadyConnected)
                {
                    Connect();
                }
                // The active sensor is saved so it can be put back once the sensors have been
                // checked, however the check ends.
                int currentImager = ActiveImager;
                try
                {
                    for (int i = 0; i < 3; i++)
                    {
                        // Sensors are numbered from 1 to 3, not from 0.
                        ActiveImager = i + 1;
                        string cameraSerial = CameraSerialNumber.ToUpper();
                        cameraProgrammed = GetParameter("IsCameraSerialProgrammed");
                        // Any sensor reporting an invalid serial, or a serial not programmed, ends
                        // the check at once with false.
                        if (cameraSerial == "INVALID")
                        {
                            return false;
                        }
                        if (cameraProgrammed.ToUpper() == "YES")
                        {
                            continue;
                        }
                        return false;
                    }
                    // This line is reached only when none of the three sensors ended the loop
                    // early.
                    return true;
                }
                finally
                {
                    ActiveImager = currentImager;
                    if (!isAlreadyConnected)
                    {
                        Disconnect();
                    }
                }
            }
        }
    }
}
