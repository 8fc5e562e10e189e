/*
 * Stand-in for the native IPC library "P2NCommonNative" that P2NCommonLib P/Invokes: buffer
 * objects, a client and a server that exchange request/reply frames and server pushes over TCP
 * on the address and port the caller gives. Built as libP2NCommonNative.so.
 *
 * A frame is a header of five uint32 (network order): kind, sequence, pid or status, buffer
 * type, body size; then the body.
 */
#include <arpa/inet.h>
#include <errno.h>
#include <netinet/in.h>
#include <netinet/tcp.h>
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <sys/time.h>
#include <unistd.h>

enum { REQ_DEFAULT = 1, REQ_XML = 2, REPLY = 3, PUSH_DEFAULT = 4, PUSH_XML = 5 };

typedef struct { uint32_t type; uint32_t size; uint8_t *data; } Buffer;

typedef struct { uint32_t kind, seq, pid, type, size; } Header;

typedef void (*ClientDefaultFn)(void *client, void *buffer);
typedef void (*ClientXmlFn)(void *client, const char *xml, uint32_t len);
typedef int32_t (*CheckPidFn)(uint32_t pid);
typedef void (*ServerDefaultFn)(void *server, uint32_t pid, void *in, void *out);
typedef void (*ServerXmlFn)(void *server, uint32_t pid, const char *xml, uint32_t len, void *out);

/* ---- buffer objects ---- */

void *create_IP2BufferObject(void) { return calloc(1, sizeof(Buffer)); }

void free_IP2BufferObject(void *p)
{
	Buffer *b = p;
	if (b) { free(b->data); free(b); }
}

uint32_t getBufferType_IP2BufferObject(void *p) { return ((Buffer *)p)->type; }
void setBufferType_IP2BufferObject(void *p, uint32_t type) { ((Buffer *)p)->type = type; }
void *rawData_IP2BufferObject(void *p) { return ((Buffer *)p)->data; }
uint32_t size_IP2BufferObject(void *p) { return ((Buffer *)p)->size; }

void write_IP2BufferObject(void *p, const void *data, uint32_t size)
{
	Buffer *b = p;
	free(b->data);
	b->data = NULL;
	b->size = 0;
	if (size > 0 && data) {
		b->data = malloc(size);
		memcpy(b->data, data, size);
		b->size = size;
	}
}

/* ---- frames ---- */

static int write_all(int fd, const void *p, size_t n)
{
	const uint8_t *c = p;
	while (n > 0) {
		ssize_t w = send(fd, c, n, MSG_NOSIGNAL);
		if (w < 0 && errno == EINTR) continue;
		if (w <= 0) return -1;
		c += w; n -= (size_t)w;
	}
	return 0;
}

static int read_all(int fd, void *p, size_t n)
{
	uint8_t *c = p;
	while (n > 0) {
		ssize_t r = recv(fd, c, n, 0);
		if (r < 0 && errno == EINTR) continue;
		if (r <= 0) return -1;
		c += r; n -= (size_t)r;
	}
	return 0;
}

static int send_frame(int fd, pthread_mutex_t *lock, Header h, const void *body)
{
	uint32_t w[5] = { htonl(h.kind), htonl(h.seq), htonl(h.pid), htonl(h.type), htonl(h.size) };
	pthread_mutex_lock(lock);
	int rc = write_all(fd, w, sizeof w);
	if (rc == 0 && h.size > 0) rc = write_all(fd, body, h.size);
	pthread_mutex_unlock(lock);
	return rc;
}

/* reads one frame; *body is malloc'd (NULL when empty) */
static int read_frame(int fd, Header *h, uint8_t **body)
{
	uint32_t w[5];
	if (read_all(fd, w, sizeof w) < 0) return -1;
	h->kind = ntohl(w[0]); h->seq = ntohl(w[1]); h->pid = ntohl(w[2]);
	h->type = ntohl(w[3]); h->size = ntohl(w[4]);
	*body = NULL;
	if (h->size > 0) {
		*body = malloc(h->size);
		if (read_all(fd, *body, h->size) < 0) { free(*body); *body = NULL; return -1; }
	}
	return 0;
}

/* ---- client ---- */

typedef struct {
	int fd;
	int connected;
	int32_t timeout;
	uint32_t seq;
	pthread_t reader;
	pthread_mutex_t write_lock, lock;
	pthread_cond_t cond;
	int have_reply;
	Header reply;
	uint8_t *reply_body;
	ClientDefaultFn default_cb;
	ClientXmlFn xml_cb;
} Client;

void *Create_P2NClient(void)
{
	Client *c = calloc(1, sizeof(Client));
	c->fd = -1;
	c->timeout = 5000;
	pthread_mutex_init(&c->write_lock, NULL);
	pthread_mutex_init(&c->lock, NULL);
	pthread_cond_init(&c->cond, NULL);
	return c;
}

static void *client_reader(void *p)
{
	Client *c = p;
	Header h;
	uint8_t *body;
	while (read_frame(c->fd, &h, &body) == 0) {
		if (h.kind == REPLY) {
			pthread_mutex_lock(&c->lock);
			if (h.seq == c->seq) {
				free(c->reply_body);
				c->reply = h;
				c->reply_body = body;
				body = NULL;
				c->have_reply = 1;
				pthread_cond_broadcast(&c->cond);
			}
			pthread_mutex_unlock(&c->lock);
		} else if (h.kind == PUSH_DEFAULT && c->default_cb) {
			Buffer b = { h.type, h.size, body };
			c->default_cb(c, &b);
		} else if (h.kind == PUSH_XML && c->xml_cb) {
			c->xml_cb(c, (const char *)body, h.size);
		}
		free(body);
	}
	pthread_mutex_lock(&c->lock);
	c->connected = 0;
	pthread_cond_broadcast(&c->cond);
	pthread_mutex_unlock(&c->lock);
	return NULL;
}

void Disconnect_P2NClient(void *p)
{
	Client *c = p;
	if (c->fd < 0) return;
	shutdown(c->fd, SHUT_RDWR);
	if (!pthread_equal(pthread_self(), c->reader))
		pthread_join(c->reader, NULL);
	else
		pthread_detach(c->reader);
	close(c->fd);
	c->fd = -1;
	c->connected = 0;
}

int32_t Connect_P2NClient(void *p, uint32_t addr, uint16_t port)
{
	Client *c = p;
	Disconnect_P2NClient(c);
	int fd = socket(AF_INET, SOCK_STREAM, 0);
	struct sockaddr_in sa;
	memset(&sa, 0, sizeof sa);
	sa.sin_family = AF_INET;
	sa.sin_addr.s_addr = htonl(addr);
	sa.sin_port = htons(port);
	if (connect(fd, (struct sockaddr *)&sa, sizeof sa) < 0) {
		close(fd);
		return 0;
	}
	int one = 1;
	setsockopt(fd, IPPROTO_TCP, TCP_NODELAY, &one, sizeof one);
	c->fd = fd;
	c->connected = 1;
	pthread_create(&c->reader, NULL, client_reader, c);
	return 1;
}

void Free_P2NClient(void *p)
{
	Client *c = p;
	Disconnect_P2NClient(c);
	free(c->reply_body);
	free(c);
}

int32_t GetTimeOut_P2NClient(void *p) { return ((Client *)p)->timeout; }
void SetTimeOut_P2NClient(void *p, int32_t ms) { ((Client *)p)->timeout = ms; }
int32_t IsConnected_P2NClient(void *p) { return ((Client *)p)->connected; }
void RegisterClientDefaultCallBack_P2NClient(void *p, ClientDefaultFn cb) { ((Client *)p)->default_cb = cb; }
void RegisterClientXMLCallBack_P2NClient(void *p, ClientXmlFn cb) { ((Client *)p)->xml_cb = cb; }

/* sends a request and waits for its reply; the reply's status and buffer go to out */
static int32_t send_and_wait(Client *c, uint32_t kind, uint32_t pid, uint32_t type,
	const void *body, uint32_t size, Buffer *out)
{
	if (!c->connected) return 0;
	pthread_mutex_lock(&c->lock);
	uint32_t seq = ++c->seq;
	c->have_reply = 0;
	pthread_mutex_unlock(&c->lock);
	Header h = { kind, seq, pid, type, size };
	if (send_frame(c->fd, &c->write_lock, h, body) < 0) return 0;

	struct timeval now;
	gettimeofday(&now, NULL);
	long long ns = (long long)now.tv_usec * 1000 + (long long)c->timeout * 1000000;
	struct timespec until = { now.tv_sec + ns / 1000000000, ns % 1000000000 };
	int32_t result = 0;
	pthread_mutex_lock(&c->lock);
	while (!c->have_reply && c->connected)
		if (pthread_cond_timedwait(&c->cond, &c->lock, &until) == ETIMEDOUT) break;
	if (c->have_reply) {
		result = c->reply.pid > 0;
		if (out) {
			write_IP2BufferObject(out, c->reply_body, c->reply.size);
			out->type = c->reply.type;
		}
		c->have_reply = 0;
	}
	pthread_mutex_unlock(&c->lock);
	return result;
}

int32_t SendAndWaitDefault_P2NClient(void *p, uint32_t pid, void *in, void *out)
{
	Buffer *b = in;
	return send_and_wait(p, REQ_DEFAULT, pid, b->type, b->data, b->size, out);
}

int32_t SendAndWaitXML_P2NClient(void *p, uint32_t pid, const char *xml, uint32_t len, void *out)
{
	return send_and_wait(p, REQ_XML, pid, 0, xml, len, out);
}

/* ---- server ---- */

typedef struct Conn {
	int fd;
	uint32_t pid;
	pthread_t thread;
	pthread_mutex_t write_lock;
	struct Server *server;
	struct Conn *next;
} Conn;

typedef struct Server {
	uint32_t addr;
	uint16_t port;
	int fd;
	int started;
	pthread_t acceptor;
	pthread_mutex_t lock;
	Conn *conns;
	CheckPidFn check_pid;
	ServerDefaultFn default_cb;
	ServerXmlFn xml_cb;
} Server;

void *Create_P2NServer(uint32_t addr, uint16_t port)
{
	Server *s = calloc(1, sizeof(Server));
	s->addr = addr;
	s->port = port;
	s->fd = -1;
	pthread_mutex_init(&s->lock, NULL);
	return s;
}

static void *serve_conn(void *p)
{
	Conn *k = p;
	Server *s = k->server;
	Header h;
	uint8_t *body;
	while (read_frame(k->fd, &h, &body) == 0) {
		Buffer in = { h.type, h.size, body };
		Buffer *out = create_IP2BufferObject();
		int32_t ok = s->check_pid ? s->check_pid(h.pid) : 1;
		if (ok > 0) {
			pthread_mutex_lock(&s->lock);
			k->pid = h.pid;
			pthread_mutex_unlock(&s->lock);
			if (h.kind == REQ_DEFAULT && s->default_cb)
				s->default_cb(s, h.pid, &in, out);
			else if (h.kind == REQ_XML && s->xml_cb)
				s->xml_cb(s, h.pid, (const char *)body, h.size, out);
		}
		Header r = { REPLY, h.seq, ok > 0 ? 1 : 0, out->type, out->size };
		send_frame(k->fd, &k->write_lock, r, out->data);
		free_IP2BufferObject(out);
		free(body);
	}
	return NULL;
}

static void *acceptor(void *p)
{
	Server *s = p;
	for (;;) {
		int fd = accept(s->fd, NULL, NULL);
		if (fd < 0) {
			if (errno == EINTR) continue;
			break;
		}
		int one = 1;
		setsockopt(fd, IPPROTO_TCP, TCP_NODELAY, &one, sizeof one);
		Conn *k = calloc(1, sizeof(Conn));
		k->fd = fd;
		k->server = s;
		pthread_mutex_init(&k->write_lock, NULL);
		pthread_mutex_lock(&s->lock);
		k->next = s->conns;
		s->conns = k;
		pthread_mutex_unlock(&s->lock);
		pthread_create(&k->thread, NULL, serve_conn, k);
	}
	return NULL;
}

int32_t Start_P2NServer(void *p)
{
	Server *s = p;
	if (s->started) return 1;
	int fd = socket(AF_INET, SOCK_STREAM, 0);
	int one = 1;
	setsockopt(fd, SOL_SOCKET, SO_REUSEADDR, &one, sizeof one);
	struct sockaddr_in sa;
	memset(&sa, 0, sizeof sa);
	sa.sin_family = AF_INET;
	sa.sin_addr.s_addr = htonl(s->addr);
	sa.sin_port = htons(s->port);
	if (bind(fd, (struct sockaddr *)&sa, sizeof sa) < 0 || listen(fd, 16) < 0) {
		close(fd);
		return 0;
	}
	s->fd = fd;
	s->started = 1;
	pthread_create(&s->acceptor, NULL, acceptor, s);
	return 1;
}

void Stop_P2NServer(void *p)
{
	Server *s = p;
	if (!s->started) return;
	shutdown(s->fd, SHUT_RDWR);
	close(s->fd);
	pthread_join(s->acceptor, NULL);
	pthread_mutex_lock(&s->lock);
	Conn *k = s->conns;
	s->conns = NULL;
	pthread_mutex_unlock(&s->lock);
	while (k) {
		Conn *next = k->next;
		shutdown(k->fd, SHUT_RDWR);
		pthread_join(k->thread, NULL);
		close(k->fd);
		free(k);
		k = next;
	}
	s->fd = -1;
	s->started = 0;
}

void Free_P2NServer(void *p)
{
	Stop_P2NServer(p);
	free(p);
}

int32_t IsStarted_P2NServer(void *p) { return ((Server *)p)->started; }
void RegisterCheckPidCallBack_P2NServer(void *p, CheckPidFn cb) { ((Server *)p)->check_pid = cb; }
void RegisterServerDefaultCallBack_P2NServer(void *p, ServerDefaultFn cb) { ((Server *)p)->default_cb = cb; }
void RegisterServerXMLCallBack_P2NServer(void *p, ServerXmlFn cb) { ((Server *)p)->xml_cb = cb; }

/* pushes a frame to the connection last seen with this pid */
static void push(Server *s, uint32_t pid, uint32_t kind, uint32_t type, const void *data, uint32_t size)
{
	pthread_mutex_lock(&s->lock);
	Conn *k = s->conns;
	while (k && k->pid != pid) k = k->next;
	if (k) {
		Header h = { kind, 0, pid, type, size };
		send_frame(k->fd, &k->write_lock, h, data);
	}
	pthread_mutex_unlock(&s->lock);
}

void SendToClientDefault_P2NServer(void *p, uint32_t pid, void *buffer)
{
	Buffer *b = buffer;
	push(p, pid, PUSH_DEFAULT, b->type, b->data, b->size);
}

void SendToClientXML_P2NServer(void *p, uint32_t pid, const char *xml, uint32_t len)
{
	push(p, pid, PUSH_XML, 0, xml, len);
}
