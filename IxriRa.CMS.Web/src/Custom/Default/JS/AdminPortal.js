// 管理員入口：功能選單、系統管理頁面與內容區 (portalUserName、portalMenuRoot 由 Portal.aspx 提供)
Ext.onReady(function () {
    var content = Ext.create('Ext.Component', { region: 'center', autoEl: { tag: 'iframe', src: 'about:blank', style: 'border:0' } });

    // 點選有網址的節點時在內容區開啟
    function open(view, record) {
        if (record.get('url')) content.getEl().dom.src = record.get('url');
    }

    var menu = Ext.create('Ext.tree.Panel', {
        title: '功能選單', rootVisible: false,
        store: Ext.create('Ext.data.TreeStore', {
            proxy: { type: 'ajax', url: '/Common/SystemAdmin/Apps/Handler.ashx?action=GetTree' },
            root: { id: portalMenuRoot, expanded: true }
        }),
        listeners: { itemclick: open }
    });

    var system = Ext.create('Ext.tree.Panel', {
        title: '系統管理', rootVisible: false,
        root: {
            expanded: true, children: [
                { text: '功能選單', leaf: true, url: '/Common/SystemAdmin/Apps/Main.aspx' },
                { text: '群組權限', leaf: true, url: '/Common/SystemAdmin/Group/Main.aspx' },
                { text: '帳號', leaf: true, url: '/Common/SystemAdmin/Account/Main.aspx' },
                { text: '系統設定', leaf: true, url: '/Common/SystemAdmin/Setting/Main.aspx' },
                { text: '服務記錄', leaf: true, url: '/Common/SystemAdmin/Utility/WinServiceLog.aspx' }
            ]
        },
        listeners: { itemclick: open }
    });

    Ext.create('Ext.container.Viewport', {
        layout: 'fit',
        items: [{
            xtype: 'panel', title: '管理員：' + Ext.String.htmlEncode(portalUserName), layout: 'border',
            items: [{ region: 'west', width: 240, split: true, layout: 'accordion', items: [menu, system] }, content]
        }]
    });
});
