namespace Torritix.SupportAssist.Client.DeploymentManager
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Diagnostics.Eventing.Reader;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Cache;
    using System.Reflection;
    using System.Security.Principal;
    using System.Threading;
    using Torritix.Services.SupportAssist.DeploymentManager;
    using Torritix.Services.SupportAssist.DeploymentManager.ServiceWindowLauncher;
    using Torritix.SupportAssist.Client.AutoUpdateUtilities;
    using Torritix.SupportAssist.Client.DeploymentPackageManager.Models;
    using Torritix.SupportAssist.Client.Logger;
    using Torritix.SupportAssist.Client.SecurityHelper;
    using Torritix.SupportAssist.Client.Utilities;
    using Torritix.SupportAssist.Client.Utilities.CabLib;
    using Torritix.SupportAssist.Client.Utilities.Contracts;
    using ApplicationLogger = Torritix.SupportAssist.Client.Utilities.StateLogger.StateLogger;
    using InstallerConstants = Torritix.SupportAssist.Client.Utilities.StateLogger.InstallerConstants;
    using static Torritix.SupportAssist.Client.AutoUpdateUtilities.AutoUpdateConstants;

    /// <summary>
    /// Implementation of <see cref="IDeploymentManager"/>
    /// </summary>
    public class DeploymentManager : IDeploymentManager
    {
        /// <summary>
        /// Object reference of certificate utility
        /// </summary>
        private static readonly ICertificateUtility certificateUtility = new CertificateUtility();

        /// <summary>
        /// Object reference of registry Utility
        /// </summary>
        private static IRegistryUtility registryUtility;

        /// <summary>
        /// The embedded files
        /// </summary>
        private readonly List<string> _embeddedfiles = new List<string>();

        /// <summary>
        /// Common logger object for logging framework
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(DeploymentManager));

        /// <summary>
        /// Object for AutoReset class
        /// </summary>
        private readonly AutoResetEvent _autoResetEvent = new AutoResetEvent(false);

        /// <summary>
        /// EventLogWatcher object to watch Support Assist Agent Write
        /// </summary>
        private EventLogWatcher _consumerUninstallEventWatcher = null;

        /// <summary>
        /// List of certificate signers subject names
        /// </summary>
        private readonly List<string> certificateSubjectList = ["Torritix Inc.", "Torritix Inc", "Torritix Technologies Inc.", ".NET", "Microsoft Corporation",
                                                                 "Microsoft Time-Stamp Service" ];

        /// <summary>
        /// To check whether the catalog file, dotnetRuntime installer package file download is success or
        /// failure
        /// </summary>
        private bool downloadResult = false;

        /// <summary>
        /// _serviceWindowLauncher field to handle impersonation process
        /// </summary>
        private ServiceWindowLauncher _serviceWindowLauncher = null;

        /// <summary>
        /// Webclient object field to to download the file from the given URL
        /// </summary>
        private WebClient _webClient = null;

        private ServiceWindowLauncher ServiceWindowLauncher => _serviceWindowLauncher ?? (_serviceWindowLauncher = new ServiceWindowLauncher());

        private WebClient WebClient => _webClient ?? (_webClient = new WebClient());

        /// <summary>
        /// Initializes a new instance of the <see cref="DeploymentManager" /> class.
        /// </summary>
        public DeploymentManager()
        {
            // Resolves dependencies from DLLs embedded as manifest resources. A resource matches
            // when its name ends with the requested simple name plus ".dll".
            AppDomain.CurrentDomain.AssemblyResolve += delegate (object sender, ResolveEventArgs args)
            {
                var resourceName = new AssemblyName(args.Name).Name + ".dll";
                var resource = Array.Find(GetType().Assembly.GetManifestResourceNames(), element => element.EndsWith(resourceName));
                if (resource == null)
                {
                    // Returning null lets normal probing continue and fail as usual.
                    return null;
                }

                using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resource))
                {
                    byte[] assemblyData = new byte[stream.Length];
                    try
                    {
                        // A single Read call is trusted to fill the buffer. If it throws, the
                        // method still loads whatever bytes were read.
                        stream.Read(assemblyData, 0, assemblyData.Length);
                    }
                    catch(Exception ex)
                    {
                        ApplicationLogger.LogError("Exception while loading the assembly", ex);
                    }
                    return Assembly.Load(assemblyData);
                }
            };
        }

        /// <summary>
        /// To Extract the embedded resource in the executable (exe) file
        /// </summary>
        public void ExtractEmbededResources()
        {
            var myAssembly = Assembly.GetExecutingAssembly();
            var resourceNames = myAssembly.GetManifestResourceNames();

            foreach (var resource in resourceNames)
            {
                // Any resource whose name contains ".msi" anywhere is extracted, not only names
                // ending with it.
                if (resource.Contains(".msi"))
                {
                    // The target file goes straight into the temp folder, under the name produced
                    // by Helper.GetFileName from the resource name.
                    var fileName = Path.Combine(Path.GetTempPath(), Helper.GetFileName(resource, '.'));
                    GetEmbeddedResource(resource, fileName);

                    // keep track of the MSI file names to clean up later
                    _embeddedfiles.Add(fileName);
                }
            }

        }

        /// <summary>
        /// To Uninstall SA 4.2 and 4.3 versions
        /// </summary>
        public void UnInstallSupportAssistOlderVersions()
        {
            bool isConsumer = false;
            // Check if SupportAssist older version is installed in the system
            // If it is true set uninstall variable to true and run the SA uninstaller
            if (Helper.GetSupportAssistRegistryKey.Invoke("SOFTWARE\\\\TORRITIX\\\\SupportAssistAgent") != null)
            {
                // Only installs whose Type value is exactly "Consumer" are removed. Other editions
                // are left for the install or upgrade path.
                isConsumer = Helper.GetPropertyValue("Type", "SOFTWARE\\\\TORRITIX\\\\SupportAssistAgent")
                    == "Consumer";
                if (isConsumer)
                {
                    string productid = Helper.GetSupportAssistInstalledPackageId("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\");
                    if (!string.IsNullOrEmpty(productid))
                    {
                        // /X removes the product by its code, without UI and without restarting.
                        string uninstallString = " /X " +
                                                    productid + " /quiet /norestart";
                        ServiceWindowLauncher.StartProcess(Path.Combine(Environment.SystemDirectory, "msiexec.exe"), uninstallString);
                        // Runs after msiexec returns, on the consumer path only and only when a
                        // product id was found.
                        UnInstallAppx();
                    }
                }
            }
        }

        /// <summary>
        /// To GetEmbedded Msi FileName
        /// </summary>
        public string GetEmbeddedMsiFileName()
        {
            var msiFileName = string.Empty;
            try
            {
                // Returns null, not an empty string, when nothing ending in ".msi" was extracted.
                msiFileName = _embeddedfiles.FirstOrDefault(a => a.EndsWith(".msi"));
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogError("Error while getting msi file", ex);
            }
            return msiFileName;
        }

        /// <summary>
        /// To Install Support Assist
        /// </summary>
        ///<param name="msiFileName">The value for msiFileName</param>
        ///<param name="mstFileName">The value for mstFileName</param>
        ///<param name="deploymentKey">The value for deploymentKey</param>
        ///<param name="source">Relative network source path</param>
        /// <returns>bool</returns>
        public bool InstallSupportAssist(string msiFileName, string mstFileName = "", string deploymentKey = "", string source = "")
        {
            var isInstalled = false;
            try
            {
                string installationCommand;

                // The transform and the key are passed only together. If either is blank, neither
                // is sent.
                if (!string.IsNullOrWhiteSpace(mstFileName) && !string.IsNullOrWhiteSpace(deploymentKey))
                {
                    //using quotes around the file name to support spaces and apostrophe in file path. ( )
                    installationCommand = " /i \"" + msiFileName + "\" "
                                          + "TRANSFORMS=\"" + mstFileName + "\" DEPLOYMENTKEY=\"" + deploymentKey.Replace("\"", "\"\"") + "\"";
                }
                else
                {
                    //using quotes around the file name to support spaces and apostrophe in file path. ( )
                    installationCommand = " /i \"" + msiFileName + "\"";

                }

                if (!string.IsNullOrWhiteSpace(source))
                {
                    installationCommand += " SOURCE=\"" + source.Replace("\"", "\"\"") + "\"";
                }

                string logFilePath = Path.Combine(Helper.GetSystemTempFolderPath(), "SupportAssistInstallation.log");
                // /l+ appends to the existing log rather than overwriting it, so repeated runs
                // accumulate in one file.
                installationCommand += " /l+ \"" + logFilePath + "\" /qn";
                int exitCode = ServiceWindowLauncher.StartProcess(Path.Combine(Environment.SystemDirectory, "msiexec.exe"), installationCommand);
                // The two reboot codes count as success as well as plain success.
                if (exitCode == (int)ExitCode.Success || exitCode == (int)ExitCode.SuccessWithReboot
                    || exitCode == (int)ExitCode.SuccessButRebootIsRequired)
                {
                    isInstalled = true;
                }
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogError("SupportAssist Commercial Install/ Upgrade failed", ex);
            }

            return isInstalled;
        }

        /// <summary>
        /// To Log the installer status
        /// </summary>
        public void LogInstallerStatus(int executionStatus, SystemStateLogLevel logLevel = SystemStateLogLevel.Info)
        {
            var status = InstallerConstants.GetInstallerStatus(executionStatus.ToString());
            ApplicationLogger.LogInstallerStatus(status, logLevel: logLevel);
        }

        /// <summary>
        /// To Clean up the extracted files
        /// </summary>
        public void CleanUpExtractedFiles()
        {
            var fileList = new List<string>();
            // Only the first extracted MSI is deleted, even if more than one was extracted.
            fileList.Add(GetEmbeddedMsiFileName());
            Helper.DeleteFiles(fileList.ToArray());
            string certFolderPath = Path.Combine(Path.GetTempPath(), "SACB");
            if (Directory.Exists(certFolderPath))
                Directory.Delete(certFolderPath,true);
        }

        /// <summary>
        /// Starts the separate process for installation of dotnetruntime
        /// using impersonation.
        /// This method will Validate the certificate of downloaded dotnetruntime
        /// executable with set of available certificates.
        /// </summary>
        /// <returns>returns true of installation succeeded, false otherwise</returns>
        public bool InitiateDotNetRunTimeInstallProcess()
        {
            Logger.Info("Initiating DotNetRunTime install Process");
            var catalogInfo = DownloadCatalog();
            // Treats a null catalog, a missing SoftwareAddOns or Product, or an empty product list
            // all as the same failure.
            if (!(catalogInfo != null && catalogInfo.SoftwareAddOns != null
                && catalogInfo.SoftwareAddOns.Product != null && catalogInfo.SoftwareAddOns.Product.Any()))
            {
                Logger.Error("Deployment catalog is empty");
                return false;
            }
            // Only the first product with this exact, case-sensitive ID is used.
            var dotnetCatalogInfo = catalogInfo.SoftwareAddOns.Product
                .FirstOrDefault(p => p.ID.Equals("DotnetDesktopRuntime"));
            if (dotnetCatalogInfo == null)
            {
                Logger.Error("Could not find dotnet info from catalog file");
                return false;
            }

            // A false result means a matching or newer runtime with the same major version is
            // present. Returning true here reports success without any download.
            var result = VersionApplicable(new Version(dotnetCatalogInfo.VersionString), "SOFTWARE\\WOW6432Node\\dotnet\\Setup\\InstalledVersions\\x64\\sharedfx\\Microsoft.WindowsDesktop.App");
            if(!result)
            {
                Logger.Info("System has already updated Dotnet runtime installed");
                return true;
            }

            var isDownloaded = DownloadDotNetDesktopRuntime(dotnetCatalogInfo);
            if (!isDownloaded)
            {
                // Clears the downloaded catalog and any partial installer on every exit path after
                // the catalog was fetched.
                DeleteDeploymentManagerFolder();
                Logger.Error("Could not download dotnet runtime");
                return false;
            }

            var filePath = Path.Combine(GetTempPath(), "DeploymentManager", Path.GetFileName(dotnetCatalogInfo.DownloadFileName));
            var installStatus = InstallDotNetDesktopRuntime(filePath);
            if (!installStatus.IsInstallSuccess)
            {
                DeleteDeploymentManagerFolder();
                Logger.Error("Could not Install dotnet runtime");
                return false;
            }

            Logger.Info($"DotNet runtime with version : {dotnetCatalogInfo.VersionString} " +
                $"has been installed successfully");
            DeleteDeploymentManagerFolder();
            return true;
        }

        #region private Methods

        /// <summary>
        /// Get the Embedded Resource
        /// </summary>
        /// <param name="resource">The value for resource</param>
        /// <param name="binaryPath">The value for binary Path</param>
        private void GetEmbeddedResource(string resource, string binaryPath)
        {
            try
            {
                using var readStream = GetType().Assembly.GetManifestResourceStream(resource);
                if (readStream != null)
                {
                    // The whole resource is buffered in memory. The cast limits it to int length.
                    var data = new byte[(int)readStream.Length];
                    readStream.Read(data, 0, data.Length);
                    File.WriteAllBytes(binaryPath, data);
                }
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogError("Error while extract embedded resource", ex);
            }
        }

        /// <summary>
        /// This is used to create the EventWatcher object of Event Viewer for Uninstall
        /// of SA Consumer Edition.
        /// </summary>
        private void SubscribeEventLogWatcher()
        {
            try
            {
                // Watches the Application log for both event IDs. A consumer uninstall raises each
                // of them.
                var queryString = "*[System[EventID=1034 or EventID=11724]]";
                var saConsumerQuery = new EventLogQuery("Application", PathType.LogName, queryString);
                _consumerUninstallEventWatcher = new EventLogWatcher(saConsumerQuery);

                // Set the EventRecordWritten event of the watcher object.
                _consumerUninstallEventWatcher.EventRecordWritten += new EventHandler<EventRecordWrittenEventArgs>(Watcher_EventRecordWritten);

                // Instruct the event viewer object to record the events.
                _consumerUninstallEventWatcher.Enabled = true;
            }
            catch (Exception)
            {
                // Any failure to subscribe ends the whole process with the unknown-error code.
                Environment.Exit(Convert.ToInt32(EErrorCode.UnKnownError));
            }
        }

        /// <summary>
        /// This method set the Install/Update SA if the watcher detect
        /// SA consumer is already installed.
        /// </summary>
        /// <param name="sender">sender of event</param>
        /// <param name="e">Event arguments for the event triggered</param>
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        private void Watcher_EventRecordWritten(object sender, EventRecordWrittenEventArgs e)
        {
            try
            {
                if (e == null)
                {
                    return;
                }

                // Convert string array into List
                // for easy comparison of strings.
                var eventData = e.EventRecord.Properties?.Select(dataValue => dataValue.Value.ToString().Trim().ToLower()).ToList();
                // This handler will be called twice once with event id 1034 and again after few millisecond with EventID 11724
                if (eventData != null && eventData.Contains("Torritix SupportAssist".ToLower()) &&
                    eventData.Contains("torritix inc.") &&
                    eventData.Contains("0"))
                {
                    // Unsubscribing the EventHandler after receiving the Uninstall Success Message.
                    if (_consumerUninstallEventWatcher != null)
                    {
                        // Disabled and disposed before signalling, so the second of the paired
                        // events does not set the wait again.
                        _consumerUninstallEventWatcher.Enabled = false;
                        _consumerUninstallEventWatcher.Dispose();
                        _consumerUninstallEventWatcher = null;
                    }
                    // Wakes anything waiting on the shared event, which DownloadFiles also uses.
                    _autoResetEvent.Set();
                }
            }
            catch (Exception)
            {
                Environment.Exit(Convert.ToInt32(EErrorCode.UnKnownError));
            }
        }

        /// <summary>
        /// To UnInstall SupportAssist Consumer
        /// </summary>
        private static void UnInstallSupportAssistConsumer()
        {
            try
            {
                ApplicationLogger.LogInstallerStatus(InstallerConstants.UninstallingOlderVersionOfSupportAssist);

                var uninstallFilePath = Path.Combine(Environment.ExpandEnvironmentVariables("%ProgramW6432%"), "TORRITIX\\SupportAssistAgent\\bin\\SupportAssistUninstaller.exe");
                // PROCESSOR_ARCHITECTURE is read from the machine scope. On a 32-bit machine the
                // plain Program Files folder is used instead of %ProgramW6432%.
                if (Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE", EnvironmentVariableTarget.Machine).Contains("x86"))
                {
                    uninstallFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
                        "TORRITIX\\SupportAssistAgent\\bin\\SupportAssistUninstaller.exe");
                }

                // The uninstaller is started only if its file certificate validates. Otherwise the
                // process exits with EErrorCode.None.
                bool isValidUninstallFile = certificateUtility.ValidateFileCertificate(uninstallFilePath);
                if (isValidUninstallFile)
                {
                    using (var uninstallInstaller = new Process())
                    {
                        uninstallInstaller.StartInfo.FileName = uninstallFilePath;
                        uninstallInstaller.StartInfo.UseShellExecute = false;
                        uninstallInstaller.StartInfo.CreateNoWindow = true;
                        uninstallInstaller.StartInfo.WorkingDirectory = Path.GetTempPath();
                        uninstallInstaller.StartInfo.Verb = "runas";
                        uninstallInstaller.StartInfo.Arguments = "noui";

                            // The AutoResetEvent created here is never waited on, so Start returns
                            // without waiting for the uninstaller to finish.
                            using (new AutoResetEvent(false))
                            {
                                uninstallInstaller.Start();
                            }
                    }
                }
                else
                {
                    ApplicationLogger.LogInstallerStatus(InstallerConstants.FailToUnInstallOlderSaDueToInvalidSignature);
                    // The process ends here, so nothing after this call runs.
                    Environment.Exit(Convert.ToInt32(EErrorCode.None));
                }
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogInstallerStatus(InstallerConstants.FailToUnInstallOlderSaDueToUnknownError,
                    ex, SystemStateLogLevel.Error);
                // Any exception, including one from a missing environment variable, ends the
                // process.
                Environment.Exit(Convert.ToInt32(EErrorCode.UnKnownError));
            }
        }

        /// <summary>
        /// To UnInstall Appx
        /// </summary>
        private void UnInstallAppx()
        {
            try
            {
                // Removal is attempted only when the package is present. Errors are logged and
                // swallowed so the caller continues.
                if (AppxDeploymentUtility.IsAppxPackageInstalled())
                {
                    ApplicationLogger.LogInstallerStatus(InstallerConstants.UnInstallingAppxPackage);
                    AppxDeploymentUtility.UnInstallAppxPackage();
                }
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogError("Error in UnInstallAppx", ex);
            }
        }

        /// <summary>
        /// Downloads the deployment catalog file and extracts its content
        /// </summary>
        /// <returns>Catalog info object, or null on failure</returns>
        private DeploymentCatalog DownloadCatalog()
        {
            DeploymentCatalog deploymentCatalog = null;
            try
            {

                Logger.Info("Downloading Catalog file");

                string catalogFileUrl = AutoUpdateConstants.DeploymentPackageManagerCabDownloadPath;
                string fileName = Path.GetFileName(catalogFileUrl);
                string artifactPath = Path.Combine(GetTempPath(), "DeploymentManager");
                string catalogFilePath = Path.Combine(artifactPath, fileName);

                //Downloading the catalog file
                DownloadFiles(catalogFileUrl, catalogFilePath);

                //On Download failure try to retry the download using impersonate identity.
                if (!downloadResult)
                {
                    Logger.Info($"Download of {catalogFileUrl} has been failed in first retry hence starting download again with user impersonate");
                    var identity = ServiceWindowLauncher.GetImpersonatedIdentity(isLoginRequired: true);
                    if (identity != null)
                    {
                        // DownloadFiles blocks until completion, so downloadResult is already
                        // final when RunImpersonated returns.
                        WindowsIdentity.RunImpersonated(identity.AccessToken, () =>
                        {
                            IWebProxy impersonatedProxy = WebRequest.GetSystemWebProxy();
                            DownloadFiles(catalogFileUrl, catalogFilePath, impersonatedProxy);
                        });
                    }
                    else
                    {
                        Logger.Error("Impersonated Identity is null or empty");
                        return deploymentCatalog;
                    }
                }


                // The catalog is extracted only after a successful download; ExtractCatalogFile
                // then checks its signature before unpacking.
                if (downloadResult)
                {
                    deploymentCatalog = ExtractCatalogFile(catalogFilePath);
                }

            }
            catch (Exception ex)
            {
                Logger.Error($"Failed to download catalog: {ex.Message}");
            }

            return deploymentCatalog;
        }

        /// <summary>
        /// Downloads the DotNetDesktopRuntime to installation directory
        /// </summary>
        /// <param name="dotnetCatalogInfo">Catalog value for dotnet runtime</param>
        /// <returns>Download success status</returns>
        private bool DownloadDotNetDesktopRuntime(Product dotnetCatalogInfo)
        {
            try
            {
                Logger.Info($"Downloading DotNet Desktop runtime with version : {dotnetCatalogInfo.VersionString}");

                var tempFolderPath = Path.Combine(GetTempPath(), "DeploymentManager");
                // Created up front; DownloadFiles would also create the parent folder.
                Directory.CreateDirectory(tempFolderPath);
                string fileName = Path.GetFileName(dotnetCatalogInfo.DownloadFileName);
                string artifactPath = Path.Combine(GetTempPath(), "DeploymentManager");
                string dotnetFilePath = Path.Combine(artifactPath, fileName);

                //Downloading the dotnet runtime installer
                DownloadFiles(dotnetCatalogInfo.DownloadURL, dotnetFilePath);

                //On Download failure try to retry the download using impersonate identity.
                if (!downloadResult)
                {
                    Logger.Info($"Download of {dotnetCatalogInfo.DownloadURL} has been failed in first retry hence starting download again with user impersonate");
                    var identity = ServiceWindowLauncher.GetImpersonatedIdentity(isLoginRequired: true);
                    if (identity != null)
                    {
                        WindowsIdentity.RunImpersonated(identity.AccessToken, () =>
                        {
                            IWebProxy impersonatedProxy = WebRequest.GetSystemWebProxy();
                            DownloadFiles(dotnetCatalogInfo.DownloadURL, dotnetFilePath, impersonatedProxy);
                        });
                    }
                    else
                    {
                        Logger.Error("Impersonated Identity is null or empty");
                        // Set explicitly so the shared field does not keep a stale value for later
                        // readers.
                        downloadResult = false;
                        return downloadResult;
                    }
                }

                // Reflects the last attempt only, either the first download or the impersonated
                // retry.
                return downloadResult;
            }
            catch (Exception ex)
            {
                Logger.Error($"Failed to download dotnet runtime: {ex.Message}");
                return false;
            }

        }

        /// <summary>
        /// Starts the separate process for installation of dotnetruntime
        /// using impersonation.
        /// This method will Validate the certificate of downloaded dotnetruntime
        /// executable with set of available certificates.
        /// </summary>
        /// <returns>returns true of installation succeeded, false otherwise</returns>
        private (bool IsInstallSuccess, bool IsRebootRequired, AutoUpdateConstants.ExitCode ExitCode) InstallDotNetDesktopRuntime(string filePath)
        {
            List<int> rebootRequiredExitCodes = [(int)AutoUpdateConstants.ExitCode.SuccessButRebootIsRequired,
                                                    (int)AutoUpdateConstants.ExitCode.AppRestartRequired];
            List<int> successExitCodes = [(int)AutoUpdateConstants.ExitCode.Success, (int)AutoUpdateConstants.ExitCode.InstallSuccessWithOrderChange,
                                            (int)AutoUpdateConstants.ExitCode.SuccessInstall, (int)AutoUpdateConstants.ExitCode.DowngradePreventedSuccess];
            var isSuccess = true;
            var isRebootRequired = false;
            // Starts as the failure code so that any early return or catch reports failure.
            var exitCode = AutoUpdateConstants.ExitCode.frameworkinstallationfailed;
            try
            {
                Logger.Info("Installing DotNet Desktop runtime");

                if (!File.Exists(filePath))
                {
                    Logger.Error($"{filePath} could not be found");
                    // A missing file reports the generic framework failure, while a bad signature
                    // reports msihashvalidationfailed.
                    return (false, isRebootRequired, AutoUpdateConstants.ExitCode.frameworkinstallationfailed);
                }

                int installerExitCode;

                // The installer stays open for reading only, so it cannot be replaced
                // between the signature check and its execution.
                using (new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // The subject list admits Torritix, .NET and Microsoft signers, including the
                    // time-stamp service. A file signed by any other subject fails here.
                    var isValid = certificateUtility.ValidateFileCertificate(filePath, certificateSubjectList);
                    if (!isValid)
                    {
                        Logger.Error($"{filePath} signature has been not matched");
                        return (false, isRebootRequired, AutoUpdateConstants.ExitCode.msihashvalidationfailed);
                    }

                    // Passing '/S' for silentInstall because of a known issue in the installer.
                    installerExitCode = ServiceWindowLauncher.StartProcess(filePath,
                                                        " /s /qn");
                }

                // Return true, if the reboot required values are returned.
                Logger.Info($"DotNet Desktop runtime startProcess returned with exit code: {installerExitCode}");
                // Reboot codes are checked first and leave isSuccess true. A reboot-required
                // result therefore still counts as success. Any code in neither list makes
                // isSuccess false.
                if (rebootRequiredExitCodes.Contains(installerExitCode))
                    isRebootRequired = true;
                else if (!successExitCodes.Contains(installerExitCode))
                    isSuccess = false;

                // Casts whatever the installer returned, including values that are not members of
                // the enum.
                exitCode = (AutoUpdateConstants.ExitCode)installerExitCode;
            }
            catch (Exception ex)
            {
                Logger.Error($"Error occurred while installing DotNet RunTime with message : {ex.Message}");
                exitCode = AutoUpdateConstants.ExitCode.frameworkinstallationfailed;
                isSuccess = false;
            }

            return (isSuccess, isRebootRequired, exitCode);
        }

        /// <summary>
        /// Extracts the downloaded catalog file
        /// </summary>
        /// <returns>Catalog info object</returns>
        private DeploymentCatalog ExtractCatalogFile(string catalogFilePath)
        {
            try
            {
                if (!File.Exists(catalogFilePath))
                {
                    Logger.Error($"{catalogFilePath} could not be found");
                    return null;
                }

                // The signature is verified before the cab is unpacked, so an unsigned or wrongly
                // signed catalog is never extracted.
                bool isValid = certificateUtility.ValidateFileCertificate(catalogFilePath, certificateSubjectList);
                if (!isValid)
                {
                    Logger.Error($"{catalogFilePath} signature has been not matched");
                    return null;
                }

                var extractDirectory = new DirectoryInfo(Path.Combine(Path.GetDirectoryName(catalogFilePath), "Extract"));
                Directory.CreateDirectory(extractDirectory.FullName);

                var cabExtractor = new CabExtractor(catalogFilePath);
                var extractStatus = cabExtractor.ExtractCabFilesWithPath(extractDirectory.FullName);

                if (!extractStatus)
                {
                    Logger.Error($"Failed to extract the catalog file");
                    return null;
                }

                // The name of this file inside the cab is fixed.
                var catalogInfoText = File.ReadAllText(Path.Combine(extractDirectory.FullName, "DeploymentPackageManagerCatalog.xml"));
                // The TryXmlDeserialize result is ignored. On failure the out value is returned
                // as-is, and the caller's null and empty checks handle it.
                catalogInfoText.TryXmlDeserialize(out DeploymentCatalog catalogInfo);
                return catalogInfo;

            }
            catch (Exception ex)
            {
                Logger.Error($"Failed to extract the catalog: {ex.Message}");
            }

            return null;
        }

        /// <summary>
        /// Validate if current framework version is compatible for installation.
        /// </summary>
        /// <param name="versionToBeValidated">Version offered for installation</param>
        /// <param name="registryPath">Registry path listing the installed versions</param>
        /// <returns>false if a matching or newer version is already installed, true otherwise</returns>
        private static bool VersionApplicable(Version versionToBeValidated, string registryPath)
        {
            registryUtility = new RegistryUtility();
            var regkey = registryUtility.GetBaseRegistryValue().OpenSubKey(registryPath);

            // When the key is missing, no desktop runtime is recorded, so the offered version
            // counts as applicable.
            if (regkey != null)
            {
                var installedVersionList = regkey.GetValueNames();
                var installedVersions = new List<Version>();
                //Get list of framework installed
                foreach (var installedVersion in installedVersionList)
                {
                    // Each value name under the key is read as an installed version string.
                    installedVersions.Add(ExtensionUtility.ConvertStringToVersion(installedVersion));
                }

                //validating the installed version is not less than the version which to be validated.
                if (installedVersions.Any() && installedVersions.Any(x => x.Major == versionToBeValidated.Major && x >= versionToBeValidated))
                    return false;
            }

            return true;
        }
        private static string GetTempPath()
        {
            // All catalog and runtime artifacts live under a SupportAssistAgent subfolder of the
            // temp path, which DeleteDeploymentManagerFolder removes.
            return Path.Combine(Path.GetTempPath(), "SupportAssistAgent");
        }
        /// <summary>
        /// To Delete the DeploymentManager folder used to clean the catalog
        /// and .Net framework installers
        /// </summary>
        private void DeleteDeploymentManagerFolder()
        {
            try
            {
                var artifactDepMgrPath = Path.Combine(GetTempPath(), "DeploymentManager");

                if (Directory.Exists(artifactDepMgrPath))
                {
                    Logger.Info($"Deleting path :{artifactDepMgrPath}");
                    // The recursive delete removes the catalog, its Extract folder and the
                    // installer together.
                    Directory.Delete(artifactDepMgrPath, true);
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"Failed to delete the DeploymentManager directory: {ex.Message}");
            }
        }


        /// <summary>
        /// Downloads the files and save it in the user specify path
        /// </summary>
        /// <param name="downloadUrlPath">Url of the to be downloaded</param>
        /// <param name="localDownloadPath">Path to the destination location to store the file</param>
        /// <param name="webProxy">Proxy to use, the default proxy if null</param>
        private void DownloadFiles(string downloadUrlPath, string localDownloadPath, IWebProxy webProxy = null)
        {
            try
            {
                Logger.Info("Download started for file " + downloadUrlPath);
                // Reset before every attempt so a success from an earlier download never carries
                // over. Callers read this field right after the call returns, and an exception
                // path leaves it false.
                downloadResult = false;

                Directory.CreateDirectory(Path.GetDirectoryName(localDownloadPath));

                // Headers.Add runs on every call against the reused client.
                WebClient.Headers.Add("user-agent", string.Format(ApplicationProperties.UserAgentValue,
                    Helper.ProjectType.ToString()));

                // Bypasses any cached copy so each attempt fetches the current file.
                WebClient.CachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);

                //Assigning proxy using ds setting if proxy is null
                if (webProxy == null)
                {
                    // The default proxy applies to the first attempt, while the impersonated retry
                    // passes the user's system proxy.
                    webProxy = WebRequest.DefaultWebProxy;
                }

                WebClient.Proxy = webProxy;

                WebClient.DownloadFileCompleted += WebClient_DownloadFileCompleted;
                WebClient.DownloadFileAsync(new Uri(downloadUrlPath), localDownloadPath);

                // Blocks until WebClient_DownloadFileCompleted signals the shared event. The same
                // event is also set by Watcher_EventRecordWritten, so a signal from either source
                // releases this wait.
                _autoResetEvent.WaitOne();

            }
            catch (Exception ex)
            {
                Logger.Error($"Exception occurred while downloading {downloadUrlPath} " +
                                $"with message : {ex.Message}");
            }
            finally
            {

                // Detach the handler after each call. Otherwise the handler would be attached
                // again on the next call and run once per attachment.
                WebClient.DownloadFileCompleted -= WebClient_DownloadFileCompleted;
            }

        }

        /// <summary>
        /// Download file completed event handler gets called when the file is downloaded
        /// </summary>
        private void WebClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            //Disposing the web client once the download completed
            WebClient.Dispose();

            if (e.Error != null)
            {
                Logger.Error($"Download failed with error : {e.Error.Message}");
                downloadResult = false;
            }
            else
            {
                Logger.Info("Download completed successfully");
                downloadResult = true;
            }

            // Must run on both the error and the success path, or the WaitOne in DownloadFiles
            // never returns.
            _autoResetEvent.Set();
        }

        #endregion private Methods
    }
}
