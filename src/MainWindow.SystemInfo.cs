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
			ManagementScope managementScope = new ManagementScope("\\\\" + strComputer + "\\root\\Intel_ME", options);
			managementScope.Connect();
			ObjectQuery objectQuery = new ObjectQuery("SELECT FWVersion FROM ME_System");
			ManagementObjectSearcher managementObjectSearcher = new ManagementObjectSearcher(managementScope, objectQuery);
			foreach (ManagementObject managementObject in managementObjectSearcher.Get())
			{
				// If several instances come back, each one overwrites the last, so only the final
				// FWVersion is kept.
				meVersion = managementObject.GetPropertyValue("FWVersion").ToString();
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
		ObjectQuery objectQuery2 = new ObjectQuery("SELECT SMBIOSBIOSVersion, ReleaseDate, EmbeddedControllerMajorVersion, EmbeddedControllerMinorVersion FROM Win32_BIOS");
		ManagementObjectSearcher managementObjectSearcher2 = new ManagementObjectSearcher(scope, objectQuery2);
		foreach (ManagementObject managementObject2 in managementObjectSearcher2.Get())
		{
			// Strips the word "Version" and trims; "Version 1.23" becomes "1.23". The result is
			// also stored in Settings_PB.
			string text2 = managementObject2.GetPropertyValue("SMBIOSBIOSVersion").ToString().Replace("Version", "")
				.Trim();
			Settings_PB.Full_Bios_Version = text2;
			alternate = !alternate;
			AddMainItem("UEFI BIOS Version", text2, alternate);
			string text3 = managementObject2.GetPropertyValue("ReleaseDate").ToString();
			// ReleaseDate is a CIM datetime such as "20230115000000.000000+000"; the first eight
			// characters are split into "2023-01-15". A string shorter than eight characters would
			// throw here.
			text3 = text3.Substring(0, 4) + "-" + text3.Substring(4, 2) + "-" + text3.Substring(6, 2);
			Settings_PB.Full_Bios_Date = text3;
			alternate = !alternate;
			AddMainItem("UEFI BIOS Date (Y-M-D)", text3, alternate);
			// Joins the two embedded controller numbers with a dot; major 1 and minor 15 give
			// "1.15".
			string text4 = managementObject2.GetPropertyValue("EmbeddedControllerMajorVersion").ToString() + "." + managementObject2.GetPropertyValue("EmbeddedControllerMinorVersion").ToString();
			alternate = !alternate;
			AddMainItem("Embedded Controller Version", text4, alternate);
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
		ObjectQuery objectQuery3 = new ObjectQuery("SELECT Version, Name, IdentifyingNumber, UUID FROM Win32_ComputerSystemProduct");
		ManagementObjectSearcher managementObjectSearcher3 = new ManagementObjectSearcher(scope, objectQuery3);
		foreach (ManagementObject managementObject3 in managementObjectSearcher3.Get())
		{
			string text5 = managementObject3.GetPropertyValue("Version").ToString();
			alternate = !alternate;
			AddMainItem("System Family", text5, alternate);
			// The family and model name are also copied into the header text blocks; the model
			// text is read back just below.
			Str_Model_Version.Text = text5;
			Settings_PB.Full_Family_Version = text5;
			string text6 = managementObject3.GetPropertyValue("Name").ToString();
			alternate = !alternate;
			AddMainItem("Machine Type Model", text6, alternate);
			Str_Model_Name.Text = text6;
			Settings_PB.Full_MTM_Name = text6;
			// Same rule as CreateDico's catalogue choice: a type starting with 1 or 3 is a desktop.
			Settings_PB.IsThinkPad = !text6.StartsWith("1") && !text6.StartsWith("3");
			Tab_ThinkPad_Logo.Visibility = Settings_PB.IsThinkPad ? Visibility.Visible : Visibility.Collapsed;
			string text7 = managementObject3.GetPropertyValue("IdentifyingNumber").ToString();
			Settings_PB.Full_Serial_Number = text7;
			alternate = !alternate;
			AddMainItem("System unit Serial Number", text7, alternate);
			uuid = managementObject3.GetPropertyValue("UUID").ToString();
		}
		// Takes the first four characters of the model name, for example "ABCD1234" becomes
		// "ABCD". A name shorter than four characters throws.
		string text = Str_Model_Name.Text.Substring(0, 4);
		// Appends the prefix to the comma-separated TxtCondModel list only if it is not already
		// contained there, so repeated loads don't duplicate it.
		if (!TxtCondModel.Text.Contains(text))
		{
			if (string.IsNullOrEmpty(TxtCondModel.Text))
			{
				TxtCondModel.Text = text;
			}
			else
			{
				TxtCondModel.Text = TxtCondModel.Text + ", " + text;
			}
		}
		string boardVersion = "";
		ObjectQuery objectQuery4 = new ObjectQuery("SELECT Version, SerialNumber FROM Win32_BaseBoard");
		ManagementObjectSearcher managementObjectSearcher4 = new ManagementObjectSearcher(scope, objectQuery4);
		foreach (ManagementObject managementObject4 in managementObjectSearcher4.Get())
		{
			// Kept for the "Preinstalled OS License" row near the end, so this query must run
			// before that row is built.
			boardVersion = managementObject4.GetPropertyValue("Version").ToString();
			string text8 = managementObject4.GetPropertyValue("SerialNumber").ToString();
			alternate = !alternate;
			AddMainItem("System board Serial Number", text8, alternate);
		}
		ObjectQuery objectQuery5 = new ObjectQuery("SELECT SMBIOSAssetTag, ChassisTypes FROM Win32_SystemEnclosure");
		ManagementObjectSearcher managementObjectSearcher5 = new ManagementObjectSearcher(scope, objectQuery5);
		foreach (ManagementObject managementObject5 in managementObjectSearcher5.Get())
		{
			string text9 = managementObject5.GetPropertyValue("SMBIOSAssetTag").ToString();
			alternate = !alternate;
			AddMainItem("Asset Tag", text9, alternate);
			// Only the first entry of the ChassisTypes array is used, so an empty array would
			// throw.
			string text11 = ((short[])managementObject5.Properties["ChassisTypes"].Value)[0].ToString();
			string text12;
			// Maps the numeric chassis code to "code,(label)"; for example "10" gives
			// "10,(Notebook)", and any code outside 1–36 falls back to "(Unknown)".
			switch (text11)
			{
				case "1":
					text12 = text11 + ",(Other)";
					break;
				case "2":
					text12 = text11 + ",(Unknown)";
					break;
				case "3":
					text12 = text11 + ",(Desktop)";
					break;
				case "4":
					text12 = text11 + ",(Low Profile Desktop)";
					break;
				case "5":
					text12 = text11 + ",(Pizza Box)";
					break;
				case "6":
					text12 = text11 + ",(Mini Tower)";
					break;
				case "7":
					text12 = text11 + ",(Tower)";
					break;
				case "8":
					text12 = text11 + ",(Portable)";
					break;
				case "9":
					text12 = text11 + ",(Laptop)";
					break;
				case "10":
					text12 = text11 + ",(Notebook)";
					break;
				case "11":
					text12 = text11 + ",(Hand Held)";
					break;
				case "12":
					text12 = text11 + ",(Docking Station)";
					break;
				case "13":
					text12 = text11 + ",(All in One)";
					break;
				case "14":
					text12 = text11 + ",(Sub Notebook)";
					break;
				case "15":
					text12 = text11 + ",(Space-saving)";
					break;
				case "16":
					text12 = text11 + ",(Lunch Box)";
					break;
				case "17":
					text12 = text11 + ",(Main Server Chassis)";
					break;
				case "18":
					text12 = text11 + ",(Expansion Chassis)";
					break;
				case "19":
					text12 = text11 + ",(SubChassis)";
					break;
				case "20":
					text12 = text11 + ",(Bus Expansion Chassis)";
					break;
				case "21":
					text12 = text11 + ",(Peripheral Chassis)";
					break;
				case "22":
					text12 = text11 + ",(RAID Chassis)";
					break;
				case "23":
					text12 = text11 + ",(Rack Mount Chassis)";
					break;
				case "24":
					text12 = text11 + ",(Sealed-case PC)";
					break;
				case "25":
					text12 = text11 + ",(Multi-system chassis)";
					break;
				case "26":
					text12 = text11 + ",(Compact PCI)";
					break;
				case "27":
					text12 = text11 + ",(Advanced TCA)";
					break;
				case "28":
					text12 = text11 + ",(Blade)";
					break;
				case "29":
					text12 = text11 + ",(Blade Enclosure)";
					break;
				case "30":
					text12 = text11 + ",(Tablet)";
					break;
				case "31":
					text12 = text11 + ",(Convertible)";
					break;
				case "32":
					text12 = text11 + ",(Detachable)";
					break;
				case "33":
					text12 = text11 + ",(IoT Gateway)";
					break;
				case "34":
					text12 = text11 + ",(Embedded PC)";
					break;
				case "35":
					text12 = text11 + ",(Mini PC)";
					break;
				case "36":
					text12 = text11 + ",(Stick PC)";
					break;
				default:
					text12 = text11 + ",(Unknown)";
					break;
			}
			alternate = !alternate;
			AddMainItem("Chassis Type", text12, alternate);
		}
		Progress_System.Value = 45.0;
		await RefreshUI();
		ObjectQuery objectQuery7 = new ObjectQuery("SELECT Name, MaxClockSpeed, L2CacheSize, L3CacheSize, NumberOfCores, NumberOfLogicalProcessors FROM Win32_Processor");
		ManagementObjectSearcher managementObjectSearcher7 = new ManagementObjectSearcher(scope, objectQuery7);
		foreach (ManagementObject managementObject7 in managementObjectSearcher7.Get())
		{
			string text2 = managementObject7.GetPropertyValue("Name").ToString();
			string text3 = "";
			string text4 = "";
			string text5 = "Other";
			// The vendor is chosen by substring. Because the INTEL check runs second, a name
			// containing both markers ends up in the INTEL branch.
			if (text2.IndexOf("AMD", StringComparison.CurrentCultureIgnoreCase) != -1)
			{
				text5 = "AMD";
			}
			if (text2.IndexOf("INTEL", StringComparison.CurrentCultureIgnoreCase) != -1)
			{
				text5 = "INTEL";
			}
			if (text5 == "INTEL")
			{
				// Splits at '@'. For "… X1 CPU @ 2.40GHz", Substring(0, num4 - 1) drops the space
				// before '@', giving "… X1 CPU". The tail " 2.40GHz" becomes "2.40 GHz". The "CPU
				// " replace only matches where a space still follows.
				int num4 = text2.IndexOf("@");
				if (num4 != -1)
				{
					text3 = text2.Substring(0, num4 - 1);
					text4 = text2.Substring(num4 + 1, text2.Length - num4 - 1);
					text3 = text3.Replace("(R)", "®").Replace("(TM)", "™").Replace("CPU ", "")
						.Trim();
					text4 = text4.Replace("GHz", " GHz").Trim();
				}
				else
				{
					text3 = text2.Replace("(R)", "®").Replace("(TM)", "™").Replace(" CPU", "")
						.Replace("GHz", " GHz");
				}
			}
			if (text5 == "AMD")
			{
				// MaxClockSpeed is divided by 1000, so 3600 gives "3.6". The comma replace keeps a
				// dot in cultures that format decimals with a comma.
				text4 = (Convert.ToDecimal(managementObject7.GetPropertyValue("MaxClockSpeed")) / 1000m).ToString().Replace(",", ".");
				text4 += " GHz";
				// The name is cut one character before the first comma, which also drops that
				// character.
				int num7 = text2.IndexOf(",");
				if (num7 != -1)
				{
					text3 = text2.Substring(0, num7 - 1);
					text3 = text3.Replace("(R)", "®").Replace("(TM)", "™").Replace("CPU ", "")
						.Trim();
				}
				else
				{
					text3 = text2.Replace("(R)", "®").Replace("(TM)", "™").Replace(" CPU", "")
						.Replace("GHz", " GHz");
				}
			}
			// Names that match neither vendor keep their full text, with only the symbol and
			// spacing replacements applied.
			if (text5 == "Other")
			{
				text3 = text2.Replace("(R)", "®").Replace("(TM)", "™").Replace(" CPU", "").Replace("GHz", " GHz");
			}

			string text18 = "";
			string text19 = "";
			// Either cache property may be null, and then ToString throws. The catch sets both
			// values to "#N/A", even if only one was missing.
			try
			{
				text18 = managementObject7.GetPropertyValue("L2CacheSize").ToString() + " Ko";
				text19 = managementObject7.GetPropertyValue("L3CacheSize").ToString() + " Ko";
			}
			catch
			{
				text18 = "#N/A";
				text19 = "#N/A";
			}
			string text20 = managementObject7.GetPropertyValue("NumberOfCores").ToString() + " Core / " + managementObject7.GetPropertyValue("NumberOfLogicalProcessors").ToString() + " Thread";
			// The speed row carries the caches after a comma, for example "2.40 GHz,L2 : 1024 Ko -
			// L3 : 8192 Ko". The CPU branches leave text4 empty for "Other" names, so that row
			// starts with the comma.
			text4 = text4 + ",L2 : " + text18 + " - L3 : " + text19;
			alternate = !alternate;
			AddMainItem("CPU Type", text3, alternate);
			alternate = !alternate;
			AddMainItem("CPU Core", text20, alternate);
			alternate = !alternate;
			AddMainItem("CPU Speed", text4, alternate);
		}
		Progress_System.Value = 60.0;
		await RefreshUI();
		ObjectQuery objectQuery8 = new ObjectQuery("SELECT Capacity FROM Win32_PhysicalMemory");
		ManagementObjectSearcher managementObjectSearcher8 = new ManagementObjectSearcher(scope, objectQuery8);
		double num3 = 0.0;
		string text10 = "";
		foreach (ManagementObject managementObject8 in managementObjectSearcher8.Get())
		{
			// Capacity in bytes is divided by 1024 three times; 8589934592 gives 8.
			double num6 = double.Parse(managementObject8.GetPropertyValue("Capacity").ToString()) / 1024.0 / 1024.0 / 1024.0;
			if (text10 == "")
			{
				// Builds the per-module list; two 8 GB modules give a row of "16 GB,(8GB + 8GB)".
				text10 = num6.ToString() + "GB";
			}
			else
			{
				text10 = text10 + " + " + num6.ToString() + "GB";
			}
			num3 += num6;
		}
		alternate = !alternate;
		AddMainItem("Installed Memory", num3.ToString() + " GB,(" + text10 + ")", alternate);
		Progress_System.Value = 75.0;
		await RefreshUI();
		ObjectQuery objectQuery9 = new ObjectQuery("SELECT Index, Size, Model, MediaType FROM Win32_DiskDrive");
		ManagementObjectSearcher managementObjectSearcher9 = new ManagementObjectSearcher(scope, objectQuery9);
		List<Tuple<int, string, string>> list = new List<Tuple<int, string, string>>();
		foreach (ManagementObject managementObject9 in managementObjectSearcher9.Get())
		{
			try
			{
				// Only fixed disks are listed. Any failure on a disk (null property or parse
				// error) is swallowed, so only that disk is skipped.
				if (managementObject9.GetPropertyValue("MediaType").ToString() == "Fixed hard disk media")
				{
					int item = int.Parse(managementObject9.GetPropertyValue("Index").ToString());
					// Size uses decimal gigabytes and is truncated by the int cast; 512110190592
					// bytes gives 512.
					int num4 = (int)(double.Parse(managementObject9.GetPropertyValue("Size").ToString()) / 1000000000.0);
					string item2 = num4.ToString() + " GB";
					string item3 = managementObject9.GetPropertyValue("Model").ToString();
					list.Add(new Tuple<int, string, string>(item, item2, item3));
				}
			}
			catch (Exception)
			{
			}
		}
		// Sorting by the WMI Index makes the rows follow disk numbers ("Storage #0", "Storage
		// #1"), whatever order WMI returned them in.
		list.Sort((Tuple<int, string, string> a, Tuple<int, string, string> b) => a.Item1.CompareTo(b.Item1));
		foreach (Tuple<int, string, string> tuple in list)
		{
			alternate = !alternate;
			string text13 = "Storage #";
			int num4 = tuple.Item1;
			AddMainItem(text13 + num4.ToString(), tuple.Item2 + "," + tuple.Item3, alternate);
		}
		alternate = !alternate;
		AddMainItem("UUID", uuid, alternate);
		Progress_System.Value = 85.0;
		await RefreshUI();
		int num5 = 0;
		ObjectQuery objectQuery6 = new ObjectQuery("SELECT Name, NetConnectionID, MACAddress FROM Win32_NetworkAdapter");
		ManagementObjectSearcher managementObjectSearcher6 = new ManagementObjectSearcher(scope, objectQuery6);
		foreach (ManagementObject managementObject6 in managementObjectSearcher6.Get())
		{
			string text16 = managementObject6.GetPropertyValue("Name").ToString().ToUpper();
			// Adapters with no connection name return null here and are skipped before ToString
			// could throw.
			if (managementObject6.GetPropertyValue("NetConnectionID") != null)
			{
				string text17 = managementObject6.GetPropertyValue("NetConnectionID").ToString()
					.ToUpper();
				// After upper-casing, an adapter qualifies if its connection name is exactly
				// "ETHERNET" or "ETHERNET 2", or if its adapter name contains ETHERNET.
				if (text17 != "" && (text17 == "ETHERNET" || text17 == "ETHERNET 2" || text16.IndexOf("ETHERNET") != -1))
				{
					// The flag flips as soon as an adapter qualifies, before the MAC check, so a
					// qualifying adapter without a MAC still changes the row parity.
					alternate = !alternate;
					if (managementObject6.GetPropertyValue("MACAddress") != null)
					{
						// Counts only adapters that have a MAC, so the LAN numbers run 1, 2, …
						// with no gaps.
						num5++;
						AddMainItem("MAC Address LAN #" + num5, managementObject6.GetPropertyValue("MACAddress").ToString() + "," + managementObject6.GetPropertyValue("Name").ToString(), alternate);
					}
				}
			}
		}
		Progress_System.Value = ScriptGenNormalHeight;
		await RefreshUI();
		alternate = !alternate;
		// Shows the baseboard Version string captured earlier; it is empty if Win32_BaseBoard
		// returned nothing.
		AddMainItem("Preinstalled OS License", boardVersion, alternate);
		string text21 = "";
		string text22 = "";
		string text23 = "";
		ObjectQuery objectQuery10 = new ObjectQuery("SELECT OA3xOriginalProductKey, OA3xOriginalProductKeyDescription, OA2xBiosMarkerStatus FROM SoftwareLicensingService");
		ManagementObjectSearcher managementObjectSearcher10 = new ManagementObjectSearcher(scope, objectQuery10);
		foreach (ManagementObject managementObject10 in managementObjectSearcher10.Get())
		{
			try
			{
				// If the stored key is null, ToString throws and the catch shows "No". When a key
				// is found, only its description is displayed, not the key itself.
				text21 = managementObject10.GetPropertyValue("OA3xOriginalProductKey").ToString();
				text22 = managementObject10.GetPropertyValue("OA3xOriginalProductKeyDescription").ToString();
				alternate = !alternate;
				AddMainItem("OA3 ID", "Yes ," + text22, alternate);
			}
			catch (Exception)
			{
				text21 = "No";
				alternate = !alternate;
				AddMainItem("OA3 ID", text21, alternate);
			}
			try
			{
				text23 = managementObject10.GetPropertyValue("OA2xBiosMarkerStatus").ToString();
				alternate = !alternate;
				// Maps the marker status code to a "Yes/No,detail" value. Codes other than 0–3
				// show a plain "No".
				switch (text23)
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
				text23 = "NO";
				alternate = !alternate;
				AddMainItem("OA2 marker", text23, alternate);
			}
		}
		stopwatch.Stop();
		// Written only when every stage finishes; if an uncaught query fails, the label keeps the
		// bare " ms" set at the start.
		Str_Watch_FeedMain.Text = stopwatch.ElapsedMilliseconds.ToString() + " ms";
	}
}
