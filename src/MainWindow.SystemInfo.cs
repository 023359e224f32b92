/*
 * Collects hardware, firmware and licensing data over WMI and adds each value as a row to the main
 * list. FeedMainAsync first tries the Intel_ME namespace, then reuses one CIMV2 scope for each
 * later query (BIOS, product, board, enclosure, processor, memory, disks, adapters, licensing). It
 * fills the rows in that order through AddMainItem. A local alternate flag is flipped before each
 * row so that neighbouring rows get opposite flags. The progress bar advances between stages and a
 * stopwatch reports the total time. The nested structs and enums mirror Win32 window-positioning
 * types and message codes.
 */
using System;
using System.Runtime;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using Microsoft.WindowsAPICodePack.Shell;
using System.Windows.Input;
using System.Windows.Documents;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Diagnostics;
using ICSharpCode.AvalonEdit.Rendering;
using System.Windows.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Animation;
using System.Linq;
using System.Resources;
using System.Security.Principal;
using System.Windows.Documents.DocumentStructures;
using System.Management;
using System.Windows.Media.Effects;
using System.Security.Policy;
using System.Threading;

namespace PowerBios;

public partial class MainWindow
{
	/// <summary>
	/// Screen point with the same two-int field order as the native POINT structure.
	/// </summary>
	internal struct Win32Point
	{
		public int X;

		public int Y;
	}

	/// <summary>
	/// Managed copy of the native WINDOWPOS record; the fields must stay in this order because a
	/// struct's default layout is sequential.
	/// </summary>
	internal struct WINDOWPOS
	{
		public nint hwnd;

		public nint hwndInsertAfter;

		public int x;

		public int y;

		public int cx;

		public int cy;

		public int flags;
	}

	/// <summary>
	/// SWP flag values; 2 is the native SWP_NOMOVE bit.
	/// </summary>
	internal enum SWP
	{
		NOMOVE = 2
	}

	/// <summary>
	/// Window message codes: 562 is WM_EXITSIZEMOVE (0x232) and 70 is WM_WINDOWPOSCHANGING (0x46).
	/// </summary>
	internal enum WM
	{
		EXITSIZEMOVE = 562,
		WINDOWPOSCHANGING = 70
	}

	private async Task FeedMainAsync()
	{
		// The timer starts before any query, so the elapsed time shown at the end covers the whole
		// load, including the RefreshUI awaits.
		Stopwatch stopwatch = Stopwatch.StartNew();
		Str_Watch_FeedMain.Text = " ms";
		Progress_System.Value = 0.0;
		await RefreshUI();
		// Flipped before every AddMainItem call, so the rows alternate true/false in the order
		// they are added.
		bool alternate = false;
		string meVersion = "";
		// The ME query is wrapped on its own: if the namespace is absent or the connection fails,
		// meVersion stays empty and the ME row is simply skipped.
		try
		{
			// strComputer forms the host part of the namespace path; for example, "PC01" gives
			// \\PC01\root\Intel_ME.
			ManagementScope meScope = new ManagementScope("\\\\" + strComputer + "\\root\\Intel_ME", options);
			meScope.Connect();
			ObjectQuery meQuery = new ObjectQuery("SELECT FWVersion FROM ME_System");
			ManagementObjectSearcher meSearcher = new ManagementObjectSearcher(meScope, meQuery);
			foreach (ManagementObject meSystem in meSearcher.Get())
			{
				// If several instances come back, each one overwrites the last, so only the final
				// FWVersion is kept.
				meVersion = meSystem.GetPropertyValue("FWVersion").ToString();
			}
		}
		catch
		{
			meVersion = "";
		}
		Progress_System.Value = 15.0;
		await RefreshUI();
		// Unlike the ME query, this connection is not caught, so a failure here ends the method
		// and the exception reaches its caller.
		ManagementScope scope = new ManagementScope("\\\\" + strComputer + "\\root\\CIMV2", options);
		scope.Connect();
		ObjectQuery biosQuery = new ObjectQuery("SELECT SMBIOSBIOSVersion, ReleaseDate, EmbeddedControllerMajorVersion, EmbeddedControllerMinorVersion FROM Win32_BIOS");
		ManagementObjectSearcher biosSearcher = new ManagementObjectSearcher(scope, biosQuery);
		foreach (ManagementObject bios in biosSearcher.Get())
		{
			// Strips the word "Version" and trims; "Version 1.23" becomes "1.23". The result is
			// also stored in Settings_PB.
			string biosVersion = bios.GetPropertyValue("SMBIOSBIOSVersion").ToString().Replace("Version", "")
				.Trim();
			Settings_PB.Full_Bios_Version = biosVersion;
			alternate = !alternate;
			AddMainItem("UEFI BIOS Version", biosVersion, alternate);
			string biosDate = bios.GetPropertyValue("ReleaseDate").ToString();
			// ReleaseDate is a CIM datetime such as "20230115000000.000000+000"; the first eight
			// characters are split into "2023-01-15". A string shorter than eight characters would
			// throw here.
			biosDate = biosDate.Substring(0, 4) + "-" + biosDate.Substring(4, 2) + "-" + biosDate.Substring(6, 2);
			Settings_PB.Full_Bios_Date = biosDate;
			alternate = !alternate;
			AddMainItem("UEFI BIOS Date (Y-M-D)", biosDate, alternate);
			// Joins the two embedded controller numbers with a dot; major 1 and minor 15 give
			// "1.15".
			string ecVersion = bios.GetPropertyValue("EmbeddedControllerMajorVersion").ToString() + "." + bios.GetPropertyValue("EmbeddedControllerMinorVersion").ToString();
			alternate = !alternate;
			AddMainItem("Embedded Controller Version", ecVersion, alternate);
			// The ME row is added inside the BIOS loop, so it appears only if Win32_BIOS returned
			// an instance.
			if (meVersion != "")
			{
				alternate = !alternate;
				AddMainItem("ME Firmware Version", meVersion, alternate);
			}
		}
		Progress_System.Value = 30.0;
		await RefreshUI();
		// Read during the product query but shown only after the storage rows further down.
		string uuid = "";
		ObjectQuery productQuery = new ObjectQuery("SELECT Version, Name, IdentifyingNumber, UUID FROM Win32_ComputerSystemProduct");
		ManagementObjectSearcher productSearcher = new ManagementObjectSearcher(scope, productQuery);
		foreach (ManagementObject product in productSearcher.Get())
		{
			string family = product.GetPropertyValue("Version").ToString();
			alternate = !alternate;
			AddMainItem("System Family", family, alternate);
			// The family and model name are also copied into the header text blocks; the model
			// text is read back just below.
			Str_Model_Version.Text = family;
			Settings_PB.Full_Family_Version = family;
			string machineTypeModel = product.GetPropertyValue("Name").ToString();
			alternate = !alternate;
			AddMainItem("Machine Type Model", machineTypeModel, alternate);
			Str_Model_Name.Text = machineTypeModel;
			Settings_PB.Full_MTM_Name = machineTypeModel;
			// Same rule as CreateDico's catalogue choice: a type starting with 1 or 3 is a desktop.
			Settings_PB.IsThinkPad = !machineTypeModel.StartsWith("1") && !machineTypeModel.StartsWith("3");
			Tab_ThinkPad_Logo.Visibility = Settings_PB.IsThinkPad ? Visibility.Visible : Visibility.Collapsed;
			string serialNumber = product.GetPropertyValue("IdentifyingNumber").ToString();
			Settings_PB.Full_Serial_Number = serialNumber;
			alternate = !alternate;
			AddMainItem("System unit Serial Number", serialNumber, alternate);
			uuid = product.GetPropertyValue("UUID").ToString();
		}
		// Takes the first four characters of the model name, for example "ABCD1234" becomes
		// "ABCD". A name shorter than four characters throws.
		string modelPrefix = Str_Model_Name.Text.Substring(0, 4);
		// Appends the prefix to the comma-separated TxtCondModel list only if it is not already
		// contained there, so repeated loads don't duplicate it.
		if (!TxtCondModel.Text.Contains(modelPrefix))
		{
			if (string.IsNullOrEmpty(TxtCondModel.Text))
			{
				TxtCondModel.Text = modelPrefix;
			}
			else
			{
				TxtCondModel.Text = TxtCondModel.Text + ", " + modelPrefix;
			}
		}
		string boardVersion = "";
		ObjectQuery boardQuery = new ObjectQuery("SELECT Version, SerialNumber FROM Win32_BaseBoard");
		ManagementObjectSearcher boardSearcher = new ManagementObjectSearcher(scope, boardQuery);
		foreach (ManagementObject board in boardSearcher.Get())
		{
			// Kept for the "Preinstalled OS License" row near the end, so this query must run
			// before that row is built.
			boardVersion = board.GetPropertyValue("Version").ToString();
			string boardSerial = board.GetPropertyValue("SerialNumber").ToString();
			alternate = !alternate;
			AddMainItem("System board Serial Number", boardSerial, alternate);
		}
		ObjectQuery enclosureQuery = new ObjectQuery("SELECT SMBIOSAssetTag, ChassisTypes FROM Win32_SystemEnclosure");
		ManagementObjectSearcher enclosureSearcher = new ManagementObjectSearcher(scope, enclosureQuery);
		foreach (ManagementObject enclosure in enclosureSearcher.Get())
		{
			string assetTag = enclosure.GetPropertyValue("SMBIOSAssetTag").ToString();
			alternate = !alternate;
			AddMainItem("Asset Tag", assetTag, alternate);
			// Only the first entry of the ChassisTypes array is used, so an empty array would
			// throw.
			string chassisCode = ((short[])enclosure.Properties["ChassisTypes"].Value)[0].ToString();
			string chassisType;
			// Maps the numeric chassis code to "code,(label)"; for example "10" gives
			// "10,(Notebook)", and any code outside 1–36 falls back to "(Unknown)".
			switch (chassisCode)
			{
				case "1":
					chassisType = chassisCode + ",(Other)";
					break;
				case "2":
					chassisType = chassisCode + ",(Unknown)";
					break;
				case "3":
					chassisType = chassisCode + ",(Desktop)";
					break;
				case "4":
					chassisType = chassisCode + ",(Low Profile Desktop)";
					break;
				case "5":
					chassisType = chassisCode + ",(Pizza Box)";
					break;
				case "6":
					chassisType = chassisCode + ",(Mini Tower)";
					break;
				case "7":
					chassisType = chassisCode + ",(Tower)";
					break;
				case "8":
					chassisType = chassisCode + ",(Portable)";
					break;
				case "9":
					chassisType = chassisCode + ",(Laptop)";
					break;
				case "10":
					chassisType = chassisCode + ",(Notebook)";
					break;
				case "11":
					chassisType = chassisCode + ",(Hand Held)";
					break;
				case "12":
					chassisType = chassisCode + ",(Docking Station)";
					break;
				case "13":
					chassisType = chassisCode + ",(All in One)";
					break;
				case "14":
					chassisType = chassisCode + ",(Sub Notebook)";
					break;
				case "15":
					chassisType = chassisCode + ",(Space-saving)";
					break;
				case "16":
					chassisType = chassisCode + ",(Lunch Box)";
					break;
				case "17":
					chassisType = chassisCode + ",(Main Server Chassis)";
					break;
				case "18":
					chassisType = chassisCode + ",(Expansion Chassis)";
					break;
				case "19":
					chassisType = chassisCode + ",(SubChassis)";
					break;
				case "20":
					chassisType = chassisCode + ",(Bus Expansion Chassis)";
					break;
				case "21":
					chassisType = chassisCode + ",(Peripheral Chassis)";
					break;
				case "22":
					chassisType = chassisCode + ",(RAID Chassis)";
					break;
				case "23":
					chassisType = chassisCode + ",(Rack Mount Chassis)";
					break;
				case "24":
					chassisType = chassisCode + ",(Sealed-case PC)";
					break;
				case "25":
					chassisType = chassisCode + ",(Multi-system chassis)";
					break;
				case "26":
					chassisType = chassisCode + ",(Compact PCI)";
					break;
				case "27":
					chassisType = chassisCode + ",(Advanced TCA)";
					break;
				case "28":
					chassisType = chassisCode + ",(Blade)";
					break;
				case "29":
					chassisType = chassisCode + ",(Blade Enclosure)";
					break;
				case "30":
					chassisType = chassisCode + ",(Tablet)";
					break;
				case "31":
					chassisType = chassisCode + ",(Convertible)";
					break;
				case "32":
					chassisType = chassisCode + ",(Detachable)";
					break;
				case "33":
					chassisType = chassisCode + ",(IoT Gateway)";
					break;
				case "34":
					chassisType = chassisCode + ",(Embedded PC)";
					break;
				case "35":
					chassisType = chassisCode + ",(Mini PC)";
					break;
				case "36":
					chassisType = chassisCode + ",(Stick PC)";
					break;
				default:
					chassisType = chassisCode + ",(Unknown)";
					break;
			}
			alternate = !alternate;
			AddMainItem("Chassis Type", chassisType, alternate);
		}
		Progress_System.Value = 45.0;
		await RefreshUI();
		ObjectQuery processorQuery = new ObjectQuery("SELECT Name, MaxClockSpeed, L2CacheSize, L3CacheSize, NumberOfCores, NumberOfLogicalProcessors FROM Win32_Processor");
		ManagementObjectSearcher processorSearcher = new ManagementObjectSearcher(scope, processorQuery);
		foreach (ManagementObject processor in processorSearcher.Get())
		{
			string cpuName = processor.GetPropertyValue("Name").ToString();
			string cpuType = "";
			string cpuSpeed = "";
			string vendor = "Other";
			// The vendor is chosen by substring. Because the INTEL check runs second, a name
			// containing both markers ends up in the INTEL branch.
			if (cpuName.IndexOf("AMD", StringComparison.CurrentCultureIgnoreCase) != -1)
			{
				vendor = "AMD";
			}
			if (cpuName.IndexOf("INTEL", StringComparison.CurrentCultureIgnoreCase) != -1)
			{
				vendor = "INTEL";
			}
			if (vendor == "INTEL")
			{
				// Splits at '@'. For "… X1 CPU @ 2.40GHz", Substring(0, atIndex - 1) drops the space
				// before '@', giving "… X1 CPU". The tail " 2.40GHz" becomes "2.40 GHz". The "CPU
				// " replace only matches where a space still follows.
				int atIndex = cpuName.IndexOf("@");
				if (atIndex != -1)
				{
					cpuType = cpuName.Substring(0, atIndex - 1);
					cpuSpeed = cpuName.Substring(atIndex + 1, cpuName.Length - atIndex - 1);
					cpuType = cpuType.Replace("(R)", "®").Replace("(TM)", "™").Replace("CPU ", "")
						.Trim();
					cpuSpeed = cpuSpeed.Replace("GHz", " GHz").Trim();
				}
				else
				{
					cpuType = cpuName.Replace("(R)", "®").Replace("(TM)", "™").Replace(" CPU", "")
						.Replace("GHz", " GHz");
				}
			}
			if (vendor == "AMD")
			{
				// MaxClockSpeed is divided by 1000, so 3600 gives "3.6". The comma replace keeps a
				// dot in cultures that format decimals with a comma.
				cpuSpeed = (Convert.ToDecimal(processor.GetPropertyValue("MaxClockSpeed")) / 1000m).ToString().Replace(",", ".");
				cpuSpeed += " GHz";
				// The name is cut one character before the first comma, which also drops that
				// character.
				int commaIndex = cpuName.IndexOf(",");
				if (commaIndex != -1)
				{
					cpuType = cpuName.Substring(0, commaIndex - 1);
					cpuType = cpuType.Replace("(R)", "®").Replace("(TM)", "™").Replace("CPU ", "")
						.Trim();
				}
				else
				{
					cpuType = cpuName.Replace("(R)", "®").Replace("(TM)", "™").Replace(" CPU", "")
						.Replace("GHz", " GHz");
				}
			}
			// Names that match neither vendor keep their full text, with only the symbol and
			// spacing replacements applied.
			if (vendor == "Other")
			{
				cpuType = cpuName.Replace("(R)", "®").Replace("(TM)", "™").Replace(" CPU", "").Replace("GHz", " GHz");
			}

			string l2Cache = "";
			string l3Cache = "";
			// Either cache property may be null, and then ToString throws. The catch sets both
			// values to "#N/A", even if only one was missing.
			try
			{
				l2Cache = processor.GetPropertyValue("L2CacheSize").ToString() + " Ko";
				l3Cache = processor.GetPropertyValue("L3CacheSize").ToString() + " Ko";
			}
			catch
			{
				l2Cache = "#N/A";
				l3Cache = "#N/A";
			}
			string cpuCore = processor.GetPropertyValue("NumberOfCores").ToString() + " Core / " + processor.GetPropertyValue("NumberOfLogicalProcessors").ToString() + " Thread";
			// The speed row carries the caches after a comma, for example "2.40 GHz,L2 : 1024 Ko -
			// L3 : 8192 Ko". The CPU branches leave cpuSpeed empty for "Other" names, so that row
			// starts with the comma.
			cpuSpeed = cpuSpeed + ",L2 : " + l2Cache + " - L3 : " + l3Cache;
			alternate = !alternate;
			AddMainItem("CPU Type", cpuType, alternate);
			alternate = !alternate;
			AddMainItem("CPU Core", cpuCore, alternate);
			alternate = !alternate;
			AddMainItem("CPU Speed", cpuSpeed, alternate);
		}
		Progress_System.Value = 60.0;
		await RefreshUI();
		ObjectQuery memoryQuery = new ObjectQuery("SELECT Capacity FROM Win32_PhysicalMemory");
		ManagementObjectSearcher memorySearcher = new ManagementObjectSearcher(scope, memoryQuery);
		double totalMemory = 0.0;
		string moduleSizes = "";
		foreach (ManagementObject module in memorySearcher.Get())
		{
			// Capacity in bytes is divided by 1024 three times; 8589934592 gives 8.
			double moduleSize = double.Parse(module.GetPropertyValue("Capacity").ToString()) / 1024.0 / 1024.0 / 1024.0;
			if (moduleSizes == "")
			{
				// Builds the per-module list; two 8 GB modules give a row of "16 GB,(8GB + 8GB)".
				moduleSizes = moduleSize.ToString() + "GB";
			}
			else
			{
				moduleSizes = moduleSizes + " + " + moduleSize.ToString() + "GB";
			}
			totalMemory += moduleSize;
		}
		alternate = !alternate;
		AddMainItem("Installed Memory", totalMemory.ToString() + " GB,(" + moduleSizes + ")", alternate);
		Progress_System.Value = 75.0;
		await RefreshUI();
		ObjectQuery diskQuery = new ObjectQuery("SELECT Index, Size, Model, MediaType FROM Win32_DiskDrive");
		ManagementObjectSearcher diskSearcher = new ManagementObjectSearcher(scope, diskQuery);
		List<Tuple<int, string, string>> disks = new List<Tuple<int, string, string>>();
		foreach (ManagementObject disk in diskSearcher.Get())
		{
			try
			{
				// Only fixed disks are listed. Any failure on a disk (null property or parse
				// error) is swallowed, so only that disk is skipped.
				if (disk.GetPropertyValue("MediaType").ToString() == "Fixed hard disk media")
				{
					int index = int.Parse(disk.GetPropertyValue("Index").ToString());
					// Size uses decimal gigabytes and is truncated by the int cast; 512110190592
					// bytes gives 512.
					int sizeGb = (int)(double.Parse(disk.GetPropertyValue("Size").ToString()) / 1000000000.0);
					string size = sizeGb.ToString() + " GB";
					string model = disk.GetPropertyValue("Model").ToString();
					disks.Add(new Tuple<int, string, string>(index, size, model));
				}
			}
			catch (Exception)
			{
			}
		}
		// Sorting by the WMI Index makes the rows follow disk numbers ("Storage #0", "Storage
		// #1"), whatever order WMI returned them in.
		disks.Sort((a, b) => a.Item1.CompareTo(b.Item1));
		foreach (Tuple<int, string, string> tuple in disks)
		{
			alternate = !alternate;
			AddMainItem("Storage #" + tuple.Item1.ToString(), tuple.Item2 + "," + tuple.Item3, alternate);
		}
		alternate = !alternate;
		AddMainItem("UUID", uuid, alternate);
		Progress_System.Value = 85.0;
		await RefreshUI();
		int lanCount = 0;
		ObjectQuery adapterQuery = new ObjectQuery("SELECT Name, NetConnectionID, MACAddress FROM Win32_NetworkAdapter");
		ManagementObjectSearcher adapterSearcher = new ManagementObjectSearcher(scope, adapterQuery);
		foreach (ManagementObject adapter in adapterSearcher.Get())
		{
			string adapterName = adapter.GetPropertyValue("Name").ToString().ToUpper();
			// Adapters with no connection name return null here and are skipped before ToString
			// could throw.
			if (adapter.GetPropertyValue("NetConnectionID") != null)
			{
				string connectionId = adapter.GetPropertyValue("NetConnectionID").ToString()
					.ToUpper();
				// After upper-casing, an adapter qualifies if its connection name is exactly
				// "ETHERNET" or "ETHERNET 2", or if its adapter name contains ETHERNET.
				if (connectionId != "" && (connectionId == "ETHERNET" || connectionId == "ETHERNET 2" || adapterName.IndexOf("ETHERNET") != -1))
				{
					// The flag flips as soon as an adapter qualifies, before the MAC check, so a
					// qualifying adapter without a MAC still changes the row parity.
					alternate = !alternate;
					if (adapter.GetPropertyValue("MACAddress") != null)
					{
						// Counts only adapters that have a MAC, so the LAN numbers run 1, 2, …
						// with no gaps.
						lanCount++;
						AddMainItem("MAC Address LAN #" + lanCount, adapter.GetPropertyValue("MACAddress").ToString() + "," + adapter.GetPropertyValue("Name").ToString(), alternate);
					}
				}
			}
		}
		Progress_System.Value = 100.0;
		await RefreshUI();
		alternate = !alternate;
		// Shows the baseboard Version string captured earlier; it is empty if Win32_BaseBoard
		// returned nothing.
		AddMainItem("Preinstalled OS License", boardVersion, alternate);
		string productKey = "";
		string keyDescription = "";
		string markerStatus = "";
		ObjectQuery licensingQuery = new ObjectQuery("SELECT OA3xOriginalProductKey, OA3xOriginalProductKeyDescription, OA2xBiosMarkerStatus FROM SoftwareLicensingService");
		ManagementObjectSearcher licensingSearcher = new ManagementObjectSearcher(scope, licensingQuery);
		foreach (ManagementObject licensing in licensingSearcher.Get())
		{
			try
			{
				// If the stored key is null, ToString throws and the catch shows "No". When a key
				// is found, only its description is displayed, not the key itself.
				productKey = licensing.GetPropertyValue("OA3xOriginalProductKey").ToString();
				keyDescription = licensing.GetPropertyValue("OA3xOriginalProductKeyDescription").ToString();
				alternate = !alternate;
				AddMainItem("OA3 ID", "Yes ," + keyDescription, alternate);
			}
			catch (Exception)
			{
				productKey = "No";
				alternate = !alternate;
				AddMainItem("OA3 ID", productKey, alternate);
			}
			try
			{
				markerStatus = licensing.GetPropertyValue("OA2xBiosMarkerStatus").ToString();
				alternate = !alternate;
				// Maps the marker status code to a "Yes/No,detail" value. Codes other than 0–3
				// show a plain "No".
				switch (markerStatus)
				{
					case "0":
						AddMainItem("OA2", "No,No SLIC Table", alternate);
						break;
					case "1":
						AddMainItem("OA2", "Yes,SLIC table with Windows marker", alternate);
						break;
					case "2":
						AddMainItem("OA2", "No,SLIC table without Windows marker", alternate);
						break;
					case "3":
						AddMainItem("OA2", "No,Corrupted or invalid SLIC table", alternate);
						break;
					default:
						AddMainItem("OA2", "No", alternate);
						break;
				}
			}
			catch (Exception)
			{
				// A null status lands here; this fallback row uses the label "OA2 marker" instead
				// of "OA2".
				markerStatus = "NO";
				alternate = !alternate;
				AddMainItem("OA2 marker", markerStatus, alternate);
			}
		}
		stopwatch.Stop();
		// Written only when every stage finishes; if an uncaught query fails, the label keeps the
		// bare " ms" set at the start.
		Str_Watch_FeedMain.Text = stopwatch.ElapsedMilliseconds.ToString() + " ms";
	}
}
