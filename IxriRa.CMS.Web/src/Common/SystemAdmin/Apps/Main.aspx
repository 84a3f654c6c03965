<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Main.aspx.cs" Inherits="IxriRa.CMS.Web.Common.SystemAdmin.Apps.Main" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>功能選單</title>
</head>
<body>
    <form id="form1" runat="server"></form>
    <script type="text/javascript">
        var rootFolderIdent = '<%= RootFolderIdent %>';
        var rootFolderName = '<%= HttpUtility.JavaScriptStringEncode(RootFolderName) %>';

        Ext.onReady(function () {
            var store = Ext.create('Ext.data.TreeStore', {
                proxy: { type: 'ajax', url: 'Handler.ashx?action=GetTree' },
                root: { id: rootFolderIdent, text: rootFolderName, expanded: true }
            });

            // 選取的資料夾；選取項目時為其上層，未選取時為根目錄
            function selectedFolder() {
                var node = tree.getSelection()[0] || store.getRoot();
                return node.isLeaf() ? node.parentNode : node;
            }

            // 新增 (ident 空白) 或編輯，存檔後重新載入上層
            function edit(ident, parent, isFolder) {
                var win = Ext.create('Ext.window.Window', {
                    title: ident ? '編輯' : (isFolder ? '新增資料夾' : '新增項目'), modal: true, width: 420,
                    items: [{
                        xtype: 'form', bodyPadding: 10, defaults: { xtype: 'textfield', anchor: '100%' },
                        items: [
                            { xtype: 'hidden', name: 'ident', value: ident },
                            { xtype: 'hidden', name: 'parentId', value: parent.getId() },
                            { xtype: 'hidden', name: 'isFolder', value: isFolder },
                            { fieldLabel: '名稱', name: 'name', allowBlank: false },
                            { fieldLabel: '代碼', name: 'id' },
                            { fieldLabel: '圖示', name: 'icon' },
                            { fieldLabel: '網址', name: 'url' }
                        ],
                        buttons: [{
                            text: '存檔', formBind: true, handler: function () {
                                this.up('form').submit({
                                    url: 'Handler.ashx?action=SaveData',
                                    success: function () { win.close(); store.load({ node: parent, callback: function () { parent.expand(); } }); },
                                    failure: function (f, action) { Ext.Msg.alert('錯誤', action.result ? action.result.msg : action.response.responseText); }
                                });
                            }
                        }]
                    }]
                }).show();
                if (ident) win.down('form').load({ url: 'Handler.ashx?action=GetData', params: { ident: ident } });
            }

            var tree = Ext.create('Ext.tree.Panel', {
                store: store,
                viewConfig: {
                    plugins: { ptype: 'treeviewdragdrop' },
                    listeners: {
                        // 只能在同一資料夾內調整順序
                        beforedrop: function (el, data, overModel, dropPosition) {
                            return dropPosition != 'append' && overModel.parentNode == data.records[0].parentNode;
                        },
                        drop: function (el, data, overModel) {
                            var list = Ext.Array.map(overModel.parentNode.childNodes, function (n) { return n.getId(); });
                            Ext.Ajax.request({ url: 'Handler.ashx?action=SortData', params: { list: list.join(',') } });
                        }
                    }
                },
                tbar: [
                    { text: '新增資料夾', handler: function () { edit('', selectedFolder(), 1); } },
                    { text: '新增項目', handler: function () { edit('', selectedFolder(), 0); } },
                    {
                        text: '編輯', handler: function () {
                            var node = tree.getSelection()[0];
                            if (node && !node.isRoot()) edit(node.getId(), node.parentNode, node.isLeaf() ? 0 : 1);
                        }
                    },
                    {
                        text: '刪除', handler: function () {
                            var node = tree.getSelection()[0];
                            if (!node || node.isRoot()) return;
                            Ext.Msg.confirm('刪除', '刪除「' + node.get('text') + '」及其下所有項目？', function (btn) {
                                if (btn != 'yes') return;
                                Ext.Ajax.request({
                                    url: 'Handler.ashx?action=DelData', params: { ident: node.getId() },
                                    success: function (resp) {
                                        var result = Ext.decode(resp.responseText);
                                        if (result.success) node.remove(); else Ext.Msg.alert('錯誤', result.msg);
                                    }
                                });
                            });
                        }
                    }
                ]
            });

            Ext.create('Ext.container.Viewport', { layout: 'fit', items: [tree] });
        });
    </script>
</body>
</html>
