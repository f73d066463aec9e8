/*
 * Camera crop rectangle; the defaults give origin (1,1) and a size of 639 by 479 pixels.
 */
namespace CashRegisterApp.Common.Entity
{
    /// <summary>
    /// 摄像头裁剪坐标数据
    /// </summary>
    public class CameraPosion
    {
        public int X { get; set; } = 1;

        public int Y { get; set; } = 1;

        public int Width { get; set; } = 639;

        public int Height { get; set; } = 479;
    }
}
