/*
 * Tests of the WRCommunication data layer. The first plays the WinRetail server on a loopback
 * TcpListener: it reads the request up to its zero byte, checks its escaping, and answers with a
 * pipe-separated reply that the pending call turns into a DataSet. The second parses replies with
 * a header only, or with nothing at all. The third counts the calls RetryWithExponentialBackoff
 * makes. WRCommunication's settings are static and shared, and the assembly attribute turns off
 * parallel test runs across the assembly.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;
using ZENVIVIO.RetailPDA.Services.DataLayer;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RetailPDA.Tests
{
    public class DataLayerTests
    {
        [Fact]
        public async Task StoredProcedureRequestIsEscapedAndItsReplyParsed()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            WRCommunication.ServerIP = "127.0.0.1";
            WRCommunication.ServerPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            WRCommunication.UnitID = "027";
            WRCommunication.UserID = "100";
            // The first argument is the number of retries: the third test shows that 3 gives up to
            // 4 calls, so 0 here allows a single attempt.
            WRCommunication.retryProvider = new RetryWithExponentialBackoff(0, 1, 1);
            // The accept is started before the client connects and is awaited after the connection
            // is made.
            var accepted = listener.AcceptTcpClientAsync();
            await WRCommunication.EstablishConnection();
            using var server = await accepted;
            var stream = server.GetStream();

            // The call is held without awaiting it, because its reply has to be written by this
            // test before it can finish.
            var request = WRCommunication.ExecuteStoredProcedure("PDATEST",
                new ArrayList { "Name", "Note" }, new ArrayList { "Tom & \"Jerry\"", "<it's €5>" });
            var received = new StringBuilder();
            var buffer = new byte[1];
            // The request is read one byte at a time until a zero byte, which ends it. Each byte
            // becomes one char.
            while (await stream.ReadAsync(buffer, 0, 1) == 1 && buffer[0] != 0)
                received.Append((char)buffer[0]);
            // The reply is a header line of column names, then one line per row, ended by a zero
            // byte.
            var reply = Encoding.ASCII.GetBytes("Name|Qty\r\nMilk|2\r\nBread|1\r\n\0");
            await stream.WriteAsync(reply, 0, reply.Length);
            DataSet result = await request;
            listener.Stop();

            // The fields are the command, the unit ID, the user ID and the SQL text. In the XML,
            // the ampersand, quote, less-than, greater-than and apostrophe become entities, and
            // the euro sign becomes a hexadecimal character reference, so the request is plain
            // ASCII.
            Assert.Equal("ExecuteStoredProcedure|027|100|Exec WRSP_ProcessRequest @DataXML='<RequestData RequestID=\"PDATEST\"> <CustomData"
                + " Name=\"Tom &amp; &quot;Jerry&quot;\" Note=\"&lt;it&apos;s &#x20ac;5&gt;\"> </CustomData> </RequestData>'", received.ToString());
            var table = result.Tables[0];
            Assert.Equal(new[] { "Name", "Qty" }, new[] { table.Columns[0].ColumnName, table.Columns[1].ColumnName });
            Assert.Equal(2, table.Rows.Count);
            Assert.Equal("Bread", table.Rows[1]["Name"]);
        }

        [Fact]
        public void ReplyWithoutRowsOrColumnsGivesAnEmptyTable()
        {
            var headerOnly = WRCommunication.GetDataSetFromString("PLUID|Description\r\n").Tables[0];
            Assert.Equal(2, headerOnly.Columns.Count);
            Assert.Empty(headerOnly.Rows);

            var empty = WRCommunication.GetDataSetFromString("").Tables[0];
            Assert.Empty(empty.Columns);
            Assert.Empty(empty.Rows);
        }

        [Fact]
        public async Task RetryRunsAgainOnTheExceptionAndGivesUpAfterItsRetries()
        {
            // With 3 retries the work can run 4 times. The first case succeeds on call 3, and the
            // second still fails after all 4 calls.
            var retry = new RetryWithExponentialBackoff(3, 1, 4);
            int calls = 0;
            var data = new DataSet();
            var result = await retry.RetryOnExceptionAsync<IOException>(() =>
            {
                if (++calls < 3)
                    throw new IOException("dropped");
                return Task.FromResult(data);
            });
            Assert.Same(data, result);
            Assert.Equal(3, calls);

            calls = 0;
            await Assert.ThrowsAsync<IOException>(() => retry.RetryOnExceptionAsync<IOException>(() =>
            {
                calls++;
                throw new IOException("down");
            }));
            Assert.Equal(4, calls);

            calls = 0;
            // Only IOException is retried, so a different exception escapes after the first call.
            await Assert.ThrowsAsync<InvalidOperationException>(() => retry.RetryOnExceptionAsync<IOException>(() =>
            {
                calls++;
                throw new InvalidOperationException("not a comms error");
            }));
            Assert.Equal(1, calls);
        }
    }
}
