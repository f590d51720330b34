/*
 * Defines the packet framing shared by every command and reply, plus one reply parser and the
 * frame, point and parameter models used by the UI. BasePacketModel.Write lays out header,
 * command, big-endian length, payload, an XOR checksum and tail. Read consumes the same layout
 * from a stream and sets IsValidHeader, Command, Data and IsValidData. Subclasses then check their
 * reply code and parse Data in ProcessData. ILSF13ScannerFrameModel pairs the Cartesian frame with
 * its raw polar points and raises change notifications when either is replaced.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.CompilerServices;

namespace ILSF13Lib.Models
{
    // Сновные пакеты данных

    public class BasePacketModel : Contracts.BaseBinarized
    {
        /// <summary>
        /// False means Read stopped after the header, so Command and Data still hold their earlier
        /// values.
        /// </summary>
        public virtual bool IsValidHeader { get; protected set; }

        /// <summary>
        /// The reply models override this with a check computed from Command.
        /// </summary>
        public virtual bool IsValidCommand { get; protected set; }

        /// <summary>
        /// Set by Read from the checksum comparison.
        /// </summary>
        public virtual bool IsValidData { get; protected set; }

        /// <summary>
        /// Requests override this with their fixed command; replies get it from Read.
        /// </summary>
        public virtual byte[] Command { get; protected set; }

        public byte[] Data { get; set; }

        public override void Read(BinaryReader reader)
        {
            // Reads as many bytes as the header is long. A short read at end of stream fails the
            // comparison.
            var header = reader.ReadBytes(Sdk.Sdk.Header.Length);
            IsValidHeader = header.SequenceEqual(Sdk.Sdk.Header);

            if (!IsValidHeader)
                return;

            Command = reader.ReadBytes(2);
            var lengthbytes = reader.ReadBytes(4);

            // The length field counts the whole packet. 15 is the fixed overhead: 4 header, 2
            // command, 4 length, 1 checksum and 4 tail bytes. A field of 19 means 4 payload bytes;
            // 15 or less means none, and Data is left as it was.
            var datalength = BinaryPrimitives.ReadInt32BigEndian(lengthbytes) - 15;
            if (datalength > 0)
            {
                Data = reader.ReadBytes(datalength);
            }

            var checksumlist = new List<byte>();
            checksumlist.AddRange(header);
            checksumlist.AddRange(Command);
            checksumlist.AddRange(lengthbytes);
            if (datalength > 0)
            {
                checksumlist.AddRange(Data);
            }
            // The checksum is the XOR of every byte from header through payload, matching Write.
            var calcscheckum = GetXor(checksumlist);
            var checksum = reader.ReadByte();
            IsValidData = calcscheckum == checksum;

            // The tail is consumed so the next Read starts at the next packet's header.
            var tail = reader.ReadBytes(Sdk.Sdk.Tail.Length);
        }

        public override void Write(BinaryWriter writer)
        {
            var data = new List<byte>();
            data.AddRange(Sdk.Sdk.Header);
            data.AddRange(Command);

            // A null Data gives a 15-byte packet with no payload; a 4-byte payload gives a length
            // field of 19.
            var datalength = Data == null ? 0 : Data.Length;
            var lengthbytes = new byte[4];
            BinaryPrimitives.WriteInt32BigEndian(lengthbytes, datalength + 15);
            data.AddRange(lengthbytes);
            var datapart = Data == null ? new byte[datalength] : Data;
            if (datalength > 0)
            {
                data.AddRange(datapart);
            }

            var checksumarr = new List<byte>();
            checksumarr.AddRange(Sdk.Sdk.Header);
            checksumarr.AddRange(Command);
            checksumarr.AddRange(lengthbytes);
            if (datalength > 0)
            {
                checksumarr.AddRange(datapart);
            }
            var checksum = GetXor(checksumarr);

            data.Add(checksum);
            data.AddRange(Sdk.Sdk.Tail);

            // The whole packet is written in a single call.
            writer.Write(data.ToArray());
        }

        public virtual void ProcessData()
        {
        }

        /// <summary>
        /// XOR of all bytes: 0x01 and 0x03 give 0x02; an empty sequence gives 0.
        /// </summary>
        private byte GetXor(IEnumerable<byte> data)
        {
            int crc = 0;
            foreach (byte n in data)
            {
                crc = crc ^ n;
            }
            return (byte)crc;
        }
    }

    // Модели пакетов данных запрос/ответ

    public class GetNetworkConfigRequestModel : BasePacketModel
    {
        public override byte[] Command => Sdk.Sdk.GetNetworkConfigCommand;
    }

    public class GetNetworkConfigResponseModel : BasePacketModel
    {
        public override bool IsValidCommand
        {
            get
            {
                if (Command == null || Command.Length < 2)
                {
                    return false;
                }

                // The reply code is the query code with 0x10 added to the first byte.
                var cmd = new[]
                {
                    (byte)(Sdk.Sdk.GetNetworkConfigCommand[0] + 0x10),
                    Sdk.Sdk.GetNetworkConfigCommand[1]
                };
                return Command.Take(2).SequenceEqual(cmd);
            }
        }

        public string IP { get; set; }

        public ushort Port { get; set; }

        public override void ProcessData()
        {
            // At least 8 bytes are needed; bytes 4 and 5 are skipped.
            if (Data == null || Data.Length < 8)
            {
                return;
            }

            // Bytes 0 to 3 in order, as dotted decimal.
            IP = $"{Data[0]}.{Data[1]}.{Data[2]}.{Data[3]}";
            var port = new[] { Data[6], Data[7] };
            // Big-endian: 0x0F 0xA1 gives 4001.
            Port = BinaryPrimitives.ReadUInt16BigEndian(port);
        }
    }

    // Модели для работы с файлами

    public class ILSF13ScannerSavedFrameModel : Contracts.ISavedFrame
    {
        public ILSF13ScannerFrameModel Frame { get; set; }

        /// <summary>
        /// Returns the wrapped frame object itself.
        /// </summary>
        public Object Save(string dir)
        {
            return Frame;
        }
    }

    //  Модели для UI

    public class ILSF13NetworkParametersModel
    {
        public string Ip { get; set; }

        public ushort Port { get; set; }

        public ILSF13NetworkParametersModel()
        {
            Ip = "192.168.0.102";
            Port = 4001;
        }

        public override string ToString()
        {
            return $"IP: {Ip}, Port: {Port}";
        }
    }

    /// <summary>
    /// One scan: the Cartesian frame for display and export plus the raw polar points. Replacing
    /// either raises a change notification.
    /// </summary>
    public class ILSF13ScannerFrameModel : INotifyPropertyChanged, ICloneable
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private Contracts.Models.LaserScannerFrameModel _laserScanerFrame;

        public Contracts.Models.LaserScannerFrameModel LaserScanerFrame
        {
            get => _laserScanerFrame;
            set
            {
                _laserScanerFrame = value;
                // Only replacing the whole frame notifies; changes inside it do not.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LaserScanerFrame)));
            }
        }

        private ObservableCollection<RawPointModel> _rawpoints;
        public ObservableCollection<RawPointModel> RawPoints
        {
            get => _rawpoints;
            set
            {
                _rawpoints = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(RawPoints)));
            }
        }

        public ILSF13ScannerFrameModel()
        {
            // Starts with exactly one empty line, the line where Cartesian points are collected.
            LaserScanerFrame = new Contracts.Models.LaserScannerFrameModel
            {
                Lines = new List<List<Contracts.Tools.MathTools.Point3D<double>>>
                {
                    new List<Contracts.Tools.MathTools.Point3D<double>>()
                }
            };

            RawPoints = new ObservableCollection<RawPointModel>();
        }

        public Object Clone()
        {
            // RawPoints gets a new collection holding the same RawPointModel objects; the laser
            // frame is copied by its own Clone.
            return new ILSF13ScannerFrameModel
            {
                LaserScanerFrame = (Contracts.Models.LaserScannerFrameModel)LaserScanerFrame.Clone(),
                RawPoints = new ObservableCollection<RawPointModel>(RawPoints)
            };
        }

        public byte[] ToBinary()
        {
            // The binary form covers only the Cartesian frame, not RawPoints.
            return LaserScanerFrame.ToBinary();
        }
    }

    public class RawPointModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the calling property's name, so setters call this with no
        /// argument.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private float _azimuth;

        public float Azimuth
        {
            get => _azimuth;
            set
            {
                _azimuth = value;
                OnPropertyChanged();
            }
        }

        private float _distance;

        /// <summary>
        /// Stored as float; the capture loop assigns integer distances to it.
        /// </summary>
        public float Distance
        {
            get => _distance;
            set
            {
                _distance = value;
                OnPropertyChanged();
            }
        }

        private float _intensity;

        public float Intensity
        {
            get => _intensity;
            set
            {
                _intensity = value;
                OnPropertyChanged();
            }
        }
    }
}
