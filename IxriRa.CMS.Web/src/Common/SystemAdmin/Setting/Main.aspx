<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Main.aspx.cs" Inherits="IxriRa.CMS.Web.Common.SystemAdmin.Setting.Main" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>系統設定</title>
</head>
<body>
    <form id="form1" runat="server"></form>
    <script type="text/javascript">
        var areaItems = [<%= areaItems %>];
        var areaValue = '<%= HttpUtility.JavaScriptStringEncode(areaValue) %>';
        var ipItems = [<%= IPItems %>];

        Ext.onReady(function () {
            var form = Ext.create('Ext.form.Panel', {
                title: '系統設定', bodyPadding: 10, scrollable: true,
                defaults: { xtype: 'fieldset', width: 480, defaults: { xtype: 'textfield', anchor: '100%' } },
                items: [
                    {
                        title: '登入', items: [
                            { xtype: 'checkbox', boxLabel: '啟用驗證碼', name: 'enable_captch' },
                            { xtype: 'checkbox', boxLabel: '檢查密碼', name: 'check_pwd-checkbox' },
                            { xtype: 'numberfield', fieldLabel: '密碼長度', name: 'pwd_length', minValue: 0 },
                            { xtype: 'checkbox', boxLabel: '英數混合', name: 'pwd_mix' }
                        ]
                    },
                    {
                        title: 'SMTP', items: [
                            { fieldLabel: '伺服器', name: 'smtp_ip' },
                            { fieldLabel: '連接埠', name: 'smtp_port' },
                            { xtype: 'checkbox', boxLabel: '需要驗證', name: 'smtp_auth-checkbox' },
                            { fieldLabel: '帳號', name: 'smtp_id' },
                            { fieldLabel: '密碼', name: 'smtp_pwd', inputType: 'password' }
                        ]
                    },
                    {
                        title: '系統', defaults: { xtype: 'combo', anchor: '100%', editable: false, queryMode: 'local', displayField: 'name', valueField: 'abbr' }, items: [
                            { fieldLabel: '天氣地區', name: 'system_area', store: { fields: ['abbr', 'name'], data: areaItems }, value: areaValue },
                            { fieldLabel: '網路介面', name: 'system_ip', store: { fields: ['abbr', 'name'], data: ipItems } }
                        ]
                    }
                ],
                buttons: [{
                    text: '存檔', handler: function () {
                        form.submit({
                            url: 'Handler.ashx?action=SetData',
                            success: function () { Ext.Msg.alert('系統設定', '已儲存'); },
                            failure: function (f, action) { Ext.Msg.alert('錯誤', action.result ? action.result.msg : action.response.responseText); }
                        });
                    }
                }]
            });
            form.load({ url: 'Handler.ashx?action=GetData' });

            Ext.create('Ext.container.Viewport', { layout: 'fit', items: [form] });
        });
    </script>
</body>
</html>
