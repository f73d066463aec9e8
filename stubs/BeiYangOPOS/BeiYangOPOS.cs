// Stand-in for the BeiYang (SNBC) POS printer SDK (POSDLL) and the BeiYangOPOS class that wraps it.
// Only the calls the drivers make are here. Like the SDK it works on one open port at a time: the
// static POS_* calls act on the port opened last. A network port is a TCP connection to ip:9100
// carrying raw ESC/POS; the status query uses the ESC/POS real-time status requests (DLE EOT n).
// A port through the Windows print queue (OpenPrinter) does not exist here: OpenPrinter returns
// false, and callers fall back to printing through PrintDocument.
using System;
using System.Net.Sockets;

public class BeiYangOPOS
{
    /// <summary>
    /// TCP port of network printers (raw ESC/POS).
    /// </summary>
    public static int NetPort = 9100;

    private const int Timeout = 3000;
    private static TcpClient client;
    private static string clientIp;

    public string PrinterName { get; set; }

    /// <summary>
    /// 打开网络打印机端口
    /// </summary>
    public bool OpenNetPort(string ip)
    {
        ClosePrinterPort();
        var c = new TcpClient();
        try
        {
            if (!c.ConnectAsync(ip, NetPort).Wait(Timeout))
            {
                c.Close();
                return false;
            }
        }
        catch (Exception)
        {
            c.Close();
            return false;
        }
        c.SendTimeout = Timeout;
        c.ReceiveTimeout = Timeout;
        client = c;
        clientIp = ip;
        return true;
    }

    /// <summary>
    /// 打开驱动打印机端口：这里没有打印队列的直通端口
    /// </summary>
    public bool OpenPrinter(string printerName)
    {
        return false;
    }

    public void ClosePrinterPort()
    {
        if (client != null)
        {
            client.Close();
            client = null;
            clientIp = null;
        }
    }

    public static bool POS_StartDoc()
    {
        return client != null;
    }

    public static bool POS_EndDoc()
    {
        return client != null;
    }

    /// <summary>
    /// 设置横向和纵向移动单位（GS P x y）
    /// </summary>
    public static int POS_SetMotionUnit(int horizontal, int vertical)
    {
        return POS_WriteFile(new byte[] { 0x1D, 0x50, (byte)horizontal, (byte)vertical }, 4);
    }

    /// <summary>
    /// 打开钱箱（ESC p m t1 t2），脉冲时间单位 2ms
    /// </summary>
    public static int POS_KickOutDrawer(int id, int onTimes, int offTimes)
    {
        return POS_WriteFile(new byte[] { 0x1B, 0x70, (byte)id, (byte)onTimes, (byte)offTimes }, 5);
    }

    /// <summary>
    /// 向当前端口写入数据，返回写入的字节数，失败返回 -1
    /// </summary>
    public static int POS_WriteFile(byte[] data, int length)
    {
        try
        {
            client.GetStream().Write(data, 0, length);
            return length;
        }
        catch (Exception)
        {
            return -1;
        }
    }

    /// <summary>
    /// 查询网络打印机状态。status 各位：0x02 脱机，0x04 上盖打开，0x10 出错，0x20 切刀出错，
    /// 0x40 纸将尽，0x80 缺纸。用已打开的端口查询，否则临时连接；无应答时按脱机报告。
    /// 返回 0 成功，-1 无应答。
    /// </summary>
    public static int POS_NETQueryStatus(string ip, out byte status)
    {
        status = 0x02;
        TcpClient c = client != null && clientIp == ip ? client : null;
        try
        {
            if (c == null)
            {
                c = new TcpClient();
                if (!c.ConnectAsync(ip, NetPort).Wait(Timeout))
                {
                    c.Close();
                    return -1;
                }
                c.ReceiveTimeout = Timeout;
            }
            // DLE EOT 1..4: 打印机状态、脱机原因、错误原因、纸传感器
            byte[] s = new byte[5];
            NetworkStream stream = c.GetStream();
            for (byte n = 1; n <= 4; n++)
            {
                stream.Write(new byte[] { 0x10, 0x04, n }, 0, 3);
                int b = stream.ReadByte();
                if (b < 0)
                {
                    return -1;
                }
                s[n] = (byte)b;
            }
            status = 0;
            if ((s[1] & 0x08) != 0) status |= 0x02;
            if ((s[2] & 0x04) != 0) status |= 0x04;
            if ((s[2] & 0x40) != 0 || (s[3] & 0x60) != 0) status |= 0x10;
            if ((s[3] & 0x08) != 0) status |= 0x20;
            if ((s[4] & 0x0C) != 0) status |= 0x40;
            if ((s[4] & 0x60) != 0 || (s[2] & 0x20) != 0) status |= 0x80;
            return 0;
        }
        catch (Exception)
        {
            return -1;
        }
        finally
        {
            if (c != null && c != client)
            {
                c.Close();
            }
        }
    }
}
