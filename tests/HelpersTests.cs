/*
 * Tests SocketClient's ordered sending, its close and its block assembly, along with the hex, XML,
 * protobuf, file and deep-copy helpers. The socket test accepts both clients on one loopback
 * listener bound to a free port. The serializer tests build one ProductInfo with Sample and
 * compare each read-back with Same.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Google.Protobuf;
using Sense.Algorithm.Silicon;
using Xunit;

namespace Sense.Algorithm.Silicon.Tests
{
    public class HelpersTests
    {
        [Fact]
        public void SocketClientSendsInOrderAndCloses()
        {
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint for
            // each Connect.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                var client = new SocketClient();
                Assert.True(client.Connect("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port));
                using var peer = listener.AcceptTcpClient();
                var stream = peer.GetStream();
                // A 5 s read timeout turns a missing send into a failed read instead of a hang.
                stream.ReadTimeout = 5000;
                // Loops because one Read may return fewer bytes than asked, then decodes the bytes
                // as UTF-8.
                string Read(int count)
                {
                    var got = new byte[count];
                    for (int n = 0; n < count;) n += stream.Read(got, n, count - n);
                    return Encoding.UTF8.GetString(got);
                }
                client.Send("晶圆");
                // The two characters take three UTF-8 bytes each, hence 6.
                Assert.Equal("晶圆", Read(6));
                client.Send("-1-"); // both queued while the sender pauses after a write
                client.Send("OK");
                Assert.Equal("-1-OK", Read(5));
                client.Send("x");
                client.Send("y");
                Assert.Equal("x", Read(1));
                client.Close(); // "y" is still queued: dropped, and the sender ends without taking the process down
                Thread.Sleep(100);
                // Read returning 0 marks the end of the stream, showing the client did close the
                // connection.
                Assert.Equal(0, stream.Read(new byte[1], 0, 1));

                // "127.1" is the same loopback address, so the blocks are assembled as on a machine: the read
                // that passes a block's end fills it and starts the next one; the server's close ends the receive thread
                var machine = new SocketClient();
                try
                {
                    string log = TestEnv.Log(() =>
                    {
                        Assert.True(machine.Connect("127.1", ((IPEndPoint)listener.LocalEndpoint).Port));
                        using var server = listener.AcceptTcpClient();
                        // Two 700-byte writes with pauses between them arrive as separate reads.
                        // The asserted log line gives the figures the assembly reports.
                        server.GetStream().Write(new byte[700]);
                        Thread.Sleep(200);
                        server.GetStream().Write(new byte[700]);
                        Thread.Sleep(200);
                    }, l => l.Contains("接收客户端消息线程退出"));
                    Assert.Contains("socket丢包：376，暂存数据:0", log);
                }
                finally { machine.Close(); }
            }
            finally { listener.Stop(); }
        }

        [Fact]
        public void StringUtilHexRoundTrips()
        {
            // Bytes become upper-case hex pairs separated by single spaces.
            Assert.Equal("0A 41 FF", StringUtil.ConvertToObject(new byte[] { 0x0A, 0x41, 0xFF }));
            // Parsing accepts lower case and skips dashes, commas, spaces and line breaks.
            Assert.Equal(new byte[] { 0x0A, 0x41, 0xFF }, StringUtil.ConvertToBytes("0a-41, FF\r\n"));
            // UTF-8 hex: the character takes three bytes, E6 99 B6, and the digit 1 is 31.
            Assert.Equal("E6 99 B6 31", StringUtil.UTF8ToHex("晶1"));
            Assert.Equal("晶圆 ok", StringUtil.HexToUTF8(StringUtil.UTF8ToHex("晶圆 ok")));
        }

        /// <summary>
        /// Same checks exactly the fields set here, including those of the nested position and NG
        /// class.
        /// </summary>
        static ProductInfo Sample() => new ProductInfo
        {
            id = 3, name = "晶圆A",
            Positions = { new PositionInfo { id = 1, DistanceX = 120, DistanceY = 90 } },
            NGClasses = { new DefectClass { ID = 2, DefectName = "脏污", NGLevel = 1 } },
        };

        static void Same(ProductInfo p)
        {
            Assert.Equal((3, "晶圆A"), (p.id, p.name));
            Assert.Equal((120, 90), (p.Positions[0].DistanceX, p.Positions[0].DistanceY));
            Assert.Equal(("脏污", 1), (p.NGClasses[0].DefectName, p.NGClasses[0].NGLevel));
        }

        [Fact]
        public void XmlAndByteHelpersRoundTrip()
        {
            TestEnv.Setup();
            APSerializer.XmlSerialize(Sample(), "a.xml");
            Same(APSerializer.XmlDeserialize<ProductInfo>("a.xml"));
            // The file is written with a default namespace, and it is read back by passing the
            // same namespace.
            APSerializer.XmlSerialize(Sample(), "ns.xml", "urn:wafer");
            Assert.Contains("xmlns=\"urn:wafer\"", File.ReadAllText("ns.xml"));
            Same(APSerializer.XmlDeserialize<ProductInfo>("ns.xml", "urn:wafer"));

            Same(Xmlhelper.DeseriaLizeObj<ProductInfo>(Xmlhelper.SerializeObj(Sample())));
            Xmlhelper.SaveSettings(Sample(), "s.xml");
            Same(Xmlhelper.ReadSettings<ProductInfo>("s.xml"));

            byte[] bytes = AppCfg.Serialize<ProductInfo>(Sample());
            Same(AppCfg.Deserialize<ProductInfo>(ByteString.CopyFrom(bytes)));
            // The bytes/9 folder is not created beforehand, and the read-back must equal what was
            // written.
            AppCfg.ByteToFile("bytes/9/p.bin", bytes);
            Assert.Equal(bytes, AppCfg.FileToByte("bytes/9/p.bin"));

            var ai = new AIDetectInfo { x = 5, y = 6, w = 7, h = 8, prob = 0.75f, obj_id = 2, singleLine = true };
            // The copy is a separate object with every listed field equal.
            var copy = DeepCopyHelper.DeepCopyWithXmlSerializer(ai);
            Assert.NotSame(ai, copy);
            Assert.Equal((5u, 6u, 7u, 8u, 0.75f, 2u, true), (copy.x, copy.y, copy.w, copy.h, copy.prob, copy.obj_id, copy.singleLine));
        }

        [Fact]
        public void PinyinNamesUpperCaseEachCharacter()
        {
            // The pinyin libraries are stand-ins that spell a character as itself.
            Assert.Equal("NG脏污1", NewImgItem.PingYinHelper.ConvertToAllSpell("ng脏污1"));
            Assert.Equal("AB", NewImgItem.PingYinHelper.GetFirstSpell("ab"));
            Assert.Equal("", NewImgItem.PingYinHelper.ConvertToAllSpell(""));
            // A null input gives an empty string rather than an exception.
            Assert.Equal("", NewImgItem.PingYinHelper.GetFirstSpell(null));
        }
    }
}
