/*
 * Holds three helpers. SocketClient opens a TCP connection and runs two AboveNormal threads:
 * ReceiveRun reads the socket in 1024-byte blocks, and SendRun writes the byte arrays that Send
 * queues under the static locker and signals through _dataEvent. Close sets the stop flag, closes
 * the client, then waits briefly for the receive thread before aborting it. StringUtil converts
 * between space-separated hex text and bytes, and between text and hex through Encoding.Default.
 * SendCSV runs a thread that loops every 10 ms until Stop sets its flag or aborts it.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Text;
using System.Threading;
using System.Net.Sockets;
using System.Net;

namespace Sense.Algorithm.Silicon
{
    public class SocketClient
    {
        private string localIP;
        private int localPort;
        /// <summary>
        /// Connect sets it to 0 when the target ip string equals IPHost and to 1 otherwise;
        /// ReceiveRun reassembles fixed blocks when it is non-zero and passes reads through as they
        /// are when it is 0.
        /// </summary>
        public int clientID = 1;

        private TcpClient client; //客户端  
        private Thread _threadRun;
        private Thread _threadSend;
        private bool stopFlag;
        private AutoResetEvent _dataEvent;
        private ArrayList _dataList;
        private string ipHost;//连接主站判定
        /// <summary>
        /// Static, so every SocketClient instance shares this one lock for its send list.
        /// </summary>
        public static readonly object locker = new object();

        public SocketClient()
        {
            stopFlag = false;
            _threadRun = null;
            _threadSend = null;
            ipHost = "127.0.0.1";
            clientID = 0;
        }

        public string IPHost
        {
            get
            {
                return ipHost;
            }
        }

        /// <summary>
        /// Reads client.Connected, so it needs Connect to have created client first.
        /// </summary>
        public bool IsConnect
        {
            get
            {
                return client.Connected;
            }
        }

        /// <summary>
        /// 创建连接
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="port"></param>
        /// <returns></returns>
        public bool Connect(string ip, int port)
        {
            bool bRet = false;
            try
            {
                clientID = 1;
                if (ip == IPHost) clientID = 0;

                IPAddress address = IPAddress.Parse(ip);
                client = new TcpClient();
                client.Connect(address, port);
                client.Client.ReceiveBufferSize = 1024 * 1024 * 100;//1M*100
                // localIP and localPort are filled from the remote end point, that is, the server
                // side of the connection.
                IPEndPoint endPoint = (IPEndPoint)client.Client.RemoteEndPoint;
                ip = endPoint.Address.ToString();

                localIP = endPoint.Address.ToString();
                localPort = endPoint.Port;
                stopFlag = false;
                _threadRun = new Thread(ReceiveRun);
                _threadRun.Priority = ThreadPriority.AboveNormal;
                _threadRun.Start();

                _dataEvent = new AutoResetEvent(false);
                _dataList = new ArrayList();
                _threadSend = new Thread(SendRun);
                _threadSend.Priority = ThreadPriority.AboveNormal;
                _threadSend.Start();

                bRet = true;
            }
            catch (Exception ex)
            {
                bRet = false;
                AppLog.Error("服务器连接失败，" + ex.ToString());
            }
            return bRet;
        }

        /// <summary>
        /// 关闭连接
        /// </summary>
        public void Close()
        {
            stopFlag = true;
            try
            {
                try
                {

                    if (client != null)
                        client.Close();
                }
                catch
                {

                }

                if (_threadRun != null)
                {
                    for (int i = 0; i < 20; i++)
                    {
                        bool bRet = _threadRun.Join(1);

                        if (bRet)
                        {
                            break;
                        }
                    }
                }

                if (_threadRun != null)
                {
                    if (_threadRun.IsAlive)
                    {
                        _threadRun.Abort();
                    }
                }
                _threadSend = null;
                if (_threadSend != null)
                {
                    for (int i = 0; i < 20; i++)
                    {
                        bool bRet = _threadSend.Join(1);

                        if (bRet)
                        {
                            break;
                        }
                    }
                }

                if (_threadSend != null)
                {
                    if (_threadSend.IsAlive)
                    {
                        _threadSend.Abort();
                    }
                }
                _threadSend = null;
            }
            catch (Exception ex)
            {
                AppLog.Error("客户端断开连接出错：" + ex.ToString());
            }

        }

        /// <summary>
        /// Reads 1024 bytes at a time. With clientID not 0, short reads are collected in Minibuffer
        /// until a full 1024-byte block is ready, and rec_index counts the blocks. Ends when the
        /// server closes the connection.
        /// </summary>
        private void ReceiveRun()
        {
            int nBytesLen = 1024;
            AppLog.Info("接收客户端消息线程开启,待接收数据长度：" + nBytesLen.ToString());

            byte[] Minibuffer = new byte[nBytesLen];
            int MiniBufferLength = 0;
            // Counts the blocks produced since this thread started.
            int rec_index = 0;


            while (true)
            {
                if (stopFlag)
                {
                    break;
                }
                // Rechecked on every pass; once the socket reports it is not connected, the thread
                // ends.
                if(client==null || !client.Connected)
                {
                    break;
                }


                try
                {
                    //实际要接收的数据长度
                    Byte[] data = new Byte[nBytesLen];
                    // While a block is partly gathered, only the bytes still missing from it are read.
                    Int32 _actualLength = client.Client.Receive(data, nBytesLen - MiniBufferLength, System.Net.Sockets.SocketFlags.None);
                    if (_actualLength != 0)
                    {
                        if (clientID != 0)//机台接收终端数据缓冲区重置
                        {
                            // While part of a block is buffered, less than 1024 bytes is
                            // requested, so this branch is taken only when the buffer is empty.
                            if (_actualLength == nBytesLen)
                            {
                                NewImgItem par = new NewImgItem();
                                par.receive_length = nBytesLen;
                                par.receive_data = data;
                                par.rec_index = rec_index;
                                rec_index++;
                            }
                            else
                            {
                                AppLog.Error("socket丢包：" + _actualLength.ToString() + "，暂存数据:" + MiniBufferLength.ToString());
                                // The bytes are appended after the ones already buffered. Because
                                // the request never exceeds the free space, Minibuffer cannot
                                // overflow. Example: with 600 buffered, 424 are requested; if all
                                // 424 arrive the total reaches 1024, the block is emitted and the
                                // buffer is reset.
                                byte[] tmp = new byte[_actualLength];
                                tmp = data.Skip(0).Take(_actualLength).ToArray();
                                tmp.CopyTo(Minibuffer, MiniBufferLength);
                                MiniBufferLength +=_actualLength;
                                if (MiniBufferLength >= nBytesLen)
                                {
                                    // The block gets its own array because Minibuffer is replaced
                                    // right after.
                                    byte[] block = new byte[nBytesLen];
                                    Minibuffer.CopyTo(block, 0);
                                    NewImgItem par = new NewImgItem();
                                    par.receive_length = nBytesLen;
                                    par.receive_data = block;
                                    par.rec_index = rec_index;
                                    rec_index++;
                                    MiniBufferLength = 0;
                                    Minibuffer = new byte[nBytesLen];
                                }
                            }
                        }
                        else
                        {
                            // With clientID 0 a read of any length is accepted. data is always
                            // 1024 bytes long, so receive_length marks how many of them are valid.
                            NewImgItem par = new NewImgItem();
                            par.receive_length = _actualLength;
                            par.receive_data = data;
                            par.rec_index = rec_index;
                            rec_index++;
                        }
                    }
                    else
                    {
                        // 服务器关闭连接
                        break;
                    }
                }
                catch (Exception e)
                {
                    // The error is logged and the loop continues; stopFlag or a lost connection
                    // ends it on the next pass.
                    AppLog.Error(e.ToString());
                }
            }
            AppLog.Info("接收客户端消息线程退出");
        }

        /// <summary>
        /// 发送数据
        /// </summary>
        /// <param name="msg"></param>
        public void Send(string msg)
        {                       
            byte[] datasend = System.Text.Encoding.Default.GetBytes(msg);

            AppLog.Info(msg);

            if (client != null && IsConnect)
            {
                lock (locker)
                {
                    _dataList.Add(datasend);
                    _dataEvent.Set();
                }
            }
        }

        /// <summary>
        /// WaitOne(1) wakes on a Set or after 1 ms. The whole pending list is taken under the lock
        /// and written outside it, so Send is not blocked during writes.
        /// </summary>
        private void SendRun()
        {
            AppLog.Info("发送消息线程开启");
            while (true)
            {
                if (stopFlag)
                {
                    break;
                }
                if(client==null || !client.Connected)
                {
                    break;
                }


                _dataEvent.WaitOne(1);
                ArrayList list = new ArrayList();
                lock (locker)
                {
                    if (_dataList.Count > 0)
                    {
                        // Clone is shallow: the copy holds the same byte arrays, and Clear empties
                        // only the shared list.
                        list = (ArrayList)_dataList.Clone();
                        _dataList.Clear();
                    }
                }
                // Close may dispose the client while a batch is still being written.
                try
                {
                    // Each message is followed by a 50 ms pause, so 10 queued messages take at
                    // least 500 ms. An exception ends the batch, and the messages after the
                    // failing one in that batch are not written.
                    foreach (byte[] datasend in list)
                    {
                        NetworkStream ns = client.GetStream();
                        ns.Write(datasend, 0, datasend.Length);
                        ns.Flush();

                        Thread.Sleep(50);
                    }
                }
                catch (Exception e)
                {
                    AppLog.Error(e.ToString());
                }
            }
            AppLog.Info("发送消息线程退出");
        }
    }

    public class StringUtil
    {
        /// <summary>
        /// string To byte[] 
        /// </summary>
        public static byte[] ConvertToBytes(object obj)
        {
            List<byte> ret = new List<byte>();
            string szHex = obj.ToString();
            string[] tokens = szHex.Split(new char[] { ' ', '-', ',', '\'', '\r', '\n' });
            if (tokens == null || tokens.Length == 0) return null;

            for (int i = 0; i < tokens.Length; i++)
            {
                string szTmp = tokens[i].Trim();
                if (szTmp.Length > 0)
                {
                    ret.Add(Convert.ToByte(tokens[i], 16));
                }
            }
            return ret.ToArray();
        }

        /// <summary>
        /// byte[] To string.
        /// </summary>
        public static object ConvertToObject(byte[] bytes)
        {
            string ret = string.Empty;
            if (bytes == null)
            {
                return string.Empty;
            }
            if (bytes.Length == 0) return string.Empty;
            for (int i = 0; i < bytes.Length; i++)
            {
                ret += bytes[i].ToString("X2") + (i != bytes.Length - 1 ? " " : "");
            }
            return ret;
        }

        /// <summary>
        /// Decodes with Encoding.Default, not with a fixed UTF-8 encoding, so it reverses UTF8ToHex
        /// on the same machine.
        /// </summary>
        public static string HexToUTF8(string hexString)
        {
            byte[] bytes = ConvertToBytes(hexString);
            string utf8String = Encoding.Default.GetString(bytes);

            return utf8String;
        }

        /// <summary>
        /// Example with an ASCII-compatible Encoding.Default: "AB" gives bytes 0x41 0x42 and the
        /// text "41 42".
        /// </summary>
        public static string UTF8ToHex(string utf8String)
        {
            byte[] bytes = Encoding.Default.GetBytes(utf8String);
            string hexString = (string)ConvertToObject(bytes);

            return hexString;
        }
    }

    /// <summary>
    /// CSV文件抛档模块
    /// </summary>
    public class SendCSV
    {
        /// <summary>
        /// Cleared in Stop's finally block so that Start can create a new thread afterwards.
        /// </summary>
        private Thread _threadRun;
        private bool stopFlag = false;
        private string sPath = "d:/npy_path/ok/";

        public SendCSV()
        {

            stopFlag = false;
            _threadRun = null;

        }

        /// <summary>
        /// 启动处理线程
        /// </summary>
        public void Start()
        {

            if (_threadRun == null)
            {
                stopFlag = false;
                _threadRun = new Thread(SendRun);
                _threadRun.Start();

            }
        }


        /// <summary>
        /// 关闭处理线程
        /// </summary>
        public void Stop()
        {
            stopFlag = true;

            try
            {

                if (_threadRun != null)
                {
                    if (_threadRun.IsAlive)
                    {
                        _threadRun.Abort();
                    }
                }
            }
            catch (Exception ex)
            {
                AppLog.Error("抛档线程退出异常", ex);
            }
            finally
            {

                _threadRun = null;

            }
        }

        /// <summary>
        /// Checks stopFlag every 10 ms and exits when it is set, logging both its start and its
        /// exit.
        /// </summary>
        private void SendRun()
        {
            AppLog.Info("抛档线程启动");
            while (true)
            {
                if (stopFlag)
                {

                    break;
                }
                try
                {
                }
                catch (Exception e)
                {
                    AppLog.Error("SendRun Error:" + e.ToString());
                }

                Thread.Sleep(10);
            }
            AppLog.Info("抛档线程退出");

        }
    }
}
