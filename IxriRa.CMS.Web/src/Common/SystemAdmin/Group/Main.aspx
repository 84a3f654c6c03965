<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Main.aspx.cs" Inherits="IxriRa.CMS.Web.Common.SystemAdmin.Group.Main" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>群組權限</title>
</head>
<body>
    <form id="form1" runat="server"></form>
    <script type="text/javascript">
        var rootFolderIdent = '<%= RootFolderIdent %>';
        var rootFolderName = '<%= HttpUtility.JavaScriptStringEncode(RootFolderName) %>';

        Ext.onReady(function () {
            var groupStore = Ext.create('Ext.data.Store', {
                fields: ['id', 'realId', 'text', 'url'],
                proxy: { type: 'ajax', url: 'Handler.ashx?action=GetTreeGroup' },
                autoLoad: true
            });

            // 新增 (record 為空) 或更名群組
            function edit(record) {
                var win = Ext.create('Ext.window.Window', {
                    title: record ? '更名群組' : '新增群組', modal: true, width: 360,
                    items: [{
                        xtype: 'form', bodyPadding: 10, defaults: { xtype: 'textfield', anchor: '100%' },
                        items: [
                            { xtype: 'hidden', name: 'ident', value: record ? record.get('id') : '' },
                            { fieldLabel: '代碼', name: 'id', value: record ? record.get('realId') : '', readOnly: !!record, allowBlank: false },
                            { fieldLabel: '名稱', name: 'name', value: record ? record.get('text') : '', allowBlank: false }
                        ],
                        buttons: [{
                            text: '存檔', formBind: true, handler: function () {
                                this.up('form').submit({
                                    url: 'Handler.ashx?action=SaveData',
                                    success: function () { win.close(); groupStore.load(); },
                                    failure: function (f, action) { Ext.Msg.alert('錯誤', action.result ? action.result.msg : action.response.responseText); }
                                });
                            }
                        }]
                    }]
                }).show();
            }

            var groups = Ext.create('Ext.grid.Panel', {
                region: 'west', width: 320, split: true, title: '群組', store: groupStore,
                columns: [
                    { text: '名稱', dataIndex: 'text', flex: 1 },
                    { text: '成員數', dataIndex: 'url', width: 80 }
                ],
                tbar: [
                    { text: '新增', handler: function () { edit(null); } },
                    { text: '更名', handler: function () { var r = groups.getSelection()[0]; if (r) edit(r); } },
                    {
                        text: '刪除', handler: function () {
                            var r = groups.getSelection()[0];
                            if (!r) return;
                            Ext.Msg.confirm('刪除', '刪除群組「' + r.get('text') + '」？', function (btn) {
                                if (btn == 'yes')
                                    Ext.Ajax.request({ url: 'Handler.ashx?action=DelData', params: { Ident: r.get('id') }, success: function () { groupStore.load(); } });
                            });
                        }
                    }
                ],
                listeners: {
                    select: function (grid, record) {
                        treeStore.getProxy().setExtraParam('groupIdent', record.get('id'));
                        treeStore.load({ callback: function () { treeStore.getRoot().expand(); } });
                        permissions.setTitle('權限：' + record.get('text'));
                    }
                }
            });

            var treeStore = Ext.create('Ext.data.TreeStore', {
                proxy: { type: 'ajax', url: 'Handler.ashx?action=GetTree' },
                root: { id: rootFolderIdent, text: rootFolderName },
                autoLoad: false
            });

            var permissions = Ext.create('Ext.tree.Panel', {
                region: 'center', title: '權限', store: treeStore,
                tbar: [{
                    text: '儲存權限', handler: function () {
                        var groupIdent = treeStore.getProxy().getExtraParams().groupIdent;
                        if (!groupIdent) return;
                        var list = Ext.Array.map(permissions.getChecked(), function (n) { return n.getId(); });
                        Ext.Ajax.request({
                            url: 'Handler.ashx?action=SavePermission', params: { groupIdent: groupIdent, list: list.join(',') },
                            success: function () { Ext.Msg.alert('權限', '已儲存'); }
                        });
                    }
                }]
            });

            Ext.create('Ext.container.Viewport', { layout: 'border', items: [groups, permissions] });
        });
    </script>
</body>
</html>
