// Plain stand-in for OpenNETCF.Desktop.Communication, the desktop side of the connection to a
// Windows Mobile phone: the phone and its desktop connection are devices that these machines
// lack. It holds only what RAPIWrapper calls. The phone's file system is the folder that the
// environment variable RAPI_DEVICE_ROOT names; a device path such as \My Documents\a.asx maps
// into it, backslashes turned to '/'. Variable not set: the desktop connection isn't installed
// and new RAPI() throws DllNotFoundException. Folder missing: no phone is attached. Memory and
// store information come from the folder's drive; version, system info, power status and
// capabilities from the fixed description of one phone below. It runs no device code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace OpenNETCF.Desktop.Communication
{
    public delegate void RAPIConnectedHandler();

    public class ActiveSync
    {
    }

    public class CFPerformanceMonitor
    {
    }

    /// <summary>The names of the entries that EnumFiles found.</summary>
    public class FileList : List<string>
    {
    }

    public enum DeviceCaps
    {
        HorzRes = 8,
        VertRes = 10,
        BitsPixel = 12,
        LogPixelsX = 88,
        LogPixelsY = 90
    }

    public enum SystemFolders
    {
        Desktop = 0,
        Programs = 2,
        Personal = 5,
        Favorites = 6,
        Startup = 7,
        StartMenu = 11
    }

    public struct MEMORYSTATUS
    {
        public long dwTotalPhys;
        public long dwAvailPhys;
    }

    public struct STORE_INFORMATION
    {
        public long dwStoreSize;
        public long dwFreeSize;
    }

    public struct SYSTEM_INFO
    {
        public ushort wProcessorArchitecture;
        public uint dwPageSize;
        public uint dwNumberOfProcessors;
    }

    public struct SYSTEM_POWER_STATUS_EX
    {
        public byte ACLineStatus;
        public byte BatteryLifePercent;
    }

    public struct OSVERSIONINFO
    {
        public uint dwMajorVersion;
        public uint dwMinorVersion;
        public uint dwBuildNumber;
        public uint dwPlatformId;
    }

    public class RAPI : IDisposable
    {
        public enum RAPIFileAttributes
        {
            ReadOnly = 0x1,
            Hidden = 0x2,
            System = 0x4,
            Directory = 0x10,
            Archive = 0x20,
            Normal = 0x80,
            Temporary = 0x100
        }

        public enum RAPIFileTime
        {
            CreateTime,
            LastAccessTime,
            LastModifiedTime
        }

        // The one phone: Windows Mobile 6 (Windows CE 5.2) on an ARM processor, a 240x320 screen.
        private static readonly Dictionary<DeviceCaps, int> CAPABILITIES = new Dictionary<DeviceCaps, int>
        {
            { DeviceCaps.HorzRes, 240 }, { DeviceCaps.VertRes, 320 }, { DeviceCaps.BitsPixel, 16 },
            { DeviceCaps.LogPixelsX, 96 }, { DeviceCaps.LogPixelsY, 96 }
        };

        private static readonly Dictionary<SystemFolders, string> FOLDERS = new Dictionary<SystemFolders, string>
        {
            { SystemFolders.Desktop, @"\Windows\Desktop" }, { SystemFolders.Programs, @"\Windows\Start Menu\Programs" },
            { SystemFolders.Personal, @"\My Documents" }, { SystemFolders.Favorites, @"\Windows\Favorites" },
            { SystemFolders.Startup, @"\Windows\StartUp" }, { SystemFolders.StartMenu, @"\Windows\Start Menu" }
        };

        private readonly string root;
        private bool connected;

        public event RAPIConnectedHandler RAPIConnected;
        public event RAPIConnectedHandler RAPIDisconnected;

        public RAPI()
        {
            root = Environment.GetEnvironmentVariable("RAPI_DEVICE_ROOT");
            if (string.IsNullOrEmpty(root))
            {
                throw new DllNotFoundException("rapi.dll: the desktop connection is not installed");
            }
            ActiveSync = new ActiveSync();
            CFPerformanceMonitor = new CFPerformanceMonitor();
        }

        public ActiveSync ActiveSync { get; private set; }

        public CFPerformanceMonitor CFPerformanceMonitor { get; private set; }

        public bool Connected
        {
            get { return connected; }
        }

        public bool DevicePresent
        {
            get { return Directory.Exists(root); }
        }

        public void Connect()
        {
            Connect(true);
        }

        public void Connect(bool WaitForInit)
        {
            Connect(WaitForInit, -1);
        }

        /// <summary>
        /// WaitForInit and TimeoutSeconds are ignored: this stub connects at once or throws,
        /// whereas OpenNETCF waits up to the timeout for the device to come up.
        /// </summary>
        public void Connect(bool WaitForInit, int TimeoutSeconds)
        {
            if (!DevicePresent)
            {
                throw new IOException("No device is attached.");
            }
            if (!connected)
            {
                connected = true;
                if (RAPIConnected != null) RAPIConnected();
            }
        }

        public void Disconnect()
        {
            if (connected)
            {
                connected = false;
                if (RAPIDisconnected != null) RAPIDisconnected();
            }
        }

        public void Dispose()
        {
            Disconnect();
        }

        private void CheckConnected()
        {
            if (!connected)
            {
                throw new InvalidOperationException("Not connected to a device.");
            }
        }

        private string Map(string devicePath)
        {
            CheckConnected();
            return Path.Combine(root, devicePath.Replace('\\', '/').TrimStart('/'));
        }

        public void CopyFileFromDevice(string LocalFileName, string RemoteFileName)
        {
            CopyFileFromDevice(LocalFileName, RemoteFileName, false);
        }

        public void CopyFileFromDevice(string LocalFileName, string RemoteFileName, bool Overwrite)
        {
            File.Copy(Map(RemoteFileName), LocalFileName, Overwrite);
        }

        public void CopyFileOnDevice(string SourceFile, string DestinationFile)
        {
            CopyFileOnDevice(SourceFile, DestinationFile, false);
        }

        public void CopyFileOnDevice(string SourceFile, string DestinationFile, bool Overwrite)
        {
            File.Copy(Map(SourceFile), Map(DestinationFile), Overwrite);
        }

        public void CopyFileToDevice(string LocalFileName, string RemoteFileName)
        {
            CopyFileToDevice(LocalFileName, RemoteFileName, false);
        }

        public void CopyFileToDevice(string LocalFileName, string RemoteFileName, bool Overwrite)
        {
            File.Copy(LocalFileName, Map(RemoteFileName), Overwrite);
        }

        public void MoveDeviceFile(string ExistingFileName, string NewFileName)
        {
            File.Move(Map(ExistingFileName), Map(NewFileName));
        }

        public void DeleteDeviceFile(string FileName)
        {
            File.Delete(Map(FileName));
        }

        public bool DeviceFileExists(string RemoteFileName)
        {
            string path = Map(RemoteFileName);
            return File.Exists(path) || Directory.Exists(path);
        }

        public long GetDeviceFileSize(string FileName)
        {
            return new FileInfo(Map(FileName)).Length;
        }

        public DateTime GetDeviceFileTime(string FileName, RAPIFileTime DesiredTime)
        {
            string path = Map(FileName);
            switch (DesiredTime)
            {
                case RAPIFileTime.CreateTime: return File.GetCreationTime(path);
                case RAPIFileTime.LastAccessTime: return File.GetLastAccessTime(path);
                default: return File.GetLastWriteTime(path);
            }
        }

        public void SetDeviceFileTime(string FileName, RAPIFileTime DesiredTime, DateTime NewTime)
        {
            string path = Map(FileName);
            switch (DesiredTime)
            {
                case RAPIFileTime.CreateTime: File.SetCreationTime(path, NewTime); break;
                case RAPIFileTime.LastAccessTime: File.SetLastAccessTime(path, NewTime); break;
                default: File.SetLastWriteTime(path, NewTime); break;
            }
        }

        public RAPIFileAttributes GetDeviceFileAttributes(string FileName)
        {
            return (RAPIFileAttributes)File.GetAttributes(Map(FileName));
        }

        public void SetDeviceFileAttributes(string FileName, RAPIFileAttributes Attributes)
        {
            File.SetAttributes(Map(FileName), (FileAttributes)Attributes);
        }

        public void CreateDeviceDirectory(string PathName)
        {
            Directory.CreateDirectory(Map(PathName));
        }

        public void RemoveDeviceDirectory(string PathName)
        {
            Directory.Delete(Map(PathName));
        }

        /// <summary>Lists the entries that match a pattern such as \My Documents\*.asx.</summary>
        public FileList EnumFiles(string FileName)
        {
            string path = Map(FileName);
            FileList list = new FileList();
            string folder = Path.GetDirectoryName(path);
            if (Directory.Exists(folder))
            {
                list.AddRange(Directory.GetFileSystemEntries(folder, Path.GetFileName(path)).Select(Path.GetFileName));
            }
            return list;
        }

        /// <summary>A shortcut is a file that holds its target.</summary>
        public void CreateDeviceShortcut(string ShortcutName, string Target)
        {
            // Writes the target as plain text, whereas OpenNETCF has the phone create a real
            // shortcut file.
            File.WriteAllText(Map(ShortcutName), Target);
        }

        public string GetDeviceShortcutTarget(string shortcutPath)
        {
            return File.ReadAllText(Map(shortcutPath));
        }

        public string GetDeviceSystemFolderPath(SystemFolders Folder)
        {
            CheckConnected();
            return FOLDERS[Folder];
        }

        public void CreateProcess(string FileName, string CommandLine)
        {
            // Only checks that the program exists, whereas OpenNETCF starts it on the phone with
            // the given command line.
            if (!File.Exists(Map(FileName)))
            {
                throw new FileNotFoundException("The program is not on the device.", FileName);
            }
        }

        public void Invoke(string DLLPath, string FunctionName, byte[] InputData, out byte[] OutputData)
        {
            if (!File.Exists(Map(DLLPath)))
            {
                throw new FileNotFoundException("The DLL is not on the device.", DLLPath);
            }
            // FunctionName and InputData are ignored and the output is always empty, whereas
            // OpenNETCF calls that function of the DLL on the phone and returns its output.
            OutputData = new byte[0];
        }

        private DriveInfo Drive()
        {
            CheckConnected();
            string folder = Path.GetFullPath(root);
            return DriveInfo.GetDrives()
                .Where(d => folder.StartsWith(d.RootDirectory.FullName))
                .OrderBy(d => d.RootDirectory.FullName.Length).Last();
        }

        public void GetDeviceMemoryStatus(out MEMORYSTATUS ms)
        {
            DriveInfo drive = Drive();
            ms = new MEMORYSTATUS { dwTotalPhys = drive.TotalSize, dwAvailPhys = drive.AvailableFreeSpace };
        }

        public void GetDeviceStoreInformation(out STORE_INFORMATION StoreInfo)
        {
            DriveInfo drive = Drive();
            StoreInfo = new STORE_INFORMATION { dwStoreSize = drive.TotalSize, dwFreeSize = drive.AvailableFreeSpace };
        }

        public int GetDeviceCapabilities(DeviceCaps CapabiltyToGet)
        {
            CheckConnected();
            return CAPABILITIES[CapabiltyToGet];
        }

        public void GetDeviceSystemInfo(out SYSTEM_INFO pSI)
        {
            CheckConnected();
            // 5: PROCESSOR_ARCHITECTURE_ARM.
            pSI = new SYSTEM_INFO { wProcessorArchitecture = 5, dwPageSize = 4096, dwNumberOfProcessors = 1 };
        }

        public void GetDeviceSystemPowerStatus(out SYSTEM_POWER_STATUS_EX PowerStatus)
        {
            CheckConnected();
            // On its cradle (AC line online), fully charged.
            PowerStatus = new SYSTEM_POWER_STATUS_EX { ACLineStatus = 1, BatteryLifePercent = 100 };
        }

        public void GetDeviceVersion(out OSVERSIONINFO VersionInfo)
        {
            CheckConnected();
            // 3: VER_PLATFORM_WIN32_CE.
            VersionInfo = new OSVERSIONINFO { dwMajorVersion = 5, dwMinorVersion = 2, dwBuildNumber = 19202, dwPlatformId = 3 };
        }
    }
}
