using System;
using System.Collections.Generic;
using System.Threading;
using Xunit;

namespace Tests
{
    public class TransportTests
    {
        private readonly List<string> m_Seen = new List<string>();
        private IntPtr m_Accepted;
        // Delegates are kept alive here, as the transport's callers do.
        private readonly Mrs.MrsNewConnectionCallback m_OnAccept;
        private readonly Mrs.MrsConnectCallback m_OnConnect;
        private readonly Mrs.MrsKeyExchangeCallback m_OnKeyExchange;
        private readonly Mrs.MrsReadRecordCallback m_OnRead;
        private readonly Mrs.MrsDisconnectCallback m_OnDisconnect;
        private readonly Mrs.MrsErrorCallback m_OnError;

        public TransportTests()
        {
            m_OnAccept = (server, data, client) => {
                m_Accepted = client;
                Mrs.mrs_set_read_record_callback(client, m_OnRead);
                Mrs.mrs_set_disconnect_callback(client, m_OnDisconnect);
            };
            m_OnConnect = (connection, data) => Mrs.mrs_key_exchange(connection, m_OnKeyExchange);
            m_OnKeyExchange = (connection, data) => {
                m_Seen.Add("key");
                Mrs.mrs_write_record(connection, 0x01, 2004, new byte[] { 1, 2, 3 }, 3);
                Mrs.mrs_write_record(connection, 0x00, 4, null, 0);
            };
            m_OnRead = (connection, data, seq, options, type, payload, length) => {
                m_Seen.Add((connection == m_Accepted ? "server " : "client ") + type + ":" + options + ":" + string.Join(",", Mrs.ToBytes(payload, length)));
                if (connection == m_Accepted && type == 2004) {
                    Mrs.mrs_write_record(connection, 0x01, 2005, new byte[] { 9 }, 1);
                }
            };
            m_OnDisconnect = (connection, data) => m_Seen.Add(connection == m_Accepted ? "server closed" : "client closed");
            m_OnError = (connection, data, status) => m_Seen.Add("error " + status);
        }

        private void Poll(int count)
        {
            for (int i = 0; i < count; ++i) {
                Mrs.mrs_update();
                Thread.Sleep(2);
            }
        }

        [Theory]
        [InlineData(Mrs.MrsConnectionType.TCP)]
        [InlineData(Mrs.MrsConnectionType.UDP)]
        public void RecordsCrossBothWaysAfterTheKeyExchange(Mrs.MrsConnectionType type)
        {
            IntPtr server = Mrs.mrs_server_create(type, "localhost", 0, 8);
            Mrs.mrs_set_new_connection_callback(server, m_OnAccept);
            IntPtr client = Mrs.mrs_connect(type, "localhost", Mrs.mrs_server_get_port(server), 2000);
            Mrs.mrs_set_connect_callback(client, m_OnConnect);
            Mrs.mrs_set_read_record_callback(client, m_OnRead);
            Mrs.mrs_set_disconnect_callback(client, m_OnDisconnect);
            Mrs.mrs_set_error_callback(client, m_OnError);
            Poll(200);
            Mrs.mrs_close(client);
            Assert.DoesNotContain("client closed", m_Seen);
            Poll(50);
            Mrs.mrs_close(server);

            Assert.Equal(new[] { "key", "server 2004:1:1,2,3", "server 4:0:", "client 2005:1:9", "client closed", "server closed" }, m_Seen.ToArray());
            Assert.False(Mrs.mrs_write_record(client, 0, 4, null, 0));
        }

        [Fact]
        public void RefusedConnectIsReportedAsAnError()
        {
            IntPtr server = Mrs.mrs_server_create(Mrs.MrsConnectionType.TCP, "localhost", 0, 8);
            ushort port = Mrs.mrs_server_get_port(server);
            Mrs.mrs_close(server);
            Poll(5);
            IntPtr client = Mrs.mrs_connect(Mrs.MrsConnectionType.TCP, "localhost", port, 2000);
            Assert.NotEqual(IntPtr.Zero, client);
            Mrs.mrs_set_error_callback(client, m_OnError);
            Mrs.mrs_set_disconnect_callback(client, m_OnDisconnect);
            for (int i = 0; i < 1000 && m_Seen.Count == 0; ++i) {
                Poll(1);
            }
            Poll(10);
            Assert.Equal(new[] { "error CONNECT_ERROR" }, m_Seen.ToArray());
        }
    }
}
