/*
 * Searches local WMI for a USB device whose Device Manager description is one of the names in
 * DEVICE_DESCRIPTIONS. Scan lists every USB controller-to-device link, takes the device ID from
 * each link's Dependent path and queries the matching PnP entity. A match's description, PNP ID
 * and class GUID are copied into the scanResult field, which the read-only properties expose. If
 * several devices match, the last one found wins, and fields left unset get fallback values.
 */
using System;
using System.Management;

namespace barracudalib.wmi
{
	public class DeviceScanner
	{
		public static readonly string[] DEVICE_DESCRIPTIONS =
			new string[] {
					"PocketPC USB Sync",
					"SmartPhone USB Sync"
			};
		
		public struct ScanResult
		{
			private string deviceName;
			private string pnpDeviceID;
			private string classGuid;
			
			public ScanResult(string deviceName, string pnpDeviceID, string classGuid) {
				this.deviceName = deviceName;
				this.pnpDeviceID = pnpDeviceID;
				this.classGuid = classGuid;
			}
			
			public string DeviceName {
				get { return deviceName; }
				set { deviceName = value; }
			}
			
			public string PnpDeviceID {
				get { return pnpDeviceID; }
				set { pnpDeviceID = value; }
			}
			
			public string ClassGuid {
				get { return classGuid; }
				set { classGuid = value; }
			}
		}

		private ScanResult scanResult;

		public DeviceScanner()
		{
			this.scanResult = new ScanResult();
		}
		
		public string DeviceName
		{
			get { return scanResult.DeviceName; }
		}
		
		public string PNPDeviceID
		{
			get { return scanResult.PnpDeviceID; }
		}
		
		public string ClassGuid
		{
			get { return scanResult.ClassGuid; }
		}
		
		public ScanResult Scan()
		{
			// Reset so values from an earlier scan do not carry over.
			this.scanResult = new ScanResult();

			try
			{
				string machineName = "localhost";

				ConnectionOptions connectionSettings = new ConnectionOptions();
				ManagementScope managementScope =
					new ManagementScope("\\\\" + machineName + "\\root\\cimv2", connectionSettings);

				String sQuery = "Select * From Win32_USBControllerDevice";

				ObjectQuery query = new ObjectQuery(sQuery);
				ManagementObjectSearcher searcher = new ManagementObjectSearcher(managementScope, query);

				ManagementObjectCollection usbControllers = searcher.Get();

				String deviceId = null;
				String[] strArray = null;
				foreach (ManagementObject usbObj in usbControllers)
				{
					deviceId = (usbObj["Dependent"] == null) ? "" : usbObj["Dependent"].ToString();

					//Parse Device ID to find the USB Device' ID
					deviceId = deviceId.Replace(('"').ToString(), "");
					// Dependent holds a WMI object path such as Win32_PnPEntity.DeviceID="...";
					// with the quotes removed, the text after '=' is the device ID.
					strArray = deviceId.Split(('=').ToString().ToCharArray());
					String currentDeviceID = strArray[1];

					// Single quotes in the ID are escaped so the ID stays inside the WQL string
					// literal.
					string strQuery = "Select * From Win32_PnPEntity Where DeviceID = '" + currentDeviceID.Replace("'", "\\'") + "'";
					query = new ObjectQuery(strQuery);
					searcher = new ManagementObjectSearcher(managementScope, query);
					ManagementObjectCollection devices = searcher.Get();
					foreach (ManagementObject device in devices)
					{
						//First test the description from device manager.
						foreach (string deviceDescription in DEVICE_DESCRIPTIONS)
						{
							// A PnP entity without a Description matches none.
							if (Convert.ToString(device["Description"]) == deviceDescription)
							{
								// There is no break, so a later matching device overwrites an
								// earlier one.
								scanResult.DeviceName = deviceDescription;
								scanResult.PnpDeviceID = device["PNPDeviceID"].ToString();
								scanResult.ClassGuid = device["ClassGuid"].ToString();
							}
						}
					}
				}

				// When no device matched, DeviceName falls back to the first description.
				if (scanResult.DeviceName == null)
				{
					scanResult.DeviceName = DeviceScanner.DEVICE_DESCRIPTIONS[0];
				}

				if (scanResult.PnpDeviceID == null)
				{
					scanResult.PnpDeviceID = DeviceScanner.DEVICE_DESCRIPTIONS[0];
				}

				if (scanResult.ClassGuid == null)
				{
					scanResult.ClassGuid = DeviceScanner.DEVICE_DESCRIPTIONS[0];
				}
			}
			catch (ManagementException ex)
			{
				throw ex;
			}

			return scanResult;
		}
	}
}
