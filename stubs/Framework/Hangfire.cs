// Stand-in for the maker's framework: Hangfire job helpers.
using System.Net;
using GALREVAN.Framework.ApiUtils.Responses;
using Hangfire;

namespace GALREVAN.Framework.Hangfire;

public static class HangfireHelper
{
    /// <summary>True when a job of the named method is enqueued or processing.</summary>
    public static bool IsJobRunning(string methodName)
    {
        var monitoring = JobStorage.Current.GetMonitoringApi();
        var enqueued = monitoring.Queues()
            .SelectMany(q => monitoring.EnqueuedJobs(q.Name, 0, int.MaxValue))
            .Select(j => j.Value.Job);
        var processing = monitoring.ProcessingJobs(0, int.MaxValue).Select(j => j.Value.Job);
        return enqueued.Concat(processing).Any(job => job?.Method.Name == methodName);
    }
}

public static class JobResponse
{
    public static Response CreateInQueueResponse(string message) =>
        new Response(HttpStatusCode.Conflict, message);

    public static Response CreateQueuedResponse(string message, string jobId) =>
        new ResponseObject<string>(jobId, message);
}
