// Example Node.js app for GarmeVan.NodeJSApp.exe: asks a few kiosk objects, prints the answers on stderr
// (stdout carries the App protocol) and exits.
var gv = require('garmeVan:garmeVan/objectModel')._garmeVan;
console.log('FD24BB4C0:ready');
Promise.all([gv.call('system.version.versionString'), gv.call('system.environment.getVariable', ['computerName']),
    gv.call('system.windows.skLegacy.urls.getUrlByName', ['StartPage']),
    new Promise(function (done) { gv.call('system.io.fileSystem.ReadTextFile', [__filename, function (err, text) { done(err || text.length); }]); })])
    .then(function (answers) { console.error(JSON.stringify(answers)); process.exit(0); });
