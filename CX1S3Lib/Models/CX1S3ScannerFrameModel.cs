/*
 * Holds one decoded frame in two forms: Cartesian points in LaserScanerFrame.Lines[0] and the
 * polar values they came from in RawPoints. ProcessMsop fills a fresh instance between frame
 * markers and hands out a Clone. ToBinary passes serialisation to the wrapped frame.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace CX1S3Lib.Models;

public class CX1S3ScannerFrameModel : INotifyPropertyChanged, ICloneable
{
    private Contracts.Models.LaserScannerFrameModel _laserScanerFrame;
    private ObservableCollection<RawPointModel> _rawpoints;

    public event PropertyChangedEventHandler PropertyChanged;

    public Contracts.Models.LaserScannerFrameModel LaserScanerFrame
    {
        get => _laserScanerFrame;
        set
        {
            _laserScanerFrame = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LaserScanerFrame)));
        }
    }

    public ObservableCollection<RawPointModel> RawPoints
    {
        get => _rawpoints;
        set
        {
            _rawpoints = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(RawPoints)));
        }
    }

    /// <summary>
    /// Lines starts with one empty line, so Lines[0] exists for the points ProcessMsop adds.
    /// </summary>
    public CX1S3ScannerFrameModel()
    {
        LaserScanerFrame = new Contracts.Models.LaserScannerFrameModel
        {
            Lines = [[]]
        };
        RawPoints = new ObservableCollection<RawPointModel>();
    }

    /// <summary>
    /// RawPoints gets a new collection with the same RawPointModel objects. Adding to either list
    /// leaves the other unchanged, but the point objects themselves are shared.
    /// </summary>
    public object Clone()
    {
        return new CX1S3ScannerFrameModel
        {
            LaserScanerFrame = (Contracts.Models.LaserScannerFrameModel)LaserScanerFrame.Clone(),
            RawPoints = new ObservableCollection<RawPointModel>(RawPoints)
        };
    }

    public byte[] ToBinary()
    {
        return LaserScanerFrame.ToBinary();
    }
}

public class RawPointModel : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// CallerMemberName fills in the calling property's name, so each setter raises PropertyChanged
    /// for itself.
    /// </summary>
    public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = "")
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
    
    private byte _vAngle;
    public byte VAngle
    {
        get => _vAngle;
        set
        {
            _vAngle = value;
            OnPropertyChanged();
        }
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
    /// <summary>
    /// Stored as float, although the decoder supplies a byte value from 0 to 255.
    /// </summary>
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
