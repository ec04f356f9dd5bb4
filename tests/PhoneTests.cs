/*
 * Exercises RAPIWrapper and the sync program against a phone whose file system is a per-test
 * temporary folder, named by RAPI_DEVICE_ROOT. The constructor creates the folder, points the
 * variable at it and drops the wrapper singleton, so the next GetInstance starts fresh. Dispose
 * drops the singleton again and deletes the folder. The variable and the singleton are
 * process-wide, so the "phone" collection keeps these tests from running at the same time.
 */
using System;
using System.IO;
using System.Xml;
using barracudalib;
using OpenNETCF.Desktop.Communication;
using Xunit;

namespace barracuda.Tests
{
    /// <summary>
    /// Through RAPIWrapper and the stand-in phone, whose file system is a fresh folder per test.
    /// </summary>
    [Collection("phone")]
    public class PhoneTests : IDisposable
    {
        /// <summary>
        /// The "N" format yields a unique folder name without hyphens.
        /// </summary>
        private readonly string phone = Path.Combine(Path.GetTempPath(), "phone-" + Guid.NewGuid().ToString("N"));

        public PhoneTests()
        {
            Directory.CreateDirectory(phone);
            Environment.SetEnvironmentVariable("RAPI_DEVICE_ROOT", phone);
            // Drops any instance made by an earlier test with an older root.
            RAPIWrapper.DisposeWrapper();
        }

        public void Dispose()
        {
            RAPIWrapper.DisposeWrapper();
            // The recursive delete removes everything a test wrote to the phone.
            Directory.Delete(phone, true);
        }

        [Fact]
        public void ConnectAndDisconnectRunEachRegisteredHandlerOnce()
        {
            RAPIWrapper rapi = RAPIWrapper.GetInstance();
            int connected = 0, disconnected = 0, deregistered = 0, once = 0;
            RAPIConnectedHandler onConnected = () => connected++;
            RAPIConnectedHandler onDeregistered = () => deregistered++;
            RAPIConnectedHandler onceOnly = null;
            // onceOnly deregisters itself while it runs. It is declared as null first so the
            // lambda can refer to itself.
            onceOnly = () => { once++; rapi.DeregisterConnectedEventHandler(onceOnly); };
            rapi.RegisterConnectedHandler(onceOnly);
            rapi.RegisterConnectedHandler(onConnected);
            // Registered twice, yet connected ends at 1, so duplicate registration runs the
            // handler once.
            rapi.RegisterConnectedHandler(onConnected);
            rapi.RegisterConnectedHandler(onDeregistered);
            // Deregistered before Connect, so it must never run.
            rapi.DeregisterConnectedEventHandler(onDeregistered);
            rapi.RegisterDisconnectedHandler(() => disconnected++);

            // The root folder exists here; a later test points the variable at a missing folder
            // and expects sync to stop.
            Assert.True(rapi.DevicePresent);
            rapi.Connect();
            Assert.True(rapi.Connected);
            Assert.Equal(1, connected);
            Assert.Equal(0, deregistered);
            Assert.Equal(1, once);

            rapi.Disconnect();
            Assert.False(rapi.Connected);
            Assert.Equal(1, disconnected);
        }

        [Fact]
        public void AFileCopiedToThePhoneIsFoundAndComesBackUnchanged()
        {
            RAPIWrapper rapi = RAPIWrapper.GetInstance();
            rapi.Connect();
            rapi.CreateDeviceDirectory(@"\My Documents");
            string local = Path.GetTempFileName();
            File.WriteAllText(local, "<Asx Version=\"3.0\" />");

            rapi.CopyFileToDevice(local, @"\My Documents\a.asx");
            // EnumFiles takes a wildcard and returns bare file names.
            Assert.Equal(new[] { "a.asx" }, rapi.EnumFiles(@"\My Documents\*.asx"));
            Assert.True(rapi.DeviceFileExists(@"\My Documents\a.asx"));

            string back = local + ".back";
            // The local path comes first and the device path second, the same order as
            // CopyFileToDevice.
            rapi.CopyFileFromDevice(back, @"\My Documents\a.asx");
            Assert.Equal(File.ReadAllBytes(local), File.ReadAllBytes(back));

            rapi.DeleteDeviceFile(@"\My Documents\a.asx");
            Assert.False(rapi.DeviceFileExists(@"\My Documents\a.asx"));
            File.Delete(local);
            File.Delete(back);
        }

        [Fact]
        public void StoreInformationComesFromThePhone()
        {
            RAPIWrapper rapi = RAPIWrapper.GetInstance();
            rapi.Connect();
            STORE_INFORMATION store;
            rapi.GetDeviceStoreInformation(out store);

            Assert.True(store.dwStoreSize > 0);
            // Free space must lie between 0 and the store size.
            Assert.InRange(store.dwFreeSize, 0, store.dwStoreSize);
        }

        [Fact]
        public void DisposeGivesAFreshInstanceAndAMissingConnectionIsReported()
        {
            RAPIWrapper first = RAPIWrapper.GetInstance();
            RAPIWrapper.DisposeWrapper();
            Assert.NotSame(first, RAPIWrapper.GetInstance());
            Assert.False(RAPIWrapper.DllNotFound);

            // DllNotFound stays set for the process, so it is asked in a domain of its own.
            Environment.SetEnvironmentVariable("RAPI_DEVICE_ROOT", null);
            // The new domain reuses this domain's setup, so it finds the same assemblies. Its
            // statics start unset, and the variable was cleared beforehand.
            AppDomain domain = AppDomain.CreateDomain("no connection", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.DoCallBack(CheckConnection);
                // The flag comes back through domain data, because the static field belongs to the
                // other domain. The finally block unloads that domain even if the assertion fails.
                Assert.Equal(true, domain.GetData("DllNotFound"));
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        private static void CheckConnection()
        {
            RAPIWrapper.GetInstance();
            // Runs inside the other domain and stores that domain's value of the flag.
            AppDomain.CurrentDomain.SetData("DllNotFound", RAPIWrapper.DllNotFound);
        }

        [Fact]
        public void SyncWritesEachPlaylistAndTheLibraryFileToThePhone()
        {
            // Arguments are the library file and the device folder, and exit code 0 means success.
            // The playlist file and library file land under that folder in the phone's root.
            Assert.Equal(0, sync.Program.Main(new[] { LibraryTests.SampleLibrary, @"\Storage Card\Music" }));

            string music = Path.Combine(phone, "Storage Card", "Music");
            XmlDocument library = new XmlDocument();
            library.Load(Path.Combine(music, "musicfoneMusicLibrary.xml"));
            Assert.Equal(3, library.SelectNodes("/musicfone/playlist[@name='Favourites']/track").Count);
            XmlDocument asx = new XmlDocument();
            asx.Load(Path.Combine(music, "Library.asx"));
            Assert.Equal(3, asx.SelectNodes("/Asx/Entry").Count);
        }

        [Fact]
        public void SyncStopsBeforeConnectingWhenNoPhoneIsAttached()
        {
            Environment.SetEnvironmentVariable("RAPI_DEVICE_ROOT", Path.Combine(phone, "missing"));
            RAPIWrapper.DisposeWrapper();

            // Exit code 1 when the device root folder does not exist.
            Assert.Equal(1, sync.Program.Main(new[] { LibraryTests.SampleLibrary, @"\Storage Card\Music" }));
        }

        [Fact]
        public void SyncReportsAPlaylistWithAnIncompleteTrackAndWritesTheRest()
        {
            string streams = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "Streams.xml");
            // Exit code 3 when a playlist holds an incomplete track. The other files are still
            // written, but that playlist's .asx is not.
            Assert.Equal(3, sync.Program.Main(new[] { streams, @"\Storage Card\Music" }));

            string music = Path.Combine(phone, "Storage Card", "Music");
            Assert.True(File.Exists(Path.Combine(music, "musicfoneMusicLibrary.xml")));
            Assert.True(File.Exists(Path.Combine(music, "Library.asx")));
            Assert.False(File.Exists(Path.Combine(music, "Streams.asx")));
        }
    }
}
