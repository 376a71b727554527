/*
 * Installer custom-action helpers: a version check against the Excel.Application ProgID, and
 * lookups of the local Users group's name and domain by its well-known SID. Both public lookups go
 * through GetLocalGroupName, which resolves the SID to an NTAccount, splits it at the backslash
 * and returns one half. A UI level string of "5" turns on message boxes, and lookup failures set
 * the process exit code to -1. Main runs each helper once with debug output on and prints the
 * results and the exit code to the console.
 */
using System;
using System.Windows.Forms;
using System.Security.Principal;
using System.Security.AccessControl;
using Microsoft.Win32;
using System.Reflection;

/// <summary>
/// Mirrors the Windows Installer UI level values; the values from 32 upward are flags combined with
/// a base level.
/// </summary>
public enum UILevel
{
    msiUILevelNoChange     = 0,
    msiUILevelDefault      = 1,
    msiUILevelNone         = 2,
    msiUILevelBasic        = 3,
    msiUILevelReduced      = 4,
    msiUILevelFull         = 5,
    msiUILevelHideCancel   = 32,
    msiUILevelProgressOnly = 64,
    msiUILevelEndDialog    = 128
}

public enum INSTALLUILEVEL 
{ 
    INSTALLUILEVEL_NONE = 2, 
    INSTALLUILEVEL_BASIC = 3, 
    INSTALLUILEVEL_REDUCED = 4, 
    INSTALLUILEVEL_FULL = 5
};

namespace CustomActions
{
    public class NauticusHullCAs
	{
        private const int SUCCESS = 0;
        private const int ERROR = 1;
		/// <summary>
		/// Main sets this to true; when true, CheckMsExcelVersion writes caught exception messages
		/// to the console.
		/// </summary>
		public static bool bDebug = false;
		
		private static void Main()
		{
			bDebug = true;
			Console.WriteLine(CheckMsExcelVersion());
            Console.WriteLine(GaldalorLicManSetup.getListOfLicenseServers());
			Console.WriteLine(GetLocalGroupAccountName("5"));
			// The exit code is never reset, so once a lookup sets -1 every later print shows -1.
			Console.WriteLine("excode: " + System.Environment.ExitCode);
			Console.WriteLine(GetLocalGroupReferencedDomainname("5"));
			Console.WriteLine("excode: " + System.Environment.ExitCode);
            
		}
		
		/// <summary>
		/// Returns an empty string when the check passes or cannot be made, and a user-facing
		/// message when the ProgID is missing or its version is below 9.
		/// </summary>
		private static string CheckMsExcelVersion()
		{
			RegistryKey myExcel = null;
			string myVersion = null;

			try
			{
				myExcel = Registry.ClassesRoot.OpenSubKey(@"Excel.Application\CurVer");
				if (myExcel == null)
				{
					return "No MS Excel application found on this computer!\nA lot of this applications' features uses Excel.\nExcel should be installed before you run this setup.";
				}
				// The default value holds a ProgID such as "Excel.Application.16"; a missing value
				// gives null.
				myVersion = myExcel.GetValue("")?.ToString();
				if (myVersion == null)
                {
					return "No MS Excel application found on this computer!\nA lot of this applications' features uses Excel.\nExcel should be installed before you run this setup.";
                }
                if (myVersion.ToLower().StartsWith("excel.application."))
				{
					// For example, "Excel.Application.16" gives 16 and passes, and
					// "Excel.Application.8" gives 8 and fails. A non-numeric suffix throws and
					// falls to the catch, which returns empty.
					if (Convert.ToInt32(myVersion.Substring("excel.application.".Length)) < 9)
					{
						return "You have an old version of Ms Excel.\nIt shoud be upgraded before you run this setup!";
					}
					return "";
				}
			}
			catch (Exception ex)
			{				
				if (bDebug)
				{
					Console.WriteLine(ex.Message);
				}
				return "";
			}
			// Reached when the ProgID does not start with excel.application., which counts as
			// passing.
			return "";
		}
		
		public static string GetLocalGroupAccountName(string UILevel)
		{
			return GetLocalGroupName("AccountName", UILevel);
		}
		
		public static string GetLocalGroupReferencedDomainname(string UILevel)
		{
			return GetLocalGroupName("ReferencedDomainname", UILevel);
		}
		
		private static string GetLocalGroupName(string AccountPropertiesItem, string UILevel)
		{           
			bool bShowMessages;
			
            // Only the exact string "5" enables message boxes; "5 " or null shows none.
            if (UILevel == "5")
                bShowMessages = true;
			else
				bShowMessages = false;
            
            try
            {
                // Translates the builtin Users SID to its localized DOMAIN\name form, for example
                // BUILTIN\Users on an English system; a failed translation throws into the catch
                // below.
                NTAccount account = new NTAccount(GetNameFromSID(new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null)));
                string[] parts = account.Value.Split('\\');
                // Any result without exactly one backslash counts as failure.
                if (parts.Length == 2)
                {
                    switch (AccountPropertiesItem)
                    {
                        case "AccountName":
                            return parts[1];

                        case "ReferencedDomainname":
                            return parts[0];

                        // An unknown property name returns empty but leaves the exit code
                        // unchanged, unlike the other failure paths.
                        default:
                            if (bShowMessages)
                            {
                                MessageBox.Show("Incorrect parameter in use of method.", MethodBase.GetCurrentMethod().Name);
                            }
                            return "";
                    }
                }
                else
                {
                    if (bShowMessages)
                    {
                        MessageBox.Show("Unable to get local users group name", MethodBase.GetCurrentMethod().Name);
                    }
                    System.Environment.ExitCode = -1;
                    return "";
                }
            }
            catch (Exception ex)
            {
                if (bShowMessages)
                {
                    MessageBox.Show(ex.Message, MethodBase.GetCurrentMethod().Name);
                }
                System.Environment.ExitCode = -1;
                return "";
            }
		}

        /// <summary>
        /// Throws if the SID cannot be mapped; GetLocalGroupName catches that and reports it.
        /// </summary>
        public static string GetNameFromSID(SecurityIdentifier sid)
        {            
            return sid.Translate(typeof(NTAccount)).ToString();
        }
	}
}
