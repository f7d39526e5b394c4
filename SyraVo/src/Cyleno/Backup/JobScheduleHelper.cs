/*
 * Decides whether a backup job is due at a given moment, and computes when it next starts, from
 * the job's schedule and backup options. Each public static call builds a fresh helper. The helper
 * captures the job, its options, the repeat interval in milliseconds and two missed-run timeouts,
 * then runs one private path. NeedToProcess first may reset a LatestRun lying in the future, then
 * checks the general preconditions and decides by a one-off or repeating start. An enabled daily
 * or periodic mode then replaces that verdict. ComputeNextRun returns DateTime.MinValue when it
 * finds no next run.
 */
using System;
using DBManager;
using CommonTools;
using SyraVo;

namespace Cyleno.Backup
{
    public class JobScheduleHelper
    {
        /// <summary>
        /// The moment every check compares against: the caller's time in NeedToProcess,
        /// DateTime.Now in ComputeNextRun.
        /// </summary>
        DateTime m_time;
        CDBJob m_job;
        ScheduleOptions m_optSchedule;
        BackupJobOptions m_optBackup;
        /// <summary>
        /// Repeat interval in milliseconds, RepeatNumber times RepeatTimeUnitMs; it is an int, so
        /// the product must stay within Int32 range.
        /// </summary>
        int m_scheduleInterval;
        /// <summary>
        /// Grace windows read once from SOptions.Instance: a missed periodic or daily slot counts
        /// as due only until its slot time plus the matching timeout.
        /// </summary>
        TimeSpan m_missedPeriodTimeTimeout;
        TimeSpan m_missedDailyTimeTimeout;

        private JobScheduleHelper(CDBJob job, DateTime time)
        {
            m_time = time;
            m_job = job;
            m_optSchedule = job.GetScheduleOptions();
            m_optBackup = job.GetOptions();

            m_scheduleInterval = m_optSchedule.RepeatNumber * m_optSchedule.RepeatTimeUnitMs;
            m_missedPeriodTimeTimeout = SOptions.Instance.MissedPeriodTimeTimeout;
            m_missedDailyTimeTimeout = SOptions.Instance.MissedDailyTimeTimeout;
        }
        /// <summary>
        /// Check if the job should be processed at the moment.
        /// </summary>
        /// <param name="job">Job to process.</param>
        /// <param name="time">Date time to process job.</param>
        /// <returns>True if job should be processed.</returns>
        public static bool NeedToProcess(CDBJob job, DateTime time)
        {
            if (job == null)
                throw new ArgumentNullException("job");
            JobScheduleHelper helper = new JobScheduleHelper(job, time);
            return helper.NeedToProcess();
        }
        /// <summary>
        /// Computes next start time of job to time.
        /// </summary>
        /// <param name="job">Job to compute.</param>
        /// <param name="time">Result time.</param>
        /// <returns>False when the job has no next run (time is then DateTime.MinValue).</returns>
        public static bool TryToComputeNextRun(CDBJob job, out DateTime time)
        {
            time = ComputeNextRun(job);
            return time != DateTime.MinValue;
        }
        /// <summary>
        /// Computes next start time of job.
        /// </summary>
        /// <param name="job">Job to compute.</param>
        /// <returns>Job start time.</returns>
        public static DateTime ComputeNextRun(CDBJob job)
        {
            if (job == null)
                throw new ArgumentNullException("job");
            JobScheduleHelper helper = new JobScheduleHelper(job, DateTime.Now);
            return helper.ComputeNextRun();
        }

        bool NeedToProcess()
        {
            // Runs before the checks below, because they compare LatestRun against the start and
            // slot times.
            ValentinePatch();
            bool hasToProcess = IsPreparedToProcess();

            if (hasToProcess)
            {
                // First run: the start has passed and nothing has run since the start.
                hasToProcess = m_optSchedule.StartDateTime <= m_time && m_optSchedule.LatestRun < m_optSchedule.StartDateTime;

                if (!hasToProcess)
                {
                    if (m_optSchedule.RepeatSpecified)
                    {
                        TimeSpan diff = m_time - m_optSchedule.StartDateTime;
                        double deltaMs = diff.TotalMilliseconds;
                        // Finds the last slot boundary, e.g. start 10:00, interval 1,800,000 ms,
                        // now 11:10 gives 4,200,000 / 1,800,000 = 2, so the slot is 11:00 and the
                        // job is due if LatestRun is before 11:00.
                        int supposedRepeat = (int)(deltaMs / m_scheduleInterval);
                        DateTime supposedRun = m_optSchedule.StartDateTime + TimeSpan.FromMilliseconds((double)supposedRepeat * m_scheduleInterval);
                        hasToProcess = m_optSchedule.LatestRun < supposedRun; //was not started in supposed run time
                    }
                }

                // An enabled daily mode, or else an enabled periodic mode, replaces the result
                // above rather than combining with it; daily wins when both are enabled.
                if (m_optSchedule.OptionsDaily != null && m_optSchedule.OptionsDaily.Enabled)
                {
                    hasToProcess = NeedToProcessDaily();
                }
                else if (m_optSchedule.OptionsPeriodically != null && m_optSchedule.OptionsPeriodically.Enabled)
                {
                    hasToProcess = NeedToProcessPeriodically();
                }
            }

            return hasToProcess;
        }

        private bool NeedToProcessDaily()
        {
            ScheduleOptions.DailyOptions dailyOptions = m_optSchedule.OptionsDaily;

            TimeSpan diff = m_time - m_optSchedule.StartDateTime;
            const int everyDays = 1;
            // Whole days since the start give today's slot, e.g. start Monday 02:00, now Thursday
            // 03:30 gives 3.06 days, truncated to 3, so the slot is Thursday 02:00.
            int supposedRepeat = (int)diff.TotalDays / everyDays;

            DateTime supposedRun = m_optSchedule.StartDateTime + TimeSpan.FromDays(supposedRepeat * everyDays);

            // Due only if that slot has not run yet, has already passed, is still inside the daily
            // grace window, and today's weekday is listed in Days.
            return m_optSchedule.LatestRun < supposedRun && supposedRun < m_time && supposedRun + m_missedDailyTimeTimeout > m_time
                && Array.IndexOf(dailyOptions.Days, m_time.DayOfWeek) != -1;
        }

        private bool NeedToProcessPeriodically()
        {
            ScheduleOptions.PeriodicallyOptions periodicallyOptions = m_optSchedule.OptionsPeriodically;

            TimeSpan diff = m_time - m_optSchedule.StartDateTime;
            int period = periodicallyOptions.FullPeriod;
            // Minutes since the start, truncated and divided by FullPeriod, give the last
            // boundary, e.g. start 00:00, period 90, now 04:10 gives 250 / 90 = 2, so the slot is
            // 03:00.
            int supposedRepeat = (int)diff.TotalMinutes / period;

            DateTime supposedRun = m_optSchedule.StartDateTime + TimeSpan.FromMinutes(supposedRepeat * period);

            // The schedule grid is deserialized and checked only when that slot has not run and
            // its grace window is still open.
            if (m_optSchedule.LatestRun < supposedRun && supposedRun + m_missedPeriodTimeTimeout > m_time)
            {
                Cyleno.Common.UI.Controls.Scheduler.ScheduleInfo schedule = Cyleno.Common.UI.Controls.Scheduler.ScheduleInfo.Deserialize(periodicallyOptions.Schedule);
                return schedule.CheckOccurrence(m_time,0);

            }
            return false;
        }

        private bool IsPreparedToProcess()
        {
            bool hasToProcess =
                   false == m_job.IsDeleted &&
                   false == m_optBackup.RunManually &&
                   m_optSchedule.StartDateTime <= m_time &&
                   false == SyraVo.CJobStarter.IsRunning(m_job.Id);

            // The end is exclusive: at exactly EndDateTime the job is no longer processed.
            if (m_optSchedule.EndDateTimeSpecified)
            {
                hasToProcess &= m_optSchedule.EndDateTime > m_time;
            }

            return hasToProcess;
        }

        /// <summary>
        /// When LatestRun lies after m_time, it is moved to one interval before StartDateTime, so
        /// the first-run and repeat checks treat the job as not yet run. The assignment goes to the
        /// options object held in m_optSchedule.
        /// </summary>
        private void ValentinePatch()
        {
            //fix of case job finishes with 0.1s delay after end of schedule
            TimeSpan delay = TimeSpan.FromMilliseconds(m_scheduleInterval);

            if (m_optSchedule.LatestRun > m_time)
            {
                m_optSchedule.LatestRun = m_optSchedule.StartDateTime - delay;
            }
        }

        private DateTime ComputeNextRun()
        {
            // Stays DateTime.MinValue for deleted or manual-only jobs, and when no schedule branch
            // finds a time.
            DateTime nextRun = DateTime.MinValue;

            if (CanRunAtNextTime())
            {
                nextRun = ComputeSupposedNextTime();
            }

            return nextRun;
        }

        private DateTime ComputeSupposedNextTime()
        {
            TimeSpan diff = m_time - m_optSchedule.StartDateTime;
            // Before the start the difference is clamped to zero, so every calculation anchors on
            // StartDateTime.
            if (diff < TimeSpan.Zero)
                diff = TimeSpan.Zero;
            double secDiff = diff.TotalSeconds;

            DateTime nextRun = DateTime.MinValue;

            if (m_optSchedule.RepeatSpecified)
            {
                // Works in whole seconds: the interval is truncated, e.g. 1500 ms becomes 1 s.
                int repeatTime = m_scheduleInterval / 1000;
                int missedRuns = (int)(secDiff / repeatTime);
                // E.g. start 10:00, interval 1800 s, now 11:10 gives 4200 / 1800 = 2 missed runs,
                // incremented to 3, so the result is 11:30. Before the start this gives the start
                // plus one interval.
                DateTime tryNextRun = m_optSchedule.StartDateTime + TimeSpan.FromSeconds((++missedRuns) * repeatTime);

                // Unlike IsPreparedToProcess, a run exactly at EndDateTime is accepted; a run past
                // the end leaves nextRun at MinValue.
                if (false == m_optSchedule.EndDateTimeSpecified ||
                    (m_optSchedule.EndDateTimeSpecified && m_optSchedule.EndDateTime >= tryNextRun))
                    nextRun = tryNextRun;
            }
            else if (m_optSchedule.OptionsDaily != null && m_optSchedule.OptionsDaily.Enabled)
            {
                const int everyDays = 1;

                int supposedRepeat = (int)diff.TotalDays / everyDays;

                DateTime next = m_optSchedule.StartDateTime + TimeSpan.FromDays(supposedRepeat * everyDays);

                // Moves to the first day boundary not earlier than now, keeping the start's time
                // of day.
                if (next < m_time)
                    next += TimeSpan.FromDays(everyDays);
                // Scans up to seven days from that candidate for a weekday listed in Days; with no
                // listed days nextRun stays MinValue.
                for (int i = 0; i < 7; i++)
                {
                    DayOfWeek day = (DayOfWeek)(((int)next.DayOfWeek + i) % 7);
                    if (Array.IndexOf(m_optSchedule.OptionsDaily.Days, day) != -1)
                    {
                        nextRun = next + TimeSpan.FromDays(i);
                        break;
                    }
                }
            }
            else if (m_optSchedule.OptionsPeriodically != null && m_optSchedule.OptionsPeriodically.Enabled)
            {
                int period = m_optSchedule.OptionsPeriodically.FullPeriod;
                int supposedRepeat = (int)diff.TotalMinutes / period;
                DateTime cur = m_optSchedule.StartDateTime + TimeSpan.FromMinutes(supposedRepeat * period);
                // Steps past the last boundary to the next one, which lies after now.
                cur += TimeSpan.FromMinutes(period);

                Cyleno.Common.UI.Controls.Scheduler.ScheduleInfo schedule = Cyleno.Common.UI.Controls.Scheduler.ScheduleInfo.Deserialize(m_optSchedule.OptionsPeriodically.Schedule);
                int hour = cur.Hour;
                int day = (int)cur.DayOfWeek;
                // A cell id of 0 marks an hour where a run may start; if cur's own hour qualifies,
                // cur is returned with its exact minutes.
                if (0 == schedule.GetIdOfCell(hour, (DayOfWeek)day))
                    return cur;
                
                // Otherwise falls back to whole hours: first the remaining hours of the same
                // weekday, then each hour of the following six days, with the weekday wrapped by %
                // 7; if no cell is 0, the result is MinValue.
                cur = cur.Date;
                for (int h = hour; h < 24; h++)
                    if (0 == schedule.GetIdOfCell(h, (DayOfWeek)day))
                        return cur.AddHours(h);

                for (int d=1; d<7; d++)
                    for (int h = 0; h < 24; h++)
                    {
                        int day_i = (day + d) % 7;
                        if (0 == schedule.GetIdOfCell(h, (DayOfWeek)day_i))
                            return cur.AddDays(d).AddHours(h);
                    }
            }
            return nextRun;
        }

        private bool CanRunAtNextTime()
        {
            // Unlike IsPreparedToProcess, this ignores the start and end dates and whether the job
            // is running.
            return false == m_job.IsDeleted &&
                   false == m_optBackup.RunManually;
        }
    }
}
