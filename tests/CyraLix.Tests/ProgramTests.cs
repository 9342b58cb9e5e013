/*
 * Drives the built CyraLix.exe end to end: each test seeds marked parcels or rules, runs the
 * program with a faked clock, and inspects the mail files that appear in the outbox during that
 * run. RunProgram snapshots the outbox first and returns and deletes only files added since, so
 * one run's mails never reach another's assertions. The tests cover grouping per receiver, regex
 * group rules, the days nothing is sent, and the error mail of a run that cannot reach the
 * database.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Xunit;

namespace CyraLix.Tests
{
    /// <summary>
    /// Runs CyraLix.exe as its scheduler does, on a date set by datefudge, and reads the mails that
    /// the mail stand-in (started by services.sh) writes into .run/outbox.
    /// </summary>
    public class ProgramTests : Db
    {
        const string Monday = "2026-12-14 10:00";
        /// <summary>
        /// CallerFilePath gives this source file's path at build time; two levels up from its
        /// folder is the repository root, so the tests must run in the tree they were built from.
        /// </summary>
        static readonly string Root = RootOf();
        static readonly string Bin = Path.Combine(Root, "src", "CyraLix", "bin", "Debug", "net48");
        static readonly string Outbox = Path.Combine(Root, ".run", "outbox");

        static string RootOf([CallerFilePath] string file = "")
        {
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(file), "..", ".."));
        }

        /// <summary>Runs the program and returns, then removes, the mails it sent.</summary>
        static List<string> RunProgram(string date, string bin = null)
        {
            HashSet<string> before = new HashSet<string>(Directory.GetFiles(Outbox));
            // xvfb-run -a picks a free display, datefudge sets the date the program sees, and mono
            // runs the executable from the given folder or Bin.
            Process run = Process.Start(new ProcessStartInfo("xvfb-run",
                "-a datefudge \"" + date + "\" mono \"" + Path.Combine(bin ?? Bin, "CyraLix.exe") + "\"") { UseShellExecute = false });
            // The run has two minutes to finish; its exit code is not checked, only the mails it
            // leaves.
            Assert.True(run.WaitForExit(120000));
            List<string> mails = new List<string>();
            foreach (string file in Directory.GetFiles(Outbox).Where(f => !before.Contains(f)).OrderBy(f => f))
            {
                mails.Add(File.ReadAllText(file));
                File.Delete(file);
            }
            return mails;
        }

        static List<string> To(List<string> mails, string address)
        {
            // Matches the whole To header line, so the address must equal the one the program
            // writes, including case.
            return mails.Where(m => m.Contains("\nTo: " + address + "\n")).ToList();
        }

        [Fact]
        public void EachReceiverGetsOneMailListingItsUncollectedParcels()
        {
            // The mixed-case address still has to land in the one lower-case mail with TST-2, so
            // receivers are grouped regardless of case.
            Parcel("Jane Test", "Jane@Test.example", "ZZ-FIN", "TST-1");
            Parcel("Jane Test", "jane@test.example", "ZZ-FIN", "TST-2", ack: "2026-12-11 09:30");
            Parcel("Jane Test", "jane@test.example", "ZZ-FIN", "TST-3", printed: "2026-12-12 10:00");
            Parcel("Blank Test", "", "ZZ-FIN", "TST-4");
            Parcel("Null Test", null, "ZZ-FIN", "TST-5");

            List<string> mails = RunProgram(Monday);

            string mail = Assert.Single(To(mails, "jane@test.example"));
            Assert.Contains("\nSubject: Courier Delivery\n", mail);
            Assert.Contains(">TST-1</td>", mail);
            Assert.Contains(">TST-2</td>", mail);
            Assert.Contains(">Security Main Gate (Extn: 208)</td>", mail);
            Assert.Contains(">CRPO Mailing Room (Extn: 104)</td>", mail);
            // ENTRY_DATE 14:05 is shown as day-month-year on a 12-hour clock; the next line checks
            // TST-2's ACK_DATE.
            Assert.Contains(">10-Dec-2026 02:05 PM</td>", mail);
            Assert.Contains(">11-Dec-2026 09:30 AM</td>", mail);
            // TST-3 has a PRINT_DATE and is left out, while TST-2 is listed despite its ACK_DATE;
            // blank and null addresses get no mail.
            Assert.DoesNotContain("TST-3", mail);
            Assert.DoesNotContain(mails, m => m.Contains("TST-4") || m.Contains("TST-5"));
        }

        [Fact]
        public void GroupRulesMatchOnReceiverNameOrOnDivisionAndDepartment()
        {
            // Each rule column is a regular expression: this rule matches only on the receiver
            // name, the next only on the division and department parts of DIV_DEPT, and TST-3
            // fails its -D1$.
            Rule("^Grp Test$", "^NOBRANCH$", "^NODEPT$", "by-name@test.example");
            Rule("^NONAME$", "^ZB", "-D1$", "by-dept@test.example");
            Parcel("Grp Test", "", "ZA-D9", "TST-1");
            Parcel("Other Test", "", "ZB-D1", "TST-2");
            Parcel("Other Test", "", "ZB-D2", "TST-3");

            List<string> mails = RunProgram(Monday);

            string byName = Assert.Single(To(mails, "by-name@test.example"));
            Assert.Contains(">TST-1</td>", byName);
            Assert.DoesNotContain("TST-2", byName);
            string byDept = Assert.Single(To(mails, "by-dept@test.example"));
            Assert.Contains(">TST-2</td>", byDept);
            Assert.DoesNotContain("TST-1", byDept);
            Assert.DoesNotContain("TST-3", byDept);
        }

        [Fact]
        public void GroupRuleWithNullDepartmentMatchesOnTheBranchAlone()
        {
            Rule(null, "^ZC", null, "branch@test.example");
            Parcel("Any Test", "", "ZC-ANY", "TST-1");

            string mail = Assert.Single(To(RunProgram(Monday), "branch@test.example"));
            Assert.Contains(">TST-1</td>", mail);
        }

        [Fact]
        public void NothingIsSentOnHolidaysSecondSaturdaysAndSundays()
        {
            Parcel("Jane Test", "jane@test.example", "ZZ-FIN", "TST-1");

            // The runs fall in turn on a holiday (a weekday), a second Saturday and a Sunday; the
            // last is a first Saturday, which still mails.
            Assert.Empty(RunProgram("2017-01-26 10:00"));
            Assert.Empty(RunProgram("2026-12-12 10:00"));
            Assert.Empty(RunProgram("2026-12-13 10:00"));
            Assert.Single(To(RunProgram("2026-12-05 10:00"), "jane@test.example"));
        }

        [Fact]
        public void AFailedRunMailsTheErrorToTheAdmin()
        {
            // A copy of the build whose config points MySQL at port 1 makes the connection fail.
            string bin = Path.Combine(Path.GetTempPath(), "cyralix-no-database");
            Directory.CreateDirectory(bin);
            foreach (string file in Directory.GetFiles(Bin))
                File.Copy(file, Path.Combine(bin, Path.GetFileName(file)), true);
            string config = Path.Combine(bin, "CyraLix.exe.config");
            File.WriteAllText(config, File.ReadAllText(config).Replace("Port=13306", "Port=1"));

            List<string> mails = RunProgram(Monday, bin);
            // The copy is removed before the assertions so a failing one does not leave it behind.
            Directory.Delete(bin, true);

            string mail = Assert.Single(mails);
            Assert.Contains("\nTo: admin@company.example\n", mail);
            Assert.Contains("\nSubject: Error: CyraLix.Main\n", mail);
            Assert.Contains("Unable to connect to any of the specified MySQL hosts.", mail);
        }
    }
}
