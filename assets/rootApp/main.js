// Root app start script: tells the App it is up and answers its ping and quit lines (prefix FD24BB4C0:).
// It starts the active apps of the kiosk configuration that carry a manifest, each as
// GarmeVan.App.exe config=<base64 JSON> in this working directory, and answers the FD24BB4C0:{json}
// requests on their stdout (apps.launch, apps.sendToApp) with one JSON line on their stdin.
// On quit it ends the apps it started.
var prefix = 'FD24BB4C0:';
var childProcess = require('child_process'), crypto = require('crypto'), readline = require('readline');
var gv = require('garmeVan:garmeVan/objectModel')._garmeVan;
var config = process.argv.filter(function (arg) { return arg.indexOf('config=') === 0; })[0];
var rootGlobal = config ? JSON.parse(Buffer.from(config.slice(7), 'base64').toString()).global : {};
var apps = {}, nextId = 1;

function startApp(manifest) {
    var id = nextId++;
    var appConfig = { app: { manifest: manifest, id: id, instanceId: crypto.randomUUID(), startType: 'normal' }, global: rootGlobal };
    var args = ['GarmeVan.App.exe', 'config=' + Buffer.from(JSON.stringify(appConfig)).toString('base64')];
    if (process.platform !== 'win32') args.unshift('mono'); // no .exe runs by itself here
    var app = apps[id] = childProcess.spawn(args[0], args.slice(1), { stdio: ['pipe', 'pipe', 'inherit'] });
    app.on('exit', function () { delete apps[id]; });
    readline.createInterface({ input: app.stdout }).on('line', function (line) {
        if (line.indexOf(prefix) === 0) app.stdin.write(JSON.stringify(answer(JSON.parse(line.slice(prefix.length)))) + '\n');
    });
    return id;
}

// apps.launch [name, description]: the description carries the manifest, as a configured app does.
// apps.sendToApp [id, message]: the message goes as one line to that app's stdin.
function answer(request) {
    var params = request.params;
    if (request.method === 'apps.launch') return { result: startApp(params[1].manifest) };
    if (!apps[params[0]]) return { error: { message: 'unknown app id ' + params[0] } };
    apps[params[0]].stdin.write(params[1] + '\n');
    return { result: true };
}

gv.call('system.config.getConfigContent').then(function (content) {
    (content ? JSON.parse(content).apps : []).forEach(function (app) {
        if (app.active && app.manifest) startApp(app.manifest);
    });
});

console.log(prefix + 'ready');
readline.createInterface({ input: process.stdin }).on('line', function (line) {
    if (line === prefix + 'ping') console.log(prefix + 'pong');
    else if (line === prefix + 'quit') {
        Object.keys(apps).forEach(function (id) { apps[id].kill(); });
        process.exit(0);
    }
});
