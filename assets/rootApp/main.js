// Root app start script: tells the App it is up and answers its ping and quit lines (prefix FD24BB4C0:).
var prefix = 'FD24BB4C0:';
console.log(prefix + 'ready');
require('readline').createInterface({ input: process.stdin }).on('line', function (line) {
    if (line === prefix + 'ping') console.log(prefix + 'pong');
    else if (line === prefix + 'quit') process.exit(0);
});
