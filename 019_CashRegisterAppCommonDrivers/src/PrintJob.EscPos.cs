/*
 * Turns the job's printInfos into one ESC/POS byte list and writes it to the port in a single
 * POS_WriteFile call, and turns the same elements into CloudPrintJobItem lists for cloud receipts.
 * Both paths merge adjacent text elements that share Y and size into one line with
 * getCxtByMutiLine and then skip past the merged elements. Exec can replace printInfos with the
 * command-only subset, and DisposeImagePrintBitmaps nulls converted images so later passes skip
 * them.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using CashRegisterApp.Common.Entity;

namespace CashRegisterApp.Common.Drivers
{
    /// <summary>
    /// 打印任务：指令打印、云小票内容
    /// </summary>
    public partial class PrintJob
    {
        /// <summary>
        /// 指令打印（ESC/POS）。文本按行输出：同一行（Y 与字号相同）的元素合并为一行，横向位置换算为空格。
        /// </summary>
        /// <param name="api">已打开端口的打印服务对象</param>
        /// <param name="lineSpace">行距（ESC 3 n）</param>
        /// <param name="endLines">切纸前走纸行数</param>
        /// <param name="docMode">文档模式：调用方已开始文档并设置了移动单位，不再初始化打印机（ESC @ 会清除移动单位）</param>
        /// <param name="buzzerType">蜂鸣时长（ESC B n t 的 t，单位 50ms）</param>
        /// <returns>指令全部写入端口</returns>
        public bool Exec(BeiYangOPOS api, uint lineSpace, int endLines, bool docMode, string buzzerType)
        {
            // Code page 936 (GBK) turns the Chinese text into the bytes the printer's character
            // set expects.
            Encoding gbk = Encoding.GetEncoding(936);
            List<byte> cmd = new List<byte>();
            if (!docMode)
            {
                cmd.AddRange(new byte[] { 0x1B, 0x40 });
            }
            // ESC 3 takes a single byte, so larger spacings are clamped, for example 300 becomes
            // 255.
            cmd.AddRange(new byte[] { 0x1B, 0x33, (byte)(lineSpace > 255 ? 255 : lineSpace) });
            if (beepTimes > 0)
            {
                byte t;
                // A buzzerType of "3" gives t = 3. An empty or non-numeric value falls back to 2.
                cmd.AddRange(new byte[] { 0x1B, 0x42, (byte)beepTimes, byte.TryParse(buzzerType, out t) ? t : (byte)2 });
            }

            if (printInfos.Where(x => x.IsCmd).Any())
            {
                // This overwrites the field, so the drawing elements are gone for any later use of
                // this job.
                printInfos = printInfos.Where(x => x.IsCmd).ToList();
            }

            // 连续的切纸只切一次；末尾没有切纸时按 cutPape 切纸
            bool cut = false;
            // The count is taken once. The loop never adds or removes elements, only advances i
            // past merged ones.
            int cout = printInfos.Count;
            for (int i = 0; i < cout; i++)
            {
                var item = printInfos[i];
                string cxt = item.Content ?? "";
                // A size of 0 is written back to the element as 8. The multiplier is Size/8
                // clamped to 1..8, for example 24 gives 3, 4 gives 1 and 80 gives 8.
                if (item.Size == 0) item.Size = 8;
                int fontsize = item.Size / 8;
                fontsize = fontsize == 0 ? 1 : fontsize > 8 ? 8 : fontsize;
                switch (item.printType)
                {
                    case PrintType.TEXT:
                    case PrintType.PrintTextByTwoCln:
                        if (i < cout - 1 && item.Start.Y == printInfos[i + 1].Start.Y && item.Size == printInfos[i + 1].Size)
                        {
                            // FindAll searches the whole list, and i skips by its count. For
                            // example, three texts at Y=40 with size 8 move i from k to k+2, and
                            // the loop's increment then lands on k+3.
                            var pl = printInfos.FindAll(c => c.Start.Y == item.Start.Y && c.Size == item.Size);
                            cxt = getCxtByMutiLine(pl);
                            i = i + pl.Count - 1;
                        }
                        else
                        {
                            fillStartF(item);
                            // The horizontal start is divided by the width multiplier before it
                            // becomes leading spaces, because wider characters cover more distance
                            // per space.
                            cxt = getSpaceByInt("", item.StartF.X / fontsize, item.Size, cxt) + cxt;
                        }
                        cxt = checkSpaceCxt(cxt, item.Size);
                        // GS ! 字宽/字高倍数，ESC E 加粗
                        int height = item.DHeight ? fontsize * 2 : fontsize;
                        // The GS ! byte holds width-1 in the high nibble and height-1 in the low
                        // nibble. For example, fontsize 2 with DHeight gives (1<<4)|3 = 0x13, and
                        // fontsize 5 with DHeight gives height 10, which is clamped to 8.
                        cmd.AddRange(new byte[] { 0x1D, 0x21, (byte)((fontsize - 1) << 4 | ((height > 8 ? 8 : height) - 1)), 0x1B, 0x45, (byte)(item.Bold ? 1 : 0) });
                        cmd.AddRange(gbk.GetBytes(cxt));
                        cmd.Add(0x0A);
                        break;
                    case PrintType.LINE:
                        if (item.Start.X > 0)
                        {
                            fillStartF(item);
                            cxt = getSpaceByInt("", item.StartF.X / fontsize, item.Size, cxt) + cxt;
                        }
                        // Separator lines always print at normal size without bold, so the
                        // settings of the previous text line do not carry over.
                        cmd.AddRange(new byte[] { 0x1D, 0x21, 0, 0x1B, 0x45, 0 });
                        cmd.AddRange(gbk.GetBytes(cxt));
                        cmd.Add(0x0A);
                        break;
                    case PrintType.NONE:
                        cmd.Add(0x0A);
                        break;
                    case PrintType.IMAGE:
                        // An image already freed by DisposeImagePrintBitmaps is null here and
                        // prints nothing.
                        if (item.image == null) break;
                        // 放大 8 倍绘制的图片按原大小打印；ESC a 对齐（0 左，1 中，2 右）
                        Bitmap bm = item.ScalingImage ? new Bitmap(item.image, item.image.Width / 8, item.image.Height / 8) : item.image;
                        cmd.AddRange(new byte[] { 0x1B, 0x61, (byte)(item.Align >= 0 && item.Align <= 2 ? item.Align : 0) });
                        cmd.AddRange(genBitmapCode(bm, false, false));
                        // Alignment is reset to left so the following text lines are not centered
                        // or right-aligned.
                        cmd.AddRange(new byte[] { 0x1B, 0x61, 0 });
                        // Only the scaled copy made here is disposed. The original bitmap still
                        // belongs to the element.
                        if (bm != item.image) bm.Dispose();
                        break;
                    case PrintType.PAPERCUT:
                        // cut still holds the previous element's type here, so a run of PAPERCUT
                        // elements cuts only once.
                        if (!cut) AddCut(cmd, endLines);
                        break;
                    case PrintType.蜂鸣器:
                        byte bt;
                        cmd.AddRange(new byte[] { 0x1B, 0x42, 1, byte.TryParse(buzzerType, out bt) ? bt : (byte)2 });
                        break;
                }
                // Every element resets the flag, so only a cut that is immediately followed by
                // another cut is skipped.
                cut = item.printType == PrintType.PAPERCUT;
            }
            // A trailing cut is added only when cutPape is set and the last element was not
            // already a cut.
            if (cutPape && !cut)
            {
                AddCut(cmd, endLines);
            }

            byte[] data = cmd.ToArray();
            // The result is true only when the returned count equals the full byte length.
            return BeiYangOPOS.POS_WriteFile(data, data.Length) == data.Length;
        }

        /// <summary>
        /// 走纸 endLines 行（ESC d n），再走到切刀位置半切（GS V 66 0）
        /// </summary>
        private static void AddCut(List<byte> cmd, int endLines)
        {
            // Zero or negative endLines send no feed, and values above 255 are clamped to fit the
            // single byte.
            if (endLines > 0)
            {
                cmd.AddRange(new byte[] { 0x1B, 0x64, (byte)(endLines > 255 ? 255 : endLines) });
            }
            cmd.AddRange(new byte[] { 0x1D, 0x56, 66, 0 });
        }

        /// <summary>
        /// 释放转图打印（Tag 为 "ImagePrint"）生成的位图
        /// </summary>
        public void DisposeImagePrintBitmaps()
        {
            if (printInfos == null) return;
            foreach (var p in printInfos)
            {
                // Equals on the literal returns false for a null or non-string Tag, so untagged
                // bitmaps are left to their owners.
                if (p.image != null && "ImagePrint".Equals(p.image.Tag))
                {
                    p.image.Dispose();
                    // Setting the image to null prevents a second dispose on a repeat call and
                    // makes Exec skip the element.
                    p.image = null;
                }
            }
        }

        /// <summary>
        /// 云小票打印内容
        /// </summary>
        /// <param name="isCmd">取指令元素（true）或绘制元素（false）；没有该种元素时取全部</param>
        public List<CloudPrintJobItem> GetPrintContent(bool isCmd)
        {
            List<CloudPrintJobItem> list = new List<CloudPrintJobItem>();
            List<PrintInfo> infos = printInfos.Where(x => x.IsCmd == isCmd).ToList();
            // This fallback does not change printInfos, unlike the filtering in Exec.
            if (infos.Count == 0)
            {
                infos = printInfos;
            }

            for (int i = 0; i < infos.Count; i++)
            {
                var item = infos[i];
                var content = new CloudPrintJobItem { data = item.Content, fontSize = CloudPrintJobItem.GetFontSize(item.Size, item.DHeight) };
                switch (item.printType)
                {
                    case PrintType.TEXT:
                    case PrintType.PrintTextByTwoCln:
                        content.dataType = 0;
                        // 同一行的多段文本合并为一行左对齐文本；单段按模板对齐（模板 1 居中、2 居右）
                        if (i < infos.Count - 1 && item.Start.Y == infos[i + 1].Start.Y && item.Size == infos[i + 1].Size)
                        {
                            var pl = infos.FindAll(c => c.Start.Y == item.Start.Y && c.Size == item.Size);
                            content.data = getCxtByMutiLine(pl);
                            i = i + pl.Count - 1;
                        }
                        else
                        {
                            // Cloud alignment swaps the template numbers: Align 1 becomes 2, Align
                            // 2 becomes 1, and any other value becomes 0.
                            content.align = item.Align == 1 ? 2 : item.Align == 2 ? 1 : 0;
                        }
                        break;
                    case PrintType.LINE:
                        content.dataType = 1;
                        break;
                    case PrintType.NONE:
                        content.dataType = 2;
                        break;
                    case PrintType.IMAGE:
                        // ImageType 1 maps to dataType 3, and every other image type maps to 4.
                        content.dataType = item.ImageType == 1 ? 3 : 4;
                        content.align = item.Align == 1 ? 2 : item.Align == 2 ? 1 : 0;
                        break;
                    default:
                        // Paper cuts and buzzer elements have no cloud form and are dropped
                        // without adding an item.
                        continue;
                }
                list.Add(content);
            }
            return list;
        }
    }
}
