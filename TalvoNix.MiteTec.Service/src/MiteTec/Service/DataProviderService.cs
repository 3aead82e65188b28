/*
 * Runs as a Windows service that, on start, requires a network deployment, connects the
 * business-object client to the server, and then starts a "GUI" thread. That thread's hidden
 * MainForm starts the data provider server from its load step. OnStop undoes this in order: it
 * stops the data provider server, disconnects from the server, closes the form on its own thread
 * and closes the log. A failed start is logged to the log and the event log, then OnStop runs and
 * an exception is thrown. Fatal errors from the business-object callback or the GUI thread go
 * through ForceTermination, which stops the service and then kills the process.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.ServiceProcess;
using TalvoNix.JobServices;
using TalvoNix.AppInitializationServices;
using TalvoNix.UserInterface;
using TalvoNix.DataAccess;
using TalvoNix.UtilityServices.Configuration;
using TalvoNix.NetworkServices.Common;
using System.Diagnostics;
using System.Net.Sockets;

namespace TalvoNix.MiteTec.Service
{
    public class DataProviderService : ServiceBase
    {
        /// <summary>
        /// Used both as ServiceName here and by the installer, so changing it changes the name the
        /// service is registered and started under.
        /// </summary>
        public static readonly string ServiceFullName = "BID-BUILD Data Provider";
        public static readonly string ServiceDisplayName = "ElraLia Estimate Data Provider";
        public static readonly string ServiceDescription = ServiceDisplayName;
        public static readonly string LogFileName = "BidBuildMiteTec";
        /// <summary>
        /// Thread that owns mGuiForm and its message loop; mGuiForm is assigned on that thread in
        /// InitGuiForm and read from the service thread by OnStop.
        /// </summary>
        private Thread mGuiThread = null;
        private Form mGuiForm = null;

        public DataProviderService()
        {
            this.InitializeComponent();
            this.ServiceName = ServiceFullName;
        }

        protected override void OnStart(string[] args)
        {
            bool startSuccess = false;
            bool configureResult;

            try
            {
                UIHelper.DisableUserInteraction();
                AppConfiguration.ForceNetworkMode(args);
                ApplicationInitializer.Configure(ServiceDisplayName, LogFileName, LicenseUsage.Multiuser, false, null, out configureResult);

                // Without a network deployment, startSuccess stays false, so the failure branch
                // below stops the service and throws.
                if (!AppConfiguration.Instance.IsNetworkDeployment)
                {
                    string message = AppConfiguration.GetNetworkModeRequiredMessage(ServiceDisplayName);
                    LogManager.Log(Level.FatalError, message);
                    LogManager.LogToEventViewer(EventLog, message);
                }
                else
                {
                    List<IRequestConsumer> consumers = new List<IRequestConsumer>();
                    // Looks up InitializeClientService first and falls back to InitializeClient,
                    // both taking a consumer array and an exception callback; if neither exists mi
                    // is null, Invoke throws, and the general catch turns that into a failed
                    // start.
                    MethodInfo mi1 = typeof(BusinessObjectFactory).GetMethod("InitializeClientService", BindingFlags.Static | BindingFlags.Public, null, new Type[] { typeof(IRequestConsumer[]), typeof(ExceptionEventHandler) }, null);
                    MethodInfo mi2 = typeof(BusinessObjectFactory).GetMethod("InitializeClient", BindingFlags.Static | BindingFlags.Public, null, new Type[] { typeof(IRequestConsumer[]), typeof(ExceptionEventHandler) }, null);
                    MethodInfo mi = mi1 == null ? mi2 : mi1; ;
                    // The consumer list is empty, so the client gets a zero-length array;
                    // HandleBusinessObjectThreadTerminating is the callback that ends the process
                    // when the client reports a failure.
                    mi.Invoke(null, new object[] { consumers.ToArray(), new ExceptionEventHandler(this.HandleBusinessObjectThreadTerminating) });

                    if (this.IsAnotherInstanceRunning())
                    {
                        string message = string.Format(
                            "Another {0} is already connected to the server.", ServiceDisplayName);
                        LogManager.Log(Level.FatalError, message);
                        LogManager.LogToEventViewer(EventLog, message);
                        this.OnStop();
                    }
                    else
                    {
                        // The form runs on its own thread so that Application.Run can block there
                        // while OnStart returns to the service controller.
                        mGuiThread = new Thread(InitGuiForm);
                        mGuiThread.Name = "GUI";
                        ThreadCultureHelper.AssignCulture(mGuiThread);
                        mGuiThread.Start();

                        startSuccess = true;
                    }
                }
            }
            catch (SocketException ex)
            {
                // A socket failure gets its own message about the server connection; startSuccess
                // is still false, so the shared failure path below runs as well.
                string message = "Failed to connect to BID*BUILD server" + ":  " + ex.Message;
                LogManager.Log(Level.SevereError, message);
                LogManager.Log(Level.ExceptionString, ex);
                this.EventLog.WriteEntry(message, EventLogEntryType.Error);
            }
            catch (Exception ex)
            {
                LogManager.Log(ex);
                this.EventLog.WriteEntry(ex.ToString(), EventLogEntryType.Error);
            }

            if (startSuccess)
            {
                EventLog.WriteEntry("Initialization successful");
            }
            else
            {
                string errMsg = "Failed to connect to database server and initialize remote objects.";
                LogManager.Log(Level.FatalError, errMsg);
                EventLog.WriteEntry(errMsg, EventLogEntryType.Error);
                OnStop();
                // Throwing after OnStop makes the service controller see the start as failed.
                throw new Exception(errMsg);
            }
        }

        protected override void OnShutdown()
        {
            this.OnStop();
        }

        protected override void OnStop()
        {
            // Each step has its own try so that a failure in one does not skip the steps after it;
            // the log is closed last so the earlier steps can still write to it.
            try
            {
                DataProviderServer.Instance.Stop();
            }
            catch (Exception ex)
            {
                LogManager.Log(ex);
            }
            try
            {
                BusinessObjectFactory.DisconnectFromServer();
            }
            catch (Exception ex)
            {
                LogManager.Log(ex);
            }

            try
            {
                if (this.mGuiForm != null)
                {
                    // The form belongs to the GUI thread, so Close is posted to its message loop
                    // with BeginInvoke; closing it ends Application.Run in InitGuiForm.
                    this.mGuiForm.BeginInvoke(new MethodInvoker(this.mGuiForm.Close));
                }
            }
            catch 
            {
            }

            try
            {
                LogManager.Close();
            }
            catch
            {
            }
        }

        private bool IsAnotherInstanceRunning()
        {
            // Always false, so OnStart never takes its duplicate-instance branch.
            return false;
        }

        private void InitGuiForm()
        {
            this.mGuiForm = new GUI.MainForm();
            // Attached before Application.Run so that exceptions raised in this thread's message
            // loop are logged and end the process.
            Application.ThreadException += new ThreadExceptionEventHandler(this.HandleApplicationThreadException);
            Application.Run(this.mGuiForm);
        }

        private void HandleBusinessObjectThreadTerminating(Exception ex)
        {
            this.ForceTermination();
        }

        private void HandleApplicationThreadException(object sender, ThreadExceptionEventArgs e)
        {
            LogManager.Log(e.Exception);
            this.ForceTermination();
        }

        private void ForceTermination()
        {
            string message = string.Format("{0} forcefully terminated", ServiceDisplayName);
            LogManager.Log(Level.SevereError, message);
            EventLog.WriteEntry(message, EventLogEntryType.Error);
            OnStop();
            // Kill comes after OnStop so that the server, the connection and the log are shut down
            // first; the process then ends without returning.
            Process.GetCurrentProcess().Kill();
        }

        #region Component Designer generated code /

        /// Required designer variable.
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        private void InitializeComponent()
        {
            this.ServiceName = ServiceFullName;
            
        }


    }
}
