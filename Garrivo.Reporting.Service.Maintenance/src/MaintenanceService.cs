/*
 * Runs as a Windows service that wakes every minute and, when the service named by
 * AppProperties.ServiceName is installed, stopped and not disabled, starts it and waits up to 20
 * seconds for it to run. A tick does nothing between 04:30 and 04:40 local time, or when L.Stat()
 * is neither LSE.Commercial nor LSE.Evaluation and L.SubscriptionAndLessThan30DaysAfterExpire() is
 * false. If the service is missing, an error is logged and this service stops itself. Failed start
 * checks are counted across ticks in static state, and every tenth failure in a row sends a
 * stopped-service email, at most once per hour.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.ServiceProcess;
using System.Timers;
using System.Security;
using Garrivo.Common.WindowsEventLog;
using Garrivo.Reporting.Base;
using Garrivo.Reporting.Business;
using Garrivo.Reporting.Business.Maintenance;
using Garrivo.Reporting.Business.Utilities;
using Garrivo.Reporting.Business.WMI;

namespace Garrivo.Reporting.Service.Maintenance
{
   public class MaintenanceService : ServiceBase
   {
      /// <summary>
      /// Count of failed checks in a row; reset to 0 after any tick whose check succeeds and after
      /// the tenth failure sends the email.
      /// </summary>
      private static short _numRetries;
      /// <summary>
      /// Starts at DateTime.MinValue, so the first email is always sent.
      /// </summary>
      private static DateTime _lastServiceStoppedSent;
      private IContainer components;
      private Timer _timer;

      public MaintenanceService()
      {
         InitializeComponent();
      }

      protected override void  OnStart(string[] args)
      {
	      // The first Elapsed fires one minute after start, not at once, and System.Timers.Timer
	      // raises it on a thread-pool thread.
	      _timer = new Timer
						 {
							 Interval = 1000 * 60 // one minute
						 };
	      _timer.Elapsed += OnTimer;
	      _timer.Start();
      }

      protected override void  OnStop()
      {
         // Assumes OnStart ran first; otherwise _timer is null here.
         _timer.Dispose();
      }

      public void OnTimer(object sender, ElapsedEventArgs args)
      {
         var now = DateTime.Now;
         // Both ends are inclusive: 04:30 and 04:40 return early, while 04:29 and 04:41 go on.
         var noMaintenance = now.Hour == 4 && now.Minute >= 30 &&
                             now.Minute <= 40;
         if (noMaintenance)
         {
            return;
         }

         var lse = L.Stat();
         var serv = lse == LSE.Commercial || lse == LSE.Evaluation || L.SubscriptionAndLessThan30DaysAfterExpire();
         if (!serv)
         {
            return;
         }
         // Check if this service exists.
         if (!ServiceController.GetServices().Any(serviceController => serviceController.ServiceName.Equals(AppProperties.ServiceName)))
         {
            EventLogManager.WriteEntry(string.Format("{0} is not installed!", AppProperties.ServiceDisplayName), EventLogEntryType.Error);
            // Stops this maintenance service itself instead of retrying, since there is nothing to
            // start.
            Stop();
            return;
         }
         try
         {
            using (var serviceController = new ServiceController(AppProperties.ServiceName))
            {
               // Only a Stopped service is started; Running, pending or paused states are left
               // alone and count as success.
               if (serviceController.Status == ServiceControllerStatus.Stopped && isServiceEnabled(AppProperties.ServiceName))
               {
                  serviceController.Start();
                  // If the service is not Running within 20 seconds this throws, which lands in
                  // the catch below and counts as a failure.
                  serviceController.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 0, 20));
               }
               _numRetries = 0;
            }
         }
         catch (Exception)
         {
            // Example: ten failed ticks in a row, about ten minutes, reach 10, ask for an email
            // and reset; the next email needs ten more failures.
            _numRetries++;
            if (_numRetries >= 10)
            {
               SendServiceStoppedEmailIfRequired();
               _numRetries = 0;
            }
         }
      }

      /// <summary>
      /// Looks the service up through the WMI class Win32_Service and treats any StartMode other
      /// than "Disabled" as enabled; a missing service or any exception gives false, so nothing is
      /// started.
      /// </summary>
      private static bool isServiceEnabled(string serviceName)
      {
         try
         {
            // Backslashes are escaped before quotes so the backslash added for a quote is not
            // doubled, e.g. O'Name becomes O\'Name.
            var escapedName = (serviceName ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
            var wmiQuery = string.Format("SELECT * FROM Win32_Service WHERE Name='{0}'", escapedName);
            var computerName = Environment.MachineName;
            var isEnabled = false;
            using (var wmiWrapperManager = new WMIWrapperManager(computerName, wmiQuery))
            {
               var wmiObject = wmiWrapperManager.Get().FirstOrDefault();
               if (wmiObject != null)
               {
                  string startMode = wmiObject["StartMode"].ToString();
                  isEnabled = startMode != "Disabled";
               }
            }
            return isEnabled;
         }
         catch (SecurityException)
         {
            return false; // we do not have proper permission - skip
         }
         catch (Exception)
         {
            return false;
         }
      }

      // Do not send email too often
      public static void SendServiceStoppedEmailIfRequired()
      {
		  // Example: last sent at 10:00, a call at 10:59 or exactly 11:00 returns, one at 11:01
		  // sends.
		  if (_lastServiceStoppedSent.AddHours(1) >= DateTime.Now)
		  {
			  return;
		  }
		  // Recorded before sending, so a send that throws still holds off the next attempt for an
		  // hour.
		  _lastServiceStoppedSent = DateTime.Now;
         SendEmailsAgent.SendServiceStopEmailIfRequired();
      }

      /// <summary> 
      /// Clean up any resources being used.
      /// </summary>
      protected override void Dispose(bool disposing)
      {
         if (disposing && (components != null))
         {
            components.Dispose();
         }
         base.Dispose(disposing); 
      } 

      #region Component Designer generated code 
      
      /// <summary> 
      /// Required method for Designer support - do not modify 
      /// the contents of this method with the code editor.
      /// </summary> 
      private void InitializeComponent()
      {
         this.ServiceName = AppProperties.MaintenanceServiceName;
      }

      #endregion
   }
}
