<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Main.aspx.cs" Inherits="IxriRa.CMS.Web.Common.SystemAdmin.Account.Main" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>帳號</title>
</head>
<body>
    <form id="form1" runat="server"></form>
    <script type="text/javascript">
        // 沒有群組時兩者皆為空字串
        var groups = <%= Groups == "" ? "[]" : Groups %>;
        var comboGroups = <%= ComboGroups == "" ? "[]" : ComboGroups %>;

        Ext.onReady(function () {
            Ext.create('Ext.container.Viewport', {
                layout: 'fit',
                items: [{
                    xtype: 'form', title: '帳號', bodyPadding: 10,
                    tbar: [{
                        xtype: 'combo', fieldLabel: '群組', labelWidth: 40, editable: false, queryMode: 'local',
                        displayField: 'name', valueField: 'abbr', value: '-1',
                        store: { fields: ['abbr', 'name'], data: comboGroups }
                    }],
                    defaults: { xtype: 'textfield', width: 400 },
                    items: [
                        { fieldLabel: '帳號', name: 'id' },
                        { fieldLabel: '姓名', name: 'name' },
                        { xtype: 'checkboxgroup', fieldLabel: '群組', columns: 3, items: groups }
                    ]
                }]
            });
        });
    </script>
</body>
</html>
