/*
 * Offers separate reachability probes: an ICMP ping, an FTP login with a directory listing, a TCP
 * connect, and a UDP send-and-listen. Each is a static method with no shared state. CheckFtp,
 * CheckTcp and CheckUdp report failure through a false result and an errMsg out value, while Ping
 * lets errors from Send propagate.
 */
using System;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Net;

namespace VelveTia.FrameWork.Net
{
    /// <summary>
    /// 基于网络封装的部分功能
    /// </summary>
    public class NetCommandHelper
    {
        /// <summary>
        /// Ping IP地址
        /// </summary>
        /// <param name="ip">IP地址</param>
        /// <param name="time">时间</param>
        /// <returns></returns>
        public static IPStatus Ping(string ip, out long time)
        {
            // time stays 0 unless the reply is Success, and a fast local reply can also be 0, so
            // check the returned status rather than the time.
            time = 0;
            Ping objP = new Ping();
            // Send blocks for up to the default timeout, and it throws instead of returning a
            // status when the host name cannot be resolved.
            PingReply objPR = objP.Send(ip);
            objP.Dispose();
            if (objPR.Status == IPStatus.Success)
            {
                time = objPR.RoundtripTime;
            }
            return objPR.Status;
        }

        /// <summary>
        /// 检测FTP服务器的状态
        /// </summary>
        /// <param name="ftpUri">FTP路径</param>
        /// <param name="ftpUserName">用户名</param>
        /// <param name="ftpPassword">密码</param>
        /// <param name="ftpStatus">FTP状态码</param>
        /// <param name="errMsg">错误信息</param>
        /// <returns></returns>
        public static bool CheckFtp(string ftpUri, string ftpUserName, string ftpPassword, out FtpStatusCode ftpStatus,out string errMsg)
        {
            //初始化信息
            bool isConnected = false;
            errMsg = "";

            //初始化FTP-当前目录
            FtpWebRequest reqFTP = null;

            //初始化FTP服务器响应
            FtpWebResponse response = null;

            //初始化FTP-状态码
            ftpStatus = FtpStatusCode.Undefined;
            // Listing a directory forces a login and a data connection. Only status 150
            // (OpeningData) or 125 (DataAlreadyOpen) counts as connected; any other status leaves
            // the result false but is still reported in ftpStatus.
            try
            {
                // 根据URI创建FtpWebRequest对象
                reqFTP = (FtpWebRequest)FtpWebRequest.Create(ftpUri);

                // 指定数据传输类型
                reqFTP.UseBinary = true;

                // ftp用户名和密码
                reqFTP.Credentials = new NetworkCredential(ftpUserName, ftpPassword);

                // 建立连接,返回指定FTP服务器内所有文件列表 
                reqFTP.Method = WebRequestMethods.Ftp.ListDirectory;

                // 不保持连接
                reqFTP.KeepAlive = false;

                // 开始从Ftp服务器获取响应
                response = (FtpWebResponse)reqFTP.GetResponse();

                //状态码赋值-连接成功
                ftpStatus = response.StatusCode;

                //如果状态码是打开服务器的端口（被动模式下数据连接已打开时为125）
                if (ftpStatus == FtpStatusCode.OpeningData || ftpStatus == FtpStatusCode.DataAlreadyOpen)
                {
                    //则连接成功
                    isConnected = true;
                }
            }
            catch (Exception ex)
            {
                // errMsg becomes "+Error^$^" plus the exception message. When the server answered,
                // "^$^" and the status name are appended, e.g. a rejected login gives
                // "+Error^$^<message>^$^NotLoggedIn".
                errMsg += "+Error^$^" + ex.Message;
                //失败时服务器的响应在异常里
                response = (ex as WebException)?.Response as FtpWebResponse;
                // Only a WebException raised by a server reply carries an FtpWebResponse. Timeouts
                // and name-resolution failures have none, so ftpStatus stays Undefined.
                if (response != null)
                {
                    ftpStatus = response.StatusCode;
                    errMsg += "^$^" + response.StatusCode;
                }
            }
            finally
            {
                // 释放引用
                if (reqFTP != null)
                {
                    reqFTP = null;
                }
                if (response != null)
                {
                    // Closing the response ends the FTP session; with KeepAlive false the
                    // connection is not kept for reuse.
                    response.Close();
                    response = null;
                }
            }
            return isConnected;
        }

        /// <summary>
        /// 测试服务器端口,TCP方式
        /// </summary>
        /// <param name="ip">IP</param>
        /// <param name="port">端口</param>
        /// <param name="errMsg">错误信息</param>
        /// <returns></returns>
        public static bool CheckTcp(string ip, int port, out string errMsg)
        {
            //初始化返回值
            bool IsOpen = false;
            // The TcpClient(host, port) constructor connects synchronously, so reaching Close
            // means the connection was accepted; refusals and timeouts arrive as exceptions and
            // give false.
            errMsg = "";

            //TCP方式连接
            try
            {
                //构建一个TcpClient
                TcpClient Client = new TcpClient(ip, port);
                Client.Close();
                IsOpen = true;
            }
            catch (Exception ex)
            {
                IsOpen = false;
                errMsg = ex.Message;
            }
            return IsOpen;
        }

        /// <summary>
        /// 测试服务器端口-UDP方式
        /// </summary>
        /// <param name="ip">IP</param>
        /// <param name="port">端口</param>
        /// <param name="errMsg">错误信息</param>
        /// <returns></returns>
        public static bool CheckUdp(string ip, int port, out string errMsg)
        {
            //初始化返回值
            bool IsOpen = false;
            errMsg = "";

            //UDP方式
            try
            {
                //构建一个UdpClient，发出一个数据包：端口没有开放时对方回复端口不可达，接收时抛出异常；等不到回复视为开放
                using (UdpClient Client = new UdpClient(ip, port))
                {
                    // The one-second receive timeout bounds the wait. An ICMP port-unreachable
                    // reply makes Receive throw a SocketException with a code other than TimedOut,
                    // which the outer catch turns into false.
                    Client.Client.ReceiveTimeout = 1000;
                    // A single zero byte is sent; its content does not matter, only how the remote
                    // side reacts to it.
                    Client.Send(new byte[1], 1);
                    IPEndPoint remote = null;
                    try
                    {
                        // A received datagram and a timeout both count as open, so a filtered port
                        // or a lost packet also reports true.
                        Client.Receive(ref remote);
                    }
                    catch (SocketException ex) when (ex.SocketErrorCode == SocketError.TimedOut)
                    {
                    }
                }
                IsOpen = true;
            }
            catch (Exception ex)
            {
                IsOpen = false;
                errMsg = ex.Message;
            }
            return IsOpen;
        }
    }
}
