/*
 * Talks to the back-office server over one shared TCP socket and turns its text replies into
 * DataSets. EstablishConnection opens the socket and stores its read and write streams in static
 * fields, which every request then uses. ExecuteStoredProcedure builds an XML-wrapped request,
 * writes it with a trailing NUL, reads until a NUL comes back and parses the pipe-separated reply,
 * retrying IOExceptions through retryProvider. ExecuteCommand does the same exchange for plain
 * pipe-separated commands and returns the raw text. Replies are matched to requests only by order
 * on the one socket, so each request must be awaited before the next starts.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Text;
using ZENVIVIO.RetailPDA.Models;
using System.Net.Sockets;
using Xamarin.Forms;
using System.Threading.Tasks;
using ZENVIVIO.RetailPDA.Interfaces;
using Microsoft.AppCenter.Analytics;
using System.Net;
using System.Globalization;

using SocketLite;
using SocketLite.Services;


namespace ZENVIVIO.RetailPDA.Services.DataLayer
{
	public class WRCommunication
	{
		static int attemptNumber = 0;
        /// <summary>
        /// Sets the size of the buffer the data layer constructor allocates; the reads below use
        /// their own 1024-byte buffers.
        /// </summary>
        public static int iBufferLength = 8096;

        private static NetworkStream ApplicationStream = null;  
        private static Stream ApplicationReadStream = null;
        private static Stream ApplicationWriteStream = null;

        public static TcpClient client;
        public static IPEndPoint ipendpoint;
        public static IRetry retryProvider;

        // Using SocketLite
        public static TcpSocketClient sClient;
        /// <summary>
        /// bytesToSend, strResult, bReceivedResponse and numBytesRead are overwritten by every
        /// exchange, so they only describe the latest one.
        /// </summary>
        public static byte[] bytesToSend;
        public static string strResult;
        public static bool bReceivedResponse;
        public static byte[] buffer;
        public static int numBytesRead;
        /// <summary>
        /// UnitID and UserID go into the header of every stored-procedure request. They start with
        /// fixed values, and nothing in this class changes them.
        /// </summary>
        public static string UnitID = "027";
        public static string UserID = "101"; 
        public static string ServerIP;
        public static int ServerPort;

        /// <summary>
        /// Disconnects any current client, then creates and connects a new one to ServerIP and
        /// ServerPort. If ConnectAsync fails, the new client is disconnected and the exception
        /// rethrown before the stream fields are updated.
        /// </summary>
        public static async Task EstablishConnection()
        {
            try
            {
                if (sClient != null)
                    sClient.Disconnect();
            }
            catch (Exception ex)
            {
                throw ex;
            }

            sClient = new TcpSocketClient();

            try
            {
                await sClient.ConnectAsync(ServerIP, ServerPort.ToString());
            }
            catch (Exception ex)
            {
                sClient.Disconnect();
                throw ex;
            }
            // Every later request reads these fields, so they must be set before the first
            // ExecuteStoredProcedure or ExecuteCommand.
            ApplicationReadStream = sClient.ReadStream;
            ApplicationWriteStream = sClient.WriteStream;
        }


        /// <summary>
        /// Runs the operation through retryProvider, which retries it when it throws IOException.
        /// </summary>
        private static async Task<DataSet> DataCommandInvoker(Func<Task<DataSet>> operation)
        {
            return await retryProvider.RetryOnExceptionAsync<IOException>(operation);
        }

        /// <summary>
        /// The lambda rebuilds the command and reads the static streams on each attempt, so a
        /// reconnect made during a failed attempt is used by the next one. Any failure left after
        /// retries, whatever its type, surfaces as an Exception with the message "Invoker failure".
        /// </summary>
        public static async Task<DataSet> ExecuteStoredProcedure(string RequestID, ArrayList ParameterNames, ArrayList ParameterValues)
        {
            DataSet dsResult = null;
            try
            {
                dsResult = await DataCommandInvoker(async () => await ExecuteStoredProcedureOnServer(ApplicationReadStream, ApplicationWriteStream, ConstructStoredProcedureString(RequestID, ParameterNames, ParameterValues)));
            }
            catch (Exception ex)
            {
                throw new Exception("Invoker failure");
            }
            return dsResult;
        }
      
        /// <summary>
        /// Runs without the retry provider. After a first IOException it retries at once, looping
        /// until a non-null DataSet arrives, and any later failure is rethrown as it is. Every
        /// other first failure is rewrapped, keeping only its message.
        /// </summary>
        public static async Task<DataSet> ExecuteStoredProcedure0(string RequestID, ArrayList ParameterNames, ArrayList ParameterValues)
        {
            DataSet dsResult = null;
            try
            {
                dsResult = await ExecuteStoredProcedureOnServer(ApplicationReadStream, ApplicationWriteStream, ConstructStoredProcedureString(RequestID, ParameterNames, ParameterValues));
            }
            catch (IOException ex)
            {
                do
                {
                    try
                    {
                        dsResult = await ExecuteStoredProcedureOnServer(ApplicationReadStream, ApplicationWriteStream, ConstructStoredProcedureString(RequestID, ParameterNames, ParameterValues));
                    }
                    catch (Exception ex2)
                    {
                        dsResult = null;
                        throw ex2;
                    }
                } while (dsResult == null);
            }
            catch (Exception ex3)
            {
                throw new Exception(ex3.Message);
            }
            return dsResult;
        }

        // Using SocketLite
       private static async Task<DataSet> ExecuteStoredProcedureOnServer(Stream readStream, Stream writeStream, string strCommand)
        {
            // Writes the command as ASCII followed by a NUL, reads 1024-byte chunks until the text
            // so far contains a NUL, and parses the rest with GetDataSetFromString. Encoding.ASCII
            // turns characters outside 7-bit ASCII into '?', which is why the euro sign is escaped
            // earlier.
            int nTimerCommand = System.Environment.TickCount;

            bytesToSend = System.Text.Encoding.ASCII.GetBytes(strCommand + "\0");

            //Write Message to TCP Server
            object ex3 = null;
            int nStatus = 0;
            try
            {
                await writeStream.WriteAsync(bytesToSend, 0, bytesToSend.Length);
            }
            catch (TimeoutException ex)
            {
                throw ex;
            }
            catch (IOException ex)
            {
                ex3 = ex;
                nStatus = 1;
            }
            catch (ObjectDisposedException ex)
            {
                ex3 = ex;
                nStatus = 2;
            }

            // Status 1 is a write IOException and 2 a disposed stream. Both reconnect, ignoring
            // any reconnect error, then throw IOException, so the retry provider tries again on
            // the fresh streams.
            switch (nStatus)
            {
                case 1:
                    IOException ioEx = (IOException)ex3;

                    try
                    {
                        await EstablishConnection();
                    }
                    catch (Exception ex)
                    {
                    }
                    throw (ioEx);
                case 2:
                    try
                    {
                        await EstablishConnection();
                    }
                    catch (Exception ex)
                    {
                    }
                    throw (new IOException());
                default:
                    break;
            }

             using (MemoryStream ms = new MemoryStream())
             {
                 byte[] buffer = new Byte[1024];
                 strResult = "";
                 bReceivedResponse = false;
                 try
                 {
                     do
                     {
                         int bytesRead = await readStream.ReadAsync(buffer, 0, buffer.Length);
                         // A zero-byte read means the server closed the connection, and it becomes
                         // an IOException the retry provider acts on.
                         if (bytesRead == 0)
                             throw new IOException("Bad comms on Read. Check Wifi signal.");
                         ms.Write(buffer, 0, bytesRead);
                         // The whole reply so far is decoded again after each chunk, so a NUL is
                         // found even when text is split across reads. If each read fills the
                         // buffer, a 4096-byte reply decodes 1024, 2048, 3072 and 4096 bytes in
                         // turn.
                         var bytes = ms.ToArray();
                         strResult = System.Text.Encoding.ASCII.GetString(bytes, 0, bytes.Length);

                     }
                     while (strResult.IndexOf("\0") == -1);

                     // Removes the final character, which is the NUL terminator when the reply
                     // ends with it.
                     strResult = strResult.Substring(0, strResult.Length - 1);
                     bReceivedResponse = true;
                 }
                 catch (IOException ex)
                 {
                     // Read I/O errors and timeouts both leave as IOException with one message, so
                     // they are retried. A disposed stream becomes a plain Exception and is not
                     // retried.
                     numBytesRead = 0;
                     throw new IOException("Bad comms on Read. Check Wifi signal.");
                 }
                 catch (TimeoutException ex)
                 {
                     numBytesRead = 0;
                     throw new IOException("Bad comms on Read. Check Wifi signal.");
                 }
                 catch (ObjectDisposedException ex)
                 {
                     numBytesRead = 0;
                     throw new Exception("ObjectDisposedException - Bad scan. Please scan again.");
                 }

                 if (bReceivedResponse)
                 {
                     return GetDataSetFromString(strResult);

                 }
                 else
                 {
                     return null;
                 }

             }
        }
        
        private static string ConstructStoredProcedureString(string strRequestID, ArrayList alParameterNames, ArrayList alParameterValues)
        {
            string strCommand = "";
            strCommand = "ExecuteStoredProcedure|" + UnitID + "|" + UserID + "|Exec WRSP_ProcessRequest @DataXML='<RequestData RequestID=\"" + strRequestID + "\"> <CustomData";
            string strParm = "";
            foreach (var p in alParameterNames)
            {
                strParm = alParameterValues[alParameterNames.IndexOf(p)].ToString();
                strCommand = strCommand + " " + p.ToString() + "=\"" + ReplaceCharsInSQLCommand(strParm) + "\"";
            }
            strCommand = strCommand + "> </CustomData> </RequestData>'";

            return strCommand;
        }

        public static string ReplaceCharsInSQLCommand(string strCommand)
        {
            return strCommand.Replace("&", "&amp;").Replace("\"", "&quot;").Replace("'", "&apos;").Replace(">", "&gt;").Replace("<", "&lt;").Replace("€", "&#x20ac;");
        }

        /// <summary>
        /// Parses a reply whose first CRLF-terminated line holds pipe-separated column names and
        /// each later line one row, all as string columns in a table named "Table". For example,
        /// "ID|Name\r\n1|Tea\r\n" gives columns ID and Name and one row (1, Tea). Empty input gives
        /// one empty table. Non-empty input without a CRLF makes Substring throw, and two headings
        /// with the same name make Columns.Add throw DuplicateNameException.
        /// </summary>
        public static DataSet GetDataSetFromString(string strInput)
        {
            DataSet dsTemp = new DataSet();
            DataTable dtTemp = new DataTable("Table");

            if (strInput.Length > 0)
            {
                string strHeading = strInput.Substring(0, strInput.IndexOf("\r\n"));
                int nCount = 0;
                int nPos = 0;
                int nNextPos = 0;
                // Counting pipes and adding one gives the same number of columns that Split
                // produces.
                while ((nNextPos = strHeading.IndexOf("|", nPos)) != -1)
                {
                    nCount++;
                    nPos = nNextPos + 1;
                }
                nCount = nCount + 1;
                String[] strHeadings = strHeading.Split("|".ToCharArray());
                int i = 0;
                for (i = 0; i < nCount; i++)
                {
                    DataColumn dcolTemp;
                    dcolTemp = new DataColumn(strHeadings[i], typeof(System.String));
                    dtTemp.Columns.Add(dcolTemp);
                }
                int nStartIndex = 0;
                int nEndIndex = strInput.IndexOf("\r\n", nStartIndex);
                // Here nEndIndex is the heading's length, so the start moves just past the
                // heading's CRLF.
                nStartIndex = nStartIndex + nEndIndex + 2;

                while (nStartIndex < strInput.Length)
                {
                    // Gives the row's length up to the next CRLF. A final line without a CRLF
                    // gives a negative length and Substring throws, so every row must end in CRLF.
                    nEndIndex = strInput.IndexOf("\r\n", nStartIndex) - nStartIndex;
                    var strValues = strInput.Substring(nStartIndex, nEndIndex).Split("|".ToCharArray());
                    DataRow drRow = dtTemp.NewRow();
                    for (i = 0; i < nCount; i++)
                    {
                        // A row with fewer fields than headings throws IndexOutOfRangeException;
                        // extra fields are ignored.
                        drRow[i] = strValues[i];
                    }
                    dtTemp.Rows.Add(drRow);
                    nStartIndex = nStartIndex + nEndIndex + 2;
                }
            }
            dsTemp.Tables.Add(dtTemp);
            return dsTemp;
        }
       

        /// <summary>
        /// Puts a fixed identifier and " | 1" after the command name, then appends each parameter
        /// after a pipe without escaping.
        /// </summary>
        private static string ConstructCommandString(string strCommand, ArrayList alParameters)
        {
            string strCommandToSend = "";
            strCommandToSend = strCommand + "|53006B006F007200700069006F00580033000000-4731334C3737353 | 1";

            foreach (var p in alParameters)
            {
                strCommandToSend = strCommandToSend + "|" + p.ToString();
            }
            return strCommandToSend;
        }


        /// <summary>
        /// Sends a plain pipe-separated command and returns the reply text unparsed. Unlike
        /// ExecuteStoredProcedure it has no retry, and any failure is rethrown as an Exception with
        /// the same message.
        /// </summary>
        public static async Task<string> ExecuteCommand(string Command, ArrayList Parameters)
        {
            string strCommandResult = null;

            try
            {
                strCommandResult = await ExecuteCommandOnServer(ApplicationWriteStream, ApplicationReadStream, ConstructCommandString(Command, Parameters));

            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            return strCommandResult;
        }

        // Using SocketLite
        private static async Task<string> ExecuteCommandOnServer(Stream writeStream, Stream readStream, string strCommand)
        {
            // Follows the same write-then-read-until-NUL exchange as the stored-procedure path. A
            // write IOException is rethrown at once. A disposed stream triggers a reconnect and
            // one more write, returning null if that fails, and any other write error also returns
            // null.
            bytesToSend = System.Text.Encoding.ASCII.GetBytes(strCommand + "\0");

            //Write Message to TCP Server
            try
            {
                await writeStream.WriteAsync(bytesToSend, 0, bytesToSend.Length);
            }
            catch (IOException ex)
            {
                throw new IOException("Bad comms on write. Check Wifi signal.");

            }
            catch (ObjectDisposedException ex)
            {
                await EstablishConnection();
                writeStream = ApplicationWriteStream;
                try
                {
                    await writeStream.WriteAsync(bytesToSend, 0, bytesToSend.Length);
                }
                catch (Exception ex1)
                {
                    return null;
                }

            }
            catch (Exception ex)
            {
                return null;

            }

            strResult = "";
            bReceivedResponse = false;

           
            using (MemoryStream ms = new MemoryStream())
            {
                byte[] buffer = new Byte[1024];
                strResult = "";
                bReceivedResponse = false;
                try
                {
                    do
                    {
                        int bytesRead = await readStream.ReadAsync(buffer, 0, buffer.Length);
                        if (bytesRead == 0)
                            throw new IOException("Bad comms on Read. Check Wifi signal.");
                        ms.Write(buffer, 0, bytesRead);
                       var bytes = ms.ToArray();
                       strResult = System.Text.Encoding.ASCII.GetString(bytes, 0, bytes.Length);
                    }
                    while (strResult.IndexOf("\0") == -1);

                    strResult = strResult.Substring(0, strResult.Length - 1);
                    bReceivedResponse = true;
                }
                catch (IOException ex)
                {
                    numBytesRead = 0;
                    throw new IOException("Bad comms on Read. Check Wifi signal.");
                }
                catch (TimeoutException ex)
                {
                    numBytesRead = 0;
                    throw new IOException("Bad comms on Read. Check Wifi signal.");
                }
                catch (ObjectDisposedException ex)
                {
                    numBytesRead = 0;
                    throw new Exception("ObjectDisposedException - Bad scan. Please scan again.");
                }

                if (bReceivedResponse)
                {
                    return strResult;
                }
                else
                {
                    return null;
                }

            }
        }

        /// <summary>
        /// Sends the exception's type name and message to App Center Analytics as the event name.
        /// </summary>
        public static void AnalyticsLogException(Exception ex)
        {
            Analytics.TrackEvent(ex.GetType().Name + ": " + ex.Message);
        }

        /// <summary>
        /// Asks the server for this unit's ID and name with a fixed parameter set and splits the
        /// reply on pipes into (ID, name). A failed or null reply gives ("-1", "-1"). A third field
        /// is parsed as a dd/MM/yyyy HH:mm:ss date, and any parse error is ignored.
        /// </summary>
        public static async Task<Tuple<string, string>> GetUnitIDAndName()
        {
            string strName = "";
            string strID = "";

            ArrayList alParameters = new ArrayList();

            alParameters.Add("53006B006F007200700069006F00580033000000-4731334C3737353");
            alParameters.Add("Debug");
            alParameters.Add("000");
            alParameters.Add("000");
            alParameters.Add("1.0");

            string strResult = null;

            try
            {
                strResult = await ExecuteCommand("GetUnitIDAndNameFromSerialNumber", alParameters);
            }
            catch (Exception ex)
            {
                strResult = null;
            }

            if (strResult == null)
            {
                if (strName == "NoMessage")
                    return Tuple.Create("1", "1");
                else
                    return Tuple.Create("-1", "-1");
            }
            var strValues = strResult.Split("|".ToCharArray());
            strID = strValues[0];
            strName = strValues[1];
            if (strValues.Length > 2)
            {
                try
                {
                    var strTime = DateTime.ParseExact(strValues[2], "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                }
                catch (Exception ex)
                {
                }
            }

            return Tuple.Create(strID, strName);
        }

        // PDAWIFIPRINT: prints the reduction's label (labelType, e.g. "ReductionLabel") on the shop's wireless printer.
        // Reply: Printed; no row or Printed False = not printed.
        public static async Task WiFiPrint(string labelType, IReduction reduction)
        {
            ArrayList alParameterNames = new ArrayList { "LabelType", "SiteID", "PLUID", "OriginalPLUID", "PLUDescription", "ReducedSellPrice", "CurrentSellPrice",
                "DiscountPercent", "Reason", "LabelBarcode", "LabelsToPrint" };
            ArrayList alParameterValues = new ArrayList { labelType, reduction.SiteID, reduction.PLUID, reduction.OriginalPLUID, reduction.PLUDescription, reduction.ReducedSellPrice, reduction.CurrentSellPrice,
                reduction.DiscountPercent, reduction.Reason, reduction.LabelBarcode, reduction.LabelsToPrint };

            DataSet dsPrint = await ExecuteStoredProcedure("PDAWIFIPRINT", alParameterNames, alParameterValues);
            // Convert.ToBoolean accepts "True" or "False" in any letter case. Other Printed text
            // throws FormatException rather than "Label not printed".
            if (dsPrint == null || dsPrint.Tables.Count == 0 || dsPrint.Tables[0].Rows.Count == 0 || !Convert.ToBoolean(dsPrint.Tables[0].Rows[0]["Printed"].ToString()))
                throw new Exception("Label not printed");
        }

    }
}
