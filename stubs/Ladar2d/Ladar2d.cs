// Replacement of the GL scanner's vendor SDK (namespace Ladar2d), which no package registry here
// serves, written from the calls GLLib/Models/GL.cs makes: only those members, in those
// forms. It connects by TCP to the device (or stubs/ScannerStandIn's GL mode) and hands each frame
// to the frame callback. Frame layout (little-endian), as this replacement defines it:
//   0-1 sync 0xAA 0x55; 2-3 message type (uint16); 4-7 whole frame length in bytes (uint32);
//   type 110 payload: angle_min, angle_increment (float32, radians), beam count (uint16), wave
//   count (byte), then per wave: ranges (uint16 each, millimetres), intensities (byte each).
using System.Net.Sockets;

namespace Ladar2d
{
    public enum LadarConnStatus
    {
        Disconnected,
        Connecting,
        Connected
    }

    public unsafe delegate void LadarFrameCallback(Ladar ladar, byte* frame, int frameLength);

    public delegate void LadarStatusCallback(Ladar ladar, LadarConnStatus oldStatus, LadarConnStatus newStatus);

    /// <summary>
    /// One wave (echo) of a type-110 frame: ranges in metres, intensities 0-255.
    /// </summary>
    public class LadarWaveData
    {
        public float[] ranges;
        public float[] intensities;
    }

    /// <summary>
    /// A decoded type-110 frame (ranges of one scan).
    /// </summary>
    public class LadarData110
    {
        public float angle_min;
        public float angle_increment;
        public LadarWaveData[] wave_data;
    }

    /// <summary>
    /// One device registered with the poller.
    /// </summary>
    public class Ladar
    {
        public const int HeaderLength = 8;

        internal Ladar(string host, ushort port, LadarFrameCallback frameCallback, LadarStatusCallback statusCallback)
        {
            Host = host;
            Port = port;
            FrameCallback = frameCallback;
            StatusCallback = statusCallback;
        }

        internal string Host { get; }
        internal ushort Port { get; }
        internal LadarFrameCallback FrameCallback { get; }
        internal LadarStatusCallback StatusCallback { get; }
        internal TcpClient Client { get; set; }
        internal LadarConnStatus Status { get; private set; }

        internal void SetStatus(LadarConnStatus status)
        {
            var old = Status;
            Status = status;
            if (old != status)
            {
                StatusCallback?.Invoke(this, old, status);
            }
        }

        /// <summary>
        /// Decodes a type-110 frame; returns the beam count, or 0 when the frame is not a whole
        /// type-110 frame.
        /// </summary>
        public unsafe int Parse110(out LadarData110 data, byte* frame, int length)
        {
            data = null;
            var bytes = new ReadOnlySpan<byte>(frame, length);
            if (length < HeaderLength + 11 || BitConverter.ToUInt16(bytes.Slice(2)) != 110)
            {
                return 0;
            }
            var payload = bytes.Slice(HeaderLength);
            int count = BitConverter.ToUInt16(payload.Slice(8));
            int waves = payload[10];
            if (length != HeaderLength + 11 + waves * count * 3)
            {
                return 0;
            }
            data = new LadarData110
            {
                angle_min = BitConverter.ToSingle(payload),
                angle_increment = BitConverter.ToSingle(payload.Slice(4)),
                wave_data = new LadarWaveData[waves]
            };
            var offset = 11;
            for (int w = 0; w < waves; w++)
            {
                var wave = new LadarWaveData { ranges = new float[count], intensities = new float[count] };
                for (int i = 0; i < count; i++)
                {
                    wave.ranges[i] = BitConverter.ToUInt16(payload.Slice(offset + 2 * i)) / 1000f;
                    wave.intensities[i] = payload[offset + 2 * count + i];
                }
                offset += 3 * count;
                data.wave_data[w] = wave;
            }
            return count;
        }
    }

    /// <summary>
    /// Keeps a TCP connection to each registered device while Run blocks, reconnecting once a
    /// second when it drops, until Stop. An exception thrown by a frame callback ends Run with it.
    /// </summary>
    public class LadarPoller : IDisposable
    {
        private readonly List<Ladar> _ladars = new List<Ladar>();
        private readonly CancellationTokenSource _stop = new CancellationTokenSource();

        public void AddLadar(string host, ushort port, LadarFrameCallback frameCallback, LadarStatusCallback statusCallback)
        {
            lock (_ladars)
            {
                _ladars.Add(new Ladar(host, port, frameCallback, statusCallback));
            }
        }

        public void Run()
        {
            Task[] loops;
            lock (_ladars)
            {
                // Taken while devices are registered, so before a Stop's Dispose: a loop that starts
                // late still sees the stop.
                var token = _ladars.Count > 0 ? _stop.Token : CancellationToken.None;
                loops = _ladars.Select(l => Task.Run(() => Poll(l, token))).ToArray();
            }
            Task.WaitAll(loops);
        }

        public void Stop()
        {
            _stop.Cancel();
            lock (_ladars)
            {
                foreach (var ladar in _ladars)
                {
                    ladar.Client?.Close();
                }
            }
        }

        public void ClearAllLadar()
        {
            lock (_ladars)
            {
                _ladars.Clear();
            }
        }

        public void Dispose()
        {
            Stop();
            _stop.Dispose();
        }

        private async Task Poll(Ladar ladar, CancellationToken token)
        {
            var delivering = false;
            while (!token.IsCancellationRequested)
            {
                try
                {
                    ladar.SetStatus(LadarConnStatus.Connecting);
                    using (var client = new TcpClient())
                    {
                        ladar.Client = client;
                        await client.ConnectAsync(ladar.Host, ladar.Port, token);
                        ladar.SetStatus(LadarConnStatus.Connected);
                        var stream = client.GetStream();
                        var header = new byte[Ladar.HeaderLength];
                        while (true)
                        {
                            await stream.ReadExactlyAsync(header, token);
                            var length = (int)BitConverter.ToUInt32(header, 4);
                            if (header[0] != 0xAA || header[1] != 0x55 || length < Ladar.HeaderLength)
                            {
                                break;
                            }
                            var frame = new byte[length];
                            header.CopyTo(frame, 0);
                            await stream.ReadExactlyAsync(frame.AsMemory(Ladar.HeaderLength), token);
                            delivering = true;
                            Deliver(ladar, frame);
                            delivering = false;
                        }
                    }
                }
                catch when (!delivering)
                {
                    // Refused, dropped or stopped: reported as disconnected and tried again.
                }
                ladar.SetStatus(LadarConnStatus.Disconnected);
                try
                {
                    await Task.Delay(1000, token);
                }
                catch (OperationCanceledException)
                {
                }
            }
        }

        private static unsafe void Deliver(Ladar ladar, byte[] frame)
        {
            fixed (byte* p = frame)
            {
                ladar.FrameCallback(ladar, p, frame.Length);
            }
        }
    }
}
