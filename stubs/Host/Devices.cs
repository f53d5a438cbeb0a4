// Stand-in for the devices around the Android host: Bluetooth pairing, printers on the network and payment
// terminals. Each printer keeps a paper log of what it printed, which the host API reads.
using System.Collections.Generic;
using System.Linq;

namespace AndroidHost
{
    public class Device
    {
        public Device(string name, string address)
        {
            Name = name;
            Address = address;
        }

        public string Name { get; }
        public string Address { get; }
        public List<string> Paper { get; } = new List<string>();
        public int PaperWidthMm { get; set; } = 80;
        public int DotsPerMm { get; set; } = 8;
        public bool ReadyToPrint { get; set; } = true;
        public Dictionary<string, string> Variables { get; } = new Dictionary<string, string>();

        public void Print(string line)
        {
            lock (Paper) Paper.Add(line);
        }
    }

    public static class Devices
    {
        private static readonly List<Device> paired = new List<Device>();
        private static readonly List<Device> network = new List<Device>();
        private static readonly Dictionary<string, Device> terminals = new Dictionary<string, Device>();

        public static bool HasBluetoothAdapter { get; set; } = true;
        public static bool BluetoothEnabled { get; set; } = true;
        public static IReadOnlyList<Device> Paired => paired;
        public static IReadOnlyList<Device> Networked => network;
        public static IReadOnlyList<Device> Terminals { get { lock (terminals) return terminals.Values.ToList(); } }

        public static Device Pair(string name, string address)
        {
            var device = new Device(name, address);
            paired.Add(device);
            return device;
        }

        public static Device AddNetworkDevice(string name, string address)
        {
            var device = new Device(name, address);
            network.Add(device);
            return device;
        }

        // The paired device at this address while Bluetooth is on, else null.
        public static Device Bluetooth(string address) =>
            HasBluetoothAdapter && BluetoothEnabled ? paired.FirstOrDefault(d => d.Address == address) : null;

        // The device that answers at this network address, else null.
        public static Device Network(string address) => network.FirstOrDefault(d => d.Address == address);

        // A payment terminal's built-in device (its printer's paper), made on first use.
        public static Device Terminal(string name)
        {
            lock (terminals)
            {
                if (!terminals.TryGetValue(name, out var device)) terminals[name] = device = new Device(name, name);
                return device;
            }
        }

        // The paper of the device with this address or name.
        public static List<string> Paper(string addressOrName) =>
            paired.Concat(network).Concat(terminals.Values).FirstOrDefault(d => d.Address == addressOrName || d.Name == addressOrName)?.Paper;

        internal static void Reset()
        {
            paired.Clear();
            network.Clear();
            lock (terminals) terminals.Clear();
            HasBluetoothAdapter = true;
            BluetoothEnabled = true;
        }
    }
}
