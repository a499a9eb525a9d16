// Stand-in for the Unity engine: SystemInfo (an Android phone; the device id is kept in the data folder).
using System;
using System.IO;

namespace UnityEngine
{
	public static class SystemInfo
	{
		public static string deviceUniqueIdentifier
		{
			get
			{
				string file = Path.Combine(Application.persistentDataPath, "device-id.txt");
				if (File.Exists(file))
				{
					string id = File.ReadAllText(file).Trim();
					if (id.Length > 0)
						return id;
				}
				string created = Guid.NewGuid().ToString("N");
				File.WriteAllText(file, created);
				return created;
			}
		}

		/// <summary>
		/// These fixed values stand in for what Unity reads from the running device.
		/// </summary>
		public static string deviceModel { get { return "Stand-in Phone"; } }

		public static string deviceName { get { return "Stand-in Phone"; } }

		public static DeviceType deviceType { get { return DeviceType.Handheld; } }

		public static string operatingSystem { get { return "Android OS 4.4.2 / API-19"; } }

		public static int processorCount { get { return 4; } }

		public static int systemMemorySize { get { return 2048; } }

		public static string graphicsDeviceName { get { return "Stand-in GPU"; } }

		public static int graphicsDeviceID { get { return 0; } }

		public static string graphicsDeviceVendor { get { return "Stand-in"; } }

		public static int graphicsDeviceVendorID { get { return 0; } }

		public static string graphicsDeviceVersion { get { return "OpenGL ES 2.0"; } }
	}
}
