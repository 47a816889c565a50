/*
 * Builds a machine fingerprint from WMI data about the processor, BIOS, base board, disk, video
 * controller and network adapter. The result has the form
 * "CPU=...;BIOS=...;BASE=...;DISK=...;VIDEO=...;MAC=...;". The first result is cached in a static
 * field and returned by every later call, including the background variant. Each value comes from
 * GetId, which reads one property from the first suitable instance of a WMI class. When WMI itself
 * throws, GetId logs the exception through Log and substitutes a fresh GUID for that value.
 */
using System;
using System.ComponentModel;
using System.Management;
using Util;

namespace Util
{
	public static class Device
	{
		/// <summary>
		/// Stays null until the first GenerateFingerPrint completes; afterwards that same string is
		/// returned without querying WMI again.
		/// </summary>
		private static string fingerPrint = null;

		public static string GenerateFingerPrint()
		{
			if (fingerPrint != null)
			{
				return fingerPrint;
			}

			fingerPrint = "CPU=" + GetCpuId() + ";"
				+ "BIOS=" + GetBiosId() + ";"
				+ "BASE=" + GetBaseId() + ";"
				+ "DISK=" + GetDiskId() + ";"
				+ "VIDEO=" + GetVideoId() + ";"
				+ "MAC=" + GetMacId() + ";";

			return fingerPrint;
		}

		public static void GenerateFingerPrintAsync(Action<string> resultHandler)
		{
			using (var bgw = new BackgroundWorker())
			{
				bgw.DoWork += (object sender, DoWorkEventArgs args) =>
				{
					try
					{
						args.Result = GenerateFingerPrint();
					}
					catch
					{
						// Any failure becomes a null result, so resultHandler receives null
						// instead of an exception.
						args.Result = null;
					}
				};

				bgw.RunWorkerCompleted += (object sender, RunWorkerCompletedEventArgs args) =>
				{
					resultHandler((string)args.Result);
				};

				bgw.RunWorkerAsync();
			}
		}


		private static string GetId(string wmiClass, string wmiProperty, string wmiMustBeTrue)
		{
			string result = "";
			ManagementClass mc = new ManagementClass(wmiClass);

			ManagementObjectCollection moc = null;
			try
			{
				moc = mc.GetInstances();

				foreach (ManagementObject mo in moc)
				{
					// Counts only instances whose flag property reads "True"; for the MAC lookup
					// this passes over adapters without IP enabled.
					if (mo[wmiMustBeTrue].ToString() == "True")
					{
						//Only get the first one
						if (result == "")
						{
							try
							{
								result = mo[wmiProperty].ToString();
								// Stops at the first instance whose property converts to text. A
								// null property throws in ToString, the exception is swallowed,
								// and the loop moves to the next instance.
								break;
							}
							catch
							{
							}
						}
					}
				}
			}
			catch (System.Runtime.InteropServices.COMException e)
			{
				result = handleWMIException(e);
			}
			catch (ManagementException e)
			{
				result = handleWMIException(e);
			}

			return result;
		}

		private static string GetId(string wmiClass, string wmiProperty)
		{
			string result = "";
			ManagementClass mc = new ManagementClass(wmiClass);

			ManagementObjectCollection moc = null;
			try
			{
				moc = mc.GetInstances();

				foreach (ManagementObject mo in moc)
				{
					//Only get the first one
					if (result == "")
					{
						try
						{
							result = mo[wmiProperty].ToString();
							break;
						}
						catch
						{
						}
					}
				}
			}
			catch (System.Runtime.InteropServices.COMException e)
			{
				result = handleWMIException(e);
			}
			catch (ManagementException e)
			{
				result = handleWMIException(e);
			}
			return result;
		}

		private static string handleWMIException(Exception ex)
		{
			Log.WriteLine(ex);
			// A new GUID per failure means that component differs on every failed query rather
			// than being empty.
			return System.Guid.NewGuid().ToString();
		}

		private static string GetCpuId()
		{
			//Uses first CPU identifier available in order of preference
			//Don't get all identifiers, as it is very time consuming
			string retVal = GetId("Win32_Processor", "UniqueId");
			// Falls back from UniqueId to ProcessorId. When both are empty it uses Name, or
			// Manufacturer if Name is empty too, and appends MaxClockSpeed.
			if (retVal == "")
			{
				retVal = GetId("Win32_Processor", "ProcessorId");
				if (retVal == "")
				{
					retVal = GetId("Win32_Processor", "Name");
					if (retVal == "")
					{
						retVal = GetId("Win32_Processor", "Manufacturer");
					}
					retVal += GetId("Win32_Processor", "MaxClockSpeed");
				}
			}

			return retVal;
		}

		private static string GetBiosId()
		{
			// Each property comes from its own WMI query and is joined to the others with no
			// separator.
			return GetId("Win32_BIOS", "Manufacturer")
				 + GetId("Win32_BIOS", "SMBIOSBIOSVersion")
				 + GetId("Win32_BIOS", "IdentificationCode")
				 + GetId("Win32_BIOS", "SerialNumber")
				 + GetId("Win32_BIOS", "ReleaseDate")
				 + GetId("Win32_BIOS", "Version");
		}

		private static string GetDiskId()
		{
			return GetId("Win32_DiskDrive", "Model")
				 + GetId("Win32_DiskDrive", "Manufacturer")
				 + GetId("Win32_DiskDrive", "Signature")
				 + GetId("Win32_DiskDrive", "TotalHeads");
		}

		private static string GetBaseId()
		{
			return GetId("Win32_BaseBoard", "Model")
				 + GetId("Win32_BaseBoard", "Manufacturer")
				 + GetId("Win32_BaseBoard", "Name")
				 + GetId("Win32_BaseBoard", "SerialNumber");
		}

		private static string GetVideoId()
		{
			return GetId("Win32_VideoController", "DriverVersion")
				+ GetId("Win32_VideoController", "Name");
		}

		private static string GetMacId()
		{
			return GetId("Win32_NetworkAdapterConfiguration", "MACAddress", "IPEnabled");
		}
	}
}
