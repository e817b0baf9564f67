namespace Quabevel.HdCam
{
   using System;
   using System.Diagnostics;
   using System.Threading;

   /// <summary>
   /// This class contains wrappers for the Hd Cam API.
   /// </summary>
   public partial class CameraApi
   {
      /// <summary>
      /// Gets the version from the device at handle <paramref name="h"/>
      /// </summary>
      /// <param name="h">Handle to open camera device</param>
      /// <returns>Returns the version reported by the device</returns>
      public static HdCamNative.HdCamVersion GetVersion(int h) {
         HdCamNative.HdCamVersion v;

         if(!HdCamNative.HdCamQueryVersion(h, out v)) {
            throw new Exception("Could not get the version from the camera. "
                  + HdCamNative.HdCamGetLastError());
         }

         return v;
      }

      /// <summary>
      /// Reads the Eeprom.
      /// </summary>
      /// <param name="h">The Handle of the device</param>
      /// <param name="address">The address.</param>
      /// <param name="count">The count.</param>
      public static byte[] ReadEeprom(int h, int address, int count) {
         uint n;
         // The buffer size fixes how many bytes are requested; the native call updates n with the
         // count it read.
         byte[] m = new byte[count];

         n = (uint)count;

         if(!HdCamNative.HdCamReadEeprom(h, (uint)address, m, ref n)) {
            throw new Exception("Unable to read from EEPROM. "
                  + HdCamNative.HdCamGetLastError());
         }

         // A short read is an error, so callers always get exactly count bytes.
         if(count!=n) {
            throw new Exception(
                             String.Format("Expected {0} bytes got {1}", count, n));
         }

         return m;
      }

      /// <summary>Writes an array of data to the EEPROM.</summary>
      /// <param name="h">The Handle of the device</param>
      /// <param name="address">The write offset address.</param>
      /// <param name="buffer">The buffer to write to EEPROM.</param>
      public static void WriteEeprom(int h, int address, byte[] buffer) {
         // A null buffer throws here before the device is touched.
         if(!HdCamNative.HdCamWriteEeprom(h, (uint)address, buffer, (uint)buffer.Length)) {
            throw new Exception(
               "Attempt to write to EEPROM failed: "
                  + HdCamNative.HdCamGetLastErrorFromDevice(h));
         }
      }

      /// <summary> Gets the cameras from the Api</summary>
      /// 
      /// <returns>
      /// An array of HdCamNative.HdCamDevDescriptionEx structs
      /// </returns>
      public static HdCamNative.HdCamDevDescriptionEx[] GetCameras() {
         HdCamNative.HdCamDevDescriptionEx[] devs;

         int n = HdCamNative.HdCamNumDevice();
         // With no devices, an empty array is returned rather than calling enumeration with zero.
         if(n != 0) {
            devs = new HdCamNative.HdCamDevDescriptionEx[n];
            if(!HdCamNative.HdCamEnumDeviceEx(devs, (uint)n)) {
               throw new Exception(
                  "Failed to complete enumeration of cameras");
            }
         } else
            devs = new HdCamNative.HdCamDevDescriptionEx[0];

         
         return devs;
      }

      /// <summary>Opens the specified number of the installed cameras</summary>
      /// 
      /// <param name="number">
      /// The number of the camera to open ranging from [0..N-1]
      /// where N is the value returned by  <see cref="GetCameras"/>()
      /// </param>
      ///
      /// <returns> Handle you may use to access the camera's functions </returns>
      public static int Open(int number) {
         int h = HdCamNative.HdCamOpenDevice(number);

         // A zero handle means the open failed.
         if(h == 0) {
            throw new Exception("Failed to open the camera: "
                  + HdCamNative.HdCamGetLastError());
         }

         return h;
      }

      /// <summary> Closes the specified handle.</summary>
      /// 
      /// <param name="handle">The handle of the camera to close</param>
      public static void Close(int handle) {
         HdCamNative.HdCamCloseDevice(handle);
      }

      /// <summary>Attempts to read </summary>
      ///
      /// <param name="handle">Handle to an open camera</param>
      /// <param name="buffer">Where to store the data</param>
      /// <param name="timeout">How long to wait in seconds for data to become available</param>
      ///
      /// <returns>Returns the number of bytes actually read</returns>
      public static int OldRead(int handle, int sensor, byte[] buffer, int timeout) {
            DateTime started =  DateTime.Now;
            // One tick is 100ns, so 10,000,000 ticks is one second; e.g. timeout 3 gives
            // 30,000,000 ticks.
            TimeSpan block = new TimeSpan(timeout * TimeSpan.TicksPerSecond);
            while(true) {
               int type;

               int amount = HdCamNative.HdCamReadFromDevice(out type, handle,
                  out sensor, buffer, buffer.Length);

               // Positive is data, negative an error, zero means nothing yet, so it sleeps 100ms
               // and tries again until the timeout.
               if(amount > 0) {
                  return amount;
               }

               if(amount < 0) {
                  throw new Exception(
                     "Failed during an operation read: "
                        + HdCamNative.HdCamGetLastError());
               }

               if(DateTime.Now - started > block) {
                  throw new TimeoutException(
                      "Waited to long for the desired packet type to arrive.");
               }

               Thread.Sleep(100);
            }
      }
      public static int Read(int handle, int sensor,
         byte[] buffer) {
         return Read(handle, sensor, buffer, 0, buffer.Length);
      }

      /// <summary>Reads what the device has ready, at most <paramref name="length"/> bytes into
      /// <paramref name="buffer"/> from <paramref name="offset"/>, without waiting.</summary>
      /// <returns>Returns the number of bytes read, 0 when nothing is ready</returns>
      public static int Read(int handle, int sensor, byte[] buffer, int offset, int length) {
         int type;
         int n = HdCamNative.HdCamReadFromDeviceEx(out type, handle, out sensor, buffer, length, offset);
         if(n < 0) {
            throw new Exception("Failed during an operation read: "
               + HdCamNative.HdCamGetLastError());
         }
         return n;
      }

      public static byte[] ReadAll(int handle) {
         byte[] data = new byte[65536];
         int read = 0;
         int n = 0;
         int type, sensor;
         
            // Each call writes at offset read into the remaining space; reading stops on the first
            // call that returns zero or less.
            while((n = HdCamNative.HdCamReadFromDeviceEx(out type, handle, out sensor,
                  data, data.Length - read, read)) > 0) {
               read += n;

               // Doubling when full keeps room for the next call; e.g. 65536 grows to 131072.
               if(read == data.Length) {
                  Array.Resize<byte>(ref data, data.Length * 2);
               }
            }

         // Trimmed to the bytes actually read; an empty array if the first call returned nothing.
         Array.Resize<byte>(ref data, read);

         return data;
      }

      /// <summary>Reads and discards all data from the specified handle synchronously (blocks until finished)
      /// and returns the amount of data read.</summary>
      /// <param name="handle">The opened handle.</param>
      public static int Flush(int handle) {
         byte[] buffer = new byte[65536];
         int total = 0;
         int type, sensor;
         
               int n;
               // Data is overwritten each pass because only the total byte count is kept.
               while((n = HdCamNative.HdCamReadFromDevice(out type, handle, out sensor, buffer, buffer.Length)) > 0)
               {
                    total += n;
               }
               return total;
      }

      /// <summary> Is Programmed</summary>
      public static bool IsProgrammed(int h) {
         byte[] a = CameraApi.ReadEeprom(h, 0, 8);

         Debug.WriteLine("ReadEeprom=" + Conversions.FormatBinary(a));

         // Only the first byte values 192 and 194 count as programmed; anything else returns false
         // at once.
         if(a[0] != 192 && a[0] != 194) {
            return false;
         }

         // Byte 3 being 255 leaves the answer to byte 4; a zero byte 3 needs a nonzero byte 4; any
         // other value counts as programmed.
         if(a[3] != 255) {
            if(a[3]==0) {
               return (a[4]!=0);
            }
            return true;
         }

         if(a[4] != 255) {
            return true;
         }

         return false;
      }
   }
}
