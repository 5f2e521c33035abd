/*
 * Windows service that runs Query.QueryAndSend on a repeating timer whose period in milliseconds
 * comes from the Interval setting. OnStart creates the timer; OnStop disposes it, then stops and
 * disconnects the reader and closes the shared UDP socket.
 */
using OctaneSdkExamples;
using Impinj.OctaneSdk;
using log4net;
using System;
using System.ComponentModel;
using System.Configuration;
using System.ServiceProcess;
using System.Timers;

namespace WindowsServiceTest
{
    public class ServiceTest : ServiceBase
    {
        private ILog log4 = LogManager.GetLogger("log4net");
        private Query query = new Query();
        private System.ComponentModel.IContainer components = null;
        private Timer timer;
        public ServiceTest()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            // OnStop disposes the timer, so no tick comes after it.
            timer = new Timer();
            // int.Parse throws if Interval is missing or not a whole number, which makes OnStart
            // fail.
            timer.Interval = int.Parse(ConfigurationSettings.AppSettings["Interval"]);
            log4.Info("延迟读时间" + timer.Interval+"ms");   
            // AutoReset repeats ticks; a tick that comes while the last one still runs is skipped.
            timer.AutoReset = true;   
            timer.Elapsed += new ElapsedEventHandler(timer_Elapsed);  
            timer.Enabled = true;    
        }

        protected override void OnStop()
        {
            timer.Dispose();
            query.Stop();
            query.Disconnect();
            // Reading Instance here creates and connects the socket if no tag was ever sent, just
            // before closing it.
            OctaneSdkExamples.ClientSocket.Instance.clientSocket.Close();
        }

        private void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Timer ticks run on thread-pool threads, so the lock on query keeps two QueryAndSend
            // calls from overlapping.
            if (!System.Threading.Monitor.TryEnter(query))
                return;
            try
            {
                query.QueryAndSend();
               
            }
            catch (NotImplementedException ex)
            {
                log4.Fatal(ex.Message);
                throw ex;
                   
            }
            finally
            {
                // Exit sits in finally so the lock is released even when an exception leaves
                // QueryAndSend.
                System.Threading.Monitor.Exit(query);
            }

        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the container that Dispose releases and sets the name the service runs under.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.ServiceName = "Service1";
        }
    }
}
