// Posts to the controllers' actions and shows their JSON replies.
// <form data-api="/C/Action" data-reload="#id">: posts its fields, shows the reply, reloads lists.
// <div data-list="/C/Action" data-form="#id">: posts (the fields of data-form) and shows the rows.
// data-fill="#id" on a form puts the reply's data, as JSON, into that field; data-json posts the
// "json" field as the request body.
async function api(url, body) {
    const r = await fetch(url, { method: 'POST', body: body, headers: { 'X-Requested-With': 'XMLHttpRequest' } });
    if (r.status === 499) { location.href = '/Login/Index'; return null; }
    const type = r.headers.get('content-type') || '';
    if (type.includes('json')) return r.json();
    const blob = await r.blob();
    const a = document.createElement('a');
    a.href = URL.createObjectURL(blob);
    a.download = (r.headers.get('content-disposition') || '').split('filename=')[1]?.split(';')[0]?.replace(/"/g, '') || 'export';
    a.click();
    return { code: 'file', msg: blob.size + ' bytes' };
}

function render(el, reply) {
    const res = reply && (reply.apiResult || reply.result || (reply.data && reply.data.code !== undefined ? reply.data : reply));
    el.textContent = '';
    if (!res) return;
    const rows = Array.isArray(res.data) ? res.data : null;
    const head = document.createElement('div');
    head.textContent = (res.code || '') + ' ' + (res.msg || '');
    el.appendChild(head);
    if (!rows) {
        if (res.data !== undefined && res.data !== null) {
            const pre = document.createElement('pre');
            pre.textContent = JSON.stringify(res.data, null, 1);
            el.appendChild(pre);
        }
        return;
    }
    const table = document.createElement('table');
    table.border = 1;
    const cols = [...new Set(rows.flatMap(r => typeof r === 'object' && r ? Object.keys(r) : ['value']))];
    table.insertRow().append(...cols.map(c => Object.assign(document.createElement('th'), { textContent: c })));
    for (const r of rows) {
        const tr = table.insertRow();
        for (const c of cols) {
            const v = typeof r === 'object' && r ? r[c] : r;
            tr.insertCell().textContent = v !== null && typeof v === 'object' ? JSON.stringify(v) : (v ?? '');
        }
    }
    el.appendChild(table);
}

async function loadList(el) {
    const form = el.dataset.form ? document.querySelector(el.dataset.form) : null;
    render(el, await api(el.dataset.list, form ? new FormData(form) : new FormData()));
}

document.addEventListener('DOMContentLoaded', () => {
    document.querySelectorAll('[data-list]').forEach(loadList);
    document.querySelectorAll('form[data-api]').forEach(form => {
        const out = form.appendChild(document.createElement('div'));
        form.addEventListener('submit', async e => {
            e.preventDefault();
            let body = new FormData(form);
            if (form.dataset.json !== undefined) body = JSON.stringify(JSON.parse(body.get('json')));
            const reply = form.dataset.json !== undefined
                ? await fetch(form.dataset.api, { method: 'POST', body, headers: { 'Content-Type': 'application/json', 'X-Requested-With': 'XMLHttpRequest' } }).then(r => r.json())
                : await api(form.dataset.api, body);
            render(out, reply);
            if (form.dataset.fill && reply) document.querySelector(form.dataset.fill).value = JSON.stringify(reply.data);
            document.querySelectorAll(form.dataset.reload || '[data-list]').forEach(loadList);
        });
    });
});
