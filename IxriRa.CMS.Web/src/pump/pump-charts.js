// Draws the rows a pump page method returns (a blank header row, then a label and values per row)
// with Chart.js; names gives the series of value columns 1, 2, ... (null skips a column).
var pumpCharts = {};
function pumpChart(canvasId, method, type, names) {
    return fetch(location.pathname + '/' + method, {
        method: 'POST', credentials: 'same-origin',
        headers: { 'Content-Type': 'application/json; charset=utf-8' }, body: '{}'
    }).then(function (r) { return r.json(); }).then(function (r) {
        var rows = r.d.slice(1), sets = [];
        names.forEach(function (name, c) {
            if (name) sets.push({ label: name, data: rows.map(function (row) { return row[c + 1]; }) });
        });
        if (pumpCharts[canvasId]) pumpCharts[canvasId].destroy();
        pumpCharts[canvasId] = new Chart(document.getElementById(canvasId), {
            type: type,
            data: { labels: rows.map(function (row) { return row[0]; }), datasets: sets },
            options: { animation: false, maintainAspectRatio: false }
        });
    });
}
