// Stand-in for the Alsazo power strip: a small TCP server on loopback that speaks the strip's line
// protocol as the driver speaks it. Written from the driver's side; not the strip's firmware.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace PowerStrip
{
    public class Strip : IDisposable
    {
        public const string Firmware = "2.4.1";
        public const string ServiceTag = "AZ7Q3K9";
        private const int Volts = 120;

        private readonly TcpListener _listener;
        private readonly string _username;
        private readonly string _password;
        private readonly bool[] _on;
        private readonly object _writeLock = new object();
        private TcpClient _connection;
        private StreamWriter _client;

        /// <summary>
        /// Listens on the port (0 takes a free one); outlet N is names[N-1], on when states[N-1].
        /// </summary>
        public Strip(int port, string username, string password, string model, string[] names, bool[] states)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            _username = username;
            _password = password;
            _on = states;
            Model = model;
            Names = names;
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public string Model { get; private set; }
        public string[] Names { get; private set; }
        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        /// <summary>
        /// Every line the strip has read from the driver, in order.
        /// </summary>
        public ConcurrentQueue<string> Received { get; } = new ConcurrentQueue<string>();

        public bool IsOn(int outlet)
        {
            lock (_on) return _on[outlet - 1];
        }

        /// <summary>
        /// Switches outlet N (ON, OFF, or RESET, which ends on) and announces the outlets' states.
        /// </summary>
        public void Switch(int outlet, string action)
        {
            lock (_on) _on[outlet - 1] = action != "OFF";
            Console.WriteLine($"Outlet {outlet} ({Names[outlet - 1]}) {action}: outlets {States()}");
            Send("~OutletStatus=" + States());
        }

        /// <summary>
        /// Writes a line to the logged-in driver.
        /// </summary>
        public void Send(string line)
        {
            Write(_client, line);
        }

        private void Write(StreamWriter writer, string line)
        {
            // One line at a time, with a pause, so that each reaches the driver in a read of its own.
            lock (_writeLock)
            {
                try
                {
                    writer.Write(line + "\n");
                    writer.Flush();
                    Thread.Sleep(50);
                }
                catch (Exception) { }
            }
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    var connection = _listener.AcceptTcpClient();
                    new Thread(() => Serve(connection)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) { }
        }

        private void Serve(TcpClient connection)
        {
            using (connection)
            {
                connection.NoDelay = true;
                var reader = new StreamReader(connection.GetStream(), Encoding.ASCII);
                var writer = new StreamWriter(connection.GetStream(), Encoding.ASCII);
                Write(writer, "Username:");
                var username = Read(reader);
                Write(writer, "Password:");
                var password = Read(reader);
                if (username != _username || password != _password)
                {
                    Console.WriteLine($"Login refused for {username}");
                    Write(writer, "Invalid Login");
                    return;
                }
                Console.WriteLine($"{username} logged in");
                _connection = connection;
                _client = writer;
                Write(writer, "Successfully Logged In!");
                string request;
                while ((request = Read(reader)) != null)
                    Write(writer, Answer(request));
            }
        }

        private string Read(StreamReader reader)
        {
            try
            {
                var line = reader.ReadLine();
                if (line != null)
                    Received.Enqueue(line);
                return line;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private string Answer(string request)
        {
            var parts = request.Split('=', ',');
            var outlet = 0;
            var known = parts.Length > 1 && int.TryParse(parts[1], out outlet) && outlet >= 1 && outlet <= Names.Length;
            switch (request.Split('=')[0])
            {
                case "?Firmware": return "?Firmware=" + Firmware;
                case "?ServiceTag": return "?ServiceTag=" + ServiceTag;
                case "?Model": return "?Model=" + Model;
                case "?OutletCount": return "?OutletCount=" + Names.Length;
                case "?OutletStatus": return "?OutletStatus=" + States();
                case "?OutletName": return "?OutletName=" + string.Join(",", Names.Select(n => "{" + n + "}"));
                case "?PowerStatus":
                    var watts = Enumerable.Range(1, Names.Length).Sum(Watts);
                    return $"?PowerStatus={watts},{Amps(watts)},{Volts},{(watts < 15 * Volts ? 1 : 0)}";
                case "?OutletPowerStatus" when known && parts.Length == 2:
                    return $"?OutletPowerStatus={outlet},{Watts(outlet)},{Amps(Watts(outlet))},{(IsOn(outlet) ? Volts : 0)}";
                case "!OutletSet" when known && parts.Length == 3 && new[] { "ON", "OFF", "RESET" }.Contains(parts[2]):
                    Switch(outlet, parts[2]);
                    return "OK";
                default:
                    return "#Error";
            }
        }

        /// <summary>
        /// Outlet N draws 60 x N watts while it is on.
        /// </summary>
        private int Watts(int outlet)
        {
            return IsOn(outlet) ? 60 * outlet : 0;
        }

        private static string Amps(int watts)
        {
            return (watts / (double)Volts).ToString("0.##", CultureInfo.InvariantCulture);
        }

        private string States()
        {
            lock (_on) return string.Join(",", _on.Select(on => on ? 1 : 0));
        }

        public void Dispose()
        {
            _listener.Stop();
            _connection?.Dispose();
        }
    }
}
