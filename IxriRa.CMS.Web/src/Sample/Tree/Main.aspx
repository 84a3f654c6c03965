<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Main.aspx.cs" Inherits="IxriRa.CMS.Web.Sample.Tree.Main" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>樹狀結構範例</title>
</head>
<body>
    <form id="form1" runat="server"></form>
    <script type="text/javascript">
        var rootFolderID = '<%= RootFolderID %>';
        var rootFolderName = '<%= HttpUtility.JavaScriptStringEncode(RootFolderName) %>';

        Ext.onReady(function () {
            var store = Ext.create('Ext.data.TreeStore', {
                proxy: { type: 'ajax', url: 'TreeHandler.ashx' },
                root: { id: rootFolderID, text: rootFolderName, expanded: true }
            });

            function call(params, success) {
                Ext.Ajax.request({
                    url: 'TreeHandler.ashx', params: params,
                    success: function (resp) {
                        if (Ext.decode(resp.responseText).success) success(); else Ext.Msg.alert('錯誤', '失敗');
                    }
                });
            }

            var tree = Ext.create('Ext.tree.Panel', {
                store: store,
                tbar: [
                    {
                        text: '新增', handler: function () {
                            var parent = tree.getSelection()[0] || store.getRoot();
                            Ext.Msg.prompt('新增', '資料夾名稱：', function (btn, text) {
                                if (btn == 'ok' && text)
                                    call({ action: 'NEW', parentID: parent.getId(), text: text }, function () {
                                        store.load({ node: parent, callback: function () { parent.expand(); } });
                                    });
                            });
                        }
                    },
                    {
                        text: '更名', handler: function () {
                            var node = tree.getSelection()[0];
                            if (!node) return;
                            Ext.Msg.prompt('更名', '資料夾名稱：', function (btn, text) {
                                if (btn == 'ok' && text)
                                    call({ action: 'UPDATE', folderID: node.getId(), text: text }, function () { node.set('text', text); node.commit(); });
                            }, this, false, node.get('text'));
                        }
                    },
                    {
                        text: '刪除', handler: function () {
                            var node = tree.getSelection()[0];
                            if (!node || node.isRoot()) return;
                            Ext.Msg.confirm('刪除', '刪除「' + node.get('text') + '」及其子資料夾？', function (btn) {
                                if (btn == 'yes') call({ action: 'DEL', folderID: node.getId() }, function () { node.remove(); });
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
