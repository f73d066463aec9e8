/*
 * Client for a local JSON-over-HTTP service: each public method maps to one fixed path under /grpc
 * and sends a single request through CreateRequest, which serializes the body, sends it and
 * deserializes the reply. The only state is baseURL, fixed by the constructor, so one instance can
 * be reused across calls. Every public method catches all exceptions, including connection
 * failures and non-success statuses, and returns a reply whose code is ErrUnknown and whose
 * message is the full exception text. Reply types that carry data put that error in their Status
 * field instead, so callers check codes rather than catching.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using EvdaRen.ElsaRenSDK.Model;
using EvdaRen.ElsaRenSDK.Util;

namespace EvdaRen.ElsaRenSDK.Client
{
    /// <summary>
    /// Shares its name with System.Net.Http.HttpClient but is unrelated; inside this namespace the
    /// simple name resolves to this class, not the imported one.
    /// </summary>
    public class HttpClient
    {
        /// <summary>
        /// Prefix joined to every request path; set once by a constructor and never changed, and it
        /// should not end in a slash since every path starts with one.
        /// </summary>
        readonly string baseURL = "";
        public HttpClient(string host, string port)
        {
            this.baseURL = "http://" + host + ":" + port;
        }

        /// <summary>
        /// Uses the base as given, so scheme and port must already be part of it.
        /// </summary>
        public HttpClient(string baseURL)
        {
            this.baseURL = baseURL;
        }

        /// <summary>
        /// Copies the whole stream into a byte array by appending each byte to a list; an empty
        /// body yields an empty array.
        /// </summary>
        byte[] ReadStream(System.IO.Stream stream)
        {
            List<byte> data = new List<byte>();
            byte[] buffer = new byte[1024];
            // Each read asks for at most 1000 bytes, so only that part of the 1024-byte buffer is
            // used; Read may return fewer, and only readCount bytes are copied.
            int readCount = stream.Read(buffer, 0, 1000);
            // Read returns 0 only at end of stream, which ends the loop; a network error throws
            // out through CreateRequest to the public method's catch.
            while (readCount > 0)
            {
                for (int i = 0; i < readCount; i++)
                {
                    data.Add(buffer[i]);
                }
                readCount = stream.Read(buffer, 0, 1000);
            }
            return data.ToArray();
        }

        /// <summary>
        /// Sends one request and turns the JSON response into F; T only types the body for
        /// serialization. Nothing is caught here, so each public method wraps this call.
        /// </summary>
        F CreateRequest<T,F>(string method, string url, T body)
        {
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(baseURL + url);
            httpWebRequest.Method = method;
            httpWebRequest.ContentType = "application/json";

            // A null body sends no content. Every GET call in this class passes null, which is
            // required because HttpWebRequest will not open a request stream for a GET.
            if (body!=null)
            {
                // Disposing the stream completes the body before GetResponse is called.
                using (System.IO.Stream stream = httpWebRequest.GetRequestStream())
                {
                    // Indented formatting only adds whitespace; the bytes are UTF-8, matching how
                    // the response is decoded below.
                    byte[] postBytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body,Formatting.Indented));
                    stream.Write(postBytes, 0, postBytes.Length);
                }
            }

            // A non-success HTTP status or a network failure throws here and reaches the caller's
            // catch block; the response is closed, so its connection goes back for the next call.
            using (HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse())
            {
                // The whole response is buffered before parsing, so a reply is held in memory both
                // as bytes and as a string.
                byte[] data = ReadStream(httpWebResponse.GetResponseStream());
                // Decoding assumes UTF-8 whatever the response headers say; the shared
                // ConverterJSON settings control how JSON fields map onto F.
                return JsonConvert.DeserializeObject<F>(Encoding.UTF8.GetString(data), ConverterJSON.Settings);
            }
        }

        /// <summary>
        /// 初始化存储信息，初始化识别引擎等功能；
        /// 必须调用的接口。
        /// </summary>
        /// <returns></returns>
        public PublicReply Init()
        {
            try
            {
                // Posts with no body; failure shows up in the reply code, not as an exception.
                return CreateRequest<Object, PublicReply>("POST", @"/grpc/init", null);
            }
            catch (Exception ex)
            {
                // ex.ToString() includes the stack trace and inner exceptions, so Msg can be long.
                return new PublicReply { Code = ReplyCodeType.ErrUnknown, Msg = ex.ToString() };
            }
        }

        /// <summary>
        /// 设置性能模式
        /// </summary>
        /// <param name="body"></param>
        /// <returns></returns>
        public PublicReply SetPerformanceMode(SetPerformanceModeRequest body)
        {
            try
            {
                // Same path as GetPerformanceMode; the POST method selects setting rather than
                // reading.
                return CreateRequest<SetPerformanceModeRequest, PublicReply>("POST", @"/grpc/performance/mode", body);
            }
            catch (Exception ex)
            {
                return new PublicReply { Code = ReplyCodeType.ErrUnknown, Msg = ex.ToString() };
            }
        }

        /// <summary>
        /// 获取性能模式
        /// </summary>
        /// <returns></returns>
        public GetPerformanceModeReply GetPerformanceMode()
        {
            try
            {
                // GET on the path that SetPerformanceMode posts to.
                return CreateRequest<Object, GetPerformanceModeReply>("GET", @"/grpc/performance/mode", null);
            }
            catch (Exception ex)
            {
                // Data-carrying replies built on failure set only Status, leaving their result
                // fields at default values.
                return new GetPerformanceModeReply { Status = new PublicReply { Code = ReplyCodeType.ErrUnknown, Msg = ex.ToString() } };
            }
        }

        /// <summary>
        /// 获取商品匹配模式
        /// </summary>
        /// <returns></returns>
        public StudyModeMatchingReply StudyModeMatching()
        {
            try
            {
                // Although it reads a mode, this is a POST with no body.
                return CreateRequest<Object, StudyModeMatchingReply>("POST", @"/grpc/study/mode/matching", null);
            }
            catch (Exception ex)
            {
                return new StudyModeMatchingReply { Status = new PublicReply { Code = ReplyCodeType.ErrUnknown, Msg = ex.ToString() } };
            }
        }

        /// <summary>
        /// 反初始化存储信息，关闭摄像头，释放相关资源；
        /// 建议在应用退出前，调用此接口以关闭程序；如果不调用该接口，可能无法停止摄像头工作。
        /// </summary>
        /// <returns></returns>
        public PublicReply UnInit()
        {
            try
            {
                return CreateRequest<Object, PublicReply>("POST", @"/grpc/uninit", null);
            }
            catch (Exception ex)
            {
                return new PublicReply { Code = ReplyCodeType.ErrUnknown, Msg = ex.ToString() };
            }
        }

        /// <summary>
        /// 获取本地服务的版本及支持的类型信息；
        /// 用于获取本地服务作为 API 版本以及支持的产品版本信息，如不支持则不进行初始化服务或不调用相关接口。
        /// </summary>
        /// <returns></returns>
        public GetVersionReply GetVersion()
        {
            try
            {
                return CreateRequest<Object, GetVersionReply>("GET", @"/grpc/version", null);
            }
            catch (Exception ex)
            {
                return new GetVersionReply { Status = new PublicReply { Code = ReplyCodeType.ErrUnknown, Msg = ex.ToString() } };
            }
        }

        /// <summary>
        /// 获取当前摄像头中最新一帧（每秒约 6 帧）的图像；
        /// 如果存在画面标记，则会在图像上标记绘制；
        /// 当摄像头关闭时，返回一张灰页图；
        /// 当无法获取图像时，返回一张空白图；
        /// 当图像需要缩放时，会按照指定的摄像机输出宽度进行设置。
        /// </summary>
        /// <returns></returns>
        public GetCameraStreamReply GetCameraImage()
        {
            try
            {
                // Each call is a separate GET returning the latest frame, so polling faster than
                // the service updates returns repeated frames.
                return CreateRequest<Object, GetCameraStreamReply>("GET", @"/grpc/camera/image", null);
            }
            catch (Exception ex)
            {
                return new GetCameraStreamReply { Status = new PublicReply { Code = ReplyCodeType.ErrUnknown, Msg = ex.ToString() } };
            }
        }

        /// <summary>
        /// 设置摄像头启用状态；
        /// 与初始化不同，反初始化不会关闭摄像头，需要单独关闭摄像头时调用该接口。
        /// </summary>
        /// <param name="body"></param>
        /// <returns></returns>
        public PublicReply OpenCamera(OpenCameraRequest body)
        {
            try
            {
                // A null body here sends a POST with no content rather than failing locally; the
                // same holds for the other POST methods except PluSync.
                return CreateRequest<OpenCameraRequest, PublicReply>("POST", @"/grpc/camera/open", body);
            }
            catch (Exception ex)
            {
                return new PublicReply { Code = ReplyCodeType.ErrUnknown, Msg = ex.ToString() };
            }
        }

        /// <summary>
        /// 读取本地服务（正在使用中的）摄像头设备信息。
        /// </summary>
        /// <returns></returns>
        public GetDeviceInfoReply GetDeviceInfo()
        {
            try
            {
                return CreateRequest<Object, GetDeviceInfoReply>("GET", @"/grpc/device/info", null);
            }
            catch (Exception ex)
            {
                return new GetDeviceInfoReply { Status = new PublicReply { Code = ReplyCodeType.ErrUnknown, Msg = ex.ToString() } };
            }
        }

        /// <summary>
        /// 更新识别引擎的商品数据；
        /// PluList 超过 500 条时 mode = 0，否则 mode = 2。
        /// </summary>
        /// <param name="body"></param>
        /// <returns></returns>
        public PublicReply PluSync(PluSyncRequest body)
        {
            try
            {
                // Picks the sync mode from the list size, overwriting whatever the caller set: 501
                // entries give mode 0, while exactly 500, an empty list or a null list give mode
                // 2.
                if (body.PluList != null && body.PluList.Count > 500)
                {
                    body.mode = 0;
                }
                else
                {
                    body.mode = 2;
                }

                // The caller's request object keeps the chosen mode after this call.
                return CreateRequest<PluSyncRequest, PublicReply>("POST", @"/grpc/plu/sync", body);
            }
            catch (Exception ex)
            {
                // A null body fails at the PluList check above and ends here as ErrUnknown, with
                // no request sent.
                return new PublicReply { Code = ReplyCodeType.ErrUnknown, Msg = ex.ToString() };
            }
        }

        /// <summary>
        /// 激活设备
        /// </summary>
        /// <param name="body"></param>
        /// <returns></returns>
        public PublicReply Activate(ActivateRequest body)
        {
            try
            {
                return CreateRequest<ActivateRequest, PublicReply>("POST", @"/grpc/activate", body);
            }
            catch (Exception ex)
            {
                return new PublicReply { Code = ReplyCodeType.ErrUnknown, Msg = ex.ToString() };
            }
        }

        /// <summary>
        /// 根据商品编码，删除商品学习数据；
        /// 删除商品学习数据后，对应商品无法被识别到。
        /// </summary>
        /// <param name="body"></param>
        /// <returns></returns>
        public PublicReply RemovePluStudyData(RemovePluStudyDataRequest body)
        {
            try
            {
                // This path differs from DeletePluData's /grpc/delete/plu/data only by "/study",
                // so check the exact path when editing either.
                return CreateRequest<RemovePluStudyDataRequest, PublicReply>("POST", @"/grpc/delete/plu/study/data", body);
            }
            catch (Exception ex)
            {
                return new PublicReply { Code = ReplyCodeType.ErrUnknown, Msg = ex.ToString() };
            }
        }

        /// <summary>
        /// 获取本地服务最新收集到的一次学习数据集；
        /// 当数据集清空并未有新数据填充时，返回一个空数组；
        /// 空数据集不允许上报识别引擎进行学习。
        /// </summary>
        /// <returns></returns>
        public GetStudyDataReply GetStudyData()
        {
            try
            {
                // GetStudyData's GET and SetStudyData's POST share /grpc/study/data; the method
                // alone picks read or write.
                return CreateRequest<Object, GetStudyDataReply>("GET", @"/grpc/study/data", null);
            }
            catch (Exception ex)
            {
                return new GetStudyDataReply { Status = new PublicReply { Code = ReplyCodeType.ErrUnknown, Msg = ex.ToString() } };
            }
        }

        /// <summary>
        /// 上报一次商品识别学习数据；
        /// 调用该接口上报数据，以使识别引擎进行学习修正。
        /// </summary>
        /// <param name="body"></param>
        /// <returns></returns>
        public PublicReply SetStudyData(SetStudyDataRequest body)
        {
            try
            {
                // Posts to the same path GetStudyData reads from.
                return CreateRequest<SetStudyDataRequest, PublicReply>("POST", @"/grpc/study/data", body);
            }
            catch (Exception ex)
            {
                return new PublicReply { Code = ReplyCodeType.ErrUnknown, Msg = ex.ToString() };
            }
        }

        /// <summary>
        /// 根据商品编码，和出售的次数,更新商品识别模式
        /// </summary>
        /// <param name="body"></param>
        /// <returns></returns>
        public PublicReply StudyModeMark(StudyModeMarkRequest body)
        {
            try
            {
                return CreateRequest<StudyModeMarkRequest, PublicReply>("POST", @"/grpc/study/mode/mark", body);
            }
            catch (Exception ex)
            {
                return new PublicReply { Code = ReplyCodeType.ErrUnknown, Msg = ex.ToString() };
            }
        }

        /// <summary>
        /// 开启或关闭输出优化
        /// </summary>
        /// <param name="body"></param>
        /// <returns></returns>
        public PublicReply SwitchOutputOpt(SwitchOutputOptRequest body)
        {
            try
            {
                return CreateRequest<SwitchOutputOptRequest, PublicReply>("POST", @"/grpc/switch/output/optimization", body);
            }
            catch (Exception ex)
            {
                return new PublicReply { Code = ReplyCodeType.ErrUnknown, Msg = ex.ToString() };
            }
        }

        /// <summary>
        /// 标记AI识别和非AI识别
        /// </summary>
        /// <param name="body"></param>
        /// <returns></returns>
        public PublicReply AiMark(AiMarkRequest body)
        {
            try
            {
                // Like the other setters, the reply carries only a code and message, with no data.
                return CreateRequest<AiMarkRequest, PublicReply>("POST", @"/grpc/ai/mark", body);
            }
            catch (Exception ex)
            {
                return new PublicReply { Code = ReplyCodeType.ErrUnknown, Msg = ex.ToString() };
            }
        }

        /// <summary>
        /// 设置某一种微调的学习数据。
        /// 本接口主要用于特殊商品对象场景下的识别矫正
        /// </summary>
        /// <param name="body"></param>
        /// <returns></returns>
        public PublicReply CorrectStudyData(CorrectStudyDataRequest body)
        {
            try
            {
                return CreateRequest<CorrectStudyDataRequest, PublicReply>("POST", @"/grpc/correct/study/data", body);
            }
            catch (Exception ex)
            {
                return new PublicReply { Code = ReplyCodeType.ErrUnknown, Msg = ex.ToString() };
            }
        }

        /// <summary>
        /// 读取能够获取的摄像头列表；
        /// 可能的原因重启服务后摄像头被占用，需重新获取摄像头列表；
        /// 可能的原因H5应用模拟硬件导致，需重新获取摄像头列表。
        /// </summary>
        /// <returns></returns>
        public GetCameraListReply GetCameraList()
        {
            try
            {
                // Lowercase object is the same type as Object used elsewhere; the body is still
                // null.
                return CreateRequest<object, GetCameraListReply>("GET", @"/grpc/camera/list", null);
            }
            catch (Exception ex)
            {
                return new GetCameraListReply { Status = new PublicReply { Code = ReplyCodeType.ErrUnknown, Msg = ex.ToString() } };
            }
        }

        /// <summary>
        /// 删除指定学习数据
        /// </summary>
        /// <param name="body"></param>
        /// <returns></returns>
        public PublicReply DeletePluData(DeletePluDataRequest body)
        {
            try
            {
                // Distinct from RemovePluStudyData's path, which adds "/study" between "plu" and
                // "data".
                return CreateRequest<DeletePluDataRequest, PublicReply>("POST", @"/grpc/delete/plu/data", body);
            }
            catch (Exception ex)
            {
                return new PublicReply { Code = ReplyCodeType.ErrUnknown, Msg = ex.ToString() };
            }
        }

        /// <summary>
        /// 修改门店信息
        /// </summary>
        /// <param name="body"></param>
        /// <returns></returns>
        public PublicReply EditShopInfo(EditShopInfoRequest body)
        {
            try
            {
                return CreateRequest<EditShopInfoRequest, PublicReply>("POST", @"/grpc/edit/shop/info", body);
            }
            catch (Exception ex)
            {
                return new PublicReply { Code = ReplyCodeType.ErrUnknown, Msg = ex.ToString() };
            }
        }

        /// <summary>
        /// 将瞬间画面与商品库进行比对，返回匹配结果。
        /// </summary>
        /// <param name="body"></param>
        /// <returns></returns>
        public PluMatchReply PluMatch(PluMatchRequest body)
        {
            try
            {
                return CreateRequest<PluMatchRequest, PluMatchReply>("POST", @"/grpc/plu/match", body);
            }
            catch (Exception ex)
            {
                return new PluMatchReply { Status = new PublicReply { Code = ReplyCodeType.ErrUnknown, Msg = ex.ToString() } };
            }
        }

        /// <summary>
        /// 展示销售区域摄像区域界面
        /// 显示销售区域的摄像头拍摄区域范围，以界面效果展示。
        /// 如果是图像分析类应用，请调用 GetCameraArea 接口自定义展示。
        /// </summary>
        public PublicReply ShowCameraAreaView()
        {
            try
            {
                // Uses GET even though it triggers a view rather than reading data, so it sends no
                // body.
                return CreateRequest<object, PublicReply>("GET", @"/grpc/show/camera/area", null);
            }
            catch (Exception ex)
            {
                return new PublicReply { Code = ReplyCodeType.ErrUnknown, Msg = ex.ToString() };
            }
        }

        /// <summary>
        /// 根据商品编码，更新商品识别状态。
        /// </summary>
        /// <param name="body"></param>
        /// <returns></returns>
        public PublicReply UpdatePluStatus(UpdatePluStatusRequest body)
        {
            try
            {
                return CreateRequest<UpdatePluStatusRequest, PublicReply>("POST", @"/grpc/update/plu/status", body);
            }
            catch (Exception ex)
            {
                return new PublicReply { Code = ReplyCodeType.ErrUnknown, Msg = ex.ToString() };
            }
        }

        /// <summary>
        /// 将瞬间画面与商品库进行比对，返回匹配结果。
        /// </summary>
        /// <param name="body"></param>
        /// <returns></returns>
        public AiMatchingReply AiMatching(AiMatchingRequest body)
        {
            try
            {
                // Same request pattern as PluMatch but with a different path and reply type.
                return CreateRequest<AiMatchingRequest, AiMatchingReply>("POST", @"/grpc/ai/matching", body);
            }
            catch (Exception ex)
            {
                return new AiMatchingReply { Status = new PublicReply { Code = ReplyCodeType.ErrUnknown, Msg = ex.ToString() } };
            }
        }

        /// <summary>
        /// 读取摄像头区域值坐标
        /// 读取当前以摄像头视角生成坐标值的区域，并非屏幕坐标；
        /// 区域用于图形分析时的画面剪裁，用Points（四个顶点坐标）、Width（剪裁图形的宽）、Height（剪裁图形的高）三个字段共同圈定的图像进行剪裁；
        /// 用于输出剪裁的图像时，可根据[Pt1,Pt2,Pt3,Pt4]四个坐标值标记多边形，一般情况下不要求标记规整，以Width、Height剪裁的图像为准。
        /// </summary>
        /// <returns></returns>
        public GetCameraAreaReply GetCameraArea()
        {
            try
            {
                // GET on the path that SetCameraArea posts to.
                return CreateRequest<Object, GetCameraAreaReply>("GET", @"/grpc/camera/area", null);
            }
            catch (Exception ex)
            {
                return new GetCameraAreaReply { Status = new PublicReply { Code = ReplyCodeType.ErrUnknown, Msg = ex.ToString() } };
            }
        }

        /// <summary>
        /// 设置摄像头区域坐标
        /// 设置当前以摄像头视角生成坐标值的区域，并非屏幕坐标；
        /// 区域用于图形分析时的画面剪裁，用Points（四个顶点坐标）、Width（剪裁图形的宽）、Height（剪裁图形的高）三个字段共同圈定的图像进行剪裁；
        /// 用于输出剪裁的图像时，可根据[Pt1,Pt2,Pt3,Pt4]四个坐标值标记多边形，一般情况下不要求标记规整，以Width、Height剪裁的图像为准。
        /// </summary>
        /// <returns></returns>
        public PublicReply SetCameraArea(SetCameraAreaRequest body)
        {
            try
            {
                // Posts to the same path GetCameraArea reads from; the method alone picks write
                // over read.
                return CreateRequest<SetCameraAreaRequest, PublicReply>("POST", @"/grpc/camera/area", body);
            }
            catch (Exception ex)
            {
                return new PublicReply { Code = ReplyCodeType.ErrUnknown, Msg = ex.ToString() };
            }
        }
    }
}
