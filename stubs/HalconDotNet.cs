// Stand-in for MVTec HALCON (HalconDotNet), a licensed vision library that no registry here serves.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace HalconDotNet
{
    public class HTuple
    {
        internal List<object> Values = new List<object>();

        public HTuple(params object[] values)
        {
            foreach (object value in values)
            {
                Values.AddRange(value is HTuple ? ((HTuple)value).Values : value is IEnumerable && !(value is string) ? ((IEnumerable)value).Cast<object>() : new[] { value });
            }
        }

        public HTuple this[int index] { get { return new HTuple(Values[index]); } }
        public double D { get { return Convert.ToDouble(Values[0]); } }
        public static implicit operator HTuple(double value) { return new HTuple(value); }
        public static implicit operator HTuple(string value) { return new HTuple(value); }
        public static implicit operator HTuple(int[] value) { return new HTuple(value); }
        public static implicit operator double(HTuple tuple) { return tuple.D; }
    }

    public class HObject
    {
        internal Bitmap Image;
        internal List<PointF[]> Lines = new List<PointF[]>();
    }

    public class HImage : HObject
    {
        internal int Channels;

        public void ReadImage(HTuple fileName)
        {
            Image = new Bitmap(fileName.Values[0].ToString());
            Channels = (Image.PixelFormat & PixelFormat.Indexed) != 0 ? 1 : 3;
        }

        public HTuple CountChannels()
        {
            return Channels;
        }

        public HImage Rgb1ToGray()
        {
            HImage gray = new HImage { Image = new Bitmap(Image.Width, Image.Height), Channels = 1 };
            for (int i = 0; i < Image.Width * Image.Height; i++)
            {
                int value = Gray(Image, i % Image.Width, i / Image.Width);
                gray.Image.SetPixel(i % Image.Width, i / Image.Width, Color.FromArgb(value, value, value));
            }
            return gray;
        }

        internal static int Gray(Bitmap image, int x, int y)
        {
            Color color = image.GetPixel(x, y);
            return (int)(0.299 * color.R + 0.587 * color.G + 0.114 * color.B);
        }
    }

    internal class CalibModel
    {
        internal HTuple CamParam;
        internal int XNum;
        internal List<double[]> Marks;
        internal Dictionary<int, List<double[]>> Observed = new Dictionary<int, List<double[]>>();
        internal double[] Camera { get { return CamParam.Values.Skip(1).Select(Convert.ToDouble).ToArray(); } }
    }

    public static class HOperatorSet
    {
        private static CalibModel Model(HTuple calibDataID)
        {
            return (CalibModel)calibDataID.Values[0];
        }

        /// <summary>
        /// Writes a plain list of mark coordinates as the description and a minimal PostScript
        /// page, not HALCON's calibration-plate description format.
        /// </summary>
        public static void GenCaltab(HTuple xNum, HTuple yNum, HTuple markDist, HTuple diameterRatio, HTuple calPlateDescr, HTuple calPlatePSFile)
        {
            List<string> description = new List<string> { xNum.D.ToString() }, page = new List<string> { "%!PS 2834.65 dup scale 0.105 0.1485 translate" };
            for (int i = 0; i < xNum * yNum; i++)
            {
                double x = (i % xNum - (xNum - 1) / 2) * markDist, y = ((int)(i / xNum) - (yNum - 1) / 2) * markDist;
                description.Add(string.Format(CultureInfo.InvariantCulture, "{0:R} {1:R}", x, y));
                page.Add(string.Format(CultureInfo.InvariantCulture, "{0} {1} {2} 0 360 arc fill", x, -y, markDist * diameterRatio / 2));
            }
            File.WriteAllLines(calPlateDescr.Values[0].ToString(), description);
            File.WriteAllLines(calPlatePSFile.Values[0].ToString(), page.Concat(new[] { "showpage" }));
        }

        /// <summary>
        /// Ignores the setup type and the camera and object counts, which HALCON uses to shape the
        /// model.
        /// </summary>
        public static void CreateCalibData(HTuple calibSetup, HTuple numCameras, HTuple numCalibObjects, out HTuple calibDataID)
        {
            calibDataID = new HTuple(new CalibModel());
        }

        /// <summary>
        /// The camera type is ignored here; HALCON checks it against the parameter list.
        /// </summary>
        public static void SetCalibDataCamParam(HTuple calibDataID, HTuple cameraIdx, HTuple cameraType, HTuple cameraParam)
        {
            Model(calibDataID).CamParam = cameraParam;
        }

        public static void SetCalibDataCalibObject(HTuple calibDataID, HTuple calibObjIdx, HTuple calibObjDescr)
        {
            string[] lines = File.ReadAllLines(calibObjDescr.Values[0].ToString());
            Model(calibDataID).XNum = int.Parse(lines[0]);
            Model(calibDataID).Marks = lines.Skip(1).Select(line => line.Split(' ').Select(value => double.Parse(value, CultureInfo.InvariantCulture)).ToArray()).ToList();
        }

        /// <summary>
        /// Takes every 4-connected region of dark pixels (gray below 128) as a mark, ignores the
        /// generic parameters, and throws InvalidOperationException when the count differs from the
        /// plate's. HALCON instead searches for the plate itself and throws HOperatorException on
        /// failure.
        /// </summary>
        public static void FindCalibObject(HObject image, HTuple calibDataID, HTuple cameraIdx, HTuple calibObjIdx, HTuple calibObjPoseIdx, HTuple genParamName, HTuple genParamValue)
        {
            CalibModel model = Model(calibDataID);
            int width = image.Image.Width, height = image.Image.Height;
            HashSet<Point> seen = new HashSet<Point>();
            List<double[]> marks = new List<double[]>();
            for (int i = 0; i < width * height; i++)
            {
                Stack<Point> blob = new Stack<Point>(new[] { new Point(i % width, i / width) });
                double row = 0, column = 0, count = 0;
                while (blob.Count > 0)
                {
                    Point point = blob.Pop();
                    if (new Rectangle(0, 0, width, height).Contains(point) && HImage.Gray(image.Image, point.X, point.Y) < 128 && seen.Add(point))
                    {
                        row += point.Y;
                        column += point.X;
                        count++;
                        blob.Push(new Point(point.X + 1, point.Y));
                        blob.Push(new Point(point.X - 1, point.Y));
                        blob.Push(new Point(point.X, point.Y + 1));
                        blob.Push(new Point(point.X, point.Y - 1));
                    }
                }
                if (count > 0)
                {
                    marks.Add(new[] { row / count, column / count });
                }
            }
            if (marks.Count != model.Marks.Count)
            {
                throw new InvalidOperationException(marks.Count + " marks found");
            }
            marks = marks.OrderBy(mark => mark[0]).ToList();
            model.Observed[(int)calibObjPoseIdx.D] = marks.Select((mark, i) => marks.Skip(i / model.XNum * model.XNum).Take(model.XNum).OrderBy(rowMark => rowMark[1]).ElementAt(i % model.XNum)).ToList();
        }

        public static void GetCalibDataObservPoints(HTuple calibDataID, HTuple cameraIdx, HTuple calibObjIdx, HTuple calibObjPoseIdx, out HTuple row, out HTuple column, out HTuple index, out HTuple pose)
        {
            List<double[]> marks = Model(calibDataID).Observed[(int)calibObjPoseIdx.D];
            row = new HTuple(marks.Select(mark => mark[0]));
            column = new HTuple(marks.Select(mark => mark[1]));
            index = new HTuple(Enumerable.Range(0, marks.Count));
            pose = new HTuple(PoseOf(Model(calibDataID), marks));
        }

        public static void GetCalibDataObservContours(out HObject contours, HTuple calibDataID, HTuple contourName, HTuple cameraIdx, HTuple calibObjIdx, HTuple calibObjPoseIdx)
        {
            List<double[]> marks = Model(calibDataID).Observed[(int)calibObjPoseIdx.D];
            int columns = Model(calibDataID).XNum;
            contours = new HObject();
            contours.Lines.Add(new[] { 0, columns - 1, marks.Count - 1, marks.Count - columns, 0 }.Select(i => new PointF((float)marks[i][1], (float)marks[i][0])).ToArray());
        }

        public static void GenCrossContourXld(out HObject cross, HTuple row, HTuple column, HTuple size, HTuple angle)
        {
            cross = new HObject();
            for (int i = 0; i < row.Values.Count * 2; i++)
            {
                double direction = angle + i % 2 * Math.PI / 2, x = size / 2 * Math.Cos(direction), y = size / 2 * Math.Sin(direction);
                cross.Lines.Add(new[] { new PointF((float)(column[i / 2] - x), (float)(row[i / 2] + y)), new PointF((float)(column[i / 2] + x), (float)(row[i / 2] - y)) });
            }
        }

        private static double[] PoseOf(CalibModel model, List<double[]> marks)
        {
            double[] camera = model.Camera;
            double sensor = 0, plate = 0, x = 0, y = 0;
            for (int i = 0; i + 1 < marks.Count; i++)
            {
                if ((i + 1) % model.XNum != 0)
                {
                    double u = (marks[i + 1][1] - marks[i][1]) * camera[2], v = (marks[i + 1][0] - marks[i][0]) * camera[3];
                    sensor += Math.Sqrt(u * u + v * v);
                    plate += model.Marks[i + 1][0] - model.Marks[i][0];
                    x += u;
                    y += v;
                }
            }
            double z = camera[0] * plate / sensor;
            return new[] { (marks.Average(mark => mark[1]) - camera[4]) * camera[2] * z / camera[0], (marks.Average(mark => mark[0]) - camera[5]) * camera[3] * z / camera[0], z, 0, 0, Math.Atan2(y, x) * 180 / Math.PI, 0 };
        }

        /// <summary>
        /// Only measures the RMS reprojection error of the estimated poses and never changes
        /// CamParam, whereas HALCON optimises the camera parameters and poses.
        /// </summary>
        public static void CalibrateCameras(HTuple calibDataID, out HTuple error)
        {
            CalibModel model = Model(calibDataID);
            double[] camera = model.Camera;
            double squares = 0;
            foreach (List<double[]> marks in model.Observed.Values)
            {
                double[] pose = PoseOf(model, marks);
                double angle = pose[5] * Math.PI / 180, scale = camera[0] / pose[2];
                for (int i = 0; i < marks.Count; i++)
                {
                    double x = model.Marks[i][0], y = model.Marks[i][1];
                    squares += Math.Pow((Math.Sin(angle) * x + Math.Cos(angle) * y + pose[1]) * scale / camera[3] + camera[5] - marks[i][0], 2)
                        + Math.Pow((Math.Cos(angle) * x - Math.Sin(angle) * y + pose[0]) * scale / camera[2] + camera[4] - marks[i][1], 2);
                }
            }
            error = Math.Sqrt(squares / model.Observed.Count / model.Marks.Count);
        }

        /// <summary>
        /// dataName is ignored: item type camera returns the parameters as they were set, and any
        /// other type returns the estimated pose. HALCON returns the item named by dataName.
        /// </summary>
        public static void GetCalibData(HTuple calibDataID, HTuple itemType, HTuple itemIdx, HTuple dataName, out HTuple dataValue)
        {
            dataValue = itemType.Values[0].Equals("camera") ? Model(calibDataID).CamParam : new HTuple(PoseOf(Model(calibDataID), Model(calibDataID).Observed[(int)itemIdx[1].D]));
        }

        public static void GetImageSize(HObject image, out HTuple width, out HTuple height)
        {
            width = image.Image.Width;
            height = image.Image.Height;
        }

        /// <summary>
        /// Only empties the observations; HALCON frees the whole calibration model, so its handle
        /// cannot be used afterwards.
        /// </summary>
        public static void ClearCalibData(HTuple calibDataID)
        {
            Model(calibDataID).Observed.Clear();
        }
    }

    public class HWindow
    {
        internal HObject Image;
        internal PictureBox Control;
        private Pen pen = Pens.White;

        public void SetColor(HTuple color)
        {
            pen = new Pen(Color.FromName(color.Values[0].ToString()));
        }

        /// <summary>
        /// Drawing contours with no image shown fails here, since lines are painted onto the shown
        /// bitmap, whereas HALCON draws contours into an empty window.
        /// </summary>
        public void DispObj(HObject objectVal)
        {
            if (objectVal.Image != null)
            {
                Image = objectVal;
                Control.Image = new Bitmap(objectVal.Image);
            }
            using (Graphics graphics = Graphics.FromImage(Control.Image))
            {
                objectVal.Lines.ForEach(line => graphics.DrawLines(pen, line));
            }
            Control.Refresh();
        }
    }

    public class HWindowControl : PictureBox
    {
        public HWindow HalconWindow { get; }

        public HWindowControl()
        {
            HalconWindow = new HWindow { Control = this };
            SizeMode = PictureBoxSizeMode.Zoom;
        }
    }
}
