namespace Quabevel.HdCam
{
	using System;
	using System.Runtime.InteropServices;
	using System.Runtime.InteropServices.ComTypes;

	/// <summary>
	/// Thin P/Invoke layer over hdcamapi.dll. Device handles are plain ints returned by
	/// HdCamOpenDevice and passed back to every other call.
	/// </summary>
	public class HdCamNative
	{
		
		/// <summary>Gets the number of available Quabevel devices.</summary>
		/// <returns>The number of available Quabevel devices.</returns>
		[DllImport("hdcamapi.dll")]
        public static extern int HdCamNumDevice();

		/// <summary>Enumerate Quabevel devices.</summary>
		/// <param name="desc">An array to receive the device descriptions.</param>
		/// <param name="arrayCount">The number of elements in the array.</param>
		/// <returns><b>true</b> if no error was detected, <b>false</b> otherwise.</returns>
		[DllImport("hdcamapi.dll")]
        public static extern bool HdCamEnumDevice([Out] HdCamDevDescription[] desc, uint arrayCount);

		/// <summary>Enumerate Quabevel Infinity devices (higher level function for Infinity API).</summary>
		/// <param name="desc">An array to receive the device descriptions.</param>
		/// <param name="arrayCount">The number of elements in the array.</param>
		/// <returns><b>true</b> if no error was detected, <b>false</b> otherwise.</returns>
		[DllImport("hdcamapi.dll")]
        public static extern bool HdCamEnumDeviceEx([Out] HdCamDevDescriptionEx[] desc, uint arrayCount);

		/// <summary>Open a Quabevel device.</summary>
		/// <param name="number">Device number enumerated by 'HdCamEnumDevice' or 'HdCamEnumDeviceEx'.</param>
		/// <returns>Returns the new device handle.</returns>
		[DllImport("hdcamapi.dll")]
        public static extern int HdCamOpenDevice(int number);

		/// <summary>Close a Quabevel device.</summary>
		/// <param name="h">The device handle returned by 'HdCamOpenDevice'.</param>
		[DllImport("hdcamapi.dll")]
        public static extern void HdCamCloseDevice(int h);

		/// <summary>Gets the device firmware version number string.</summary>
		/// <param name="h">The device handle returned by 'HdCamOpenDevice'.</param>
		/// <param name="version">The HdCamVersion structure to receive version number(s).</param>
		/// <returns><b>true</b> if no error was detected, <b>false</b> otherwise.</returns>
		[DllImport("hdcamapi.dll")]
        public static extern bool HdCamQueryVersion(int h, out HdCamVersion version);

		/// <summary>Write an sensor command to the device (V1 version).</summary>
		/// <param name="clientId">Sender identifier (0 to 255). A receiving process can only read data associated with its clientId.</param>
		/// <param name="h">The device handle returned by 'HdCamOpenDevice'.</param>
		/// <param name="sensorNumber">The sensor that would be sent the command.</param>
		/// <param name="buf">The command buffer. Max 192 bytes: (Code:2 bytes, Length:2 bytes, Data: Up to 188 bytes).</param>
		/// <param name="n">The size of the writing buffer in bytes. (Min:4 bytes, Max:196 bytes)</param>
		/// <returns>The device data transfer error status code.</returns>
		[DllImport("hdcamapi.dll")]
		public static extern int HdCamWriteToDevice(int clientId, int h, int sensorNumber, Byte[] buf, int n);

		/// <summary>Write an sensor command to the device (V2 version).</summary>
		/// <param name="clientId">Sender identifier (0 to 255). A receiving process can only read data associated with its clientId.</param>
		/// <param name="h">The device handle returned by 'HdCamOpenDevice'.</param>
		/// <param name="sensorNumber">The sensor that would be sent the command.</param>
		/// <param name="buf">The command buffer. Max 192 bytes: (Code:2 bytes, Packet: (Offset:1 bytes, Total:1 byte), Length:2 bytes, Data: Up to 188 bytes).</param>
		/// <param name="n">The size of the writing buffer in bytes. (Min:6 bytes, Max:196 bytes)</param>
		/// <param name="offset">The offset of the file being sent.</param>
		/// <returns>The device data transfer error status code.</returns>
		[DllImport("hdcamapi.dll")]
		public static extern int HdCamWriteToDeviceEx(int clientId, int h, int sensorNumber, Byte[] buf, int n, int offset);

		/// <summary>Read an sensor command response from the device (V1 version).</summary>
		/// <param name="clientId">A receiving process can only read the data associated with its clientId.</param>
		/// <param name="h">The device handle returned by 'HdCamOpenDevice'.</param>
		/// <param name="sensorNumber">Returns the sensor that sent the response.</param>
		/// <param name="buf">The response buffer. Max 192 bytes: (Code:2 bytes, Length:2 bytes, Data: Up to 188 bytes).</param>
		/// <param name="n">The size of the reading buffer in bytes. (Min:4 bytes, Max:196 bytes)</param>
		/// <returns>The device data transfer error status code.</returns>
		[DllImport("hdcamapi.dll")]
		public static extern int HdCamReadFromDevice(out int clientId, int h, out int sensorNumber, Byte[] buf, int n);

		/// <summary>Read a command response from the device (V2 version).</summary>
		/// <param name="clientId">A receiving process can only read the data associated with its clientId.</param>
		/// <param name="h">The device handle returned by 'HdCamOpenDevice'.</param>
		/// <param name="sensorNumber">Returns the sensor that sent the response.</param>
		/// <param name="buf">The response buffer. Max 192 bytes: (Code:2 bytes, Packet: (Offset:1 bytes, Total:1 byte), Length:2 bytes, Data: Up to 188 bytes).</param>
		/// <param name="n">The size of the reading buffer in bytes. (Min:6 bytes, Max:196 bytes)</param>
		/// <param name="offset">The offset of the file being read.</param>
		/// <returns>The device data transfer error status code.</returns>
		[DllImport("hdcamapi.dll")]
		public static extern int HdCamReadFromDeviceEx(out int clientId, int h, out int sensorNumber, Byte[] buf, int n, int offset);

		/// <summary>Read the value in a register.</summary>
		/// <param name="h">The device handle returned by 'HdCamOpenDevice'.</param>
		/// <param name="regAddr">The register access address.</param>
		/// <param name="regVal">The register value buffer. Caller allocated.</param>
		/// <param name="regValSz">Before calling this function, this parameter specifies the size of the buffer pointed to by lpvRegVal.
		///                        After calling this function, this parameter is set to the size of the register value data returned.</param>
		/// <returns><b>true</b> if no error was detected, <b>false</b> otherwise.</returns>
		[DllImport("hdcamapi.dll")]
		public static extern bool HdCamReadReg(int h, uint regAddr, Byte[] regVal, ref uint regValSz);

		/// <summary>Write the given value to a register.</summary>
		/// <param name="h">The device handle returned by 'HdCamOpenDevice'.</param>
		/// <param name="regAddr">The register access address.</param>
		/// <param name="regVal">The register value buffer. Caller allocated.</param>
		/// <param name="regValSz">Specifies the size of the value data pointed to by regVal parameter.</param>
		/// <returns><b>true</b> if no error was detected, <b>false</b> otherwise.</returns>
		[DllImport("hdcamapi.dll")]
		public static extern bool HdCamWriteReg(int h, uint regAddr, Byte[] regVal, uint regValSz);

		/// <summary>Read the block of data from EEPROM.</summary>
		/// <param name="h">The device handle returned by 'HdCamOpenDevice'.</param>
		/// <param name="eepromOffset">The offset address of the device EEPROM where to read data from.</param>
		/// <param name="buf">The buffer for the data that were read.</param>
		/// <param name="bufLen">Before calling this function, this parameter specifies the size of the buffer pointed to by buf.</param>
		/// <returns><b>true</b> if no error was detected, <b>false</b> otherwise.</returns>
		[DllImport("hdcamapi.dll")]
		public static extern bool HdCamReadEeprom(int h, uint eepromOffset, Byte[] buf, ref uint bufLen);

		/// <summary>Write the block of data to EEPROM.</summary>
		/// <param name="h">The device handle returned by 'HdCamOpenDevice'.</param>
		/// <param name="eepromOffset">The offset address of the device EEPROM where to write data to.</param>
		/// <param name="buf">The buffer for the data that would be write.</param>
		/// <param name="bufLen">Specifies the size of the buffer pointed to by buf.</param>
		/// <returns><b>true</b> if no error was detected, <b>false</b> otherwise.</returns>
		[DllImport("hdcamapi.dll")]
		public static extern bool HdCamWriteEeprom(int h, uint eepromOffset, Byte[] buf, uint bufLen);

		/// <summary>Returns the last API error.</summary>
		/// <returns>The last error set by any functions.</returns>
		[DllImport("hdcamapi.dll")]
		public static extern int HdCamGetLastError();

		/// <summary>Returns the last device error.</summary>
		/// <param name="h">The device handle returned by 'HdCamOpenDevice'.</param>
		/// <returns>The last error reported by the camera.</returns>
		[DllImport("hdcamapi.dll")]
		public static extern int HdCamGetLastErrorFromDevice(int h);

		/// <summary>The declration of the callback that would be called when any event specified on the mask is reported by the device.</summary>
		/// <param name="context">Specifies the value that will be passt to the callback as the context parameter.</param>
		/// <param name="eventId">The event that occured.</param>
		public delegate void HdCamEventCallback(int context, int eventId);

		/// <summary>Register an event callback function.</summary>
		/// <param name="h">The device handle returned by 'HdCamOpenDevice'.</param>
		/// <param name="eventMask">The event mask for the events of interest.</param>
		/// <param name="callback">The callback notified when any specified events are reported by the device.</param>
		/// <param name="context">The sender context that will be passed to the callback.</param>
		/// <returns>A non zero callback identifier on success, 0 otherwise.</returns>
		[DllImport("hdcamapi.dll")]
		public static extern int HdCamRegisterEventCallback(int h, int eventMask, HdCamEventCallback callback, int context);

		/// <summary>Unregister a previously registered event callback function.</summary>
		/// <param name="h">The device handle returned by 'HdCamOpenDevice'.</param>
		/// <param name="callbackId">The valid callback identifier returned by 'HdCamRegisterEventCallback'.</param>
		/// <returns><b>true</b> if no error was detected, <b>false</b> otherwise.</returns>
		[DllImport("hdcamapi.dll")]
		public static extern bool HdCamUnregisterEventCallback(int h, int callbackId);

		/// <summary>
		/// Field order and sizes must match the native structure exactly, because sequential layout
		/// marshals the fields in declaration order; reordering or resizing any field shifts every
		/// later field.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
		public struct HdCamVersion
		{
			public uint Fx2Firmware;
			public uint NiosFirmware;
			/// <summary>
			/// The native side holds exactly four values; ApiVersion and DriverVersion index
			/// elements 0 to 3, so a shorter array would throw.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
			public uint[] Api; // uint[4]; Major,Minor,Revision,Build
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
			public uint[] Driver; // uint[4]; Major,Minor,Revision,Build

			/// <summary>
			/// The low 16 bits hold the FX2 firmware number, so 0x00010123 gives 291.
			/// </summary>
			public int Fx2FirmwareNumber { get { return (int)(Fx2Firmware & 0xffff); } }
			/// <summary>
			/// Bit 16 marks the build with a "d" suffix, so 0x00010123 becomes "291d" and
			/// 0x00000123 becomes "291".
			/// </summary>
			public String Fx2FirmwareString { get { return Fx2FirmwareNumber.ToString() + (((Fx2Firmware & 0x00010000) != 0) ? "d" : ""); } }
			/// <summary>
			/// Throws if Api is null, which is the case for a default-constructed struct that was
			/// never filled by HdCamQueryVersion.
			/// </summary>
			public System.Version ApiVersion { get { return new System.Version((int)Api[0], (int)Api[1], (int)Api[2], (int)Api[3]); } }
			public System.Version DriverVersion { get { return new System.Version((int)Driver[0], (int)Driver[1], (int)Driver[2], (int)Driver[3]); } }

			/// <summary>
			/// Fx2Firmware is printed raw, including any flag bits above the low 16, not the masked
			/// number.
			/// </summary>
			override public String ToString() { return String.Format("FX2 = 0d{0}, OS = {1}, API = {2}, Driver = {3}", Fx2Firmware, NiosFirmware, ApiVersion, DriverVersion); }
		}

		/// <summary>
		/// Used as the element type of the [Out] array passed to HdCamEnumDevice, so its marshalled
		/// size decides the stride between entries.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
		public struct HdCamDevDescription
		{
			public uint deviceId;
			/// <summary>
			/// The path is marshalled inline as a fixed buffer of 2048 characters, whose byte width
			/// depends on the CharSet chosen for the platform.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 2048)]
			public string path;
		}

		/// <summary>
		/// Element type for HdCamEnumDeviceEx; the field order and the inline string sizes must
		/// match the native layout.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
		public struct HdCamDevDescriptionEx
		{
			public uint DeviceId;
			/// <summary>
			/// The serial number is held inline in a 64-character fixed buffer; longer values are
			/// truncated when marshalled.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
			public string SerialNum;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 2048)]
			public string Path;
			public uint SensorNum;
			public uint CurrentSensorId;
		}

		/// <summary>
		/// DISCONNECTION through END are sequential event identifiers, while ALL is a mask value
		/// passed as eventMask to select every event.
		/// </summary>
		public enum HdCamEvent
		{
			/// <summary>The event reported when the device is unplugged.</summary>
			DISCONNECTION = 0,
			/// <summary>The event reported when the button #1 is pressed.</summary>
			BUTTON1 = 1,
			/// <summary>The event reported when the button #2 is pressed.</summary>
			BUTTON2 = 2,
			/// <summary>This event is reported when any defined button is pressed. This constant is just an internal value, not the system defined value..</summary>
			BUTTON3 = 3,
			/// <summary>This event is always reported when any event is reported. This constant is just an internal value, not the system defined value.</summary>
			END = 4,

			/// <summary>Specify every events for the event mask.</summary>
			ALL = 0xffff,

		}

		/// <summary>
		/// The members take the implicit values 0 to 9 in declaration order, so inserting or
		/// reordering members changes the numbers they map to.
		/// </summary>
		public enum LucamError
		{
			NoError,
			InvalidArgument,
			InvalidDevice,
			InvalidImager,
			InvalidDeviceHandle,
			InvalidDeviceReadHandle,
			InvalidDeviceWriteHandle,
			ReadError,
			WriteError,
			DeviceIoCtl
		}

	}

}
