/*
 * Image window whose methods show an object on its HALCON window; DispObj first sets the drawing
 * colour.
 */
using HalconDotNet;

namespace ZenviNo
{
    public class HWindow_Final : HWindowControl
    {
        public void HobjectToHimage(HObject image)
        {
            HalconWindow.DispObj(image);
        }

        public void DispObj(HObject objectVal, string color)
        {
            HalconWindow.SetColor(color);
            HalconWindow.DispObj(objectVal);
        }
    }
}
