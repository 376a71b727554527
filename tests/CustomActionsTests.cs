/*
 * Tests for the setup custom actions, run against Mono's file-backed registry and against child
 * processes. The static constructor points MONO_REGISTRY_PATH at a fresh temp folder before any
 * registry access. Start clears and reseeds the licence and Excel keys, then runs the assembly
 * under mono and compares what it prints. The other tests call the static helpers directly, and
 * share that registry folder and the process environment.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using Xunit;

namespace CustomActions.Tests
{
    // One class, so the tests run one at a time; Mono's registry of this process, and of the
    // program it starts, is a new folder of the test run's own, never the machine's store.
    public class CustomActionsTests
    {
        private const string Flexlm = @"HKEY_LOCAL_MACHINE\SOFTWARE\MELVENIX\Applications\Flexlm";
        /// <summary>
        /// Holds a localhost entry and a blank entry between semicolons; the expected result
        /// "27000@lic1; 27000@lic2" shows both are dropped and the rest joined with "; ".
        /// </summary>
        private const string Servers = "2002@localhost;27000@lic1; ;27000@lic2";
        private const string NoExcel = "No MS Excel application found on this computer!";

        static CustomActionsTests()
        {
            // Set in the static constructor so it is in place before the first Registry call; the
            // started mono process inherits this environment and so reads the same folder.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "CustomActions.Tests." + Guid.NewGuid()));
        }

        // Sets the licence servers and Excel's CurVer ("" for no default value; null leaves a key
        // out), then runs the program's start as the README does and returns what it prints.
        private static string Start(string servers, string excelCurVer)
        {
            // Passing false means a missing key does not throw, so the first call works and each
            // call starts from no leftover keys.
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\MELVENIX", false);
            Registry.ClassesRoot.DeleteSubKeyTree("Excel.Application", false);
            if (servers != null)
                using (RegistryKey flexlm = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\MELVENIX\Applications\Flexlm"))
                {
                    flexlm.SetValue("GALDALOR_FLEXLM_LIC_HOSTNAMES", servers);
                    // Flushed so the values are on disk before the child process opens the
                    // registry.
                    flexlm.Flush();
                }
            if (excelCurVer != null)
                using (RegistryKey curVer = Registry.ClassesRoot.CreateSubKey(@"Excel.Application\CurVer"))
                {
                    // An empty name sets the key's default value; for "" the CurVer key is made
                    // with no default value at all.
                    if (excelCurVer != "")
                        curVer.SetValue("", excelCurVer);
                    curVer.Flush();
                }
            ProcessStartInfo startInfo = new ProcessStartInfo("mono", "\"" + typeof(NauticusHullCAs).Assembly.Location + "\"");
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardOutput = true;
            using (Process program = Process.Start(startInfo))
            {
                // Reading to the end before WaitForExit keeps the child from blocking on a full
                // output pipe.
                string output = program.StandardOutput.ReadToEnd();
                program.WaitForExit();
                // Dropping carriage returns lets the expected strings use "\n" only.
                return output.Replace("\r", "");
            }
        }

        [Fact]
        public void Start_PrintsExcelCheckLicenceServersAndUsersGroup()
        {
            // With no Excel key, the output is the three-line no-Excel notice, then the server
            // list, then the group name and its domain, each followed by an exit code line.
            Assert.Equal(NoExcel + "\nA lot of this applications' features uses Excel.\nExcel should be installed before you run this setup.\n"
                + "27000@lic1; 27000@lic2\nUsers\nexcode: 0\nBUILTIN\nexcode: 0\n", Start(Servers, null));
        }

        [Theory]
        [InlineData("Excel.Application.8", "You have an old version of Ms Excel.")]
        [InlineData("Excel.Application.16", "")]
        [InlineData("", NoExcel)]
        public void Start_ChecksExcelVersion(string curVer, string firstLine)
        {
            // For example, CurVer "Excel.Application.16" gives an empty first line, while a CurVer
            // key with no default value gives the same notice as no key.
            Assert.Equal(firstLine, Start(Servers, curVer).Split('\n')[0]);
        }

        [Fact]
        public void GetListOfLicenseServers_LeavesOutBlanksAndLocalhost()
        {
            Registry.SetValue(Flexlm, "GALDALOR_FLEXLM_LIC_HOSTNAMES", Servers);
            Assert.Equal("27000@lic1; 27000@lic2", GaldalorLicManSetup.getListOfLicenseServers());
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\MELVENIX");
            // Once the key is gone the result is an empty string, not an exception.
            Assert.Equal("", GaldalorLicManSetup.getListOfLicenseServers());
        }

        [Fact]
        public void GetLocalGroup_ResolvesBuiltinUsers()
        {
            // Saved to check that looking up the group for "2" leaves the process exit code
            // unchanged.
            int exitCode = Environment.ExitCode;
            Assert.Equal("Users", NauticusHullCAs.GetLocalGroupAccountName("2"));
            Assert.Equal("BUILTIN", NauticusHullCAs.GetLocalGroupReferencedDomainname("2"));
            Assert.Equal(exitCode, Environment.ExitCode);
        }

        [Fact]
        public void RunGALDALORLicenseManager_StartsInstallerAndWaits()
        {
            string stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs"));
            // The stubs folder goes first on PATH, so the msiexec found there is the one expected
            // to write its arguments to msiexec.log; the old log is deleted so a stale one cannot
            // pass.
            Environment.SetEnvironmentVariable("PATH", stubs + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            string package = Path.Combine(Path.GetTempPath(), "GALDALOR License Manager.msi");
            string log = Path.Combine(Path.GetTempPath(), "msiexec.log");
            File.WriteAllText(package, "");
            File.Delete(log);
            GaldalorLicManSetup.RunGALDALORLicenseManager("\"" + package + "\"");
            Assert.Equal(new[] { "/i \"" + package + "\" REMOTE_START=1" }, File.ReadAllLines(log));
        }

        [Fact]
        public void DateTimeClass_IsCultureIndependent()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // Thai culture uses the Buddhist calendar, whose year is 543 higher, so any
            // culture-bound formatting would fail the parse or the comparison.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("th-TH");
            try
            {
                DateTimeClass dates = new DateTimeClass();
                Assert.Equal(DateTime.Today, DateTime.ParseExact(dates.GetDateCultureIndependent, "yyyyMMdd", CultureInfo.InvariantCulture));
                DateTime dateTime = DateTime.ParseExact(dates.GetDateTimeCultureIndependent, "yyyy.MM.dd HH:mm", CultureInfo.InvariantCulture);
                // Allows up to two minutes, since the value has no seconds and time passes between
                // calls.
                Assert.InRange(DateTime.Now - dateTime, TimeSpan.Zero, TimeSpan.FromMinutes(2));
            }
            finally
            {
                // Restored in finally so later tests run under the original culture even if an
                // assertion fails.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
