// 使用者入口：功能選單與內容區 (portalUserName、portalMenuRoot 由 Portal.aspx 提供)
Ext.onReady(function () {
    var content = Ext.create('Ext.Component', { region: 'center', autoEl: { tag: 'iframe', src: 'about:blank', style: 'border:0' } });

    var menu = Ext.create('Ext.tree.Panel', {
        region: 'west', width: 240, split: true, title: '功能選單', rootVisible: false,
        store: Ext.create('Ext.data.TreeStore', {
            proxy: { type: 'ajax', url: '/Common/SystemAdmin/Apps/Handler.ashx?action=GetTree' },
            root: { id: portalMenuRoot, expanded: true }
        }),
        listeners: {
            // 點選有網址的節點時在內容區開啟
            itemclick: function (view, record) {
                if (record.get('url')) content.getEl().dom.src = record.get('url');
            }
        }
    });

    Ext.create('Ext.container.Viewport', {
        layout: 'fit',
        items: [{ xtype: 'panel', title: '使用者：' + Ext.String.htmlEncode(portalUserName), layout: 'border', items: [menu, content] }]
    });
});
