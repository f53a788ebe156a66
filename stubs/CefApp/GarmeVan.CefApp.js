#!/usr/bin/env node
/*
 * Stands in for GarmeVan.CefApp.exe, the Chromium browser process the WebViewApp drives over
 * stdin/stdout (app channel GDF9fFH65:, view channel BDF64H7F8:<viewId>:, object model
 * C4A8EF1F0:<viewId>:). Plain: no DOM, no layout, no window. It fetches pages (file:, http:,
 * https:), reports the navigation events, and runs a page's inline <script> blocks in a vm sandbox
 * whose few globals map to protocol requests. Diagnostics go to stderr; stdout is the protocol.
 * Page globals: console, timers, document (title, URL, fullscreen, createElement(tag) whose focus()/blur()
 * report editable focus), alert/confirm/prompt (dismissed when the page is left), print, open, find()
 * (Ctrl+F: the find dialog), fetch(url[, {file}]) (a sub-resource request; `file` a local path to upload),
 * copyImage(src) (the user's "Copy image" on an <img src>), navigator.geolocation,
 * navigator.webkitPersistentStorage, _garmeVan (object model pages). The host's displayError shows an
 * error page with texts from the host (getString).
 */
'use strict';
const fs = require('fs'), os = require('os'), path = require('path'), vm = require('vm');
const http = require('http'), https = require('https'), { fileURLToPath } = require('url');

const APP = 'GDF9fFH65:', VIEW = 'BDF64H7F8:', OM = 'C4A8EF1F0:';
const args = {};
for (const a of process.argv.slice(2)) {
    const i = a.indexOf('=');
    args[i < 0 ? a : a.slice(0, i)] = i < 0 ? '' : a.slice(i + 1);
}
const log = (...a) => console.error('CefApp:', ...a);
const out = line => process.stdout.write(line + '\n');
const enc = encodeURIComponent;
process.on('uncaughtException', e => log(e && e.stack || e));
process.on('unhandledRejection', e => log(e && e.stack || e));

const omFile = path.join(args.assetsPath || '.', 'node_modules', 'garmeVan:garmeVan', 'objectModel.js');
let omSource = null;
try { omSource = fs.readFileSync(omFile, 'utf8'); } catch (e) { log('no object model module at', omFile); }

// Chromium net error numbers (also the certificateError types).
const certErrors = {
    ERR_TLS_CERT_ALTNAME_INVALID: -200, CERT_HAS_EXPIRED: -201, CERT_NOT_YET_VALID: -201,
    DEPTH_ZERO_SELF_SIGNED_CERT: -202, SELF_SIGNED_CERT_IN_CHAIN: -202,
    UNABLE_TO_VERIFY_LEAF_SIGNATURE: -202, UNABLE_TO_GET_ISSUER_CERT_LOCALLY: -202
};
const netErrors = { ENOENT: -6, ECONNRESET: -101, ECONNREFUSED: -102, ENOTFOUND: -105, TOO_MANY_REDIRECTS: -310 };

let nextRequest = 1, nextView = 0, nextDownload = 1;
const pending = {}, views = {}, downloads = {};

// A request to the host on the app channel (view null) or a view channel; resolves with the result,
// or with undefined after `wait` ms without a reply.
function request(view, method, params, wait) {
    const id = 'c' + nextRequest++;
    out((view ? VIEW + view.id + ':' : APP) + JSON.stringify({ id, method, params }));
    return new Promise(resolve => {
        const timer = wait && setTimeout(() => { delete pending[id]; log('no reply to', method); resolve(); }, wait);
        pending[id] = Object.assign(reply => { delete pending[id]; clearTimeout(timer); resolve(reply.result); }, { view, method });
    });
}
// Events give up on a lost reply after 5 s; the cancel questions wait for their answer.
const event = (view, method, ...params) =>
    request(view, method, params, /^(beforeBrowse|addressChange)$/.test(method) ? 0 : 5000);

function newView() {
    const id = nextView++;
    return views[id] = {
        id, handle: 0, url: 'about:blank', title: '', pageTitle: '', icons: [], history: [], index: -1,
        nav: null, ctx: null, om: null, fullscreen: false,
        props: {
            zoom: 1, popupHandlingMode: 2, allowContextMenu: true, hasBorder: false, canMinimize: false,
            canMaximize: false, isVisible: true, showInTaskbar: false, isCloseable: true, hideWhenClose: false,
            topMost: false, allowPrinting: true, canDisplayPdfPrintButton: true, left: 0, top: 0,
            relativeLeft: 0, relativeTop: 0, width: 800, height: 600, nonClientWidth: 0, nonClientHeight: 0,
            zIndex: 0, allowInteraction: true, contentFilterLevel: 0, parent: -1
        }
    };
}

function assign(props, values) {
    for (const k in values) {
        const key = { showBorders: 'hasBorder', isClosable: 'isCloseable', parentId: 'parent' }[k] || k;
        if (key in props && values[k] !== undefined) props[key] = values[k];
    }
}

require('readline').createInterface({ input: process.stdin }).on('line', line => {
    const m = /^(GDF9fFH65|BDF64H7F8|C4A8EF1F0):(?:(\d+):)?(.*)$/.exec(line);
    if (!m) return;
    const view = views[m[2]];
    if (m[1] + ':' === OM) return view && view.om && view.om.receive(m[3]);
    const msg = JSON.parse(m[3]);
    if (msg.method === undefined) return pending[msg.id] && pending[msg.id](msg);
    const reply = result => out(line.slice(0, line.length - m[3].length) + JSON.stringify({ id: msg.id, result }));
    if (m[1] + ':' === APP) appCommand(msg.method, msg.params || [], reply);
    else if (view) viewCommand(view, msg.method, msg.params || [], reply);
    else log('no view', m[2], msg.method);
}).on('close', () => process.exit(0));

function appCommand(method, p, reply) {
    switch (method) {
        case 'createEmptyView': return reply(newView().id);
        case 'ping': return request(null, 'pong', []);
        case 'quit': return process.exit(0);
        case 'cancelDownload': if (downloads[p[0]]) downloads[p[0]].canceled = true; return;
        default: log('ignored', method, p);
    }
}

function viewCommand(view, method, p, reply) {
    const props = view.props;
    switch (method) {
        case 'initialize':
            assign(props, p[0]);
            props.relativeLeft = props.left;
            props.relativeTop = props.top;
            view.handle = view.handle || 1000 + view.id;
            reply(view.handle);
            if (p[0].url) setTimeout(() => view.nav || navigate(view, p[0].url), 200);
            return;
        case 'url': return reply(view.url);
        case 'title': if (!p.length) return reply(view.title || view.pageTitle); view.title = p[0]; return;
        case 'pageTitle': return reply(view.pageTitle);
        case 'pageFavIcons': return reply(view.icons);
        case 'canGoBack': return reply(view.index > 0);
        case 'canGoForward': return reply(view.index < view.history.length - 1);
        case 'loadUrl': return navigate(view, p[0]);
        case 'back': case 'forward': case 'reload': case 'navigateHistory': {
            const at = view.index + (method === 'navigateHistory' ? p[0] : { back: -1, forward: 1, reload: 0 }[method]);
            if (view.history[at]) navigate(view, view.history[at], at);
            return;
        }
        case 'executeScript': return run(view, p[0]);
        case 'updateViewProperties': return assign(props, p[0]);
        case 'position': case 'positionAndSize':
            props.left = props.relativeLeft = p[0];
            props.top = props.relativeTop = p[1];
            if (method === 'position') return;
            p = p.slice(2); // falls through to the size
        case 'size': props.width = p[0]; props.height = p[1]; return;
        case 'close': delete views[view.id]; event(view, 'closed'); return;
        case 'closeForced': delete views[view.id]; return;
        case 'print': if (props.allowPrinting) event(view, 'printRequest', p[0], false); return;
        case 'printToPdf': return printToPdf(view, p);
        case 'startFullscreen': case 'exitFullscreen': setFullscreen(view, method === 'startFullscreen'); return;
        case 'displayError': showError(view, p[0], p[1]); return;
    }
    if (!(method in props)) return log('ignored', method, p);
    if (p.length) props[method] = p[0];
    else reply(props[method]);
}

// Loads a URL the way Chromium reports it: loadingStateChange, beforeBrowse, the fetch (with the
// auth, certificate and download questions), addressChange, loadStart, title, icon links, scripts, loadEnd.
// A newer navigation of the same view abandons this one.
async function navigate(view, url, historyIndex) {
    const nav = view.nav = {};
    const check = result => { if (view.nav !== nav) throw nav; return result; };
    const step = (...a) => event(view, ...a).then(check);
    const done = () => event(view, 'loadingStateChange', false, view.index > 0, view.index < view.history.length - 1);
    try {
        await step('loadingStateChange', true, view.index > 0, view.index < view.history.length - 1);
        if (await step('beforeBrowse', enc(url), true, false, '')) return done();
        let page;
        try {
            page = check(await load(view, url));
        } catch (e) {
            if (e === nav) throw e;
            await step('loadError', netErrors[e.code] || certErrors[e.code] || -2, true, String(e.code || e.message), enc(url));
            return done();
        }
        if (page.status >= 400) {
            await step('loadError', page.status, true, page.statusText || '', enc(page.url));
            return done();
        }
        if (/^\s*attachment/i.test(page.headers['content-disposition'] || '')) {
            await download(page);
            return done();
        }
        if (await step('addressChange', enc(page.url), true, '')) return done();
        if (view.ctx) {
            dismissDialogs(view);
            await step('contextReleased');
        }
        view.ctx = view.om = null;
        if (historyIndex === undefined) view.history.splice(++view.index, Infinity, page.url);
        else view.index = historyIndex;
        view.url = page.url;
        await step('loadStart', enc(page.url), true, '');
        const html = page.body.toString();
        check(await setTitle(view, ((/<title[^>]*>([\s\S]*?)<\/title>/i.exec(html) || [])[1] || page.url).trim()));
        view.icons = [...html.matchAll(/<link\b[^>]*>/gi)].filter(m => /\brel\s*=\s*["']?[^"'>]*\bicon\b/i.test(m[0]))
            .map(m => (/\bhref\s*=\s*["']?([^"'\s>]+)/i.exec(m[0]) || [])[1]).filter(Boolean).map(href => new URL(href, page.url).href);
        if (view.icons.length) await step('faviconURLChange', ...view.icons);
        const withObjectModel = check(await request(null, 'mustApplyObjectModel', [enc(page.url)], 5000));
        view.ctx = sandbox(view, withObjectModel === true);
        for (const m of html.matchAll(/<script\b([^>]*)>([\s\S]*?)<\/script>/gi)) {
            if (/\bsrc\s*=/i.test(m[1])) log('external script skipped:', m[1]);
            else run(view, m[2]);
        }
        await step('loadEnd', enc(page.url), true, '');
        return done();
    } catch (e) {
        if (e !== nav) throw e;
    }
}

function get(url, headers, insecure, body) {
    return new Promise((resolve, reject) => {
        const u = new URL(url);
        const page = (status, statusText, headers, body) => resolve({ url, status, statusText, headers, body });
        if (u.protocol === 'about:') return page(200, 'OK', {}, Buffer.alloc(0));
        if (u.protocol === 'file:') {
            return fs.readFile(fileURLToPath(u), (e, body) => e ? reject(e) : page(200, 'OK', {}, body));
        }
        (u.protocol === 'https:' ? https : http).request(u, { method: body ? 'POST' : 'GET', headers, rejectUnauthorized: !insecure }, res => {
            const chunks = [];
            res.on('data', c => chunks.push(c));
            res.on('end', () => page(res.statusCode, res.statusMessage, res.headers, Buffer.concat(chunks)));
        }).on('error', reject).end(body);
    });
}

async function load(view, url) {
    const headers = {};
    let insecure = false;
    for (let tries = 0; tries < 10; tries++) {
        let res;
        try {
            res = await get(url, headers, insecure);
        } catch (e) {
            if (!(e.code in certErrors) || insecure) throw e;
            if (!await request(view, 'certificateError', [certErrors[e.code], enc(url)])) throw e;
            insecure = true;
            continue;
        }
        if (res.status >= 300 && res.status < 400 && res.headers.location) {
            url = new URL(res.headers.location, url).href;
            continue;
        }
        const auth = res.status === 401 && /^(\w+)(?:.*realm="([^"]*)")?/i.exec(res.headers['www-authenticate'] || '');
        if (auth) {
            const u = new URL(url);
            const port = +u.port || (u.protocol === 'https:' ? 443 : 80);
            const answer = await request(view, 'requestAuthCredentials', [false, u.hostname, port, auth[2] || '', auth[1]]);
            if (answer && !answer.shouldCancel) {
                headers.authorization = 'Basic ' + Buffer.from(answer.username + ':' + answer.password).toString('base64');
                continue;
            }
        }
        return res;
    }
    throw Object.assign(new Error('too many redirects'), { code: 'TOO_MANY_REDIRECTS' });
}

// Statuses as the host's DownloadStatus: 0 in progress, 1 complete, 2 canceled. The body is written in parts
// of 64 KiB, each with a progress report; a cancel stops it and drops the part-written file.
async function download(page) {
    const id = nextDownload++, d = downloads[id] = {}, size = page.body.length;
    const name = (/filename=\s*"?([^";]+)/i.exec(page.headers['content-disposition']) || [])[1]
        || path.basename(new URL(page.url).pathname) || 'download';
    const answer = await request(null, 'requestDownload',
        [id, enc(page.url), page.headers['content-type'] || 'application/octet-stream', size, name, false]);
    if (answer && !answer.shouldCancel) {
        let received = 0;
        await request(null, 'reportDownloadUpdate', [id, 0, size, 0], 5000);
        try {
            fs.writeFileSync(answer.destination, '');
            while (received < size && !d.canceled) {
                fs.appendFileSync(answer.destination, page.body.subarray(received, received = Math.min(size, received + 65536)));
                await request(null, 'reportDownloadUpdate', [id, received, size, 0], 5000);
            }
        } catch (e) {
            log('download', e.message);
            d.canceled = true;
        }
        if (d.canceled) fs.rmSync(answer.destination, { force: true });
        await request(null, 'reportDownloadUpdate', [id, received, size, d.canceled ? 2 : 1], 5000);
    }
    delete downloads[id];
}

function setTitle(view, title) {
    view.pageTitle = title;
    return event(view, 'titleChanged', title);
}

function run(view, code) {
    if (!view.ctx) return log('no page to run a script in');
    try {
        vm.runInContext(code, view.ctx, { filename: view.url });
    } catch (e) {
        log('page script:', e && e.stack || e);
    }
}

// The page's globals; dialogs, print, open, geolocation and quota answer with Promises/callbacks.
function sandbox(view, withObjectModel) {
    const ask = (method, ...params) => request(view, method, params);
    const origin = () => { const o = new URL(view.url).origin; return o === 'null' ? view.url : o; };
    const dialog = (type, msg, text) =>
        ask('displayDialog', enc(origin()), type, String(msg === undefined ? '' : msg), String(text === undefined ? '' : text));
    const document = {
        get title() { return view.pageTitle; },
        set title(t) { setTitle(view, String(t)); },
        get URL() { return view.url; },
        get fullscreenElement() { return view.fullscreen ? document.documentElement : null; },
        documentElement: { requestFullscreen: () => setFullscreen(view, true) },
        exitFullscreen: () => setFullscreen(view, false),
        createElement: tag => ({
            tagName: String(tag).toUpperCase(), contentEditable: 'inherit',
            focus() { return request(null, 'editableNodeFocusChanged', [/^(INPUT|TEXTAREA)$/.test(this.tagName) || this.contentEditable === 'true'], 5000); },
            blur() { return request(null, 'editableNodeFocusChanged', [false], 5000); }
        })
    };
    const ctx = vm.createContext({
        console: { log: (...a) => log('page:', ...a), error: (...a) => log('page:', ...a) },
        setTimeout, clearTimeout, setInterval, clearInterval, document,
        alert: msg => dialog(0, msg).then(() => undefined),
        confirm: msg => dialog(1, msg).then(r => !!(r && r.success)),
        prompt: (msg, text) => dialog(2, msg, text).then(r => r && r.success ? r.userInput : null),
        print: () => ask('printRequest', view.pageTitle, false).then(() => undefined),
        open: (url, name, features) => popup(view, new URL(url, view.url).href, features),
        find: () => ask('searchDialogRequest').then(() => undefined),
        fetch: (url, init) => subresource(view, new URL(url, view.url).href, origin(), (init || {}).file),
        copyImage: src => copyImage(new URL(src, view.url).href),
        navigator: {
            geolocation: {
                getCurrentPosition(success, failure) {
                    request(null, 'requestGeoLocation', []).then(r => r && !r.locationIsUnknown
                        ? success({ coords: { latitude: r.latitude, longitude: r.longitude, accuracy: r.accuracy }, timestamp: Date.now() })
                        : failure && failure({ code: 2, message: 'Position unavailable' }));
                }
            },
            webkitPersistentStorage: {
                requestQuota(bytes, granted, denied) {
                    ask('requestQuota', enc(origin()), bytes).then(ok => ok ? granted && granted(bytes) : denied && denied(new Error('Quota denied')));
                }
            }
        }
    });
    vm.runInContext('window = self = this;', ctx);
    if (withObjectModel && omSource) {
        const module = { exports: {} };
        vm.runInContext('(function (exports, module) {' + omSource + '\n})', ctx)(module.exports, module);
        view.om = ctx._garmeVan = module.exports._garmeVan;
        view.om.send = json => out(OM + view.id + ':' + json);
    }
    return ctx;
}

// window.open, by the view's popupHandlingMode: 0 don't open, 1 open in this view, 2 new popup view.
async function popup(opener, url, features) {
    const mode = opener.props.popupHandlingMode;
    if (mode === 0) return null;
    if (mode === 1) {
        navigate(opener, url);
        return opener.id;
    }
    const view = newView(), f = {};
    view.handle = 1000 + view.id;
    String(features || '').replace(/(\w+)\s*=\s*(\d+)/g, (_, k, v) => { f[{ left: 'x', top: 'y' }[k] || k] = +v; });
    assign(view.props, { left: f.x, top: f.y, width: f.width, height: f.height });
    await request(opener, 'popupViewCreated', [view.id, view.handle, url, f]);
    navigate(view, url);
    return view.id;
}

// A fetch: the host's surf checks (scheme and URL), for a body with a local file its upload question,
// then the request (a POST with the file); rejects as Chromium's blocked requests do.
async function subresource(view, url, origin, file) {
    if (await request(view, 'checkMustCancelRequest', [enc(url), true, view.url, origin, 3], 5000)) throw new TypeError('Failed to fetch');
    const body = file === undefined ? undefined : fs.readFileSync(file);
    if (body && !await request(view, 'fileUploadRequest', [enc(url), true, view.url, { path: file, size: body.length }], 5000)) {
        throw new TypeError('Failed to fetch');
    }
    const res = await get(url, {}, false, body);
    return { ok: res.status < 300, status: res.status, url: res.url, text: () => Promise.resolve(res.body.toString()) };
}

// "Copy image": the image goes to a temp file the host puts on the clipboard (and deletes).
async function copyImage(src) {
    const file = path.join(os.tmpdir(), `GarmeVan.CefApp-${process.pid}-${nextRequest}${path.extname(new URL(src).pathname)}`);
    fs.writeFileSync(file, (await get(src, {})).body);
    log('copying image', file);
    await request(null, 'copyImageToClipboard', [file], 5000);
}

// Leaving a page dismisses its open JavaScript, quota, certificate and credential dialogs.
function dismissDialogs(view) {
    for (const id in pending) {
        if (pending[id].view === view && /^(displayDialog|requestQuota|certificateError|requestAuthCredentials)$/.test(pending[id].method)) event(view, 'cancelRequest', id);
    }
}

// Chromium's error page: its title from the process-wide strings, its text per error code from the view's.
async function showError(view, failedUrl, code) {
    const title = await request(null, 'getString', ['ErrorPage.Title'], 5000);
    const text = await request(view, 'getString', [code, 'ErrorPage.Description'], 5000);
    await setTitle(view, title || failedUrl);
    log('error page:', title, '-', String(text).replace('{0}', failedUrl).replace('{1}', code));
}

// fullscreenChanged is never answered by the host, so it goes without an id.
function setFullscreen(view, on) {
    view.fullscreen = on;
    out(VIEW + view.id + ':' + JSON.stringify({ method: 'fullscreenChanged', params: [on, false] }));
    return Promise.resolve();
}

// A one-page PDF naming the page; page size in microns as Chromium takes it (default A4).
function printToPdf(view, [jobId, landscape, , pageWidth, pageHeight]) {
    let w = pageWidth > 0 ? Math.round(pageWidth * 72 / 25400) : 595;
    let h = pageHeight > 0 ? Math.round(pageHeight * 72 / 25400) : 842;
    if (landscape) [w, h] = [h, w];
    const text = (view.pageTitle || view.url).replace(/[^\x20-\x7e]/g, '?').replace(/[\\()]/g, '\\$&');
    const content = `BT /F1 12 Tf 72 ${h - 72} Td (${text}) Tj ET`;
    const objects = [
        '<< /Type /Catalog /Pages 2 0 R >>',
        '<< /Type /Pages /Kids [3 0 R] /Count 1 >>',
        `<< /Type /Page /Parent 2 0 R /MediaBox [0 0 ${w} ${h}] /Contents 4 0 R /Resources << /Font << /F1 5 0 R >> >> >>`,
        `<< /Length ${content.length} >>\nstream\n${content}\nendstream`,
        '<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>'
    ];
    let pdf = '%PDF-1.4\n';
    const offsets = objects.map((o, i) => { const at = pdf.length; pdf += `${i + 1} 0 obj\n${o}\nendobj\n`; return at; });
    const xref = pdf.length;
    pdf += `xref\n0 ${objects.length + 1}\n0000000000 65535 f \n`
        + offsets.map(o => String(o).padStart(10, '0') + ' 00000 n \n').join('')
        + `trailer\n<< /Size ${objects.length + 1} /Root 1 0 R >>\nstartxref\n${xref}\n%%EOF\n`;
    const file = path.join(os.tmpdir(), `GarmeVan.CefApp-${process.pid}-${view.id}-${jobId}.pdf`);
    fs.writeFileSync(file, pdf, 'latin1');
    event(view, 'pdfGenerationCompleted', file, jobId);
}

request(null, 'ready', []);
