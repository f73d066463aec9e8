/*
 * Declares entry points of the native libfood library for weight-and-camera product recognition,
 * session-based training, and camera and scale-area setup, each returning an int status. All are
 * static extern methods loaded by P/Invoke from the relative folder sdk\AI\YuanMangFood and called
 * with the StdCall convention. Out text such as session ids and image paths comes back through
 * StringBuilder buffers, which callers must give enough capacity beforehand, because the marshaler
 * hands native code a buffer of that capacity. Recognition results arrive through YuanMangAiOutput
 * structs passed by reference.
 */
using System.Runtime.InteropServices;
using System.Text;
using CashRegisterApp.Common.Entity.FoodAi;


namespace CashRegisterApp.Common.ThirdPackage.YuanMangFood
{
#pragma warning disable IDE1006 // 命名样式
    public class YuanMangFoodAiSdk
    {
        ///<summary>
        /// 重量，摄像头识别WmAutoDetect
        /// <param name="x">重量</param>
        /// <param name="wm_ai_output">商品信息</param>
        /// <param name="sessionId">会话ID,识别流水唯一</param>
        /// <param name="state"></param>
        /// </summary>
        [DllImport(@"sdk\AI\YuanMangFood\libfood.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int WmAutoDetect(byte[] x, ref YuanMangAiOutput wm_ai_output, [Out] StringBuilder sessionId, ref int state);

        /// <summary>
        /// 重量摄像头简易识别
        /// </summary>
        /// <param name="wm_ai_output"></param>
        /// <param name="path"></param>
        /// <param name="sessionId"></param>
        /// <returns></returns>
        [DllImport(@"sdk\AI\YuanMangFood\libfood.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int Recognize(ref YuanMangAiOutput wm_ai_output, [Out] StringBuilder  path, [Out] StringBuilder  sessionId);

        /// <summary>
        /// The setup entries below take and return plain ints only, so their Ansi CharSet has no
        /// effect on them.
        /// </summary>
        [DllImport(@"sdk\AI\YuanMangFood\libfood.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public static extern int Init();

        [DllImport(@"sdk\AI\YuanMangFood\libfood.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public static extern int SetCameraId(int cameraId);

        /// <summary>
        /// Takes a rectangle as x, y, width and height; SetVideoCoordinate below uses the same
        /// four-value layout.
        /// </summary>
        [DllImport(@"sdk\AI\YuanMangFood\libfood.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public static extern int SaveScaleSetting(int x, int y, int width, int height);

        [DllImport(@"sdk\AI\YuanMangFood\libfood.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public static extern int SetVideoCoordinate(int x, int y, int width, int height);

        /// <summary>
        /// The native side writes the video rectangle into the four ref ints, mirroring the values
        /// SetVideoCoordinate sends in.
        /// </summary>
        [DllImport(@"sdk\AI\YuanMangFood\libfood.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public static extern int GetVideoCoordinate(ref int x, ref int y, ref int width, ref int height);

        [DllImport(@"sdk\AI\YuanMangFood\libfood.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public static extern int VideoPipeFunc();

        [DllImport(@"sdk\AI\YuanMangFood\libfood.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int Release();

        //InitPos
        [DllImport(@"sdk\AI\YuanMangFood\libfood.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int InitPos(string tenant, string posCode, string snNo);

        /// <summary>
        /// 商品首位注册
        /// 模型训练新增ItemTrain/WmNewItemReg
        /// </summary>
        /// <param name="label">商品条码</param>
        /// <param name="loc">库位信息</param>
        /// <param name="path">商品图，识别到的就行</param>
        /// <returns>0 成功，其他失败</returns>
        [DllImport(@"sdk\AI\YuanMangFood\libfood.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int WmNewItemReg([In]StringBuilder label,ref YuanMangAiResult loc,[Out]StringBuilder path);

        /// <summary>
        /// Takes a product code, an index and a session id, all as inputs, and writes nothing back.
        /// </summary>
        [DllImport(@"sdk\AI\YuanMangFood\libfood.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int TrainTheWrongCommodity([In]StringBuilder code,[In]int index, [In] StringBuilder sessionId);


        //ChangeBackPicture
        [DllImport(@"sdk\AI\YuanMangFood\libfood.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int ChangeBackPicture();

        /// <summary>
        /// Sends one product code as an input-only buffer.
        /// </summary>
        [DllImport(@"sdk\AI\YuanMangFood\libfood.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int SetNoRecommend([In]StringBuilder code);
    }
#pragma warning restore IDE1006 // 命名样式
}
