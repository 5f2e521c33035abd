/*
 * Provides one shared UDP socket whose destination comes from the SocketAddress and SocketPort app
 * settings. The first read of Instance builds the object, and the constructor calls connectServer,
 * so the socket is set up before any caller sends through clientSocket.
 */
using System;
using System.Net.Sockets;
using System.Net;
using log4net;
using System.Configuration;

namespace OctaneSdkExamples
{
   public class ClientSocket
    {
        const int BufferSize = 1024;
        private static ClientSocket _this;

        private ILog log4 = LogManager.GetLogger("log4net");
        /// <summary>
        /// Creates the single instance lazily on first access; later reads return the same object
        /// even when its connect attempt failed, since the constructor ignores connectServer's
        /// result.
        /// </summary>
        public static ClientSocket Instance
        {
            get
            {
                if (null == _this)
                    _this = new ClientSocket();
                return _this;
            }
        }
        public Socket clientSocket;
        ClientSocket()
        {
             
            connectServer();
        }

        private bool connectServer()
        {
            int port = int.Parse(ConfigurationSettings.AppSettings["SocketPort"].ToString()); //要访问的端口
            string host = ConfigurationSettings.AppSettings["SocketAddress"].ToString(); //要访问的IP
            IPAddress ip = IPAddress.Parse(host);
            clientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

            //服务器IP地址
            IPEndPoint ipe = new IPEndPoint(ip, port);    //把ip和端口转化为IPEndPoint实例
            try
            {
                // For a UDP socket, Connect only fixes the default remote endpoint so Send needs
                // no address; no packet is exchanged here.
                clientSocket.Connect(ipe);                //连接到服务器
                log4.Info("通讯连接成功");
                return true;
            }
            catch (Exception ex)
            {
                log4.Fatal(ex.Message);
                return false;
            }
        }
    }
}
