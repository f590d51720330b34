/*
 * Saves contour data in the BCP, CCP, base, SSC and multi-sensor formats and reads it back, either
 * through Processor or through a format's own LoadFromFile. The checks cover coordinates,
 * intensities, timestamps, headers and extra lines. The tests also cover Processor on an unknown
 * extension, the X/Y/Z reflections, ToBcp, and how a format filters a list that holds mixed
 * contour types. Results are compared through Dump, a one-line text form. Files go into a
 * temporary directory owned by the test class instance.
 */
using SyreRix.FormatProcessor;
using SyreRix.FormatProcessor.Extensions;
using SyreRix.FormatProcessor.Interfaces;
using SyreRix.FormatProcessor.Models;
using SyreRix.FormatProcessor.Shared;
using Xunit;

namespace ScanSystem.Tests;

public class SyreRixTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test writes into its own fresh directory,
    /// which Dispose deletes recursively.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("syrerix").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    private string PathOf(string name) => Path.Combine(_dir, name);

    /// <summary>
    /// Turns x,y pairs into points whose intensities run 5, 15, 25…; for example, Line(2, 1, 5, 4)
    /// gives (2,1,5) and (5,4,15). A trailing odd value is dropped by the integer division.
    /// </summary>
    private static List<Point2D> Line(params double[] xy) =>
        Enumerable.Range(0, xy.Length / 2).Select(i => new Point2D(xy[2 * i], xy[2 * i + 1], (byte)(10 * i + 5))).ToList();

    /// <summary>
    /// Formats contours as "timestamp: x,y x,y / next line", separated by " | ". Timestamps show at
    /// most six decimals, so 0.02 prints as "0.02".
    /// </summary>
    private static string Dump(IContour2DFormat format) =>
        string.Join(" | ", format.Contours.Select(c => $"{c.Timestamp:0.######}: " +
            string.Join(" / ", c.Lines.Select(l => string.Join(" ", l.Select(p => $"{p.X},{p.Y}"))))));

    [Fact]
    public void BcpKeepsHalfStepsAndRebuildsTimestampsFromIntervals()
    {
        // FrameInterval is added up on load: 0, then 20000 → 0.02, then +30000 → 0.05. This shows
        // that 1,000,000 interval units make one second of timestamp.
        var bcp = new ContourBcpFormat { Contours = new List<IContour2D>
        {
            new ContourBcp { PacketCounter = 1, FrameInterval = 0, Lines = { [0] = Line(0, 3.5, 10, 7) } },
            new ContourBcp { PacketCounter = 2, FrameInterval = 20000, Delta = 1.5f, Calibration = 3, Lines = { [0] = Line(4, 0.5) } },
            new ContourBcp { PacketCounter = 3, FrameInterval = 30000, Lines = { [0] = Line(1, 1) } },
        } };
        bcp.SaveToFile(PathOf("a.bcp"));

        var loaded = new Processor(PathOf("a.bcp")).Parse();

        Assert.IsType<ContourBcpFormat>(loaded);
        // The half steps 3.5 and 0.5 survive the round trip.
        Assert.Equal("0: 0,3.5 10,7 | 0.02: 4,0.5 | 0.05: 1,1", Dump(loaded));
        var second = (ContourBcp)loaded.Contours[1];
        // Delta and Calibration, which do not appear in Dump, are checked directly.
        Assert.Equal((2u, 20000u, 1.5f, (ushort)3), (second.PacketCounter, second.FrameInterval, second.Delta, second.Calibration));
    }

    [Fact]
    public void CcpRoundTripKeepsTimestampsSignedCoordinatesAndIntensity()
    {
        var ccp = new ContourCcpFormat { Contours = new List<IContour2D>
        {
            new ContourCcp { Timestamp = 1.25, Lines = { [0] = Line(-120, 300, 5, -7) } },
            new ContourCcp { Timestamp = 1.5, Lines = { [0] = Line(42, 43) } },
        } };
        ccp.SaveToFile(PathOf("a.ccp"));

        var loaded = new Processor(PathOf("A.CCP".ToLower())).Parse();

        Assert.IsType<ContourCcpFormat>(loaded);
        // Negative coordinates come back with their signs.
        Assert.Equal("1.25: -120,300 5,-7 | 1.5: 42,43", Dump(loaded));
        Assert.Equal(new byte[] { 5, 15 }, loaded.Contours[0].Lines[0].Select(p => p.Intensity));
    }

    [Fact]
    public void BaseAndSscRoundTripSeveralLinesUnderTheirOwnSignature()
    {
        // Each pair saves with one of the two formats, then loads the file once with the same
        // format and once with the other format.
        foreach (var (format, reader) in new (ContourBaseFormat, ContourBaseFormat)[]
                 { (new ContourBaseFormat(), new ContourSscFormat()), (new ContourSscFormat(), new ContourBaseFormat()) })
        {
            format.Contours.Add(new ContourBase { Timestamp = 0.5, Lines = { [0] = Line(1.5, 2.25) } });
            // The first contour gets two more lines, so it holds three in total.
            format.Contours[0].Lines.AddRange(new[] { Line(3, 4, 5, 6), Line(-1, -2) });
            format.Contours.Add(new ContourBase { Timestamp = 0.75, Lines = { [0] = Line(7, 8) } });
            // The path is built from the format's tag, so the two formats write to different
            // files.
            var path = PathOf(format.Tag + ".dat");
            format.SaveToFile(path);

            // A new instance of the writing format's own type must read the file back exactly.
            var again = (ContourBaseFormat)Activator.CreateInstance(format.GetType());
            again.LoadFromFile(path);
            reader.LoadFromFile(path);

            Assert.Equal("0.5: 1.5,2.25 / 3,4 5,6 / -1,-2 | 0.75: 7,8", Dump(again));
            // The other format loads no contours from a file written under a different signature.
            Assert.Empty(reader.Contours);
        }
    }

    [Theory]
    [InlineData(1, 65000)]
    [InlineData(2, 70000)]
    public void MultiSensorRoundTripKeepsHeaderAndLinesForEachVersion(int version, int maxDistance)
    {
        // Version 1 is saved with a MaxDistance of 65000 and version 2 with 70000.
        var format = new ContourMultiSensorFormat(version)
        {
            SectorAngle = 90, MinDistance = 100, MaxDistance = maxDistance, ThresholdWeight = 7,
            MaxDeltaSpeed = 2.5, IsReversedDirection = true,
            Contours = new List<IContour2D>
            {
                new ContourMultiSensor { Timestamp = 1500, Lines = { [0] = Line(1, 2) } },
                new ContourMultiSensor { Timestamp = 1520, Lines = { [0] = Line(3, 4) } },
            }
        };
        format.Contours[1].Lines.Add(Line(5, 6, 7, 8));
        format.SaveToFile(PathOf("m.bin"));

        // The version is handed to Processor so that it reads the file as the same version it was
        // written in.
        var loaded = (ContourMultiSensorFormat)new Processor(PathOf("m.bin"), version).Parse();

        Assert.Equal((90, 100, maxDistance, 7, 2.5, true),
            ((int)loaded.SectorAngle, loaded.MinDistance, loaded.MaxDistance, (int)loaded.ThresholdWeight, loaded.MaxDeltaSpeed, loaded.IsReversedDirection));
        Assert.Equal("1500: 1,2 | 1520: 3,4 / 5,6 7,8", Dump(loaded));
    }

    [Fact]
    public void ProcessorGivesNothingForAnUnknownExtension()
    {
        File.WriteAllText(PathOf("a.txt"), "text");

        // For an extension Processor does not know, both Parse and Reflect return null rather than
        // throwing.
        Assert.Null(new Processor(PathOf("a.txt")).Parse());
        Assert.Null(new Processor(PathOf("a.txt")).Reflect());
    }

    [Fact]
    public void ReflectActsOnTheLoadedFile()
    {
        var ccp = new ContourCcpFormat { Contours = new List<IContour2D>
        {
            new ContourCcp { Timestamp = 1, Lines = { [0] = Line(2, 1, 5, 4) } },
            new ContourCcp { Timestamp = 2, Lines = { [0] = Line(9, 3) } },
        } };
        ccp.SaveToFile(PathOf("r.ccp"));

        // On X, each value becomes the largest X minus itself: with a largest X of 9, 2 → 7, 5 → 4
        // and 9 → 0. Each intensity stays with its point.
        var reflected = new Processor(PathOf("r.ccp")).Reflect(ReflectionType.X);
        Assert.Equal("1: 7,1 4,4 | 2: 0,3", Dump(reflected));
        Assert.Equal(new byte[] { 5, 15 }, reflected.Contours[0].Lines[0].Select(p => p.Intensity));
        // On Y, the same happens against the largest Y of 4 (1 → 3, 4 → 0, 3 → 1). On Z, the
        // contours swap their lines while each timestamp stays in place.
        Assert.Equal("1: 2,3 5,0 | 2: 9,1", Dump(new Processor(PathOf("r.ccp")).Reflect(ReflectionType.Y)));
        Assert.Equal("1: 9,3 | 2: 2,1 5,4", Dump(new Processor(PathOf("r.ccp")).Reflect(ReflectionType.Z)));
    }

    [Fact]
    public void BcpReflectedInTimeKeepsPacketCountersAscending()
    {
        var bcp = new ContourBcpFormat { Contours = new List<IContour2D>
        {
            new ContourBcp { PacketCounter = 1, Lines = { [0] = Line(1, 1) } },
            new ContourBcp { PacketCounter = 2, Lines = { [0] = Line(2, 2) } },
        } };

        bcp.Reflect(ReflectionType.Z);

        // After reversing in time, the counters stay at 1, 2, and the first contour now holds the
        // former second line (X = 2).
        Assert.Equal(new uint[] { 1, 2 }, bcp.Contours.Cast<ContourBcp>().Select(c => c.PacketCounter));
        Assert.Equal(2, bcp.Contours[0].Lines[0][0].X);
    }

    [Fact]
    public void ToBcpGivesEachContourTheGapBackToThePreviousOne()
    {
        var ccp = new ContourCcpFormat { Contours = new List<IContour2D>
        {
            new ContourCcp { Timestamp = 1.00, Lines = { [0] = Line(5, 1, 8, 2) } },
            new ContourCcp { Timestamp = 1.02, Lines = { [0] = Line(-3, 1) } },
            new ContourCcp { Timestamp = 1.05, Lines = { [0] = Line(4, 4) } },
            new ContourCcp { Timestamp = 1.06 },
        } };

        var bcp = ccp.ToBcp();

        // Each interval is the gap to the previous timestamp in millionths of a second: 1.02 −
        // 1.00 → 20000, and 1.05 − 1.02 → 30000. The first contour gets 0.
        Assert.Equal(new uint[] { 0, 20000, 30000, 10000 }, bcp.Contours.Cast<ContourBcp>().Select(c => c.FrameInterval));
        Assert.Equal(new uint[] { 1, 2, 3, 4 }, bcp.Contours.Cast<ContourBcp>().Select(c => c.PacketCounter));
        // Timestamps of the new contours read 0. X values shift so that each contour's smallest X
        // becomes 0 (5,8 → 0,3), while Y is unchanged. The fourth contour has no points.
        Assert.Equal("0: 0,1 3,2 | 0: 0,1 | 0: 0,4 | 0: ", Dump(bcp));
    }

    [Fact]
    public void BcpAndCcpSaveCountOnlyTheContoursOfTheirOwnType()
    {
        // The list mixes contour types: the BCP file keeps only the first and third contours (the
        // third's interval of 20000 gives 0.02), and the CCP file keeps only the middle one.
        var contours = new List<IContour2D>
        {
            new ContourBcp { PacketCounter = 1, Lines = { [0] = Line(1, 2) } },
            new ContourCcp { Timestamp = 1, Lines = { [0] = Line(3, 4) } },
            new ContourBcp { PacketCounter = 2, FrameInterval = 20000, Lines = { [0] = Line(5, 6) } },
        };
        new ContourBcpFormat { Contours = contours }.SaveToFile(PathOf("m.bcp"));
        new ContourCcpFormat { Contours = contours }.SaveToFile(PathOf("m.ccp"));

        Assert.Equal("0: 1,2 | 0.02: 5,6", Dump(new Processor(PathOf("m.bcp")).Parse()));
        Assert.Equal("1: 3,4", Dump(new Processor(PathOf("m.ccp")).Parse()));
    }
}
