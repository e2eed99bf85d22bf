/*
 * Wraps one Quartz scheduler whose jobs and triggers live in SQL Server tables. It is reached
 * through GetSchedulerService, which builds the instance on first use from the Quartz connection
 * string. Jobs are registered as the caller's name plus _job, and triggers as the name plus
 * _trigger. Every method taking a job name adds the same suffix and searches all groups for the
 * key. Each call blocks on the scheduler's task through Wait or Result. Jobs fire only after
 * StartJobs.
 */
using System;
using System.Configuration;
using System.Linq;
using Quartz;
using Quartz.Impl;
using System.Collections.Specialized;
using Quartz.Impl.Matchers;
namespace TabletDirector.Services
{
    public class Tardis
    {
        private ISchedulerFactory _factory = default(ISchedulerFactory);
        private IScheduler _scheduler;
        private static Tardis instance;

        public static Tardis GetSchedulerService
        {
            get
            {
                // The instance is built on the first access and then reused through the static
                // field.
                if (instance == null)
                {

               instance = new Tardis(
                    System.Configuration.ConfigurationManager.ConnectionStrings["Quartz"].ConnectionString
                    );
                }

                return instance;
            }
        }
        private Tardis(string connectionString)
        {

            if (_scheduler == null)
            {
                // These settings select the transactional ADO.NET job store on SQL Server, with
                // tables prefixed QRTZ_ and reached through the data source named default.
                var schedConfig = new NameValueCollection
                                  {
                    { "quartz.scheduler.instanceName", "TabletDirector StoredProcedures" },
                    { "quartz.scheduler.instanceId", "instance_two" },
                    { "quartz.threadPool.type", "Quartz.Simpl.SimpleThreadPool, Quartz" },
                    { "quartz.jobStore.type", "Quartz.Impl.AdoJobStore.JobStoreTX, Quartz" },
                    { "quartz.jobStore.dataSource", "default" },
                    { "quartz.jobStore.tablePrefix", "QRTZ_" },
                    { "quartz.jobStore.driverDelegateType", "Quartz.Impl.AdoJobStore.SqlServerDelegate, Quartz" },
                    { "quartz.dataSource.default.connectionString", connectionString },
                    { "quartz.dataSource.default.provider", "SqlServer" } // See: Quartz.Impl.AdoJobStore.StdAdoDelegate
                                  };

                _factory = new StdSchedulerFactory(schedConfig);
 
                // GetScheduler is asynchronous, and Result blocks until the scheduler exists.
                _scheduler = _factory.GetScheduler().Result;
            }
        }

        public void AddJob(string jobName, int interval, string type)
        {
            // Passing true makes Type.GetType throw for an unresolvable type name, so nothing is
            // scheduled for a bad type string.
            IJobDetail job = JobBuilder.Create(Type.GetType(type, true))
                .WithIdentity(jobName + "_job")
                .Build();
            // The cron expression fires at second zero every interval minutes from the top of the
            // hour. For interval 15 it reads 0 0/15 * * * ? and fires at minutes 0, 15, 30 and 45.
            ITrigger trigger = TriggerBuilder.Create()
    .WithIdentity(jobName + "_trigger")
   .WithSchedule(
       CronScheduleBuilder.CronSchedule("0 0/" + interval + " * * * ?"))
    .Build();

            // Quartz rejects the schedule if a job or trigger with the same derived name already
            // exists.
            _scheduler.ScheduleJob(job, trigger).Wait();
        }

        public void AddJob(string jobName, string cronSchedule, string type)
        {
            IJobDetail job = JobBuilder.Create(Type.GetType(type, true))
                .WithIdentity(jobName + "_job")
                .Build();
            // The caller supplies a complete cron expression, and it is trimmed of surrounding
            // whitespace before parsing.
            ITrigger trigger = TriggerBuilder.Create()
    .WithIdentity(jobName + "_trigger")
   .WithSchedule(
       CronScheduleBuilder.CronSchedule(cronSchedule.Trim()))
    .Build();
            _scheduler.ScheduleJob(job, trigger).Wait();
        }

        public void StopJobs()
        {
  
           // Shutdown stops the scheduler held by the single instance.
           _scheduler.Shutdown().Wait();
        }

        public void StartJobs()
        {
           _scheduler.Start().Wait();
        }

        public void DeleteAllJobs()
        {
            _scheduler.Clear().Wait();
        }

        public void DeleteJob(string jobName)
        {
            jobName = jobName + "_job";
            // An unknown name leaves jobKey null, and the delete is then skipped.
            var jobKey = _scheduler.GetJobKeys(GroupMatcher<JobKey>.AnyGroup()).Result
                                   .FirstOrDefault(j => j.Name == jobName);

            if (jobKey != null)
                _scheduler.DeleteJob(jobKey).Wait();
        }

        public void ExecuteNow(string jobName)
        {
            // The same suffix is used as at registration, so callers pass the bare job name.
            jobName = jobName + "_job";
            var jobKey = _scheduler.GetJobKeys(GroupMatcher<JobKey>.AnyGroup()).Result
                                   .FirstOrDefault(j => j.Name == jobName);

            _scheduler.TriggerJob(jobKey).Wait();
        }

        public void PauseJob(string jobName)
        {
            jobName = jobName + "_job";
            var jobKey = _scheduler.GetJobKeys(GroupMatcher<JobKey>.AnyGroup()).Result
                                   .FirstOrDefault(j => j.Name == jobName);
            
            _scheduler.PauseJob(jobKey).Wait();
        }

        public void PauseAllJobs()
        {
            // Pauses all triggers, and ResumeAllJobs undoes it.
            _scheduler.PauseAll().Wait();
        }

        public void ResumeJob(string jobName)
        {
            jobName = jobName + "_job";
            var jobKey = _scheduler.GetJobKeys(GroupMatcher<JobKey>.AnyGroup()).Result
                                   .FirstOrDefault(j => j.Name == jobName);
            _scheduler.ResumeJob(jobKey).Wait();
        }

        public void ResumeAllJobs()
        {
            _scheduler.ResumeAll().Wait();
        }
    }
}
