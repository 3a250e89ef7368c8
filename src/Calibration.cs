/*
 * Calibrates an area-scan camera against a generated dot-grid calibration plate with HALCON and
 * shows the results in the calibration window. LoadImageFromDirectory fills D_images with
 * grayscale plate images keyed "1", "2", and so on. Calibrationtool then builds the plate
 * description from the grid settings, finds the plate in every image and runs the camera
 * calibration. It stores and displays the intrinsics and the plate pose of the first image.
 * ExeModule, the job step, only fetches the linked image through GETIMAGE and refreshes the
 * display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using HalconDotNet;
using Ookii.Dialogs.WinForms;
using System.Drawing;
using System.Threading;

namespace ZenviNo
{
    /// <summary>
    /// Holds the plate geometry, the initial camera guesses, the loaded images and the last result.
    /// The divisions at calibration show the units: pixelW and pixelH are micrometres, f and span
    /// are millimetres, and HALCON receives all of them in metres.
    /// </summary>
    [Serializable, System.ComponentModel.Category("坐标转换"), System.ComponentModel.DisplayName("标定板标定")]
    public class Calibration : ToolBase
    {
        /// <summary>
        /// 联通参数
        /// </summary>
        internal string Linkstring = string.Empty;
        internal double thinkness = 1;
        internal double pixelW = 2.2;
        internal double pixelH = 2.2;
        internal double f = 25;
        /// <summary>
        /// Marks per row and per column of the generated plate.
        /// </summary>
        internal int XNum = 7;
        internal int YNum = 7;
        /// <summary>
        /// Distance between mark centres in millimetres, divided by 1000 for GenCaltab.
        /// </summary>
        internal double span = 3.75;
        /// <summary>
        /// Mark diameter as a fraction of the mark distance: 0.5 with 3.75 mm spacing gives 1.875
        /// mm dots.
        /// </summary>
        internal double radiusDistanceRaute = 0.5;
        internal bool multPhoto = false;
        /// <summary>
        /// 标定参数
        /// </summary>
        internal double resultPixelW = 0;
        /// <summary>
        /// Values are stored in HALCON units (metres) and are scaled only for display.
        /// </summary>
        internal double resultPixelH = 0;
        internal double resultF = 0;
        /// <summary>
        /// 畸变系数
        /// </summary>
        internal double resultKappa = 0;
        /// <summary>
        /// Principal point and image size, all in pixels.
        /// </summary>
        internal double resultCx = 0;                      
        internal double resultCy = 0;                      
        internal double resultImageH = 0;                   
        internal double resultImageW = 0;
        /// <summary>
        /// 外参 位移
        /// </summary>
        internal double resultX = 0;
        /// <summary>
        /// Translations are converted to millimetres. Rotations are kept as HALCON returns them.
        /// </summary>
        internal double resultY = 0;
        internal double resultZ = 0;
        /// <summary>
        /// 外参 旋转
        /// </summary>
        internal double resultXr = 0;
        internal double resultYr = 0;
        internal double resultZr = 0;
        /// <summary>
        ///标定板标定图片
        /// </summary>
        internal Dictionary<string, HObject> D_images = new Dictionary<string, HObject>();
        internal HTuple camPar, camPose;
        /// <summary>
        /// Latest image read from the linked job output.
        /// </summary>
        internal HImage h_image;
        /// <summary>
        /// Reads the output named by Linkstring from the owning job. It returns before reading if
        /// the calibration window has never been created. Any exception, such as a missing tree
        /// selection, is caught and reported in red.
        /// </summary>
        public void GETIMAGE()
        {
            try
            {
                Cthread pCthread = GetJob();
                if (UI_Calibrationl.Instance == null) { return; }
                DataType Type = UI_Calibrationl.Instance.linkControls1.DataType;
                h_image = (HImage)pCthread.GeOutPutParamByName(Linkstring, Type);
                if (UI_Calibrationl.Instance.Visible)
                {
                    // The image is shown only when its job matches the job selected in the tree.
                    if (pCthread.jobName == Cthread.FindJobByName(UI_Tool.M_instance.jobView.SelectedNode.Text).jobName) //如果当前图像对应的线程与选中的相同，更新显示
                    {
                        UI_Calibrationl.Instance.hWindow_Final1.HobjectToHimage(h_image);
                    }
                }
            }

            catch
            {
                UI_Out.M_instance.Output("获取图像失败", System.Drawing.Color.Red);
            }
           
           
        }

        #region 标定方法          
        /// <summary>
        /// Needs at least one loaded image. With an empty D_images the first-key lookup throws, and
        /// the outer catch only logs it.
        /// </summary>
        internal void Calibrationtool()
        {
            try
            {
                try
                {
                    // Writes caltab.descr and caltab.ps to the startup folder. A failure is only
                    // logged, and calibration goes on with whatever description file is already
                    // there.
                    HOperatorSet.GenCaltab(XNum, YNum, span / 1000, radiusDistanceRaute, Application.StartupPath + "\\caltab.descr", Application.StartupPath + "\\caltab.ps");
                }
                catch (Exception ex)
                {
                    Log.SaveError(ex);
                }
                HTuple h, w;
                // The size of the first image is used for every image.
                HOperatorSet.GetImageSize(D_images[D_images.Keys.ToArray()[0]], out w, out h);
                // Start values use Kappa 0 and put the principal point at the image centre, so a
                // 2448×2048 image gives Cx 1224 and Cy 1024. The tuple order (type, focus, kappa,
                // Sx, Sy, Cx, Cy, width, height) sets the indices read back below.
                HTuple camParam = new HTuple("area_scan_division", f / 1000, 0, pixelW / 1000000, pixelH / 1000000, w / 2, h / 2, w, h), calibDataID;
                HOperatorSet.CreateCalibData("calibration_object", 1, 1, out calibDataID);
                HOperatorSet.SetCalibDataCamParam(calibDataID, 0, new HTuple(), camParam);
                HOperatorSet.SetCalibDataCalibObject(calibDataID, 0, Application.StartupPath + "\\caltab.descr");
                foreach (KeyValuePair<string, HObject> item in D_images)
                {
                    UI_Calibrationl.Instance.hWindow_Final1.HobjectToHimage(item.Value);
                    try
                    {
                        //查找标定板的位置 第一个参数表示根据所选相机插入指定位置的相机的定向位置估计的角点坐标
                        HOperatorSet.FindCalibObject(item.Value, calibDataID, 0, 0, Convert.ToInt16(item.Key) - 1, new HTuple(), new HTuple());

                    }
                    catch
                    {
                        UI_MessageBox.Instance.MessageBoxShow(string.Format("标定失败，Mark点识别失败，图像名：图像{0}", item.Key), TipType.Warm);
                        // Any image whose marks cannot be found stops the whole calibration.
                        HOperatorSet.ClearCalibData(calibDataID);
                        return;
                    }
                    //得到标记的轮廓
                    HTuple rows, columns, indices, startPose;
                    HOperatorSet.GetCalibDataObservPoints(calibDataID, 0, 0, Convert.ToInt16(item.Key) - 1, out rows, out columns, out indices, out startPose);
                    HObject Regions;
                    HOperatorSet.GetCalibDataObservContours(out Regions, calibDataID, "caltab", 0, 0, Convert.ToInt16(item.Key) - 1);
                    //生成十字标记
                    HObject cross;
                    // Crosses 6 pixels in size, rotated 45 degrees, mark each observed point.
                    HOperatorSet.GenCrossContourXld(out cross, rows, columns, 6, 0.785398);
                    UI_Calibrationl.Instance.hWindow_Final1.DispObj(Regions, "green");
                    UI_Calibrationl.Instance.hWindow_Final1.DispObj(cross, "yellow");
                    // Pauses 100 ms per image so each overlay can be seen. This blocks the calling
                    // thread.
                    Thread.Sleep(100);
                }
                HTuple errors;
                HOperatorSet.CalibrateCameras(calibDataID, out errors);
                //获取相机的内参
                HOperatorSet.GetCalibData(calibDataID, "camera", 0, "params", out camPar);
                // new int[2] is {0, 0}: object 0, pose 0. The extrinsics therefore describe the
                // image with key "1".
                HOperatorSet.GetCalibData(calibDataID, "calib_obj_pose", new int[2], "pose", out camPose);
                HOperatorSet.ClearCalibData(calibDataID);
                //获取标定结果
                resultPixelH = camPar[4];
                resultPixelW = camPar[3];
                resultF = camPar[1];
                resultKappa = camPar[2];
                resultCx = camPar[5];
                resultCy = camPar[6];
                resultImageH = camPar[8];
                resultImageW = camPar[7];
                // Converts back to the input units for display: Sx times 1e6 gives micrometres and
                // f times 1000 gives millimetres.
                UI_Calibrationl.Instance.cTextBox15.TextStr = Math.Round(resultPixelW * 1000000, 4).ToString();
                UI_Calibrationl.Instance.cTextBox19.TextStr = Math.Round(resultPixelH * 1000000, 5).ToString();
                UI_Calibrationl.Instance.cTextBox14.TextStr = Math.Round(resultF*1000, 5).ToString();
                UI_Calibrationl.Instance.cTextBox18.TextStr = resultKappa.ToString();
                UI_Calibrationl.Instance.cTextBox13.TextStr = resultCx.ToString();
                UI_Calibrationl.Instance.cTextBox17.TextStr = resultCy.ToString();
                UI_Calibrationl.Instance.cTextBox12.TextStr = resultImageW.ToString();
                UI_Calibrationl.Instance.cTextBox16.TextStr = resultImageH.ToString();
                //外参
                resultX = camPose[0].D*1000;
                resultY = camPose[1].D * 1000;
                resultZ = camPose[2].D * 1000;
                resultXr = camPose[3];
                resultYr = camPose[4];
                resultZr = camPose[5];               
                UI_Calibrationl.Instance.cTextBox11.TextStr = Math.Round(resultX, 5).ToString();
                UI_Calibrationl.Instance.cTextBox10.TextStr = Math.Round(resultY, 5).ToString();
                UI_Calibrationl.Instance.cTextBox9.TextStr = Math.Round(resultZ, 5).ToString();
                UI_Calibrationl.Instance.cTextBox22.TextStr = Math.Round(resultXr, 5).ToString();
                UI_Calibrationl.Instance.cTextBox21.TextStr = Math.Round(resultYr, 5).ToString();
                UI_Calibrationl.Instance.cTextBox20.TextStr = Math.Round(resultZr, 5).ToString();
            }
            catch (Exception e)
            {
                Log.SaveError(e);
            }
        }
        #endregion

        #region 手动加载标定图像
        /// <summary>
        /// Replaces the current image set with the readable images from one chosen folder.
        /// </summary>
        internal void LoadImageFromDirectory()
        {
            try
            {
                VistaFolderBrowserDialog dialog = new VistaFolderBrowserDialog();
                dialog.SelectedPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                dialog.Description = "请选择图像文件夹路径";
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    //清空
                    D_images.Clear();
                    UI_Calibrationl.Instance.dataGridView1.Rows.Clear();
                    //筛选图像文件
                    List<string> ImagePathArray = new List<string>();
                    // Scans only the top level of the folder, in the order Directory.GetFiles
                    // returns.
                    string[] files = Directory.GetFiles(dialog.SelectedPath);
                    for (int i = 0; i < files.Length; i++)
                    {
                        FileInfo fi = new FileInfo(files[i]);
                        // Only all-lower or all-upper extensions match, so ".Jpg" or ".tiff" files
                        // are skipped.
                        if (fi.Extension == ".jpg" || fi.Extension == ".bmp" ||
                           fi.Extension == ".png" || fi.Extension == ".tif" ||
                           fi.Extension == ".JPG" || fi.Extension == ".BMP" ||
                           fi.Extension == ".PNG" || fi.Extension == ".TIF")
                        {
                            ImagePathArray.Add(files[i]);
                            int index = UI_Calibrationl.Instance.dataGridView1.Rows.Add();
                            // The number in the grid counts only matching files, so it matches the
                            // image key j+1.
                            UI_Calibrationl.Instance.dataGridView1.Rows[index].Cells[0].Value = ImagePathArray.Count;
                            UI_Calibrationl.Instance.dataGridView1.Rows[index].Cells[1].Value = fi.Name;
                        }
                    }
                    if (ImagePathArray.Count > 0)
                    {
                        for (int j = 0; j < ImagePathArray.Count; j++)
                        {
                            HImage pic = new HImage();
                            // Three-channel images become gray. An unreadable file is skipped,
                            // which leaves a gap in the keys while its grid row stays.
                            try { pic.ReadImage(ImagePathArray[j]); if (pic.CountChannels() == 3)pic = pic.Rgb1ToGray(); }
                            catch { continue; }
                            D_images.Add((j + 1).ToString(), pic);
                        }

                        // If no file could be read, D_images is empty and this lookup throws into
                        // the logged catch.
                        UI_Calibrationl.Instance.hWindow_Final1.HobjectToHimage(D_images[D_images.Keys.ToArray()[0]]);
                    }
                }
            }
            catch (Exception e)
            {
                Log.SaveError(e);
            }
        }
        #endregion                                    
        /// <summary>
        /// Returns true whenever GETIMAGE returns, because GETIMAGE catches its own exceptions.
        /// </summary>
        public override bool ExeModule()
        {
            try
            {
                GETIMAGE();
                return true;
                }
            catch (Exception e)
            {
                Log.SaveError(e);
                return false;
            }
        }
    }
}
