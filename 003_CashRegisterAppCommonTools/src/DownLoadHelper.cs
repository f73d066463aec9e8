/*
 * Downloads HTTP resources to local files in several ways: a checksum-verified download through a
 * temporary file named after the expected hash, plain streaming copies, an audio download gated by
 * content type, and a size-checked download that re-encodes oversized responses as JPEG. Every
 * download copies the response body in 1024-byte chunks. The size-checked path buffers the whole
 * body in memory and hands it to ZipImage, which searches JPEG quality levels until the output
 * lands in a byte window. CheckFileExist probes a URL, and GetThumImage scales a local image to a
 * height limit. Most methods catch their own exceptions and report only through a bool or a log
 * entry.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using CashRegisterApp.Common.LogManager;

namespace CashRegisterApp.Common.Tools
{
    public class DownLoadHelper
    {
        /// <summary>
        /// Writes the download to md5Code + ".tmp" in fileName's folder, replaces fileName with it,
        /// and returns true only if the MD5 of the result matches md5Code ignoring case; a
        /// mismatching file is deleted. Network and file errors inside the try end in false instead
        /// of an exception.
        /// </summary>
        public static bool DownLoadFile(string url, string fileName, string md5Code)
        {
            var bDownloadSuccess = false;
            // Serves as both the read buffer size and the length of the tail of an existing
            // temporary file that is fetched again.
            var cacheFileSize = 1024;
            if (!Directory.Exists(Path.GetDirectoryName(fileName)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            }
            FileStream fs = null;
            Stream stream = null;
            // The temporary name depends only on the expected hash, so a retry for the same
            // content reopens the same partial file.
            var tmpFile = md5Code + ".tmp";
            try
            {
                fs = new FileStream(Path.Combine(Path.GetDirectoryName(fileName), tmpFile), FileMode.OpenOrCreate);
                var objReq = (HttpWebRequest)WebRequest.Create(url);
                //设置续传数据大小（如果是续传，请使用objReq.AddRange(cacheFileSize，cacheFileSize+100);）
                var needReadSize = (fs.Length > cacheFileSize) ? (int)fs.Length - cacheFileSize : 0;
                if (needReadSize > 0)//判断大于0，说明有缓存
                {
                    fs.Seek(needReadSize, SeekOrigin.Current);
                }
                // With 0 this asks for the body from the first byte, so the fresh and resumed
                // cases share one request path.
                objReq.AddRange(needReadSize);
                HttpWebResponse objResp = (HttpWebResponse)objReq.GetResponse();
                stream = objResp.GetResponseStream();
                //长度
                var size = objResp.ContentLength;
                var buffer = new byte[cacheFileSize];
                while (true)
                {
                    var r = stream.Read(buffer, 0, buffer.Length);
                    if (r <= 0)
                    {
                        break;
                    }
                    fs.Write(buffer, 0, r);
                }
                // Both streams are closed before the move because an open handle on the temp file
                // would make File.Move fail; closing them again in finally has no further effect.
                stream.Close();
                fs.Close();
                try
                {
                    // File.Delete does nothing when the file is missing, and File.Move throws when
                    // the target exists, so the delete lets an old copy be replaced.
                    File.Delete(fileName);
                    File.Move(Path.Combine(Path.GetDirectoryName(fileName), tmpFile), fileName);
                    bDownloadSuccess = true;
                }
                catch
                {

                }
            }
            catch (Exception)
            {

            }
            finally
            {
                if (fs != null)
                    fs.Close();
                if (stream != null)
                    stream.Close();
            }
            // The hash is checked only after the temp file was moved into place, so a rejected
            // download also removes the previous copy of fileName.
            if (bDownloadSuccess)
            {
                var md5File = DecryptHelper.MD5File(fileName);
                if (md5File.ToLower().Equals(md5Code.ToLower()))
                {
                    return true;
                }
                else
                {
                    File.Delete(fileName);
                    return false;
                }
            }
            return bDownloadSuccess;
        }

        /// <summary>
        /// 下载文件
        /// </summary>
        /// <param name="url"></param>
        /// <param name="fileName"></param>
        public static void DownLoadFile(string url, string fileName)
        {
            // Streams the whole response into fileName, creating or truncating it. Errors are
            // logged and not rethrown, and nothing is returned, so a file cut off partway stays on
            // disk.
            HttpWebRequest httpWebRequest = (HttpWebRequest)HttpWebRequest.Create(url);
            HttpWebResponse httpWebResponse = null;
            Stream responseStream = null;
            Stream fileStream = null;

            try
            {
                httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                responseStream = httpWebResponse.GetResponseStream();
                fileStream = new FileStream(fileName, FileMode.Create);

                int bufferSize = 1024;
                byte[] buffer = new byte[bufferSize];

                int bytesRead = responseStream.Read(buffer, 0, buffer.Length);
                while (bytesRead > 0)
                {
                    fileStream.Write(buffer, 0, bytesRead);
                    bytesRead = responseStream.Read(buffer, 0, buffer.Length);
                }
            }
            catch (Exception ex)
            {
                Log.Write(LogType.Error, "下载文件异常", ex.Message);
            }
            finally
            {
                // Each resource is closed only if it was created, so cleanup works wherever the
                // try stopped.
                if (httpWebResponse != null)
                    httpWebResponse.Close();
                if (responseStream != null)
                    responseStream.Close();
                if (fileStream != null)
                    fileStream.Close();
                if (httpWebRequest != null)
                    httpWebRequest.Abort();
            }
        }

        /// <summary>
        /// 下载Mp3文件
        /// </summary>
        /// <param name="url"></param>
        /// <param name="fileName"></param>
        public static void DownLoadMp3File(string url, string fileName)
        {
            // Same streaming copy as the plain download, but the body is saved only when the
            // response declares the expected audio content type.
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
            HttpWebResponse httpWebResponse = null;
            Stream responseStream = null;
            Stream fileStream = null;

            try
            {
                Log.Write(LogType.Info, "下载文件", "开始下载文件：" + url);

                httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                // The comparison is an exact ordinal string match, so a different case, spacing or
                // charset is logged as a wrong type and nothing is written.
                if (httpWebResponse.ContentType!= "audio/mp3;charset=UTF-8")
                {
                    Log.Write(LogType.Error, "下载文件异常", "下载文件类型错误：" + httpWebResponse.ToString());
                    // Returning here still runs the finally block, which closes the response.
                    return;
                }
                responseStream = httpWebResponse.GetResponseStream();

                fileStream = new FileStream(fileName, FileMode.Create);

                int bufferSize = 1024;
                byte[] buffer = new byte[bufferSize];

                int bytesRead = responseStream.Read(buffer, 0, buffer.Length);
                while (bytesRead > 0)
                {
                    fileStream.Write(buffer, 0, bytesRead);
                    bytesRead = responseStream.Read(buffer, 0, buffer.Length);
                }
            }
            catch (Exception ex)
            {
                Log.Write(LogType.Error, "下载文件异常", ex.Message);
            }
            finally
            {
                if (httpWebResponse != null)
                    httpWebResponse.Close();

                if (responseStream != null)
                    responseStream.Close();

                if (fileStream != null)
                    fileStream.Close();

                if (httpWebRequest != null)
                    httpWebRequest.Abort();
            }
        }

        /// <summary>
        /// 下载文件
        /// </summary>
        /// <param name="url">文件下载地址</param>
        /// <param name="fileName">本地文件地址</param>
        /// <param name="maxSize">文件最大大小(单位：K)</param>
        /// <returns>是否成功下载（或者压缩）</returns>
        public static bool DownLoadFileButCheckSize(string url, string fileName, long maxSize)
        {
            // This sets the allowed TLS versions for every later HttpWebRequest in the process,
            // not only for this call.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
            HttpWebResponse httpWebResponse = null;
            Stream responseStream = null;
            Stream fileStream = null;
            MemoryStream memStream = null;

            try
            {
                httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                responseStream = httpWebResponse.GetResponseStream();
                //文件超大，使用压缩的方式
                if ((httpWebResponse.ContentLength / 1024) > maxSize)
                {
                    // Reached when the length in whole KB exceeds maxSize. For example, a 300 KB
                    // body with maxSize 200 is compressed, while integer division keeps a 200.9 KB
                    // body on the plain path. An unknown length of -1 divides to 0 and also takes
                    // the plain path.
                    memStream = new MemoryStream();

                    int bufferSize = 1024;
                    byte[] buffer = new byte[bufferSize];

                    int bytesRead = responseStream.Read(buffer, 0, buffer.Length);
                    while (bytesRead > 0)
                    {
                        memStream.Write(buffer, 0, bytesRead);
                        bytesRead = responseStream.Read(buffer, 0, buffer.Length);
                    }

                    // Rewinds the stream so Image.FromStream reads from the first byte. The result
                    // of ZipImage is returned, and finally still closes memStream afterwards.
                    memStream.Position = 0;
                    return ZipImage(memStream, maxSize, fileName);
                }
                else//直接保存原文件
                {
                    // The body is saved byte for byte, in whatever format the server sent.
                    fileStream = new FileStream(fileName, FileMode.Create);
                    int bufferSize = 1024;
                    byte[] buffer = new byte[bufferSize];

                    int bytesRead = responseStream.Read(buffer, 0, buffer.Length);
                    while (bytesRead > 0)
                    {
                        fileStream.Write(buffer, 0, bytesRead);
                        bytesRead = responseStream.Read(buffer, 0, buffer.Length);
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                if (httpWebResponse != null)
                    httpWebResponse.Close();

                if (responseStream != null)
                    responseStream.Close();

                if (fileStream != null)
                    fileStream.Close();

                if (memStream != null)
                    memStream.Close();

                if (httpWebRequest != null)
                    httpWebRequest.Abort();
            }

            return true;
        }

        /// <summary>
        /// Returns true only when the URL answers within 3000 ms with a positive Content-Length.
        /// Any exception, including the WebException that GetResponse throws for error status
        /// codes, gives false, and so does an unknown length of -1 or an empty body.
        /// </summary>
        public static bool CheckFileExist(string url)
        {
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
            HttpWebResponse httpWebResponse = null;
            try
            {
                // The timeout must be set before GetResponse, because that call sends the request.
                httpWebRequest.Timeout = 3000;
                httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                httpWebRequest.KeepAlive = false;

                return httpWebResponse.ContentLength > 0;
            }
            catch
            {
                return false;
            }
            finally
            {
                if (httpWebResponse != null)
                    httpWebResponse.Close();

                if (httpWebRequest != null)
                    httpWebRequest.Abort();
            }
        }

        /// <summary>
        /// 图片压缩核心算法
        /// </summary>
        /// <param name="srcMemoryStream">原始图片内存流</param>
        /// <param name="targetLen">需要压缩为多少KB,必须小于原来图片内存量(单位K)。</param>
        /// <param name="fileName">需要更名存储</param>
        /// <returns>是否压缩成功</returns>
        private static bool ZipImage(MemoryStream srcMemoryStream,
            long targetLen, string fileName)
        {
            Image srcImage = null;
            MemoryStream ms = null;
            try
            {
                // The image is decoded with validation on, so undecodable bytes throw here and the
                // method returns false.
                srcImage = Image.FromStream(srcMemoryStream, true, true);
                ImageFormat thisFormat = ImageFormat.Jpeg;
                //误差内存
                long deviationLen = 30 * 1024;//30kb
                // From here on, lengths are in bytes. With maxSize 200 the target is 204800 and
                // minLen is 174080, so any encoding between those sizes is accepted.
                targetLen = targetLen * 1024;//换算为字节
                long minLen = targetLen - deviationLen;
                long rate = (long)Math.Floor(100 * targetLen / (double)srcMemoryStream.Length);
                //压缩参数
                EncoderParameters ep = new EncoderParameters(1);
                //找到格式对应的编解码器
                ImageCodecInfo ici = null;
                // This picks the JPEG encoder. If none is found, ici stays null, Save below
                // throws, and the method returns false.
                foreach (ImageCodecInfo imageCodecInfo in ImageCodecInfo.GetImageEncoders())
                {
                    if (imageCodecInfo.FormatID == thisFormat.Guid)
                    {
                        ici = imageCodecInfo;
                        break;
                    }
                }
                // This is a bisection over JPEG quality that starts at 40 with bounds 10 and 100.
                // Output that is too large lowers maxQuality to the current rate, giving (10+40)/2
                // = 25 next; output that is too small raises minQuality, giving (40+100)/2 = 70.
                long minQuality = 10, maxQuality = 100;
                rate = 40;

                ms = new MemoryStream();
                while (true)
                {
                    // The encoder parameter is rebuilt on every pass because rate changes.
                    ep.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, rate);//压缩率
                    //进行图片压缩
                    ms.SetLength(0);
                    ms.Position = 0;
                    srcImage.Save(ms, ici, ep);
                    //判断
                    if ((ms.Length >= minLen && ms.Length <= targetLen) || minQuality >= maxQuality)
                    {
                        break;
                    }
                    if (ms.Length < minLen)
                    {
                        minQuality = rate;
                    }
                    else
                    {
                        maxQuality = rate;
                    }
                    var midRate = (minQuality + maxQuality) / 2;
                    // When the midpoint no longer moves, the search stops. For example, bounds 23
                    // and 25 at rate 24 with output that is too small move the lower bound to 24,
                    // and (24+25)/2 is 24 again, so that result is kept.
                    if (midRate == rate)
                    {
                        if (ms.Length > targetLen)
                        {
                            // The last try uses quality 0 when the closest result still exceeds
                            // the target. Its output is kept whatever its size.
                            rate = 0;
                            ep.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, rate);//压缩率
                            //进行图片压缩
                            ms.SetLength(0);
                            ms.Position = 0;
                            srcImage.Save(ms, ici, ep);
                        }
                        break;
                    }
                    rate = midRate;
                }
                // The last encoding in ms is written, always as JPEG data whatever extension
                // fileName has.
                File.WriteAllBytes(fileName, ms.ToArray());

                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                // Only the decoded image and the working buffer are released here; the source
                // stream belongs to the caller.
                if (srcImage != null)
                    srcImage.Dispose();

                if (ms != null)
                    ms.Close();
            }
        }

        /// <summary>
        /// Redraws the image so its height is at most 340 pixels, keeps the aspect ratio, and saves
        /// it as JPEG with the Compression parameter set to 10. Any exception returns false.
        /// </summary>
        public static bool GetThumImage(string sourceFile, string outputFile)
        {
            try
            {
                Bitmap map = new Bitmap(sourceFile);

                ImageCodecInfo encoder = GetEncoderInfo("image/jpeg");
                var qualityEncoder = System.Drawing.Imaging.Encoder.Compression;
                EncoderParameters qualityEncoderParameters = new EncoderParameters(1);
                EncoderParameter qualityParameter = new EncoderParameter(qualityEncoder, (byte)10);
                qualityEncoderParameters.Param[0] = qualityParameter;

                float originalWidth = (float)map.Width;
                float originalHeight = (float)map.Height;

                // A 1000x680 image gives zoom 2 and a 500x340 result. A 300-pixel-high image gives
                // zoom 1 and is redrawn at the same size.
                float zoom = GetZoomValue(originalHeight);

                // The sizes are truncated to whole pixels by the int casts.
                Bitmap dstBitmap = new Bitmap((int)(originalWidth / zoom), (int)(originalHeight / zoom));
                Graphics g = Graphics.FromImage(dstBitmap);
                g.DrawImage(map, 0, 0, originalWidth / zoom, originalHeight / zoom);
                g.Dispose();
                map.Dispose();
                dstBitmap.Save(outputFile, encoder, qualityEncoderParameters);
                dstBitmap.Dispose();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the factor that scales a height down to 340, or 1 when the height already fits,
        /// so images are never enlarged.
        /// </summary>
        private static float GetZoomValue(float height)
        {
            var curMaxH = 340;
            if (height > curMaxH)
            {
                return (float)height / curMaxH;
            }
            return 1;
        }

        /// <summary>
        /// Returns the first installed encoder whose MIME type matches exactly, or null when none
        /// does.
        /// </summary>
        private static ImageCodecInfo GetEncoderInfo(string mimeType)
        {
            int j;
            ImageCodecInfo[] encoders;
            encoders = ImageCodecInfo.GetImageEncoders();
            for (j = 0; j < encoders.Length; ++j)
            {
                if (encoders[j].MimeType == mimeType)
                    return encoders[j];
            }
            return null;
        }

    }
}
