// Stand-in for Crestron's SimplSharp library (console, error log, timers, TCP client), written from the
// driver's calls so that the driver runs off a Crestron processor. Not Crestron's code.
using System;
using System.Net.Sockets;
using System.Threading;

namespace Crestron.SimplSharp
{
    public static class CrestronConsole
    {
        public static void PrintLine(string message)
        {
            Console.WriteLine(message);
        }
    }

    public static class ErrorLog
    {
        public static void Error(string format, params object[] args)
        {
            CrestronConsole.PrintLine("Error: " + (args.Length == 0 ? format : string.Format(format, args)));
        }

        public static void Warn(string format, params object[] args)
        {
            CrestronConsole.PrintLine("Warning: " + (args.Length == 0 ? format : string.Format(format, args)));
        }
    }

    public delegate void CTimerCallbackFunction(object userSpecific);

    /// <summary>
    /// Runs the callback once after dueTime ms, then every period ms, on a pool thread.
    /// </summary>
    public class CTimer : IDisposable
    {
        private readonly Timer _timer;

        public CTimer(CTimerCallbackFunction callback, object userObject, long dueTime, long period)
        {
            _timer = new Timer(o => callback(o), userObject, dueTime, period);
        }

        public void Reset(long dueTime, long period)
        {
            _timer.Change(dueTime, period);
        }

        public void Stop()
        {
            _timer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        public void Dispose()
        {
            _timer.Dispose();
        }
    }

    public class IPAddress
    {
        private readonly string _address;

        private IPAddress(string address)
        {
            _address = address;
        }

        public static IPAddress Parse(string address)
        {
            return new IPAddress(System.Net.IPAddress.Parse(address).ToString());
        }

        public override string ToString()
        {
            return _address;
        }
    }
}

namespace Crestron.SimplSharp.CrestronSockets
{
    public enum SocketErrorCodes
    {
        SOCKET_OK,
        SOCKET_NOT_CONNECTED,
        SOCKET_OPERATION_PENDING
    }

    public delegate void TCPClientReceiveCallback(TCPClient client, int numberOfBytesReceived);

    /// <summary>
    /// A client socket. One receive runs at a time; its callback gets the byte count, 0 when the
    /// peer has closed, after which the client is closed and starts no further receive.
    /// </summary>
    public class TCPClient : IDisposable
    {
        private readonly string _address;
        private readonly int _port;
        private Socket _socket;
        private volatile bool _closed;
        private int _receiving;

        public byte[] IncomingDataBuffer { get; private set; }

        public TCPClient(string addressToConnectTo, int portNumber, int bufferSize)
        {
            _address = addressToConnectTo;
            _port = portNumber;
            IncomingDataBuffer = new byte[bufferSize];
        }

        public SocketErrorCodes ConnectToServer()
        {
            try
            {
                _socket = new Socket(SocketType.Stream, ProtocolType.Tcp) { NoDelay = true };
                _socket.Connect(_address, _port);
                return SocketErrorCodes.SOCKET_OK;
            }
            catch (SocketException)
            {
                _closed = true;
                return SocketErrorCodes.SOCKET_NOT_CONNECTED;
            }
        }

        public SocketErrorCodes SendData(byte[] data, int length)
        {
            if (_closed)
                return SocketErrorCodes.SOCKET_NOT_CONNECTED;
            _socket.Send(data, 0, length, SocketFlags.None);
            return SocketErrorCodes.SOCKET_OK;
        }

        public SocketErrorCodes ReceiveDataAsync(TCPClientReceiveCallback callback)
        {
            if (_closed)
                return SocketErrorCodes.SOCKET_NOT_CONNECTED;
            if (Interlocked.Exchange(ref _receiving, 1) == 1)
                return SocketErrorCodes.SOCKET_OPERATION_PENDING;
            // A thread of its own, so that the reply does not wait for a free pool thread.
            new Thread(() =>
            {
                var count = 0;
                try { count = _socket.Receive(IncomingDataBuffer); }
                catch (Exception) { }
                if (count == 0)
                    _closed = true;
                Volatile.Write(ref _receiving, 0);
                callback(this, count);
            }) { IsBackground = true }.Start();
            return SocketErrorCodes.SOCKET_OK;
        }

        public void Dispose()
        {
            _closed = true;
            if (_socket != null)
                _socket.Dispose();
        }
    }
}
