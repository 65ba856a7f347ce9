// Stand-in for the host ERP platform: the message center. Not the real platform code.
using System;
using System.Collections.Generic;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.KDThread;
using Kingdee.BOS.MessageCenter.Model;

namespace Kingdee.BOS.MessageCenter.Model
{
    /// <summary>A plain text message to some users.</summary>
    public class SimpleTextMessageSendInfo
    {
        public int MsgType { get; set; }

        public int Level { get; set; }

        public int[] Channels { get; set; }

        public long SenderId { get; set; }

        public long[] ReceiverIds { get; set; }

        public string SourceNumber { get; set; }

        public string LinkPKId { get; set; }

        public string Title { get; set; }

        public string Content { get; set; }

        public LocaleValue Title_L { get; set; }

        public LocaleValue Content_L { get; set; }
    }
}

namespace Kingdee.BOS.MessageCenter.ServiceHelper
{
    public static class MessageSendServiceHelper
    {
        /// <summary>
        /// Queues the message and returns at once; it is then stored as one row per receiver in
        /// T_WF_MESSAGE (FMESSAGEID, FSENDERID, FRECEIVERID, FTITLE, FCONTENT, FSOURCENUMBER,
        /// FLINKPKID, FCREATETIME), where the receivers read it.
        /// </summary>
        public static void AsyncSendSimpleTextMessage(Context ctx, SimpleTextMessageSendInfo info)
        {
            MainWorker.QuequeTask(() => Send(ctx, info));
        }

        private static void Send(Context ctx, SimpleTextMessageSendInfo info)
        {
            List<SqlObject> rows = new List<SqlObject>();
            foreach (long receiverId in info.ReceiverIds ?? new long[0])
            {
                rows.Add(new SqlObject(
                    "INSERT INTO T_WF_MESSAGE (FMESSAGEID, FSENDERID, FRECEIVERID, FTITLE, FCONTENT, FSOURCENUMBER, FLINKPKID, FCREATETIME) " +
                    "VALUES (@FMESSAGEID, @FSENDERID, @FRECEIVERID, @FTITLE, @FCONTENT, @FSOURCENUMBER, @FLINKPKID, NOW())",
                    new List<SqlParam>
                    {
                        new SqlParam("@FMESSAGEID", KDDbType.String, Guid.NewGuid().ToString("N")),
                        new SqlParam("@FSENDERID", KDDbType.Int64, info.SenderId),
                        new SqlParam("@FRECEIVERID", KDDbType.Int64, receiverId),
                        new SqlParam("@FTITLE", KDDbType.String, info.Title),
                        new SqlParam("@FCONTENT", KDDbType.String, info.Content),
                        new SqlParam("@FSOURCENUMBER", KDDbType.String, info.SourceNumber),
                        new SqlParam("@FLINKPKID", KDDbType.String, info.LinkPKId)
                    }));
            }
            if (rows.Count > 0)
            {
                DBUtils.ExecuteBatch(ctx, rows);
            }
        }
    }
}
