/*
 * Static helpers for an installer. One launches a further MSI package through msiexec and waits
 * for it to finish. The other reads a semicolon-separated host list from the local machine
 * registry and returns it without blank or localhost entries. Both show failures in a message box
 * instead of throwing them to the caller.
 */
using System;
using System.Windows.Forms;
using System.Security.Principal;
using System.Linq;
using System.Security.AccessControl;
using Microsoft.Win32;
using System.Diagnostics;
using System.Reflection;

namespace CustomActions
{
    public class GaldalorLicManSetup
    {
        
        public static void RunGALDALORLicenseManager(string GALDALOR_LICENSE_MANAGER_INSTALLED)
        {
            try
            {
                string[] words = GALDALOR_LICENSE_MANAGER_INSTALLED.Split(';');
                // The argument must be a single path with no semicolons. A value such as
                // "a.msi;b.msi" splits into two words, so only the message is shown. A null
                // argument throws here and ends in the catch below.
                if (words.Count() == 1)
                {

                    System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo("msiexec.exe");
                    startInfo.WindowStyle = ProcessWindowStyle.Minimized;
                    // Quotes already in the value are stripped before it is wrapped in quotes
                    // again, so "C:\x\lic.msi" with or without quotes yields /i "C:\x\lic.msi"
                    // REMOTE_START=1.
                    startInfo.Arguments = "/i \"" + words[0].Replace("\"", "") + "\" REMOTE_START=1";
                    Process myProcess = System.Diagnostics.Process.Start(startInfo);
                    // Blocks until msiexec ends; its exit code is not examined.
                    myProcess.WaitForExit();
                }
                else
                {
                    MessageBox.Show("Unable to start GALDALOR License manager", MethodBase.GetCurrentMethod().Name);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, MethodBase.GetCurrentMethod().Name);
            }
        }


        public static string getListOfLicenseServers()
        {
            
                string strLicenseServerNames = "";

                try
                {
                    // The empty-string default is returned when the key exists but the value does
                    // not; null comes back only when the key itself is missing.
                    object value = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\MELVENIX\Applications\Flexlm", "GALDALOR_FLEXLM_LIC_HOSTNAMES", "");
                    if (value == null)
                    {
                        return "";
                    }
                    else
                    {
                        string[] words = value.ToString().Split(';');
                        foreach (string word in words)
                        {
                            // Skips blank entries and 2002@localhost in any letter case. Kept
                            // entries are not trimmed. For example,
                            // "2002@LocalHost;27000@srv1;;27000@srv2" gives "27000@srv1;
                            // 27000@srv2".
                            if (word.Trim().ToLower() != "2002@localhost" && word.Trim() != "")
                            {
                                if (strLicenseServerNames == "")
                                {
                                    strLicenseServerNames += word;
                                }
                                else
                                {
                                    strLicenseServerNames = strLicenseServerNames + "; " + word;
                                }
                            }
                        }
                        return strLicenseServerNames;
                    }
                }
                catch (System.ArgumentNullException)
                {
                    return "";
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, MethodBase.GetCurrentMethod().Name);
                    return "";
                }
        }
    }
}
