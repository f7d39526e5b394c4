/*
 * Tests backup job logic: saving and reloading the catalogue, expanding a job into per-object
 * tasks, and deciding whether a schedule is due at a given time. They also cover computing a job's
 * next run and opening an SSH connection from host credentials. Job builds a job row in a new
 * in-memory MainDs, with schedule and options stored as XmlSerializer text. Due passes that job
 * and an explicit time to JobScheduleHelper.NeedToProcess, so the due checks are fixed around S.
 * The next-run tests, by contrast, are built relative to DateTime.Now, because ComputeNextRun
 * takes no time argument.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using CommonTools;
using Cyleno.Backup;
using Cyleno.Common.UI.Controls.Scheduler;
using CylenoSSH;
using DBManager;
using SyraVo;
using Xunit;

namespace Tests.SyraVo
{
    public class JobsTests
    {
        /// <summary>
        /// Produces the XmlSerializer text that the job row stores in its schedule and options
        /// columns.
        /// </summary>
        static string Xml<T>(T value)
        {
            StringWriter writer = new StringWriter();
            new XmlSerializer(typeof(T)).Serialize(writer, value);
            return writer.ToString();
        }

        /// <summary>
        /// Each call uses a new empty MainDs, so jobs share no rows. Setting deleted or manual
        /// turns on is_deleted or RunManually; the tests expect either one to make the job never
        /// due and to give it no next run.
        /// </summary>
        static CDBJob Job(ScheduleOptions schedule, bool deleted = false, bool manual = false)
        {
            CDBManager db = new CDBManager(new MainDs());
            return new CDBJob(db, db.MainDS.Jobs.AddRow("name", "job", "is_deleted", deleted, "schedule", Xml(schedule),
                "options", Xml(new BackupJobOptions { RunManually = manual })));
        }

        static bool Due(ScheduleOptions schedule, DateTime time) { return JobScheduleHelper.NeedToProcess(Job(schedule), time); }

        // Wednesday 3 January 2024, 10:00.
        static readonly DateTime S = new DateTime(2024, 1, 3, 10, 0, 0);

        [Fact]
        public void TasksOfSavedAndLoadedJobCoverItsVmAndFolderHostsAndAreLogged()
        {
            // A unique temporary directory keeps the catalogue and log of each run apart.
            string dir = Path.Combine(Path.GetTempPath(), "jobs-" + Guid.NewGuid().ToString("N"));
            MainDs ds = MainDs.Load(Path.Combine(dir, "Catalogue.xml"));
            CDBManager db = new CDBManager(ds);
            // Two hosts, each linked to a different folder. The second folder is a child of the
            // first, and the job holds one VM and the top folder.
            CDBHost esx = CDBHost.Create(db, "esx-a", "ha-host", CDBHost.EType.EVmWare);
            CDBHost inSub = CDBHost.Create(db, "esx-b", "ha-host", CDBHost.EType.EVmWare);
            MainDs.FoldersRow folder = ds.Folders.AddRow("name", "lab");
            MainDs.FoldersRow sub = ds.Folders.AddRow("name", "sub", "parent_id", folder.id);
            ds.Folder_Host.AddRow("folder_id", folder.id, "host_id", esx.Id);
            ds.Folder_Host.AddRow("folder_id", sub.id, "host_id", inSub.Id);
            MainDs.BObjectsRow vm = ds.BObjects.AddRow("host_id", esx.Id, "object_id", "vm-12", "object_name", "web",
                "type", (int)CDBObject.EType.VM, "viobject_type", "VirtualMachine");
            // VSS is enabled at job level but disabled in the VM's own entry. The expected tasks
            // show the VM keeping its own setting (False) while the hosts reached through the
            // folder take the job's (True).
            MainDs.JobsRow jobRow = ds.Jobs.AddRow("name", "nightly", "vss_options", CVssOptions.Serialize(new CVssOptions { Enabled = true }));
            ds.ObjectsInJobs.AddRow("job_id", jobRow.id, "object_id", vm.id, "vss_options", CVssOptions.Serialize(new CVssOptions()));
            ds.ObjectsInJobs.AddRow("job_id", jobRow.id, "folder_id", folder.id);
            db.Save();

            MainDs loaded = MainDs.Load(ds.FileName);
            // The counts are 2 hosts, 2 folders, 2 folder links, 1 object, 1 job and 2 job
            // entries, showing that save and load keep every row.
            Assert.Equal(new[] { 2, 2, 2, 1, 1, 2 }, new System.Data.DataTable[] { loaded.Hosts, loaded.Folders, loaded.Folder_Host, loaded.BObjects,
                loaded.Jobs, loaded.ObjectsInJobs }.Select(t => t.Rows.Count));
            Assert.Equal(folder.id, loaded.Folders.FindByid(sub.id).Get<Guid>("parent_id"));
            CDBJob job = CDBJob.Find(new CDBManager(loaded), jobRow.id);

            string log = Path.Combine(dir, "jobs.log");
            // Points logging at this file so the lines written while tasks are created can be read
            // back below.
            LogFile.ResetLogFile(log);
            var tasks = CJobTask.CreateTasksFromJob(job);
            // The folder entry expands to the host in the folder and the host in its subfolder.
            // Each HOST task uses the host's Id as object id, its name as object name, and an
            // empty viObjectType.
            Assert.Equal(new[] { "esx-a|vm-12|web|VM|VirtualMachine|False", "esx-a|" + esx.Id + "|esx-a|HOST||True",
                "esx-b|" + inSub.Id + "|esx-b|HOST||True" },
                tasks.Select(t => string.Join("|", t.ObjectHost.Name, t.ObjectID, t.ObjectName, t.ObjectType, t.viObjectType, t.VssOptions.Enabled)));
            string text = File.ReadAllText(log);
            Assert.Contains("Job task: host \"esx-a\", object \"web\", type \"VM\", viType \"VirtualMachine\"", text);
            Assert.Contains("Job task: host \"esx-b\", object \"esx-b\", type \"HOST\", viType \"\"", text);
            Assert.Contains("<Enabled>true</Enabled>", text);
        }

        [Fact]
        public void OneOffAndRepeatingJobsAreDueOnlyWhenTheirSlotHasNotRun()
        {
            // A one-off job is not due before its start and is due after it. A LatestRun at or
            // after the start means the slot already ran. An end equal to the checked time also
            // stops it.
            Assert.False(Due(new ScheduleOptions { StartDateTime = S }, S.AddMinutes(-1)));
            Assert.True(Due(new ScheduleOptions { StartDateTime = S }, S.AddMinutes(1)));
            Assert.False(Due(new ScheduleOptions { StartDateTime = S, LatestRun = S.AddSeconds(30) }, S.AddMinutes(1)));
            Assert.False(Due(new ScheduleOptions { StartDateTime = S, EndDateTime = S.AddMinutes(1), EndDateTimeSpecified = true }, S.AddMinutes(1)));
            Assert.False(JobScheduleHelper.NeedToProcess(Job(new ScheduleOptions { StartDateTime = S }, deleted: true), S.AddMinutes(1)));
            Assert.False(JobScheduleHelper.NeedToProcess(Job(new ScheduleOptions { StartDateTime = S }, manual: true), S.AddMinutes(1)));

            CDBJob running = Job(new ScheduleOptions { StartDateTime = S });
            // While TryStart holds the job as running it is not due; after Finish the same job is
            // due again.
            Assert.True(CJobStarter.TryStart(running.Id));
            Assert.False(JobScheduleHelper.NeedToProcess(running, S.AddMinutes(1)));
            CJobStarter.Finish(running.Id);
            Assert.True(JobScheduleHelper.NeedToProcess(running, S.AddMinutes(1)));

            // Every 30 minutes: at 11:10 the slot is 11:00.
            Func<DateTime, ScheduleOptions> halfHourly = latest => new ScheduleOptions { StartDateTime = S, LatestRun = latest,
                RepeatSpecified = true, RepeatNumber = 30, RepeatTimeUnitMs = 60000 };
            // At 11:10 the slot is 11:00. A LatestRun of 10:40 is before the slot, so the job is
            // due. A LatestRun of 11:05 is inside the slot, so it is not.
            Assert.True(Due(halfHourly(S.AddMinutes(40)), S.AddMinutes(70)));
            Assert.False(Due(halfHourly(S.AddMinutes(65)), S.AddMinutes(70)));
            // A LatestRun after the time counts as not run since the start.
            Assert.True(Due(halfHourly(S.AddHours(2)), S.AddMinutes(70)));
            // Every day, 30 days on: the slot lies 2,592,000,000 ms after the start.
            Assert.True(Due(new ScheduleOptions { StartDateTime = S, LatestRun = S.AddDays(29), RepeatSpecified = true,
                RepeatNumber = 1, RepeatTimeUnitMs = 86400000 }, S.AddDays(30).AddHours(1)));
        }

        /// <summary>
        /// Builds a daily schedule that runs at the start's time of day on the given weekdays. With
        /// no weekdays, the tests expect no next run.
        /// </summary>
        static ScheduleOptions Daily(DateTime start, DateTime latest, params DayOfWeek[] days)
        {
            return new ScheduleOptions { StartDateTime = start, LatestRun = latest,
                OptionsDaily = new ScheduleOptions.DailyOptions { Enabled = true, Days = days } };
        }

        /// <summary>
        /// FullPeriod is in minutes here, as the tests use 60 for hourly and 120 for every two
        /// hours. The weekday-hour grid is stored serialized.
        /// </summary>
        static ScheduleOptions Periodic(DateTime start, DateTime latest, int period, ScheduleInfo grid)
        {
            return new ScheduleOptions { StartDateTime = start, LatestRun = latest,
                OptionsPeriodically = new ScheduleOptions.PeriodicallyOptions { Enabled = true, FullPeriod = period, Schedule = grid.Serialize() } };
        }

        [Fact]
        public void DailyAndPeriodicJobsKeepTheirDaysGraceWindowsAndPermittedHours()
        {
            // Daily at 02:00 from Monday 1 January on Monday and Wednesday; the grace window is 60 minutes.
            DateTime mon = new DateTime(2024, 1, 1, 2, 0, 0);
            DayOfWeek[] days = { DayOfWeek.Monday, DayOfWeek.Wednesday };
            // mon+2 days is Wednesday 02:00 and LatestRun is Tuesday 02:00. At 02:30 the job is
            // within the 60-minute grace window, so it is due; at 03:30 it is past the window. A
            // LatestRun of Wednesday 02:00 means the slot ran, and Thursday is not a chosen day.
            Assert.True(Due(Daily(mon, mon.AddDays(1), days), mon.AddDays(2).AddMinutes(30)));
            Assert.False(Due(Daily(mon, mon.AddDays(1), days), mon.AddDays(2).AddMinutes(90)));
            Assert.False(Due(Daily(mon, mon.AddDays(2), days), mon.AddDays(2).AddMinutes(30)));
            Assert.False(Due(Daily(mon, mon.AddDays(2), days), mon.AddDays(3).AddMinutes(30)));

            // Hourly from Monday 00:00, Wednesday 10:00-10:59 denied; the grace window is 10 minutes.
            ScheduleInfo grid = new ScheduleInfo();
            grid.SetIdOfCell(10, DayOfWeek.Wednesday, new CellType(1, "Denied"));
            DateTime latest = S.AddHours(-1);
            // S is Wednesday 10:00 and LatestRun is 09:00. At 10:05 the slot is 10:00, which is
            // denied. At 11:05 the slot is 11:00, permitted and 5 minutes in, so the job is due.
            // At 11:15 it is past the 10-minute grace window.
            Assert.False(Due(Periodic(mon.Date, latest, 60, grid), S.AddMinutes(5)));
            Assert.True(Due(Periodic(mon.Date, latest, 60, grid), S.AddMinutes(65)));
            Assert.False(Due(Periodic(mon.Date, latest, 60, grid), S.AddMinutes(75)));
        }

        [Fact]
        public void NextRunFollowsRepeatDailyAndPermittedHours()
        {
            DateTime now = DateTime.Now, next;
            // Every 30 minutes from 70 minutes ago: 3 intervals on; an end at that moment is still accepted.
            DateTime start = now.AddMinutes(-70);
            Func<int, ScheduleOptions> repeat = endSec => new ScheduleOptions { StartDateTime = start, RepeatSpecified = true,
                RepeatNumber = 30, RepeatTimeUnitMs = 60000, EndDateTime = start.AddSeconds(endSec), EndDateTimeSpecified = true };
            // Slots fall at start+30, start+60 and start+90 minutes, and now is start+70, so the
            // next slot is start+5400 s. An end at 5400 s still allows it. An end at 5399 s leaves
            // no slot, and TryToComputeNextRun then gives DateTime.MinValue.
            Assert.Equal(start.AddSeconds(5400), JobScheduleHelper.ComputeNextRun(Job(repeat(5400))));
            Assert.False(JobScheduleHelper.TryToComputeNextRun(Job(repeat(5399)), out next));
            Assert.Equal(DateTime.MinValue, next);
            Assert.False(JobScheduleHelper.TryToComputeNextRun(Job(repeat(5400), deleted: true), out next));
            Assert.False(JobScheduleHelper.TryToComputeNextRun(Job(repeat(5400), manual: true), out next));

            // Daily at one hour from now, on the weekday two days after tomorrow's run.
            start = now.AddDays(-14).AddHours(1);
            // Today's run at start+14 days is only on the chosen weekday if that day matches, and
            // only start+16 days' weekday is chosen, so that day is expected.
            Assert.True(JobScheduleHelper.TryToComputeNextRun(Job(Daily(start, start, start.AddDays(16).DayOfWeek)), out next));
            Assert.Equal(start.AddDays(16), next);
            Assert.False(JobScheduleHelper.TryToComputeNextRun(Job(Daily(start, start)), out next));

            // Every 2 hours from a week and 30 minutes ago: the next boundary is 90 minutes from now.
            start = now.AddMinutes(-30).AddDays(-7);
            // 10200 minutes is 7 days plus 120 minutes. Boundaries fall every 120 minutes from
            // start, so start+10080 minutes is 30 minutes ago and start+10200 minutes is 90
            // minutes from now.
            DateTime boundary = start.AddMinutes(10200);
            Assert.Equal(boundary, JobScheduleHelper.ComputeNextRun(Job(Periodic(start, start, 120, new ScheduleInfo()))));
            // All denied but 05:00 two days after the boundary's day: that hour is taken.
            ScheduleInfo grid = new ScheduleInfo();
            grid.FillCells(new CellType(1, "Denied"));
            grid.SetIdOfCell(5, boundary.AddDays(2).DayOfWeek, new CellType(0, "Permitted"));
            // With every hour denied except 05:00 on one weekday, the next run moves to 05:00 on
            // that day. With every hour denied, there is no next run at all.
            Assert.Equal(boundary.Date.AddDays(2).AddHours(5), JobScheduleHelper.ComputeNextRun(Job(Periodic(start, start, 120, grid))));
            grid.FillCells(new CellType(1, "Denied"));
            Assert.False(JobScheduleHelper.TryToComputeNextRun(Job(Periodic(start, start, 120, grid)), out next));
        }

        [Fact]
        public void SshConnectionNeedsEnabledCredentialsWithSavedPassword()
        {
            CDBHost host = CDBHost.Create(new CDBManager(new MainDs()), "esx-" + Guid.NewGuid().ToString("N"), "ha-host", CDBHost.EType.EVmWare);
            Assert.Equal("SSH credentials are not enabled for the host \"" + host.Name + "\"",
                Assert.Throws<CommonException>(() => SSshConnection.Create(host)).Message);
            host.Row["ssh_enabled"] = true;
            host.Row["ssh_user"] = "root";
            // With SSH enabled and a user set but no ssh_password value, Create asks for the
            // password to be saved.
            Assert.Equal("Host SSH credentials are not available. Please open \"" + host.Name + "\" host properties, enter credentials" +
                " and make sure that the \"Save password\" checkbox is selected.", Assert.Throws<CommonException>(() => SSshConnection.Create(host)).Message);
            host.Row["ssh_password"] = "";
            // Once ssh_password is set, Create returns a connection whose HostName is the host's
            // name.
            CSshConnection connection = SSshConnection.Create(host);
            Assert.Equal(host.Name, connection.HostName);
        }
    }
}
