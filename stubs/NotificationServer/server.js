// Stand-in for the game backend's notification server: socket.io 2 (engine.io protocol 3, the one
// the SDK's socket.io client speaks) on loopback. A client emits "authorize" with its app id and
// access token and gets "authorize" back with the result. Notifications reach the authorized
// clients through an HTTP post, which the HTTP stand-in or a test sends:
//   POST /emit  {"event": "ReceivedMessage", "data": {...}, "accessToken": "..."}
// "data" is left out for events that carry none; without "accessToken" every client gets it.
// Usage: node stubs/NotificationServer/server.js <port>   (0 picks a free port; the first line
// printed gives it)
const http = require('http');

const clients = new Map();
const server = http.createServer((req, res) => {
  if (req.method !== 'POST' || req.url !== '/emit') {
    res.writeHead(404);
    return res.end();
  }
  let body = '';
  req.on('data', chunk => (body += chunk));
  req.on('end', () => {
    let message;
    try {
      message = JSON.parse(body);
    } catch (e) {
      res.writeHead(400);
      return res.end(e.message);
    }
    let sent = 0;
    for (const client of clients.values()) {
      if (message.accessToken && message.accessToken !== client.accessToken) continue;
      if (message.data === undefined) client.socket.emit(message.event);
      else client.socket.emit(message.event, message.data);
      sent++;
    }
    console.log(`${message.event} -> ${sent} client(s)`);
    res.writeHead(200, { 'Content-Type': 'application/json' });
    res.end(JSON.stringify({ sent }));
  });
});

const io = require('socket.io')(server, { serveClient: false });
io.on('connection', socket => {
  socket.on('authorize', message => {
    const ok = !!(message && message.clientAppId && message.accessToken);
    if (ok) clients.set(socket.id, { socket, accessToken: message.accessToken });
    socket.emit('authorize', { result: ok, reason: ok ? '' : 'clientAppId and accessToken are needed' });
    console.log(`authorize ${message && message.clientAppId}: ${ok}`);
  });
  socket.on('disconnect', () => clients.delete(socket.id));
});

server.listen(Number(process.argv[2] || 5302), '127.0.0.1', () =>
  console.log(`notification server stand-in on 127.0.0.1:${server.address().port}`));
