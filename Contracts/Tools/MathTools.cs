/*
 * Geometry helpers for scanner points. Matrix stores doubles in m indexed [row, column], with
 * SizeY rows and SizeX columns; its flat arrays, ToArray and the double[] constructors use
 * row-major order, and ReadXml/WriteXml store one element per row. The point classes raise
 * PropertyChanged on every setter. Matrix.Transform methods change a point in place, while
 * Normalize, Transform2D and Transform3D build new point lists and leave the inputs unchanged.
 * Series.GetMedian works on plain float sequences.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace Contracts.Tools
{
    public static class MathTools
    {
        /// <summary>
        /// Dense matrix whose storage array m is sized [SizeY, SizeX]. The rotation builders use a
        /// layout that matches the row-vector products in Transform, where a point times the matrix
        /// gives the result, while Transform3x3 multiplies the matrix by a column vector.
        /// </summary>
        public class Matrix : IXmlSerializable
        {
            /// <summary>
            /// The default size is 3 by 3, all zeros; XmlSerializer needs this parameterless
            /// constructor before ReadXml resizes the matrix.
            /// </summary>
            public Matrix() :
                this(3)
            {
            }

            public Matrix(int size) :
                this(size, size)
            {
            }

            /// <summary>
            /// Arguments are the column count, then the row count, but m is allocated rows first.
            /// </summary>
            public Matrix(int sizeX, int sizeY)
            {
                m = new double[sizeY, sizeX];
                SizeX = sizeX;
                SizeY = sizeY;
            }

            private double[,] m;

            /// <summary>
            /// Despite the parameter names, the first index is the row (0 to SizeY-1) and the
            /// second is the column, the same order that Mult and Transform use.
            /// </summary>
            public double this[int x, int y]
            {
                get { return m[x, y]; }
                set { m[x, y] = value; }
            }

            /// <summary>
            /// Flat index in row-major ToArray order; for 3x3, index 5 maps to m[1, 2].
            /// </summary>
            public double this[int index]
            {
                get { return m[index / SizeX, index - (index / SizeX) * SizeX]; }
                set { m[index / SizeX, index - (index / SizeX) * SizeX] = value; }
            }

            /// <summary>
            /// Keeps the caller's array without copying; its first dimension gives SizeY.
            /// </summary>
            public Matrix(double[,] matrix)
            {
                m = matrix;
                SizeY = matrix.GetLength(0);
                SizeX = matrix.GetLength(1);
            }

            public Matrix(double[] matrix, int size) :
                this(matrix, size, size)
            {
            }

            /// <summary>
            /// matrix is read row-major and needs at least sizeX*sizeY items; with sizeX 2 and
            /// sizeY 3, item 3 lands in row 1, column 1.
            /// </summary>
            public Matrix(double[] matrix, int sizeX, int sizeY) :
                this(sizeX, sizeY)
            {
                Create(matrix);
            }

            /// <summary>
            /// Copies the first SizeX*SizeY items of a row-major array into m, which must already
            /// have the current sizes. A shorter array throws IndexOutOfRangeException, and extra
            /// items are ignored.
            /// </summary>
            private void Create(double[] matrix)
            {
                // загрузка элементов матрицы
                for (int i = 0; i <= SizeY - 1; i++)
                {
                    for (int j = 0; j <= SizeX - 1; j++)
                    {
                        m[i, j] = matrix[i * SizeX + j];
                    }
                }
            }

            /// <summary>
            /// Sets 1 where the row equals the column and 0 elsewhere; for a non-square matrix the
            /// ones stop at the shorter side.
            /// </summary>
            public void SetIdentity()
            {
                for (int i = 0; i <= SizeY - 1; i++)
                {
                    for (int j = 0; j <= SizeX - 1; j++)
                    {
                        m[i, j] = (i == j) ? 1 : 0;
                    }
                }
            }

            [Obsolete]
            public void Mult(double value)
            {
                for (int i = 0; i <= SizeY - 1; i++)
                {
                    for (int j = 0; j <= SizeX - 1; j++)
                    {
                        m[i, j] *= value;
                    }
                }
            }


            // преобразование в 1-мерный массив (как в C++ float *f[16]; - нельзя)
            public double[] ToArray()
            {
                // Size is SizeX*SizeY, and the loop inverts Create, so new Matrix(a.ToArray(),
                // a.SizeX, a.SizeY) rebuilds a's values in a fresh array.
                var f = new double[Size];
                // загрузка элементов матрицы
                for (int i = 0; i <= SizeY - 1; i++)
                {
                    for (int j = 0; j <= SizeX - 1; j++)
                    {
                        f[i * SizeX + j] = m[i, j];
                    }
                }

                return f;
            }

            [Obsolete]
            public static double[,] Mult(double[,] a, double[,] b)
            {
                var c = new double[a.GetLength(0), b.GetLength(1)];
                if (a.GetLength(1) == b.GetLength(0))
                {
                    for (int i = 0; i < a.GetLength(0); i++)
                    {
                        for (int j = 0; j < b.GetLength(1); j++)
                        {
                            for (int k = 0; k < b.GetLength(0); k++)
                            {
                                c[i, j] += a[i, k] * b[k, j];
                            }
                        }
                    }
                }

                return c;
            }

            /// <summary>
            /// The result has a's rows (SizeY) and b's columns (SizeX).
            /// </summary>
            public static Matrix Mult(Matrix a, Matrix b)
            {
                var c = new Matrix(b.SizeX, a.SizeY);
                // c starts at zero, which the += accumulation relies on, and mismatched inner
                // sizes skip the loops and return that zero matrix. For a with 2 rows and 3
                // columns and b with 3 rows and 1 column, c has 2 rows and 1 column, and c[i,0]
                // sums a[i,k]*b[k,0] over k = 0..2.
                if (a.SizeX == b.SizeY)
                {
                    for (int i = 0; i < a.SizeY; i++)
                    {
                        for (int j = 0; j < b.SizeX; j++)
                        {
                            for (int k = 0; k < a.SizeX; k++)
                            {
                                c[i, j] += a[i, k] * b[k, j];
                            }
                        }
                    }
                }

                return c;
            }

            [Obsolete]
            public static void Sum(ref double[,] a, double[] b)
            {
                if (a.GetLength(0) == b.Length)
                {
                    for (int i = 0; i < a.GetLength(0); i++)
                    {
                        for (int j = 0; j < a.GetLength(1); j++)
                        {
                            a[i, j] += b[i];
                        }
                    }
                }
            }

            public override string ToString()
            {
                // Values appear row-major, rounded to 5 decimals and formatted in the current
                // culture, each followed by a space, so the text has a trailing space and no row
                // breaks.
                var sb = new StringBuilder();
                foreach (double value in this.ToArray())
                    sb.AppendFormat("{0} ", Math.Round(value, 5));
                return sb.ToString();
            }

            [Obsolete]
            public void Trans()
            {
                // Builds the transposed array with the sizes swapped and then replaces m, so an
                // array passed to the Matrix(double[,]) constructor no longer tracks this matrix.
                var T = new double[SizeX, SizeY];
                for (int i = 0; i <= SizeY - 1; i++)
                {
                    for (int j = 0; j <= SizeX - 1; j++)
                    {
                        T[j, i] = m[i, j];
                    }
                }

                m = T;
                (SizeX, SizeY) = (SizeY, SizeX);
            }

            public System.Xml.Schema.XmlSchema GetSchema()
            {
                // No schema is supplied; serialization goes through ReadXml and WriteXml alone.
                return null;
            }


            /// <summary>
            /// Expects the reader on the matrix's own start element and remembers its name. Each
            /// element met before a node with that same name becomes one row, whose attribute
            /// values are taken by position and parsed with the invariant culture; SizeX comes from
            /// the last row read. Example: &lt;M&gt;&lt;Y0 X0="1" X1="2"/&gt;&lt;Y1 X0="3"
            /// X1="4"/&gt;&lt;/M&gt; yields 2 rows, 2 columns and values 1, 2, 3, 4.
            /// </summary>
            public void ReadXml(System.Xml.XmlReader reader)
            {
                var values = new List<double>();
                string attr = reader.Name;
                SizeY = 0;
                while (reader.Read() && reader.Name != attr)
                {
                    // Whitespace and other non-element nodes are not rows.
                    if (reader.NodeType != System.Xml.XmlNodeType.Element)
                        continue;
                    SizeX = reader.AttributeCount;
                    for (int i = 0; i < reader.AttributeCount; i++)
                    {
                        values.Add(double.Parse(reader.GetAttribute(i), System.Globalization.CultureInfo.InvariantCulture));
                    }
                    SizeY++;
                }
                // The loop stops on the closing tag, and this Read steps past it so the caller
                // continues with the next node.
                reader.Read();
                m = new double[SizeY, SizeX];
                Create(values.ToArray());
            }

            /// <summary>
            /// Writes only the row elements Y0, Y1, ..., each with attributes X0, X1, ... holding
            /// invariant-culture values. The sizes are not written, because ReadXml recounts them
            /// from the rows and attributes.
            /// </summary>
            public void WriteXml(System.Xml.XmlWriter writer)
            {
                for (int i = 0; i < SizeY; i++)
                {
                    writer.WriteStartElement($"Y{i}");
                    for (int j = 0; j < SizeX; j++)
                    {
                        writer.WriteAttributeString($"X{j}", m[i, j].ToString(System.Globalization.CultureInfo.InvariantCulture));
                    }

                    writer.WriteEndElement();
                }
            }

            [XmlIgnore()]
            public int Size => SizeX * SizeY;

            public int SizeX { get; set; }

            public int SizeY { get; set; }

            [XmlIgnore()]
            public bool IsSquare => SizeX == SizeY;

            /// <summary>
            /// Angles are in radians, as Math.Cos and Math.Sin take them. In the 4 by 4 homogeneous
            /// matrix, X is kept, row 1 holds cos, sin and row 2 holds -sin, cos, the layout for a
            /// row vector times the matrix.
            /// </summary>
            public static Matrix CreateRotationX(double angle)
            {
                double cos = Math.Cos(angle);
                double sin = Math.Sin(angle);
                return new Matrix(new[] { 1, 0, 0, 0, 0, cos, sin, 0, 0, -sin, cos, 0, 0, 0, 0, 1 }, 4);
            }

            /// <summary>
            /// Row 0 holds cos, 0, -sin and row 2 holds sin, 0, cos; through Transform(Point3D),
            /// the point (1,0,0) at an angle of pi/2 goes to about (0,0,-1).
            /// </summary>
            public static Matrix CreateRotationY(double angle)
            {
                double cos = Math.Cos(angle);
                double sin = Math.Sin(angle);
                return new Matrix(new[] { cos, 0, -sin, 0, 0, 1, 0, 0, sin, 0, cos, 0, 0, 0, 0, 1 }, 4);
            }

            /// <summary>
            /// Through Transform(Point3D), X becomes x*cos - y*sin and Y becomes x*sin + y*cos; at
            /// pi/2 the point (1,0,0) goes to about (0,1,0).
            /// </summary>
            public static Matrix CreateRotationZ(double angle)
            {
                double cos = Math.Cos(angle);
                double sin = Math.Sin(angle);
                return new Matrix(new[] { cos, sin, 0, 0, -sin, cos, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 }, 4);
            }

            /// <summary>
            /// The row-major fill gives rows (cos, -sin) and (sin, cos). Transform(Point2D)
            /// multiplies a row vector, so at pi/2 the point (1,0) goes to about (0,-1), the
            /// opposite turn from CreateRotationZ under Transform.
            /// </summary>
            public static Matrix Create2DRotation(double angle)
            {
                double cos = Math.Cos(angle);
                double sin = Math.Sin(angle);
                return new Matrix(new[] { cos, -sin, sin, cos }, 2);
            }

            /// <summary>
            /// Treats p as a row vector times the top-left 2 by 2 block, and the copy in pos keeps
            /// the old X for the Y line. p changes in place, raising PropertyChanged for X and then
            /// Y; Intensity is untouched.
            /// </summary>
            public void Transform(Point2D<double> p)
            {
                var pos = new Point2D<double>(p.X, p.Y);
                p.X = pos.X * m[0, 0] + pos.Y * m[1, 0];
                p.Y = pos.X * m[0, 1] + pos.Y * m[1, 1];
            }

            /// <summary>
            /// Uses only the top-left 3 by 3 block, so the last row and column of a 4 by 4
            /// rotation, including any translation there, play no part.
            /// </summary>
            public void Transform(Point3D<double> p)
            {
                var pos = new Point3D<double>(p.X, p.Y, p.Z);
                p.X = pos.X * m[0, 0] + pos.Y * m[1, 0] + pos.Z * m[2, 0];
                p.Y = pos.X * m[0, 1] + pos.Y * m[1, 1] + pos.Z * m[2, 1];
                p.Z = pos.X * m[0, 2] + pos.Y * m[1, 2] + pos.Z * m[2, 2];
            }

            /// <summary>
            /// Projective map on the column vector (x, y, 1): each output is a row of m times that
            /// vector, divided by the third row's result w. With the identity matrix w is 1 and p
            /// is unchanged; with m[0,2] = 5 and otherwise the identity, X moves by 5. A zero w
            /// gives infinity or NaN, as double division does.
            /// </summary>
            public void Transform3x3(Point2D<double> p)
            {
                var pos = new Point2D<double>(p.X, p.Y);
                p.X = (pos.X * m[0, 0] + pos.Y * m[0, 1] + m[0, 2]) / (pos.X * m[2, 0] + pos.Y * m[2, 1] + m[2, 2]);
                p.Y = (pos.X * m[1, 0] + pos.Y * m[1, 1] + m[1, 2]) / (pos.X * m[2, 0] + pos.Y * m[2, 1] + m[2, 2]);
            }
        }

        /// <summary>
        /// Observable 2D point with an intensity byte. Equality compares X, Y and Intensity by
        /// value, and the hash code is taken from the text of those three values.
        /// </summary>
        public class Point2D<T> : System.ComponentModel.INotifyPropertyChanged, IEquatable<Point2D<T>>
            where T : struct
        {
            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

            private T _x;
            public T X
            {
                get { return _x; }
                set
                {
                    _x = value;
                    this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(X)));
                }
            }

            private T _y;
            public T Y
            {
                get { return _y; }
                set
                {
                    _y = value;
                    this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(Y)));
                }
            }

            private byte _intensity;
            public byte Intensity
            {
                get { return _intensity; }
                set
                {
                    _intensity = value;
                    this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(Intensity)));
                }
            }

            public Point2D() :
                this(default(T), default(T))
            {
            }
            /// <summary>
            /// Chains to the three-argument constructor with intensity 0, then sets X and Y a
            /// second time with the same values.
            /// </summary>
            public Point2D(T x, T y) :
                this(x, y, 0)
            {
                X = x;
                Y = y;
            }

            public Point2D(T x, T y, byte intensity)
            {
                X = x;
                Y = y;
                Intensity = intensity;
            }

            public override bool Equals(object obj) => Equals(obj as Point2D<T>);
            public bool Equals(Point2D<T> other)
            {
                // Null, which includes Equals(object) called with a different type, is unequal.
                if (other != null && other.X.Equals(X) && other.Y.Equals(Y) && other.Intensity == Intensity)
                {
                    return true;
                }
                return false;
            }
            public override int GetHashCode() => $"{X}, {Y}, {Intensity}".GetHashCode();
            public override string ToString() => $"(X:{X}, Y:{Y})";
        }

        /// <summary>
        /// Observable 3D point with an intensity byte. It does not override Equals or GetHashCode,
        /// so two instances compare by reference.
        /// </summary>
        public class Point3D<T> : System.ComponentModel.INotifyPropertyChanged
            where T : struct
        {
            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

            private T _x;
            public T X
            {
                get { return _x; }
                set
                {
                    this._x = value;
                    this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(X)));
                }
            }

            private T _y;
            public T Y
            {
                get { return _y; }
                set
                {
                    this._y = value;
                    this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(Y)));
                }
            }

            private T _z;
            public T Z
            {
                get { return _z; }
                set
                {
                    this._z = value;
                    this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(Z)));
                }
            }

            private byte _intensity;
            public byte Intensity
            {
                get { return _intensity; }
                set
                {
                    this._intensity = value;
                    this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(Intensity)));
                }
            }

            public Point3D() :
                this(default(T), default(T), default(T))
            {
            }
            public Point3D(T x, T y, T z) :
                this(x, y, z, 0)
            {
            }
            /// <summary>
            /// This two-value form leaves Z at default(T), which is 0 for double.
            /// </summary>
            public Point3D(T x, T y) :
                this(x, y, default(T), 0)
            {
            }
            public Point3D(T x, T y, T z, byte intensity)
            {
                X = x;
                Y = y;
                Z = z;
                Intensity = intensity;
            }

            public override string ToString() => $"(X:{X}, Y:{Y}, Z:{Z})";
        }

        /// <summary>
        /// Observable pair of an angle and a radius with an intensity byte; nothing in this class
        /// converts it to Cartesian form or fixes its units.
        /// </summary>
        public class SphericPointModel<T> : System.ComponentModel.INotifyPropertyChanged
            where T : struct
        {
            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

            private T _angle;
            public T Angle
            {
                get { return _angle; }
                set
                {
                    _angle = value;
                    this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(Angle)));
                }
            }

            private T _radius;
            public T Radius
            {
                get { return _radius; }
                set
                {
                    _radius = value;
                    this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(Radius)));
                }
            }

            private byte _intensity;
            public byte Intensity
            {
                get { return _intensity; }
                set
                {
                    _intensity = value;
                    this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(Intensity)));
                }
            }

            public SphericPointModel() :
                this(default(T), default(T))
            {
            }

            public SphericPointModel(T a, T r) :
                this(a, r, default(byte))
            {
            }

            public SphericPointModel(T a, T r, byte intensity)
            {
                Angle = a;
                Radius = r;
                Intensity = intensity;
            }

            public override string ToString() => $"(Angle:{Angle}, Radius:{Radius})";
        }

        /// <summary>
        /// Per-axis settings read by TransformPoint2D, applied in this order: mirror about the
        /// list's midrange, negate, then add the integer shift.
        /// </summary>
        public class Transformation2D
        {
            public bool MirrorX { get; set; }

            public bool InvertX { get; set; }

            public int ShiftX { get; set; }

            public bool MirrorY { get; set; }

            public bool InvertY { get; set; }

            public int ShiftY { get; set; }
        }

        /// <summary>
        /// Adds the Z settings, which TransformPoint3D applies in the same order.
        /// </summary>
        public class Transformation3D : Transformation2D
        {
            public bool MirrorZ { get; set; }

            public bool InvertZ { get; set; }

            public int ShiftZ { get; set; }
        }

        /// <summary>
        /// Returns new points with the smallest Y moved to 0 and X moved by the midpoint of its
        /// range, or by its minimum when centeredX is false. Example: X in [2, 10] and Y in [5, 9]
        /// give X in [-4, 4] and Y in [0, 4] when centered, and X in [0, 8] otherwise. Null or
        /// empty input gives an empty list.
        /// </summary>
        public static List<Point2D<double>> Normalize(List<Point2D<double>> inputPoints, bool centeredX = true)
        {
            var result = new List<Point2D<double>>();
            if (inputPoints != null && inputPoints.Any())
            {
                var minY = inputPoints.Min(p => p.Y);
                var maxX = inputPoints.Max(p => p.X);
                var minX = inputPoints.Min(p => p.X);
                var shift = (maxX + minX) / 2;
                if (!centeredX)
                {
                    shift = minX;
                }
                foreach (var p in inputPoints)
                {
                    result.Add(new Point2D<double>()
                    {
                        X = p.X - shift,
                        Y = p.Y - minY,
                        Intensity = p.Intensity
                    });
                }
            }
            return result;
        }

        /// <summary>
        /// Moves each axis so its minimum becomes 0; null or empty input gives an empty list.
        /// </summary>
        public static List<Point3D<double>> Normalize(List<Point3D<double>> inputPoints)
        {
            var result = new List<Point3D<double>>();
            if (inputPoints != null && inputPoints.Any())
            {
                var minZ = inputPoints.Min(p => p.Z);
                var minY = inputPoints.Min(p => p.Y);
                var minX = inputPoints.Min(p => p.X);

                result = Normalize(inputPoints, minX, minY, minZ);
            }

            return result;
        }

        /// <summary>
        /// Subtracts offsets given by the caller, so passing the same offsets for several lists
        /// keeps them in one common frame. Intensity is copied.
        /// </summary>
        public static List<Point3D<double>> Normalize(List<Point3D<double>> inputPoints, double minX, double minY, double minZ)
        {
            var result = new List<Point3D<double>>();
            if (inputPoints != null && inputPoints.Any())
            {
                foreach (var p in inputPoints)
                {
                    result.Add(new Point3D<double>()
                    {
                        X = p.X - minX,
                        Y = p.Y - minY,
                        Z = p.Z - minZ,
                        Intensity = p.Intensity
                    });
                }
            }

            return result;
        }

        /// <summary>
        /// Min and max come from the whole list, so mirroring reflects about this list's own
        /// midrange. Unlike Normalize, an empty list makes Min throw InvalidOperationException, and
        /// null throws ArgumentNullException.
        /// </summary>
        public static List<Point2D<double>> Transform2D(List<Point2D<double>> inputPoints, Transformation2D transformation)
        {
            var result = new List<Point2D<double>>();
            var minX = inputPoints.Min(p => p.X);
            var maxX = inputPoints.Max(p => p.X);
            var minY = inputPoints.Min(p => p.Y);
            var maxY = inputPoints.Max(p => p.Y);
            foreach (var point in inputPoints)
            {
                result.Add(TransformPoint2D(point, transformation, minX, maxX, minY, maxY));
            }
            return result;
        }
        /// <summary>
        /// The order on each axis is mirror, negate, shift. Example with X range [2, 10]: x = 3
        /// mirrors to 9, negates to -9, and ShiftX 20 gives 11. The new point carries no Intensity,
        /// so it is 0.
        /// </summary>
        private static Point2D<double> TransformPoint2D(Point2D<double> point, Transformation2D transformation, double minX, double maxX, double minY, double maxY)
        {
            double x = point.X;
            if (transformation.MirrorX) { x = maxX + minX - x; }
            if (transformation.InvertX) { x *= -1; }
            x += transformation.ShiftX;
            double y = point.Y;
            if (transformation.MirrorY) { y = maxY + minY - y; }
            if (transformation.InvertY) { y *= -1; }
            y += transformation.ShiftY;

            return new Point2D<double>() { X = x, Y = y };
        }

        /// <summary>
        /// Works like Transform2D with Z added; empty or null input throws the same way.
        /// </summary>
        public static List<Point3D<double>> Transform3D(List<Point3D<double>> inputPoints, Transformation3D transformation)
        {
            var result = new List<Point3D<double>>();
            var minX = inputPoints.Min(p => p.X);
            var maxX = inputPoints.Max(p => p.X);
            var minY = inputPoints.Min(p => p.Y);
            var maxY = inputPoints.Max(p => p.Y);
            var minZ = inputPoints.Min(p => p.Z);
            var maxZ = inputPoints.Max(p => p.Z);

            foreach (var point in inputPoints)
            {
                result.Add(TransformPoint3D(point, transformation, minX, maxX, minY, maxY, minZ, maxZ));
            }
            return result;
        }

        /// <summary>
        /// Uses the same order as TransformPoint2D on each axis; Intensity is not copied.
        /// </summary>
        private static Point3D<double> TransformPoint3D(Point3D<double> point, Transformation3D transformation, double minX, double maxX, double minY, double maxY, double minZ, double maxZ)
        {
            double x = point.X;
            if (transformation.MirrorX) { x = maxX + minX - x; }
            if (transformation.InvertX) { x *= -1; }
            x += transformation.ShiftX;
            double y = point.Y;
            if (transformation.MirrorY) { y = maxY + minY - y; }
            if (transformation.InvertY) { y *= -1; }
            y += transformation.ShiftY;
            double z = point.Z;
            if (transformation.MirrorZ) { z = maxZ + minZ - z; }
            if (transformation.InvertZ) { z *= -1; }
            z += transformation.ShiftZ;
            return new Point3D<double>() { X = x, Y = y, Z = z };
        }

        public static class Series
        {
            /// <summary>
            /// Медиана (статистика)
            /// </summary>
            public static double? GetMedian(IEnumerable<float> inputPoints)
            {
                double? result = null;
                // Null or empty input gives null, and a single item gives that item. The input is
                // enumerated several times by Count, First and OrderBy, so it must yield the same
                // items on each pass.
                if (inputPoints != null && inputPoints.Count() > 0)
                {
                    result = inputPoints.First();
                    if (inputPoints.Count() > 1)
                    {
                        var data = inputPoints.OrderBy(x => x).ToList();
                        var mod = data.Count % 2;
                        // For an odd count, i is the middle index: {5, 1, 3} sorts to 1, 3, 5 and
                        // gives 3. For an even count, the two middle items at i-1 and i are
                        // averaged: {4, 1, 3, 2} gives (2 + 3) / 2 = 2.5, computed as a float
                        // average.
                        var i = (int)Math.Floor(data.Count / 2d);
                        if (mod > 0)
                        {
                            result = data.ElementAt(i);
                        }
                        else
                        {
                            result = data.Skip(i - 1).Take(2).Average();
                        }
                    }
                }

                return result;
            }
        }
    }
}
