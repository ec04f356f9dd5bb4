/*
 * Wraps one OpenNETCF RAPI object behind a single process-wide lock, so calls into it from any
 * thread run one at a time. GetInstance lazily creates the shared wrapper, and the static
 * DllNotFound flag records whether the native RAPI library was missing. Every property and method
 * that forwards to RAPI takes syncMonitorObject, calls the same-named RAPI member and hands back
 * its result. RAPI's connect and disconnect events are relayed to two handler sets that clients
 * fill through the Register and Deregister methods. Dispose releases the RAPI object and clears
 * the singleton, so a later GetInstance builds a new wrapper.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using OpenNETCF.Desktop.Communication;
using Wintellect.PowerCollections;
using NLog;

namespace barracudalib
{
    /// <summary>
    /// RAPI wrapper singleton. Encapsulates access to RAPI connection to avoid deadlock issues.
    /// </summary>
    public class RAPIWrapper : IDisposable
    {
        /// <summary>
        /// A single logger is shared by every instance; the lock's entry and exit are logged at
        /// Debug level with the current thread's hash code.
        /// </summary>
        private static Logger log = LogManager.GetCurrentClassLogger();

        private RAPI rapi;
        /// <summary>
        /// A set holds each handler at most once, so registering an equal delegate twice leaves one
        /// entry, and that handler runs once per event.
        /// </summary>
        private Set<RAPIConnectedHandler> connectedHandlerSet;    // set to maintain multiple client queries
        private Set<RAPIConnectedHandler> disconnectedHandlerSet;

        /// <summary>
        /// The flag is static so it outlives any instance and can be read through DllNotFound even
        /// when no wrapper exists.
        /// </summary>
        private static bool dllNotFound = false;
        private static RAPIWrapper instance = null;
        /// <summary>
        /// This one static lock guards creation of the instance, every RAPI call and both handler
        /// sets, so all such work is serialized across the whole process.
        /// </summary>
        private static object syncMonitorObject = new object();

        public static bool DllNotFound
        {
            get { return dllNotFound; }
        }

        /// <summary>
        /// The constructor is private, so instances come only from GetInstance. The handler sets
        /// are created only after new RAPI() succeeds, so when the library is missing they stay
        /// null along with rapi.
        /// </summary>
        private RAPIWrapper()
        {
            try
            {
                this.rapi = new RAPI();
                this.connectedHandlerSet = new Set<RAPIConnectedHandler>();
                this.disconnectedHandlerSet = new Set<RAPIConnectedHandler>();

                // The wrapper subscribes once to RAPI's own events and relays them, so clients
                // never attach to the RAPI object directly.
                this.rapi.RAPIConnected += new RAPIConnectedHandler(rapi_RAPIConnected); // self handler for RAPIConnected events
                this.rapi.RAPIDisconnected += new RAPIConnectedHandler(rapi_RAPIDisconnected); // self handler for RAPIDisconnected events
                dllNotFound = false;
            }
            catch (DllNotFoundException)
            {
                dllNotFound = true;
            }
        }

        /// <summary>
        /// The finalizer
        /// </summary>
        ~RAPIWrapper()
        {
            // The finalizer only drops the reference; it does not call Dispose on the RAPI object.
            this.rapi = null;
        }

        private void rapi_RAPIConnected()
        {
            // Runs on the thread that raises the event over a copy taken under the lock, so a
            // handler may add or remove handlers while the others still run.
            List<RAPIConnectedHandler> handlers;
            lock (syncMonitorObject)
            {
                handlers = new List<RAPIConnectedHandler>(connectedHandlerSet);
            }
            // Because the lock is released before the handlers are invoked, other threads can keep
            // using the wrapper while the handlers run.
            foreach (RAPIConnectedHandler handler in handlers)
            {
                handler();
            }
        }

        /// <summary>
        /// Relays the disconnect event in the same way as the connected relay, but over a snapshot
        /// of the disconnected set.
        /// </summary>
        private void rapi_RAPIDisconnected()
        {
            List<RAPIConnectedHandler> handlers;
            lock (syncMonitorObject)
            {
                handlers = new List<RAPIConnectedHandler>(disconnectedHandlerSet);
            }
            foreach (RAPIConnectedHandler handler in handlers)
            {
                handler();
            }
        }

        // RAPI PROPERTIES

        public ActiveSync ActiveSync
        {
            get
            {
                // Each property reads the RAPI value under the lock into a local and returns it
                // after the lock is released; the two Debug lines mark entry and exit.
                ActiveSync tempASync = null;
                lock (syncMonitorObject)
                {
                    log.Debug("Thread {0} has lock", System.Threading.Thread.CurrentThread.GetHashCode());
                    tempASync = this.rapi.ActiveSync;
                }
                log.Debug("Thread {0} released lock", System.Threading.Thread.CurrentThread.GetHashCode());
                return tempASync;
            }
        }

        public CFPerformanceMonitor CFPerformanceMonitor
        {
            get
            {
                CFPerformanceMonitor tempMonitor = null;
                lock (syncMonitorObject)
                {
                    log.Debug("Thread {0} has lock", System.Threading.Thread.CurrentThread.GetHashCode());
                    tempMonitor = this.rapi.CFPerformanceMonitor;
                }
                log.Debug("Thread {0} released lock", System.Threading.Thread.CurrentThread.GetHashCode());
                return tempMonitor;
            }
        }

        public bool Connected
        {
            get
            {
                // Connected and DevicePresent start from false, but a completed call always
                // returns the value RAPI gave inside the lock.
                bool temp = false;
                lock (syncMonitorObject)
                {
                    log.Debug("Thread {0} has lock", System.Threading.Thread.CurrentThread.GetHashCode());
                    temp = this.rapi.Connected;
                }
                log.Debug("Thread {0} released lock", System.Threading.Thread.CurrentThread.GetHashCode());
                return temp;
            }
        }

        public bool DevicePresent
        {
            get
            {
                bool temp = false;
                lock (syncMonitorObject)
                {
                    log.Debug("Thread {0} has lock", System.Threading.Thread.CurrentThread.GetHashCode());
                    temp = this.rapi.DevicePresent;
                }
                log.Debug("Thread {0} released lock", System.Threading.Thread.CurrentThread.GetHashCode());
                return temp;
            }
        }

        // RAPI METHODS

        /// <summary>
        /// Get the RAPIWrapper-Singleton-Instance
        /// </summary>
        public static RAPIWrapper GetInstance()
        {
            // This outer check skips locking once an instance exists or the library is known to be
            // missing. In that second case, with no instance, nothing is created and null is
            // returned.
            if (instance == null && !dllNotFound)
            {
                lock (syncMonitorObject)
                {
                    log.Debug("Thread {0} has lock", System.Threading.Thread.CurrentThread.GetHashCode());

                    // The second check, made inside the lock, stops two threads that both passed
                    // the outer check from each building a wrapper.
                    if (instance == null)
                    {
                        try
                        {
                            instance = new RAPIWrapper();
                        }
                        catch (DllNotFoundException)
                        {
                            // Any DllNotFoundException that escapes construction sets the flag and
                            // leaves instance null, which blocks later attempts through the outer
                            // check.
                            dllNotFound = true;
                        }
                    }
                }
                log.Debug("Thread {0} released lock", System.Threading.Thread.CurrentThread.GetHashCode());
            }
            // The result may be null when the library is missing, so callers must check it before
            // use.
            return instance;
        }

        /// <summary>
        /// The forwarding methods below hold the lock for the whole RAPI call. A blocking call,
        /// such as Connect waiting for initialization, therefore holds up every other thread's
        /// wrapper call and event snapshot until it returns.
        /// </summary>
        public void Connect()
        {
            lock (syncMonitorObject)
            {
                this.rapi.Connect();
            }
        }

        public void Connect(bool WaitForInit)
        {
            lock (syncMonitorObject)
            {
                this.rapi.Connect(WaitForInit);
            }
        }

        public void Connect(bool WaitForInit, int TimeoutSeconds)
        {
            lock (syncMonitorObject)
            {
                this.rapi.Connect(WaitForInit, TimeoutSeconds);
            }
        }

        public void CopyFileFromDevice(string LocalFileName, string RemoteFileName)
        {
            lock (syncMonitorObject)
            {
                this.rapi.CopyFileFromDevice(LocalFileName, RemoteFileName);
            }
        }

        public void CopyFileFromDevice(string LocalFileName, string RemoteFileName, bool Overwrite)
        {
            lock (syncMonitorObject)
            {
                this.rapi.CopyFileFromDevice(LocalFileName, RemoteFileName, Overwrite);
            }
        }

        public void CopyFileOnDevice(string SourceFile, string DestinationFile)
        {
            lock (syncMonitorObject)
            {
                this.rapi.CopyFileOnDevice(SourceFile, DestinationFile);
            }
        }

        public void CopyFileOnDevice(string SourceFile, string DestinationFile, bool Overwrite)
        {
            lock (syncMonitorObject)
            {
                this.rapi.CopyFileOnDevice(SourceFile, DestinationFile, Overwrite);
            }
        }

        public void CopyFileToDevice(string LocalFileName, string RemoteFileName)
        {
            lock (syncMonitorObject)
            {
                this.rapi.CopyFileToDevice(LocalFileName, RemoteFileName);
            }
        }

        public void CopyFileToDevice(string LocalFileName, string RemoteFileName, bool Overwrite)
        {
            lock (syncMonitorObject)
            {
                this.rapi.CopyFileToDevice(LocalFileName, RemoteFileName, Overwrite);
            }
        }

        public void CreateDeviceDirectory(string PathName)
        {
            lock (syncMonitorObject)
            {
                this.rapi.CreateDeviceDirectory(PathName);
            }
        }

        public void CreateDeviceShortcut(string ShortcutName, string Target)
        {
            lock (syncMonitorObject)
            {
                this.rapi.CreateDeviceShortcut(ShortcutName, Target);
            }
        }

        public void CreateProcess(string FileName, string CommandLine)
        {
            lock (syncMonitorObject)
            {
                this.rapi.CreateProcess(FileName, CommandLine);
            }
        }

        public void DeleteDeviceFile(string FileName)
        {
            lock (syncMonitorObject)
            {
                this.rapi.DeleteDeviceFile(FileName);
            }
        }

        /// <summary>
        /// temp is always replaced by RAPI's answer before it is returned. If RAPI throws, the lock
        /// statement still releases the lock and the exception reaches the caller.
        /// </summary>
        public bool DeviceFileExists(string RemoteFileName)
        {
            bool temp = true;
            lock (syncMonitorObject)
            {
                temp = this.rapi.DeviceFileExists(RemoteFileName);
            }
            return temp;
        }

        public void Disconnect()
        {
            lock (syncMonitorObject)
            {
                this.rapi.Disconnect();
            }
        }

        /// <summary>
        /// Disposes this object
        /// </summary>
        public void Dispose()
        {
            // Under the lock, disposes RAPI if it is present and clears both the field and the
            // static instance. A second call skips the disposal because rapi is already null.
            // Callers should drop this reference and fetch a new wrapper from GetInstance.
            lock (syncMonitorObject)
            {
                if (this.rapi != null)
                {
                    this.rapi.Dispose();
                }
                this.rapi = null;
                instance = null;
            }

            // request collection of garbage.
            // seems sometimes to help to correct instance
            GC.Collect();
        }

        /// <summary>
        /// Disposes the singleton wrapper instance, if exists
        /// </summary>
        public static void DisposeWrapper()
        {
            // Checked inside the lock; Dispose takes the same lock again, which the same thread
            // can re-enter.
            lock (syncMonitorObject)
            {
                // When no instance exists, only the garbage collection request below has any
                // effect.
                if (instance != null)
                {
                    instance.Dispose();
                }
            }

            // request collection of garbage.
            // seems sometimes to help to correct instance
            GC.Collect();
        }

        public FileList EnumFiles(string FileName)
        {
            FileList fileList = null;
            lock (syncMonitorObject)
            {
                fileList = this.rapi.EnumFiles(FileName);
            }
            return fileList;
        }

        public int GetDeviceCapabilities(DeviceCaps CapabiltyToGet)
        {
            // The -1, MaxValue and null starting values in these getters are never returned from a
            // completed call: each is overwritten by RAPI's result, and an exception from RAPI
            // skips the return.
            int capability = -1;
            lock (syncMonitorObject)
            {
                   capability = this.rapi.GetDeviceCapabilities(CapabiltyToGet);
            }
            return capability;
        }

        public RAPI.RAPIFileAttributes GetDeviceFileAttributes(string FileName)
        {
            RAPI.RAPIFileAttributes fileAttributes;
            lock (syncMonitorObject)
            {
                fileAttributes = this.rapi.GetDeviceFileAttributes(FileName);
            }
            return fileAttributes;
        }

        public long GetDeviceFileSize(string FileName)
        {
            long fileSize = -1;
            lock (syncMonitorObject)
            {
                fileSize = this.rapi.GetDeviceFileSize(FileName);
            }
            return fileSize;
        }

        public DateTime GetDeviceFileTime(string FileName, RAPI.RAPIFileTime DesiredTime)
        {
            DateTime fileDateTime = DateTime.MaxValue;
            lock (syncMonitorObject)
            {
                fileDateTime = this.rapi.GetDeviceFileTime(FileName, DesiredTime);
            }
            return fileDateTime;
        }

        /// <summary>
        /// RAPI assigns the out parameters while the lock is held, so the caller's variable is set
        /// once the method returns normally.
        /// </summary>
        public void GetDeviceMemoryStatus(out MEMORYSTATUS ms)
        {
            lock (syncMonitorObject)
            {
                this.rapi.GetDeviceMemoryStatus(out ms);
            }
        }

        public string GetDeviceShortcutTarget(string shortcutPath)
        {
            string result = null;
            lock (syncMonitorObject)
            {
                result = this.rapi.GetDeviceShortcutTarget(shortcutPath);
            }
            return result;
        }

        public void GetDeviceStoreInformation(out STORE_INFORMATION StoreInfo)
        {
            lock (syncMonitorObject)
            {
                this.rapi.GetDeviceStoreInformation(out StoreInfo);
            }
        }

        public string GetDeviceSystemFolderPath(SystemFolders Folder)
        {
            string systemFolderPath = null;
            lock (syncMonitorObject)
            {
                systemFolderPath = this.rapi.GetDeviceSystemFolderPath(Folder);
            }
            return systemFolderPath;
        }

        public void GetDeviceSystemInfo(out SYSTEM_INFO pSI)
        {
            lock (syncMonitorObject)
            {
                this.rapi.GetDeviceSystemInfo(out pSI);
            }
        }

        public void GetDeviceSystemPowerStatus(out SYSTEM_POWER_STATUS_EX PowerStatus)
        {
            lock (syncMonitorObject)
            {
                this.rapi.GetDeviceSystemPowerStatus(out PowerStatus);
            }
        }

        /// <summary>
        /// Get the current device's OS version information
        /// </summary>
        public void GetDeviceVersion(out OSVERSIONINFO VersionInfo)
        {
            lock (syncMonitorObject)
            {
                this.rapi.GetDeviceVersion(out VersionInfo);
            }
        }

        /// <summary>
        /// OutputData comes back through the out parameter from RAPI, and the lock is held for the
        /// entire remote call.
        /// </summary>
        public void Invoke(string DLLPath, string FunctionName, byte[] InputData, out byte[] OutputData)
        {
            lock (syncMonitorObject)
            {
                this.rapi.Invoke(DLLPath, FunctionName, InputData, out OutputData);
            }
        }

        public void MoveDeviceFile(string ExistingFileName, string NewFileName)
        {
            lock (syncMonitorObject)
            {
                this.rapi.MoveDeviceFile(ExistingFileName, NewFileName);
            }
        }

        public void RemoveDeviceDirectory(string PathName)
        {
            lock (syncMonitorObject)
            {
                this.rapi.RemoveDeviceDirectory(PathName);
            }
        }

        public void SetDeviceFileAttributes(string FileName, RAPI.RAPIFileAttributes Attributes)
        {
            lock (syncMonitorObject)
            {
                this.rapi.SetDeviceFileAttributes(FileName, Attributes);
            }
        }

        public void SetDeviceFileTime(string FileName, RAPI.RAPIFileTime DesiredTime, DateTime NewTime)
        {
            lock (syncMonitorObject)
            {
                this.rapi.SetDeviceFileTime(FileName, DesiredTime, NewTime);
            }
        }

        /// <summary>
        /// Like the disconnected handler methods, this pair takes the shared lock.
        /// </summary>
        public void RegisterConnectedHandler(RAPIConnectedHandler handler)
        {
            // Adding a handler that is already in the set changes nothing. A handler added while
            // an event is being relayed takes effect from the next event, because the relay
            // iterates a copy. The handler must not be null, since its ToString is called for
            // logging first.
            lock (syncMonitorObject)
            {
                log.Debug("Adding RAPIConnectedHandler {0}", handler.ToString());
                this.connectedHandlerSet.Add(handler);
                log.Debug("RAPIConnectedHandler added", handler.ToString());
            }
        }

        /// <summary>
        /// A handler removed while an event is being relayed may still run for that event, because
        /// the relay works on a snapshot taken earlier.
        /// </summary>
        public void DeregisterConnectedEventHandler(RAPIConnectedHandler handler)
        {
            lock (syncMonitorObject)
            {
                log.Trace("Removing RAPIConnectedHandler {0}", handler.ToString());
                this.connectedHandlerSet.Remove(handler);
                log.Trace("RAPIConnectedHandler removed", handler.ToString());
            }
        }

        /// <summary>
        /// Disconnected handlers share the RAPIConnectedHandler delegate type. They live in their
        /// own set and run only when RAPI raises its disconnect event.
        /// </summary>
        public void RegisterDisconnectedHandler(RAPIConnectedHandler handler)
        {
            lock (syncMonitorObject)
            {
                log.Trace("Adding RAPIConnectedHandler {0}", handler.ToString());
                this.disconnectedHandlerSet.Add(handler);
                log.Trace("RAPIConnectedHandler added", handler.ToString());
            }
        }

        public void DeregisterDisconnectedEventHandler(RAPIConnectedHandler handler)
        {
            lock (syncMonitorObject)
            {
                log.Trace("Removing RAPIConnectedHandler {0}", handler.ToString());
                this.disconnectedHandlerSet.Remove(handler);
                log.Trace("RAPIConnectedHandler removed", handler.ToString());
            }
        }
    }
}
