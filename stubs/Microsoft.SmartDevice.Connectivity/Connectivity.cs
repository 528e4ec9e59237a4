// Stand-in for the Windows Phone SDK's Microsoft.SmartDevice.Connectivity, which no package
// registry serves. It is a plain pretend phone: one platform with one device that connects at
// once and keeps the packages installed on it in memory. Only the members EzMarket calls exist,
// under the SDK's names.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;

namespace Microsoft.SmartDevice.Connectivity
{
    public class DatastoreManager
    {
        private static readonly Collection<Platform> _platforms = new Collection<Platform> { new Platform("Windows Phone 7") };

        /// <summary>
        /// The locale is ignored in this stub, and every instance shares one fixed platform holding
        /// one fixed device; the SDK's DatastoreManager loads the platforms installed on the
        /// machine from its datastore for that locale.
        /// </summary>
        public DatastoreManager(int locale)
        {
        }

        public Collection<Platform> GetPlatforms()
        {
            return _platforms;
        }
    }

    public class Platform
    {
        private readonly Collection<Device> _devices;

        public string Name { get; private set; }

        internal Platform(string name)
        {
            Name = name;
            _devices = new Collection<Device> { new Device("Windows Phone Device") };
        }

        public Collection<Device> GetDevices()
        {
            return _devices;
        }

        public override string ToString()
        {
            return Name;
        }
    }

    public class Device
    {
        private readonly Dictionary<Guid, RemoteApplication> _installed = new Dictionary<Guid, RemoteApplication>();
        private bool _isConnected;

        public string Name { get; private set; }

        internal Device(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Here connecting always succeeds and only sets a flag; the SDK's Connect reaches the
        /// phone or emulator and throws when it cannot.
        /// </summary>
        public void Connect()
        {
            _isConnected = true;
        }

        public void Disconnect()
        {
            _isConnected = false;
        }

        public bool IsConnected()
        {
            return _isConnected;
        }

        public bool IsApplicationInstalled(Guid productId)
        {
            EnsureConnected();
            return _installed.ContainsKey(productId);
        }

        public RemoteApplication GetApplication(Guid productId)
        {
            EnsureConnected();
            if (!_installed.ContainsKey(productId)) throw new SmartDeviceException("The application is not installed.");
            return _installed[productId];
        }

        public RemoteApplication InstallApplication(Guid productId, Guid instanceId, string applicationGenre, string iconPath, string xapPackage)
        {
            EnsureConnected();
            if (_installed.ContainsKey(productId)) throw new SmartDeviceException("The application is already installed.");
            var application = new RemoteApplication(this, productId);
            application.Setup(xapPackage);
            _installed.Add(productId, application);
            return application;
        }

        /// <summary>
        /// The phone's memory in use grows with the packages installed on it.
        /// </summary>
        public SystemInfo GetSystemInfo()
        {
            EnsureConnected();
            long used = 200L * 1024 * 1024;
            foreach (RemoteApplication application in _installed.Values) used += application.Size;
            // Apart from AvailPhys, every value here is fixed, whereas the SDK's GetSystemInfo
            // reads them from the connected phone.
            return new SystemInfo("ARM", "ARMV7", 7, 10, 8107, 512L * 1024 * 1024, 512L * 1024 * 1024 - used);
        }

        internal void Remove(Guid productId)
        {
            EnsureConnected();
            _installed.Remove(productId);
        }

        internal void EnsureConnected()
        {
            if (!_isConnected) throw new SmartDeviceException("The device is not connected.");
        }

        public override string ToString()
        {
            return Name;
        }
    }

    public class RemoteApplication
    {
        private readonly Device _device;

        public Guid ProductID { get; private set; }
        internal long Size { get; private set; }

        internal RemoteApplication(Device device, Guid productId)
        {
            _device = device;
            ProductID = productId;
        }

        public void UpdateApplication(string applicationGenre, string iconPath, string xapPackage)
        {
            _device.EnsureConnected();
            Setup(xapPackage);
        }

        public void Uninstall()
        {
            _device.Remove(ProductID);
        }

        internal void Setup(string xapPackage)
        {
            if (!File.Exists(xapPackage)) throw new SmartDeviceException("The package was not found: " + xapPackage);
            Size = new FileInfo(xapPackage).Length;
        }
    }

    public class SystemInfo
    {
        public string ProcessorArchitecture { get; private set; }
        public string InstructionSet { get; private set; }
        public int OSMajor { get; private set; }
        public int OSMinor { get; private set; }
        public int OSBuildNo { get; private set; }
        public long TotalPhys { get; private set; }
        public long AvailPhys { get; private set; }

        internal SystemInfo(string processorArchitecture, string instructionSet, int osMajor, int osMinor, int osBuildNo, long totalPhys, long availPhys)
        {
            ProcessorArchitecture = processorArchitecture;
            InstructionSet = instructionSet;
            OSMajor = osMajor;
            OSMinor = osMinor;
            OSBuildNo = osBuildNo;
            TotalPhys = totalPhys;
            AvailPhys = availPhys;
        }
    }

    public class SmartDeviceException : Exception
    {
        public SmartDeviceException(string message) : base(message)
        {
        }
    }
}
