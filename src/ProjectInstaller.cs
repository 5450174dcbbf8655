/*
 * Windows service installer with two stages. After install, it uses WMI to let the service
 * interact with the desktop. On commit, it imports certificates into local machine stores, runs an
 * SSL setup batch file and starts the service. The designer part sets the LocalSystem account and
 * automatic start, and wires serviceInstaller1's AfterInstall and Committed events to the handlers
 * here. Each stage catches its own exceptions and writes them to the event log, so a failed stage
 * never aborts the installation or skips the stages after its try block.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.Linq;
using System.ServiceProcess;
using System.Management;
using System.Diagnostics;
using System.Security.Cryptography.X509Certificates;

namespace FM220_SDK_service
{
    [RunInstaller(true)]
    public partial class ProjectInstaller : Installer
    {
        public ProjectInstaller()
        {
            // Builds the process and service installers and hooks the two event handlers defined
            // below.
            InitializeComponent();
        }

        private void serviceInstaller1_AfterInstall(object sender, InstallEventArgs e)
        {
            try
            {
                // Impersonation lets the WMI calls run with the installing user's credentials.
                ConnectionOptions co = new ConnectionOptions();
                co.Impersonation = System.Management.ImpersonationLevel.Impersonate;
                ManagementScope ms = new ManagementScope(@"root\CIMV2", co);
                ms.Connect();

                // Selects the installed service by its ServiceName. Only DesktopInteract is set in
                // the parameters passed to Win32_Service.Change.
                ManagementObject mgmtService = new ManagementObject("Win32_Service.Name='" + this.serviceInstaller1.ServiceName + "'");
                ManagementBaseObject mboSetDIT = mgmtService.GetMethodParameters("Change");

                mboSetDIT["DesktopInteract"] = true;

                mgmtService.InvokeMethod("Change", mboSetDIT, null);
                mgmtService.Dispose();
            }
            catch (Exception ex)
            {
                // Logged rather than rethrown, so installation proceeds without desktop
                // interaction.
                EventLog.WriteEntry("FM220_RD_Service", "Desktop Interact, Error:- " + ex.Message, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Runs only after the whole install transaction has committed, so the service already
        /// exists when it is started at the end.
        /// </summary>
        private void serviceInstaller1_Committed(object sender, System.Configuration.Install.InstallEventArgs e)
        {
            X509Store store;
            try
            {
                //bind localhost certificate
                X509Certificate2Collection certificateCollection = new X509Certificate2Collection();
                // Certificates from this file go to the LocalMachine Intermediate Certification
                // Authorities store.
                certificateCollection.Import(@"C:\PririDex\SSL\SOLVEMEX_LocalHost.cer");
                store = new X509Store(StoreName.CertificateAuthority, StoreLocation.LocalMachine);
                store.Open(OpenFlags.ReadWrite);
                store.AddRange(certificateCollection);
                store.Close();

                //Copy RD service and plugin certificate
                X509Certificate2 serverCertificate = new X509Certificate2(@"C:\PririDex\SSL\SOLVEMEXSelfHost.pfx", "PFX_PASSWORD");
                // The server certificate, loaded with its private key from the PFX, goes into the
                // LocalMachine Personal store unless it is already present.
                store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
                store.Open(OpenFlags.ReadWrite);
                if (!store.Certificates.Contains(serverCertificate))
                {
                    store.Add(serverCertificate);
                }
                store.Close();

                // Create a chain and fill it with the certificate's chain.
                X509Chain chain = new X509Chain();
                // ChainElements is walked whatever Build returns, so certificates are copied even
                // when the chain does not validate.
                chain.Build(serverCertificate);

                // output all of the certificates that are pert of this chain
                for (int index = 0; index < chain.ChainElements.Count; index++)
                {
                    X509Certificate2 cert = chain.ChainElements[index].Certificate;

                    if (cert != null)
                    {
                        // Example: for leaf, intermediate and root, index 0 is the leaf itself and
                        // is already in Personal from above, while indexes 1 and 2 are each added
                        // to both the Intermediate and Root stores.
                        if (index == 0) //Copy local cert in personal store
                        {
                            store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
                            store.Open(OpenFlags.ReadWrite);
                            if (!store.Certificates.Contains(cert))
                                store.Add(cert);
                            store.Close();
                        }
                        else //otherwise copy it in intermediate store
                        {
                            store = new X509Store(StoreName.CertificateAuthority, StoreLocation.LocalMachine);
                            store.Open(OpenFlags.ReadWrite);
                            if (!store.Certificates.Contains(cert))
                                store.Add(cert);
                            store.Close();

                            // Then Copy it in Root store
                            store = new X509Store(StoreName.Root, StoreLocation.LocalMachine);
                            store.Open(OpenFlags.ReadWrite);
                            if (!store.Certificates.Contains(cert))
                                store.Add(cert);
                            store.Close();
                        }
                    }
                }
                // At the end set the Host for https communication 
                Process process = new Process();
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardError = true;
                // The batch file is started hidden with 11200 as its only argument. Both output
                // streams are read to the end before WaitForExit, so the handler blocks until the
                // script finishes.
                process.StartInfo.FileName = @"C:\PririDex\SSL\setup_ssl.bat ";
                process.StartInfo.Arguments = "11200";
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.Start();
                string Outputstr = process.StandardOutput.ReadToEnd();
                string Errorstr = process.StandardError.ReadToEnd();
                process.WaitForExit();

            }
            catch (Exception ex)
            {
                // Any failure above, such as a missing file, skips the rest of this block,
                // including the batch file, but not the blocks below.
                EventLog.WriteEntry("FM220_RD_Service", "Can not create Host entry for Https." + ex.Message, EventLogEntryType.Error);
            }
            //Copy https certificates
            try
            {
                X509Certificate2Collection certificateCollection = new X509Certificate2Collection();
                certificateCollection.Import(@"C:\PririDex\SSL\https_root.cer");
                // Each of the following files is imported into the Intermediate Certification
                // Authorities store in turn.
                store = new X509Store(StoreName.CertificateAuthority, StoreLocation.LocalMachine);
                store.Open(OpenFlags.ReadWrite);
                store.AddRange(certificateCollection);
                store.Close();

                certificateCollection = new X509Certificate2Collection();
                certificateCollection.Import(@"C:\PririDex\SSL\https_root_2.cer");
                store = new X509Store(StoreName.CertificateAuthority, StoreLocation.LocalMachine);
                store.Open(OpenFlags.ReadWrite);
                store.AddRange(certificateCollection);
                store.Close();


                certificateCollection.Import(@"C:\PririDex\SSL\https_CACert.crt");
                store = new X509Store(StoreName.CertificateAuthority, StoreLocation.LocalMachine);
                store.Open(OpenFlags.ReadWrite);
                store.AddRange(certificateCollection);
                store.Close();
            }
            catch (Exception ex)
            {
                EventLog.WriteEntry("FM220_RD_Service", "Error loading cers." + ex.Message, EventLogEntryType.Error);
            }
            // Finally running the service
            try
            {
                // sender is the ServiceInstaller that raised Committed. The designer sets
                // Automatic, so normally the service is started here.
                ServiceInstaller serviceInstaller = sender as ServiceInstaller;
                if (serviceInstaller != null
                    && serviceInstaller.StartType == ServiceStartMode.Automatic)
                {
                    ServiceController sc = new ServiceController(serviceInstaller.ServiceName);
                    // Start returns without waiting for the service to reach the running state.
                    sc.Start();
                }
            }
            catch (Exception ex)
            {
                EventLog.WriteEntry("FM220_RD_Service", "(Service Start, Error:- " + ex.Message, EventLogEntryType.Error);
            }
        }
    }
}
