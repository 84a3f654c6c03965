<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="WinServiceLog.aspx.cs" Inherits="IxriRa.CMS.Web.Common.SystemAdmin.Utility.WinServiceLog" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>服務記錄</title>
</head>
<body>
    <form id="form1" runat="server"></form>
    <script type="text/javascript">
        // 最新的 100 筆 system_debug_log
        var logs = [<%
            using (MySql.Data.MySqlClient.MySqlDataReader dr = IxriRa.CMS.Kernel.DataAccess.SqlHelper.ExecuteReader("Select Date_Format(LogTime,'%Y-%m-%d %H:%i:%s') As T,LogInfo From system_debug_log Order By LogTime Desc Limit 100"))
                while (dr.Read())
                    Response.Write("['" + HttpUtility.JavaScriptStringEncode(dr["T"].ToString()) + "','" + HttpUtility.JavaScriptStringEncode(dr["LogInfo"].ToString()) + "'],");
        %>];

        Ext.onReady(function () {
            Ext.create('Ext.container.Viewport', {
                layout: 'fit',
                items: [{
                    xtype: 'grid', title: '服務記錄',
                    store: { fields: ['time', 'info'], data: logs },
                    columns: [
                        { text: '時間', dataIndex: 'time', width: 160 },
                        { text: '內容', dataIndex: 'info', flex: 1, cellWrap: true }
                    ]
                }]
            });
        });
    </script>
</body>
</html>
