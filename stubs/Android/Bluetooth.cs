// Stand-in for Android.Bluetooth: the adapter's bonded devices are those the host paired; the host can switch it off.
using System.Collections.Generic;
using System.Linq;
using AndroidHost;

namespace Android.Bluetooth
{
    public class BluetoothAdapter : Java.Lang.Object
    {
        private static readonly BluetoothAdapter adapter = new BluetoothAdapter();

        public static BluetoothAdapter DefaultAdapter => Devices.HasBluetoothAdapter ? adapter : null;
        public bool IsEnabled => Devices.BluetoothEnabled;
        public ICollection<BluetoothDevice> BondedDevices =>
            IsEnabled ? Devices.Paired.Select(d => new BluetoothDevice(d.Name, d.Address)).ToList() : new List<BluetoothDevice>();
    }

    public class BluetoothDevice : Java.Lang.Object
    {
        internal BluetoothDevice(string name, string address)
        {
            Name = name;
            Address = address;
        }

        public string Name { get; }
        public string Address { get; }
    }
}
