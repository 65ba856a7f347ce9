/*
 * Integration tests for the guard's execute cycle, run against the shared GuardEnvironment. They
 * cover saving and reading the cycle, running it at once, the schedule job running or skipping it,
 * next-time arithmetic for each unit, and the cleanup job. The helpers build a cycle, read one
 * column from SQL, and poll the detect log, because run results appear after the call returns. All
 * tests share one database, so most take a baseline log count before acting and compare against
 * it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Guard.Data.Writer;
using Kingdee.BOS.Guard.Core.Cycle;
using Kingdee.BOS.Util;
using Xunit;

namespace Kingdee.BOS.App.Guard.Tests
{
    public class CycleTests
    {
        private readonly GuardCycleService _service = new GuardCycleService();

        private static Context Ctx
        {
            get { return GuardEnvironment.Ctx; }
        }

        /// <summary>
        /// xUnit builds a new instance for each test, so this runs before every test; Start itself
        /// launches the guard app only on the first call.
        /// </summary>
        public CycleTests()
        {
            GuardEnvironment.Start();
        }

        /// <summary>
        /// The notifier id is the same as Ctx.UserId, which GuardEnvironment granted permission to.
        /// Weekdays and begin time are fixed, so only unit, execute time and enabled vary between
        /// tests.
        /// </summary>
        private static GuardExecuteCycle Cycle(ExecuteIntervalUnit unit, DateTime executeTime, bool isEnable = true)
        {
            return new GuardExecuteCycle()
            {
                Unit = unit,
                BeginTime = new DateTime(2026, 1, 1),
                ExecuteTime = executeTime,
                WeekDays = "1,3,5",
                IsEnable = isEnable,
                Description = "test cycle",
                Notifier = new GuardExecuteNotifier() { NotifierIds = "16394", NotifierNames = "administrator" },
            };
        }

        /// <summary>
        /// Returns the named column of every row as strings, in reader order, or an empty list when
        /// no row matches.
        /// </summary>
        private static List<string> Column(string sql, string column, params SqlParam[] paras)
        {
            var values = new List<string>();
            using (var reader = DBUtils.ExecuteReader(Ctx, sql, paras.ToList()))
            {
                while (reader.Read())
                {
                    values.Add(DBReaderUtils.GetString(reader, column));
                }
            }
            return values;
        }

        /// <summary>
        /// Keeps only log entries with ExecuteType "0" and polls until at least count are present
        /// or 200 tries of 100 ms (about 20 seconds) pass, then returns what it has. With count 0
        /// it returns at once, which the tests use to take a baseline.
        /// </summary>
        private List<GuardDetectResult> WaitForLogs(int count)
        {
            List<GuardDetectResult> logs;
            for (int i = 0; (logs = _service.GetAllDetectLog(Ctx).Where(x => x.ExecuteType == "0").ToList()).Count < count && i < 200; i++)
            {
                Thread.Sleep(100);
            }
            return logs;
        }

        [Fact]
        public void CycleSettingsRoundTrip()
        {
            var executeTime = new DateTime(2026, 12, 1, 8, 30, 0);
            // An enabled cycle leaves the guard schedule row at status "0"; the disabled cycle
            // saved next sets it to "1".
            Assert.True(_service.SetExcuteCycle(Ctx, Cycle(ExecuteIntervalUnit.Day, executeTime)).IsSuccessed);
            Assert.Equal("0", Column("SELECT FSTATUS FROM T_BAS_SCHEDULEINFO WHERE FSCHEDULETYPEID='BAS_GUARDSCHEDULE'", "FSTATUS").Single());
            var week = Cycle(ExecuteIntervalUnit.Week, executeTime, false);
            Assert.True(_service.SetExcuteCycle(Ctx, week).IsSuccessed);
            var saved = _service.GetExcuteCycle(Ctx);
            Assert.Equal(ExecuteIntervalUnit.Week, saved.Unit);
            Assert.Equal(executeTime, saved.ExecuteTime);
            Assert.Equal("1,3,5", saved.WeekDays);
            Assert.False(saved.IsEnable);
            Assert.Equal("administrator", saved.Notifier.NotifierNames);
            Assert.Equal("1", Column("SELECT FSTATUS FROM T_BAS_SCHEDULEINFO WHERE FSCHEDULETYPEID='BAS_GUARDSCHEDULE'", "FSTATUS").Single());
            // Saving twice still leaves a single cycle row, so the second save replaced the first.
            Assert.Single(Column("SELECT FID FROM T_BAS_GUARDCYCLE", "FID"));

            // The notifier id set by Cycle comes back selected in the notify user list.
            var admin = _service.GetNotifyUser(Ctx).Single(x => x.UserId == 16394);
            Assert.True(admin.IsSelected);
            Assert.True(admin.IsSysAdmin);
        }

        [Fact]
        public void RunNowWritesResultReportAndMessage()
        {
            // The execute time is a day ahead, so only the explicit run below adds a log.
            _service.SetExcuteCycle(Ctx, Cycle(ExecuteIntervalUnit.Day, DateTime.Now.AddDays(1)));
            int before = WaitForLogs(0).Count;
            // An empty argument starts a run now; the log is awaited because it lands after the
            // call returns.
            Assert.True(_service.AutoExecuteCycle(Ctx, "").IsSuccessed);
            var log = WaitForLogs(before + 1).First();
            Assert.Equal("1", log.Result);
            var details = Column("SELECT FITEMID FROM T_BAS_GUARDDETECTDETAIL WHERE FRESULTID=@FRESULTID ORDER BY FITEMID", "FITEMID", new SqlParam("@FRESULTID", KDDbType.String, log.Id));
            // There is one detail row per plug-in item, including the item whose detector throws.
            Assert.Equal(new[] { "item-fail", "item-pass", "item-throw" }, details);

            // DetailLog is a site path with a leading slash; once trimmed, it is resolved one
            // folder above the test binaries.
            string report = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", log.DetailLog.TrimStart('/')));
            Assert.Contains("const guardData=", report);
            Assert.Contains("Pass item", report);

            // The report's file name, the last segment of DetailLog, is the message's FLINKPKID;
            // the message is polled up to 50 times at 100 ms.
            string link = log.DetailLog.Substring(log.DetailLog.LastIndexOf('/') + 1);
            List<string> contents = null;
            for (int i = 0; i < 50 && (contents = Column("SELECT FCONTENT FROM T_WF_MESSAGE WHERE FLINKPKID=@LINK AND FRECEIVERID=16394", "FCONTENT", new SqlParam("@LINK", KDDbType.String, link))).Count == 0; i++)
            {
                Thread.Sleep(100);
            }
            // The summary counts three items, one passed and two not passed, so the throwing item
            // is counted with the failing one rather than as an execution failure.
            Assert.Equal("共执行3个检测项：检测通过1个，检测不通过2个，检测失败0个", contents.Single());
        }

        [Fact]
        public void ScheduleRunsAReadyCycleAgainAtItsNextTime()
        {
            // Yesterday at 08:00, so the cycle is overdue when the schedule runs.
            var executeTime = DateTime.Now.Date.AddDays(-1).AddHours(8);
            _service.SetExcuteCycle(Ctx, Cycle(ExecuteIntervalUnit.Day, executeTime));
            int before = WaitForLogs(0).Count;
            new GuardScheduleService().Run(Ctx, null);
            var saved = _service.GetExcuteCycle(Ctx);
            Assert.Equal("0", saved.Status);
            // The run moves the time forward to the next 08:00, which lies within the coming day;
            // for example, a run at 10:00 today gives tomorrow at 08:00.
            Assert.True(saved.ExecuteTime > DateTime.Now && saved.ExecuteTime <= DateTime.Now.AddDays(1));
            Assert.Equal(executeTime.TimeOfDay, saved.ExecuteTime.TimeOfDay);
            Assert.Equal(before + 1, WaitForLogs(before + 1).Count);

            // The next time has come: the cycle runs again.
            new GuardCycleWriter(Ctx).UpdateCycleExecuteTime(saved, DateTime.Now.AddMinutes(-1));
            new GuardScheduleService().Run(Ctx, null);
            Assert.Equal(before + 2, WaitForLogs(before + 2).Count);
        }

        [Fact]
        public void ScheduleSkipsCyclesThatAreNotDue()
        {
            int before = WaitForLogs(0).Count;
            _service.SetExcuteCycle(Ctx, Cycle(ExecuteIntervalUnit.Day, DateTime.Now.AddHours(1)));
            new GuardScheduleService().Run(Ctx, null);
            _service.SetExcuteCycle(Ctx, Cycle(ExecuteIntervalUnit.Day, DateTime.Now.AddHours(-1), false));
            new GuardScheduleService().Run(Ctx, null);
            // Waits six seconds so that any run started by mistake would have logged before the
            // count is compared.
            Thread.Sleep(6000);
            Assert.Equal(before, WaitForLogs(0).Count);
            // The disabled cycle's time was not advanced, so the schedule did not run it.
            Assert.True(_service.GetExcuteCycle(Ctx).ExecuteTime < DateTime.Now);
        }

        [Fact]
        public void NextTimeFollowsTheUnitAndDays()
        {
            // 16 December 2026 is a Wednesday, and 09:00 is past the 08:00 time of day taken from
            // at, so that day no longer counts.
            var wednesday = new DateTime(2026, 12, 16, 9, 0, 0);
            var at = new DateTime(2026, 1, 1, 8, 0, 0);
            var day = GuardScheduleTime.GetInstance(ExecuteIntervalUnit.Day);
            day.LoadData(string.Empty);
            // Day unit: the following day at 08:00.
            Assert.Equal(new DateTime(2026, 12, 17, 8, 0, 0), day.GetNextDateTime(at, wednesday));
            var week = GuardScheduleTime.GetInstance(ExecuteIntervalUnit.Week);
            week.LoadData("1,5");
            // Week "1,5": day 5 matches Friday the 18th, the first listed day after Wednesday.
            Assert.Equal(new DateTime(2026, 12, 18, 8, 0, 0), week.GetNextDateTime(at, wednesday));
            var month = GuardScheduleTime.GetInstance(ExecuteIntervalUnit.Month);
            month.LoadData("31");
            // Month "31": the 31st of this month; from 31 December at 09:00 it rolls over to 31
            // January of the next year.
            Assert.Equal(new DateTime(2026, 12, 31, 8, 0, 0), month.GetNextDateTime(at, wednesday));
            Assert.Equal(new DateTime(2027, 1, 31, 8, 0, 0), month.GetNextDateTime(at, new DateTime(2026, 12, 31, 9, 0, 0)));
        }

        [Fact]
        public void CleanScheduleDeletesTheDayTwoMonthsBack()
        {
            var ids = new List<string>();
            // One row per table is written at noon two months back, and one is written yesterday.
            foreach (var time in new[] { DateTime.Now.Date.AddMonths(-2).AddHours(12), DateTime.Now.AddDays(-1) })
            {
                string id = Guid.NewGuid().ToString("N");
                ids.Add(id);
                // The same id serves as FID, FRESULTID and FWORKERID, so one id finds the row in
                // each table.
                var paras = new List<SqlParam>() { new SqlParam("@FID", KDDbType.String, id), new SqlParam("@FTIME", KDDbType.DateTime, time) };
                DBUtils.Execute(Ctx, "INSERT INTO T_BAS_GUARDDETECTRESULT (FID, FDETECTTIME) VALUES (@FID, @FTIME)", paras);
                DBUtils.Execute(Ctx, "INSERT INTO T_BAS_GUARDDETECTDETAIL (FID, FRESULTID, FBEGINTIME) VALUES (@FID, @FID, @FTIME)", paras);
                DBUtils.Execute(Ctx, "INSERT INTO T_BAS_GUARWORKERRESULT (FID, FWORKERID, FCREATETIME) VALUES (@FID, @FID, @FTIME)", paras);
            }
            new GuardCleanScheduleService().Run(Ctx, null);
            foreach (var table in new[] { "T_BAS_GUARDDETECTRESULT", "T_BAS_GUARDDETECTDETAIL", "T_BAS_GUARWORKERRESULT" })
            {
                var left = Column("SELECT FID FROM " + table + " WHERE FID IN (@OLD, @NEW)", "FID",
                    new SqlParam("@OLD", KDDbType.String, ids[0]), new SqlParam("@NEW", KDDbType.String, ids[1]));
                // Only the recent id remains in each table.
                Assert.Equal(new[] { ids[1] }, left);
            }
            // Delete removes worker results by worker id; it also clears the row this test left
            // behind.
            new WorkerResultWriter(Ctx).Delete(ids[1]);
            Assert.Empty(Column("SELECT FID FROM T_BAS_GUARWORKERRESULT WHERE FWORKERID=@FID", "FID", new SqlParam("@FID", KDDbType.String, ids[1])));
        }
    }
}
