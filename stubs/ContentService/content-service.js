#!/usr/bin/env node
/*
 * Stand-in for the content service behind the named pipe GarmeVanContent, which
 * GarmeVan.ContentServiceClient.exe writes JSON lines to. Under Mono that pipe is the Unix socket
 * <temp dir>/CoreFxPipe_GarmeVanContent; this listens there and prints every line it receives.
 */
'use strict';
const fs = require('fs');
const net = require('net');
const os = require('os');
const path = require('path');
const readline = require('readline');

const socketPath = path.join(os.tmpdir(), 'CoreFxPipe_GarmeVanContent');
try { fs.unlinkSync(socketPath); } catch (e) { /* no stale socket */ }

const server = net.createServer(socket => {
  console.log('client connected');
  readline.createInterface({ input: socket }).on('line', line => {
    let request;
    try {
      request = JSON.parse(line);
    } catch (e) {
      console.log('received (not JSON): ' + line);
      return;
    }
    console.log(`received ${request.method} #${request.id}: ${JSON.stringify(request.params)}`);
  });
  socket.on('close', () => console.log('client disconnected'));
});
server.listen(socketPath, () => console.log('content service listening on ' + socketPath));

const stop = () => {
  try { fs.unlinkSync(socketPath); } catch (e) { /* already gone */ }
  process.exit(0);
};
process.on('SIGINT', stop);
process.on('SIGTERM', stop);
