// Stand-in for the Windows service control manager, which Mono does not have. Each service's
// state is one file under <temp>/garrivo-services/ holding its status; a missing file is Stopped.
using System;
using System.IO;
using System.ServiceProcess;
using System.Threading;

namespace Garrivo.Reporting.Business.Installation
{
    public class ServiceController : IDisposable
    {
        private readonly string _stateFile;

        public ServiceController(string name)
        {
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "garrivo-services"));
            _stateFile = Path.Combine(folder.FullName, name);
        }

        public ServiceControllerStatus Status
        {
            get
            {
                return File.Exists(_stateFile)
                    ? (ServiceControllerStatus)Enum.Parse(typeof(ServiceControllerStatus), File.ReadAllText(_stateFile).Trim())
                    : ServiceControllerStatus.Stopped;
            }
        }

        public void Start()
        {
            // Start sets Running at once and never fails. The Windows ServiceController instead
            // asks the service control manager and throws InvalidOperationException for a service
            // that does not exist.
            File.WriteAllText(_stateFile, ServiceControllerStatus.Running.ToString());
        }

        public void Stop()
        {
            File.Delete(_stateFile);
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            var deadline = DateTime.UtcNow + timeout;
            while (Status != desiredStatus)
            {
                if (DateTime.UtcNow > deadline)
                {
                    throw new System.ServiceProcess.TimeoutException($"Timed out waiting for {desiredStatus}.");
                }
                Thread.Sleep(100);
            }
        }

        public void Dispose()
        {
        }
    }
}
