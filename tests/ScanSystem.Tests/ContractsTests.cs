/*
 * Tests the Contracts library across its file formats, filters, interpolation, matrix and point
 * tools, the MultiSensor crossing detector and the console and network helpers. The file formats
 * covered are binary frames, .ls clouds, speed XML, settings, and base and ccp contours. Each test
 * instance gets its own temporary directory, which Dispose deletes, because xUnit builds a new
 * instance per test. Points are compared as text through the Text helpers, so rounding noise is
 * cut off at three decimals. MultiSensor is exercised through a nested subclass that reaches its
 * protected members the way derived sensors do.
 */
using System.Text;
using System.Xml.Serialization;
using Contracts;
using Contracts.Console;
using Contracts.Contours;
using Contracts.Enums;
using Contracts.Extensions;
using Contracts.Filters;
using Contracts.Interpolation;
using Contracts.Models;
using Contracts.Services;
using Contracts.Tools;
using Xunit;
using static Contracts.Tools.MathTools;

namespace ScanSystem.Tests;

public class ContractsTests : IDisposable
{
    /// <summary>
    /// A fresh directory per test instance, so files from one test never meet another.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("contracts-tests").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    /// <summary>
    /// The format "0.###" prints 1.0 as "1" and -4.5 as "-4.5", and rounds trigonometric noise
    /// away. The 2D overload puts Intensity in the third slot instead of a coordinate.
    /// </summary>
    private static string Text(IEnumerable<Point3D<double>> points) => string.Join(" ", points.Select(p => $"({p.X:0.###},{p.Y:0.###},{p.Z:0.###})"));

    private static string Text(IEnumerable<Point2D<double>> points) => string.Join(" ", points.Select(p => $"({p.X:0.###},{p.Y:0.###},{p.Intensity})"));

    // Frames, files and the frame saver

    [Fact]
    public void FrameBinaryLeavesZOutOfSingleLineFramesAndKeepsItWithSeveralLines()
    {
        var single = new LaserScannerFrameModel { Timestamp = 12.5 };
        single.Lines[0].AddRange(new[] { new Point3D<double>(1, 2, 3, 7), new Point3D<double>(-4.5, 6, 9, 200) });
        var multi = new LaserScannerFrameModel { Timestamp = 3 };
        multi.Lines[0].Add(new Point3D<double>(1, 2, 3, 4));
        multi.Lines.Add(new List<Point3D<double>> { new(5, 6, 7, 8) });

        var singleBytes = single.ToBinary();
        var multiBytes = multi.ToBinary();
        var singleBack = LaserScannerFrameModel.FromBinary(singleBytes);
        var multiBack = LaserScannerFrameModel.FromBinary(multiBytes);

        // The sizes show the layout. The single-line frame uses 17 bytes per point (two doubles
        // and an intensity byte), 50 in all. The two-line frame uses 25 per point (three doubles
        // and the byte) plus a 4-byte count per line, 70 in all.
        Assert.Equal(8 + 4 + 4 + 2 * 17, singleBytes.Length);
        Assert.Equal(8 + 4 + (4 + 25) * 2, multiBytes.Length);
        Assert.Equal(12.5, singleBack.Timestamp);
        // Z comes back 0 for the single-line frame, because it was not written.
        Assert.Equal("(1,2,0) (-4.5,6,0)", Text(singleBack.Lines[0]));
        Assert.Equal(new byte[] { 7, 200 }, singleBack.Lines[0].Select(p => p.Intensity));
        Assert.Equal("(1,2,3) | (5,6,7)", string.Join(" | ", multiBack.Lines.Select(Text)));
        Assert.Equal(8, multiBack.Lines[1][0].Intensity);

        // The clone is deep: clearing its second line leaves the original's line intact.
        var clone = (LaserScannerFrameModel)multi.Clone();
        clone.Lines[1].Clear();
        Assert.Equal(3, clone.Timestamp);
        Assert.Single(multi.Lines[1]);
    }

    [Fact]
    public void PointCloudLoadsAnLsFileAndKeepsNothingFromABrokenOne()
    {
        var frame = new LaserScannerFrameModel { Timestamp = 1 };
        frame.Lines[0].Add(new Point3D<double>(1, 2));
        var path = Path.Combine(_dir, "cloud.ls");
        // Writes an 8-byte ASCII signature, a frame count and then the given number of binary
        // frames. The count and the frames actually written can then disagree.
        void Write(string signature, int count, int frames)
        {
            using var writer = new BinaryWriter(File.Create(path));
            writer.Write(Encoding.ASCII.GetBytes(signature));
            writer.Write(count);
            for (var i = 0; i < frames; i++)
                writer.Write(frame.ToBinary());
        }

        Write("LS   1.0", 2, 2);
        var cloud = new LaserScannerPointCloudModel();
        cloud.LoadFromFile(path);
        // A count of 2 with only one frame present must load nothing at all rather than a partial
        // cloud.
        Write("LS   1.0", 2, 1);
        var truncated = new LaserScannerPointCloudModel();
        truncated.LoadFromFile(path);
        // A different version signature also loads nothing.
        Write("LS   2.0", 2, 2);
        var other = new LaserScannerPointCloudModel();
        other.LoadFromFile(path);

        Assert.Equal(2, cloud.Frames.Count);
        Assert.Equal("(1,2,0)", Text(cloud.Frames[1].Lines[0]));
        Assert.Empty(truncated.Frames);
        Assert.Empty(other.Frames);
    }

    [Fact]
    public void SpeedListAndSettingsAreSavedAndLoadedBack()
    {
        var speeds = new SpeedListModel();
        speeds.Add(new SpeedFrameModel { Timestamp = 10, Value = 1.25 });
        speeds.Add(new SpeedFrameModel { Timestamp = 20, Value = -3.5 });
        var path = Path.Combine(_dir, "speed.xml");
        speeds.Save(path);
        var loaded = new SpeedListModel();
        loaded.Load(path);

        // Speeds are written as Speed elements with Time and Interpolated attributes.
        Assert.Contains("<Speed Time=\"20\" Interpolated=\"-3.5\" />", File.ReadAllText(path));
        Assert.Equal("10:1.25 20:-3.5", string.Join(" ", loaded.SpeedFrames.Select(s => $"{s.Timestamp}:{s.Value}")));

        // The settings file lives beside the test binary, so any existing copy is saved and put
        // back in the finally block.
        var settingsPath = Path.Combine(AppContext.BaseDirectory, "settings.xml");
        var kept = File.Exists(settingsPath) ? File.ReadAllBytes(settingsPath) : null;
        try
        {
            File.Delete(settingsPath);
            var service = new SettingsService<NetworkParametersModel>();
            var missing = new NetworkParametersModel { Port = 5 };
            // With no file, Load leaves the passed object as it was (Port stays 5).
            service.Load(ref missing);
            service.Save(new NetworkParametersModel { IpAddress = "127.0.0.2", Port = 2111 });
            NetworkParametersModel settings = null;
            // A null reference is filled from the saved file.
            service.Load(ref settings);
            File.WriteAllText(settingsPath, "not xml");
            var broken = new NetworkParametersModel { Port = 7 };
            // An unparsable file also leaves the passed object untouched (Port stays 7).
            service.Load(ref broken);

            Assert.Equal(5, missing.Port);
            Assert.Equal(("127.0.0.2", (ushort)2111), (settings.IpAddress, settings.Port));
            Assert.Equal(7, broken.Port);
        }
        finally
        {
            File.Delete(settingsPath);
            if (kept != null)
                File.WriteAllBytes(settingsPath, kept);
        }
    }

    [Fact]
    public void FrameSaverHandsTheFileNameAndEachSaveResultToThePostProcessHandler()
    {
        List<object> results = null;
        var errors = 0;
        // The handler receives the file name first, then one result per saved frame: the Buffer,
        // the SpeedData or null.
        var saver = new ScanSystemFrameSaver(list => results = list.ToList(), false, "result.dat");
        saver.ErrorRaised += (s, e) => errors++;

        // A frame set before Start leaves no result.
        saver.SetFrame(new BaseSavedFrameModel { Buffer = new byte[] { 9 } }, "dropped");
        saver.Start();
        saver.SetFrame(new BaseSavedFrameModel { Buffer = new byte[] { 1, 2 } }, "a");
        saver.SetFrame(new SpeedSavedFrameModel { SpeedData = Tuple.Create(1.0, 2.0) }, "b");
        saver.SetFrame(new BaseSavedFrameModel(), "c");
        saver.SetFrame(null, "d");
        saver.Stop();

        // After the name, the four calls made after Start leave three results, the last null, and
        // raise one error.
        Assert.Equal(4, results.Count);
        Assert.Equal("result.dat", results[0]);
        Assert.Equal(new byte[] { 1, 2 }, results[1]);
        Assert.Equal(Tuple.Create(1.0, 2.0), results[2]);
        Assert.Null(results[3]);
        Assert.Equal(1, errors);
    }

    // Filters

    [Fact]
    public void MedianAndModaReduceASeries()
    {
        // Even count: 9,1,4,2 sorts to 1,2,4,9 and gives (2+4)/2 = 3. Odd count gives the middle
        // value, and an empty series gives null.
        Assert.Equal(3, new MedianFilter().GetFilterValue(new double[] { 9, 1, 4, 2 }));
        Assert.Equal(3, new MedianFilter().GetFilterValue(new double[] { 5, 1, 3 }));
        Assert.Null(new MedianFilter().GetFilterValue(new double[0]));
        // 1.2, 1.8 and 3.5 give 1; with no repeated value, 1 and 3 give 2. Empty input gives null.
        Assert.Equal(1, new ModaFilter().GetFilterValue(new[] { 1.2, 1.8, 3.5 }));
        Assert.Equal(2, new ModaFilter().GetFilterValue(new double[] { 1, 3 }));
        Assert.Null(new ModaFilter().GetFilterValue(new double[0]));
    }

    [Fact]
    public void RegularFilterSnapsEachAxisToItsFrameAndReducesEachCell()
    {
        var points = new List<Point3D<double>> { new(3, 12, 7), new(2, 11, 9), new(4, 13, 1), new(28, 2, 3), new(-6, 0, 0) };
        // Grid of 10 by 5 with a third size of 2. (3,12,7) and (2,11,9) share the cell (0,10) and
        // reduce to height 7, (4,13,1) lands in (0,15), (28,2,3) in (30,0) and (-6,0,0) in
        // (-10,0).
        var grid = new RegularFilter(10, 5, 2, new MedianFilter()).Filtering(points);
        // The 2D overload gives one point per column: X 1, 2 and -2 fall in column 0 and 6 and 7.5
        // in column 5, with Y 2 and 3.
        var columns = new RegularFilter(5, 2, 1, new MedianFilter()).Filtering(new List<Point2D<double>> { new(1, 3), new(2, 5), new(-2, 0), new(6, 7), new(7.5, 1) });

        Assert.Equal("(-10,0,0) (0,10,7) (0,15,0) (30,0,2)", Text(grid.OrderBy(p => p.X).ThenBy(p => p.Y)));
        Assert.Equal("(0,2,0) (5,3,0)", Text(columns.OrderBy(p => p.X)));
        // Assert.Throws needs exactly Exception, not a subclass: a zero size and a null reducer
        // must both throw the base type.
        Assert.Throws<Exception>(() => new RegularFilter(10, 0, 1, new MedianFilter()).Filtering(points));
        Assert.Throws<Exception>(() => new RegularFilter(10, null).Filtering(columns));
    }

    [Theory]
    [InlineData(CoordinatePlane.XZ, "XZY")]
    [InlineData(CoordinatePlane.YZ, "YZX")]
    [InlineData(CoordinatePlane.YX, "YXZ")]
    [InlineData(CoordinatePlane.ZX, "ZXY")]
    [InlineData(CoordinatePlane.ZY, "ZYX")]
    public void RegularFilterOnAPlaneActsAsXYOnThePlaneAxes(CoordinatePlane plane, string axes)
    {
        // axes: the plane's first axis, its second and the height; the XY filter on points moved
        // onto those axes must give the same grid.
        double Get(Point3D<double> p, char a) => a == 'X' ? p.X : a == 'Y' ? p.Y : p.Z;
        uint[] size = { 10, 5, 2 };
        // Maps an axis letter to its size by position ('X' to 10, 'Y' to 5, 'Z' to 2), so each
        // step stays with its axis while the axes are reordered.
        uint Size(char a) => size[a - 'X'];
        var points = new List<Point3D<double>> { new(3, 12, 7), new(2, 11, 9), new(4, 13, 1), new(28, 2, 3), new(-6, 0, 0) };
        // For "XZY", a point (x,y,z) becomes (x,z,y): the plane's axes become X and Y and the
        // remaining axis becomes the height.
        var moved = points.Select(p => new Point3D<double>(Get(p, axes[0]), Get(p, axes[1]), Get(p, axes[2]))).ToList();

        var onPlane = new RegularFilter(size[0], size[1], size[2], new MedianFilter()).Filtering(points, plane);
        var onXY = new RegularFilter(Size(axes[0]), Size(axes[1]), Size(axes[2]), new MedianFilter()).Filtering(moved);

        // Puts each result back on the original axes. For "YZX", the X coordinate is the third of
        // (q.X,q.Y,q.Z), since X was the height.
        var expected = onXY.Select(q => new[] { q.X, q.Y, q.Z }).Select(v => new Point3D<double>(v[axes.IndexOf('X')], v[axes.IndexOf('Y')], v[axes.IndexOf('Z')]));
        Assert.Equal(Text(expected.OrderBy(p => p.X).ThenBy(p => p.Y).ThenBy(p => p.Z)), Text(onPlane.OrderBy(p => p.X).ThenBy(p => p.Y).ThenBy(p => p.Z)));
    }

    [Fact]
    public void FilterModelAveragesTheValuesSeenUntilTheWindowFillsThenTheWindow()
    {
        var filter = new FilterModel(3);

        // Window of 3: 3 gives 3, (3+6)/2 = 4.5, (3+6+9)/3 = 6, then (6+9+12)/3 = 9 and (9+12+0)/3
        // = 7 once the window slides.
        Assert.Equal(new double[] { 3, 4.5, 6, 9, 7 }, new double[] { 3, 6, 9, 12, 0 }.Select(filter.GetFilteredValue));
    }

    // Interpolation in 3D

    [Fact]
    public void Interpolate3DInterpolatesEverySliceIncludingTheLast()
    {
        var slice = new List<Point3D<double>> { new(2, 4, 5), new(0, 0, 5), new(1, 1, 5) };
        var second = new List<Point3D<double>> { new(0, 1, 7), new(4, 9, 7) };
        var gapped = new List<Point3D<double>> { new(0, 0, 0), new(1, 0, 0), new(10, 0, 0), new(12, 0, 0) };

        // Points are sorted by X and filled at the 0.5 step. Through (0,0),(1,1),(2,4) the fill
        // gives 0.25 and 2.25, the values of x².
        Assert.Equal("(0,0,5) (0.5,0.25,5) (1,1,5) (1.5,2.25,5) (2,4,5)", Text(new AkimaInterpolator().Interpolate3D(slice, 10, CoordinatePlane.XY, 0.5)));
        // Points are grouped by Z into two slices, and both are interpolated at the default unit
        // step. The two-point slice at Z 7 is filled linearly with slope 2.
        Assert.Equal("(0,0,5) (1,1,5) (2,4,5) (0,1,7) (1,3,7) (2,5,7) (3,7,7) (4,9,7)", Text(new AkimaInterpolator().Interpolate3D(slice.Concat(second), 10)));
        // The second argument limits the gaps filled: the 9-wide gap from 1 to 10 exceeds 3 and
        // stays empty, while the 2-wide gap from 10 to 12 gets 11.
        Assert.Equal("(0,0,0) (1,0,0) (10,0,0) (11,0,0) (12,0,0)", Text(new AkimaInterpolator().Interpolate3D(gapped, 3)));
    }

    [Fact]
    public void Interpolate3DOnAnotherPlaneKeepsTheSliceCoordinate()
    {
        var points = new List<Point3D<double>> { new(1, 2, 0), new(3, 2, 2), new(5, 2, 4) };

        // On ZX the points are stepped along Z, with X following, and Y 2 is kept.
        Assert.Equal("(1,2,0) (2,2,1) (3,2,2) (4,2,3) (5,2,4)", Text(new AkimaInterpolator().Interpolate3D(points, 10, CoordinatePlane.ZX)));
        // On YZ the input is sorted and stepped along Y, with X 8 kept.
        Assert.Equal("(8,0,1) (8,1,3) (8,2,5)", Text(new AkimaInterpolator().Interpolate3D(new List<Point3D<double>> { new(8, 2, 5), new(8, 0, 1) }, 10, CoordinatePlane.YZ)));
    }

    // MathTools

    [Fact]
    public void MatricesRotateRowVectorsAndMultiply()
    {
        string Turned(Matrix m, double x, double y, double z)
        {
            var p = new Point3D<double>(x, y, z);
            m.Transform(p);
            return Text(new[] { p });
        }
        var quarter = Math.PI / 2;
        var flat = new Point2D<double>(1, 0);
        // Transform changes the point in place. This 2D rotation turns (1,0) into (0,-1), against
        // the sense of CreateRotationZ below.
        Matrix.Create2DRotation(quarter).Transform(flat);

        Assert.Equal("(0,1,0)", Turned(Matrix.CreateRotationZ(quarter), 1, 0, 0));
        Assert.Equal("(0,0,1)", Turned(Matrix.CreateRotationX(quarter), 0, 1, 0));
        Assert.Equal("(1,0,0)", Turned(Matrix.CreateRotationY(quarter), 0, 0, 1));
        // Two quarter turns about Z give a half turn: X and Y change sign and Z stays.
        Assert.Equal("(-1,-2,3)", Turned(Matrix.Mult(Matrix.CreateRotationZ(quarter), Matrix.CreateRotationZ(quarter)), 1, 2, 3));
        Assert.Equal("19 22 43 50 ", Matrix.Mult(new Matrix(new double[] { 1, 2, 3, 4 }, 2), new Matrix(new double[] { 5, 6, 7, 8 }, 2)).ToString());
        // The (data, 2, 3) constructor gives SizeX 2 and SizeY 3, so 7..12 fills three rows of
        // two. The 2x3 by 3x2 product is 58 64 / 139 154, printed row by row.
        var product = Matrix.Mult(new Matrix(new double[,] { { 1, 2, 3 }, { 4, 5, 6 } }), new Matrix(new double[] { 7, 8, 9, 10, 11, 12 }, 2, 3));
        Assert.Equal("58 64 139 154 ", product.ToString());
        var tall = new Matrix(new double[] { 1, 2, 3, 4, 5, 6 }, 2, 3);
        // Indexing is flat and row-major: index 3 is row 1, column 0.
        Assert.Equal(4, tall[3]);
        tall.Trans();
        // Transposing rows [1,2],[3,4],[5,6] gives [1,3,5],[2,4,6] and swaps SizeX and SizeY.
        Assert.Equal(("1 3 5 2 4 6 ", 3, 2), (tall.ToString(), tall.SizeX, tall.SizeY));
        Assert.Equal("(0,-1,0)", Text(new[] { flat }));
    }

    /// <summary>
    /// Public, because XmlSerializer handles only public types. Name follows Matrix to check that
    /// reading resumes correctly after the matrix element.
    /// </summary>
    public class MatrixHolder
    {
        public Matrix Matrix { get; set; }
        public string Name { get; set; }
    }

    [Fact]
    public void MatrixIsWrittenToXmlAndReadBack()
    {
        var serializer = new XmlSerializer(typeof(MatrixHolder));
        var text = new StringWriter();
        // SizeX 3 and SizeY 2 give two row elements Y0 and Y1, each with attributes X0 to X2.
        serializer.Serialize(text, new MatrixHolder { Matrix = new Matrix(new[] { 1.5, -2, 3, 4, 5, 6 }, 3, 2), Name = "after" });

        var back = (MatrixHolder)serializer.Deserialize(new StringReader(text.ToString()));

        Assert.Contains("<Y0 X0=\"1.5\" X1=\"-2\" X2=\"3\" />", text.ToString());
        Assert.Equal((3, 2), (back.Matrix.SizeX, back.Matrix.SizeY));
        Assert.Equal("1.5 -2 3 4 5 6 ", back.Matrix.ToString());
        Assert.Equal("after", back.Name);
        // A reader that keeps the indentation's whitespace nodes reads the same matrix.
        var spaced = (MatrixHolder)serializer.Deserialize(System.Xml.XmlReader.Create(new StringReader(text.ToString())));
        Assert.Equal(("1.5 -2 3 4 5 6 ", "after"), (spaced.Matrix.ToString(), spaced.Name));
    }

    [Fact]
    public void Point2DIsUnequalToNullAndToOtherTypes()
    {
        // Equals(object) compares values: an equal point matches, while null and a string do not.
        var point = new Point2D<double>(1, 2, 3);

        Assert.True(point.Equals((object)new Point2D<double>(1, 2, 3)));
        Assert.False(point.Equals(null));
        Assert.False(point.Equals("(X:1, Y:2)"));
    }

    [Fact]
    public void NormalizeTransformAndMedianOfPointSets()
    {
        var flat = new List<Point2D<double>> { new(2, 5, 3), new(10, 7) };

        // The 2D form shifts X so the range is centred (2..10 around 6 gives -4 and 4) and Y by
        // its minimum. Intensity 3 is kept. With false, X is shifted by its minimum instead.
        Assert.Equal("(-4,0,3) (4,2,0)", Text(Normalize(flat)));
        Assert.Equal("(0,0,3) (8,2,0)", Text(Normalize(flat, false)));
        // In 3D each axis is shifted by its minimum: (2,5,-1) becomes the origin.
        Assert.Equal("(0,0,0) (8,2,4)", Text(Normalize(new List<Point3D<double>> { new(2, 5, -1), new(10, 7, 3) })));
        // MirrorX reflects X within its range 2..10 (2 to 10, 3 to 9, 10 to 2) before ShiftX adds
        // 1. InvertY negates Y before ShiftY adds 100.
        Assert.Equal("(11,100,0) (10,99,0) (3,96,0)", Text(Transform2D(new List<Point2D<double>> { new(2, 0), new(3, 1), new(10, 4) }, new Transformation2D { MirrorX = true, InvertY = true, ShiftX = 1, ShiftY = 100 })));
        // InvertX negates X, ShiftY subtracts 1, and MirrorZ reflects Z within 1..5, swapping 1
        // and 5.
        Assert.Equal("(-2,-1,5) (-10,3,1)", Text(Transform3D(new List<Point3D<double>> { new(2, 0, 1), new(10, 4, 5) }, new Transformation3D { MirrorZ = true, InvertX = true, ShiftY = -1 })));
        Assert.Equal(3, Series.GetMedian(new float[] { 4, 1, 3 }));
        // An even count averages the two middle values: 3 and 4 give 3.5.
        Assert.Equal(3.5, Series.GetMedian(new float[] { 4, 1, 3, 10 }));
        Assert.Null(Series.GetMedian(new float[0]));
    }

    // MultiSensor, derived as its users do

    private class Sensor : MultiSensor
    {
        /// <summary>
        /// Status events come from the sensor's own tasks, so the list is locked on write.
        /// </summary>
        public readonly List<bool> Events = new();

        /// <summary>
        /// The parameters are set before the mode, and the handler is attached last.
        /// </summary>
        public Sensor(CaptureModeEnum mode, MultiSensorParametersModel parameters = null)
        {
            SetParameters(parameters ?? new MultiSensorParametersModel());
            _captureMode = mode;
            SensorStatusChanged += (s, status) => { lock (Events) Events.Add(status); };
        }

        public CaptureModeEnum Mode { set => _captureMode = value; }

        // A wall 150 deep across the default 120° sector; wider than 104 is a crossing.
        public void Feed(double time, double halfWidth, double depth = 150)
        {
            var frame = new LaserScannerFrameModel { Timestamp = time };
            for (var x = -halfWidth; x <= halfWidth; x += 10)
                frame.Lines[0].Add(new Point3D<double>(x, depth));
            ProcessFrame(frame);
        }

        // Frames go on until an event comes, since each is handled on its own task.
        public bool FeedUntilEvent(ref double time, double halfWidth, double depth = 150)
        {
            // Feeds at most 40 frames, 0.1 apart in time and 50 ms apart in real time. Returning
            // true needs exactly one event. The time is passed by reference so the caller's clock
            // keeps running.
            for (var i = 0; i < 40 && Events.Count == 0; i++, time += 0.1)
            {
                Feed(time, halfWidth, depth);
                Thread.Sleep(50);
            }
            return Events.Count == 1;
        }

        /// <summary>
        /// Waits up to 2 s for the base class's _crossingHandler tuple to hold this frame's
        /// timestamp in Item2.
        /// </summary>
        public bool Handled(double time) => SpinWait.SpinUntil(() => _crossingHandler.Item2 == time, 2000);
    }

    [Fact]
    public void MultiSensorReportsACrossingThatHoldsLongerThanTheTimeout()
    {
        var sensor = new Sensor(CaptureModeEnum.cmSTOPPED);
        var time = 5000.0; // past the first hour of capture

        // While stopped, a lasting crossing is reported once as true. The three frames that follow
        // add no second event.
        Assert.True(sensor.FeedUntilEvent(ref time, 100));
        for (var i = 0; i < 3; i++, time += 0.1)
            sensor.Feed(time, 100);
        Thread.Sleep(200);
        Assert.Equal(new[] { true }, sensor.Events);

        sensor.Events.Clear();
        // While started, a clear sector is reported as false.
        sensor.Mode = CaptureModeEnum.cmSTARTED;
        Assert.True(sensor.FeedUntilEvent(ref time, 20));
        Assert.False(sensor.Events[0]);

        // (±5, 12.2) lie 22.3° either side of the axis, inside a 45° sector.
        var narrow = new Sensor(CaptureModeEnum.cmSTOPPED, new() { LaserScannerCalibrations = { IntersectionSensorSectorAngle = 45, MaxY = 30 } });
        Assert.True(narrow.FeedUntilEvent(ref time, 5, 12.2));

        // MaxY 0 stands for 8000 in the Y range too: a wall 1000 deep and 3000 wide is 10.8% of the sector.
        var deepest = new Sensor(CaptureModeEnum.cmSTOPPED, new() { LaserScannerCalibrations = { MaxY = 0 } });
        Assert.True(deepest.FeedUntilEvent(ref time, 1500, 1000));
    }

    [Fact]
    public void MultiSensorIgnoresACrossingThatDoesNotHoldAndAClearSectorWhileStopped()
    {
        var flicker = new Sensor(CaptureModeEnum.cmSTOPPED);
        var clear = new Sensor(CaptureModeEnum.cmSTOPPED);
        var deepest = new Sensor(CaptureModeEnum.cmSTOPPED, new() { LaserScannerCalibrations = { MaxY = 0 } });

        for (var i = 0; i < 6; i++)
        {
            // The frames alternate crossing and clear every 0.15, and each is awaited through
            // Handled before the next. No crossing therefore holds long enough.
            flicker.Feed(1 + i * 0.15, i % 2 == 0 ? 100 : 20);
            Assert.True(flicker.Handled(1 + i * 0.15));
            clear.Feed(1 + i * 0.15, 20);
            // A negative half width feeds empty frames.
            deepest.Feed(1 + i * 0.15, -1);
        }
        Thread.Sleep(200);

        Assert.Empty(flicker.Events);
        Assert.Empty(clear.Events);
        Assert.Empty(deepest.Events);
    }

    // Contours

    [Fact]
    public void BaseContoursAreSavedLoadedAndReflected()
    {
        var first = new ContourBase { Timestamp = 1.5 };
        first.Lines[0].AddRange(new Point2D<double>[] { new(1, 2), new(3.5, 4) });
        first.Lines.Add(new List<Point2D<double>> { new(7, 8) });
        var second = new ContourBase { Timestamp = 2 };
        second.Lines[0].Add(new Point2D<double>(10, 0));
        var format = new ContourBaseFormat { Contours = { first, second } };
        var path = Path.Combine(_dir, "contours.base");
        format.SaveToFile(path);

        var loaded = new ContourBaseFormat();
        loaded.LoadFromFile(path);
        string Lines() => string.Join(" | ", loaded.Contours.Select(c => string.Join(" / ", c.Lines.Select(Text))));

        Assert.Equal("(1,2,0) (3.5,4,0) / (7,8,0) | (10,0,0)", Lines());
        // X in each first line becomes 10 minus X, 10 being the largest X. The point in the second
        // line keeps 7.
        loaded.Reflect(ReflectionType.X);
        Assert.Equal("(9,2,0) (6.5,4,0) / (7,8,0) | (0,0,0)", Lines());
        loaded.Reflect(ReflectionType.Z);
        // Reflecting on Z reverses the order of the contours.
        Assert.Equal(new[] { 2, 1.5 }, loaded.Contours.Select(c => c.Timestamp));
    }

    [Fact]
    public void CcpContoursKeepWholeCoordinatesAndIntensityAndIgnoreOtherSignatures()
    {
        var contour = new ContourCcp { Timestamp = 0.25 };
        contour.Lines[0].AddRange(new Point2D<double>[] { new(-100, 200, 50), new(300.7, -4, 255) });
        var format = new ContourCcpFormat { Contours = { contour, new ContourCcp { Timestamp = 9 } } };
        var path = Path.Combine(_dir, "contours.ccp");
        format.SaveToFile(path);
        var basePath = Path.Combine(_dir, "contours.base");
        new ContourBaseFormat { Contours = { new ContourBase() } }.SaveToFile(basePath);

        var loaded = new ContourCcpFormat();
        loaded.LoadFromFile(path);
        var other = new ContourCcpFormat { Contours = { contour } };
        other.LoadFromFile(basePath);

        // The length is the signature, the count, then per contour a timestamp and a 2-byte point
        // count, with 5 bytes per point.
        Assert.Equal(8 + 4 + (8 + 2 + 2 * 5) + (8 + 2), new FileInfo(path).Length);
        Assert.Equal(new[] { 0.25, 9 }, loaded.Contours.Select(c => c.Timestamp));
        // 300.7 is stored as 300: cut, not rounded.
        Assert.Equal("(-100,200,50) (300,-4,255)", Text(loaded.Contours[0].Lines[0]));
        Assert.Empty(loaded.Contours[1].Lines[0]);
        // Loading a file with another signature leaves the existing contours in place, down to the
        // same object.
        Assert.Same(contour, Assert.Single(other.Contours));
        loaded.Reflect(ReflectionType.Y);
        // Y becomes 200 minus Y, 200 being the largest Y: 200 gives 0 and -4 gives 204.
        Assert.Equal("(-100,0,50) (300,204,255)", Text(loaded.Contours[0].Lines[0]));

        // Contours of other types are left out of the file and of its count.
        new ContourCcpFormat { Contours = { new ContourBase(), contour } }.SaveToFile(path);
        loaded.LoadFromFile(path);
        Assert.Equal(new[] { 0.25 }, loaded.Contours.Select(c => c.Timestamp));
    }

    // Console and network tools

    [Fact]
    public void ColoredConsoleWritesEachLineWithTheElapsedTimeWhenAsked()
    {
        var output = new StringWriter();
        var console = System.Console.Out;
        // Console output is captured and restored in finally, along with Enable, so a failure
        // cannot leave the console redirected or muted.
        System.Console.SetOut(output);
        try
        {
            ColoredConsole.StartStopWatch();
            ColoredConsole.WriteInfo("info");
            ColoredConsole.WriteSuccess("success", true);
            ColoredConsole.WriteWarning("warning");
            ColoredConsole.Enable = false;
            ColoredConsole.WriteError("hidden");
            ColoredConsole.Enable = true;
            ColoredConsole.StopStopWatch();
            ColoredConsole.WriteError("error", true);
        }
        finally
        {
            ColoredConsole.Enable = true;
            System.Console.SetOut(console);
        }

        // Only WriteSuccess, passed true while the stopwatch runs, carries the elapsed time. The
        // muted line is absent, and after StopStopWatch the true flag adds nothing.
        Assert.Matches(@"^info\r?\nsuccess \(\d+(\.\d+)? sec\)\r?\nwarning\r?\nerror\r?\n$", output.ToString());
    }

    [Fact]
    public void Host2BroadcastSetsTheLastByteOfAnIPv4Address()
    {
        Assert.Equal("10.1.2.255", NetworkTools.Host2Broadcast("10.1.2.3"));
        // Text that is not an address gives the all-ones broadcast.
        Assert.Equal("255.255.255.255", NetworkTools.Host2Broadcast("not an address"));
    }
}
