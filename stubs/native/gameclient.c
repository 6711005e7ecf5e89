/* Stand-in for the native GameClient library (bindings: GameClientDll.cs, used by ClientCore.cs).
   A session talks UDP to the GameServer stand-in on a loopback address (protocol: gameserver.c):
   hello until the server answers, then pings for its frame and the round trip; dll_send_cmd sends a
   cmd datagram. No game packets come this way (they travel over FakeSocket), so dll_next_packet
   has none. */
#include "hstclog.h"
#include <time.h>

typedef struct { int id, fd, connected; uint32_t frame; float rtt, since_send; double last_recv; } sess_t;
static sess_t ss[16], *cur;
static int next_id = 1;
static char files_root[256];

static double now_ms(void) {
  struct timespec t;
  clock_gettime(CLOCK_MONOTONIC, &t);
  return t.tv_sec * 1e3 + t.tv_nsec / 1e6;
}

void dll_set_log_prefix(const char *p) { lq_set_prefix(p); }
void dll_set_files_root(const char *p) { cpy(files_root, p, sizeof files_root); }
int dll_get_log_msg(unsigned char *buf) { return lq_take(buf); }

int dll_create_session(const char *ip, uint16_t dstPort, uint16_t portThisClient) {
  char a[17];
  struct sockaddr_in sa = {.sin_family = AF_INET, .sin_port = htons(dstPort)}, la = sa;
  sess_t *s = 0;
  cpy(a, ip, sizeof a);
  for (int i = 0; i < 16 && !s; i++)
    if (!ss[i].id) s = &ss[i];
  if (!s || !dstPort || inet_pton(AF_INET, a, &sa.sin_addr) != 1) {
    lq_add(L_ERROR, "GameClient: no session to %s:%u (bad address or too many sessions)", a, dstPort);
    return 0;
  }
  memset(s, 0, sizeof *s);
  s->fd = -1;
  s->since_send = 1e9f; /* say hello on the first pulse */
  if ((ntohl(sa.sin_addr.s_addr) >> 24) != 127) { /* a session that never connects */
    lq_add(L_ERROR, "GameClient: %s is not loopback; the stand-in only reaches a local stand-in server", a);
    return s->id = next_id++;
  }
  la.sin_addr = sa.sin_addr, la.sin_port = htons(portThisClient);
  s->fd = socket(AF_INET, SOCK_DGRAM | SOCK_NONBLOCK | SOCK_CLOEXEC, 0);
  if (s->fd < 0 || (portThisClient && bind(s->fd, (struct sockaddr *)&la, sizeof la) < 0) ||
      connect(s->fd, (struct sockaddr *)&sa, sizeof sa) < 0) {
    lq_add(L_ERROR, "GameClient: cannot open a session to %s:%u: %s", a, dstPort, strerror(errno));
    if (s->fd >= 0) close(s->fd);
    return s->fd = -1, 0;
  }
  s->id = next_id++;
  lq_add(L_DEBUG, "GameClient session %d connecting to %s:%u", s->id, a, dstPort);
  return s->id;
}

int dll_bind_session(int id) {
  cur = 0;
  for (int i = 0; i < 16 && id; i++)
    if (ss[i].id == id) cur = &ss[i];
  return cur != 0;
}

void dll_do_pulse(float dt) {
  sess_t *s = cur;
  unsigned char b[64];
  ssize_t n;
  double t = now_ms();
  uint32_t f;
  if (!s || s->fd < 0) return;
  while ((n = recv(s->fd, b, sizeof b, 0)) > 0) {
    if (b[0] == 'W' && n >= 5) memcpy(&f, b + 1, 4);
    else if (b[0] == 'Q' && n >= 13) {
      double t0;
      memcpy(&t0, b + 1, 8), memcpy(&f, b + 9, 4);
      s->rtt = (float)(t - t0);
    } else continue;
    s->frame = f, s->last_recv = t;
    if (!s->connected) s->connected = 1, lq_add(L_DEBUG, "GameClient connected, session %d", s->id);
  }
  if (s->connected && t - s->last_recv > 3000) {
    s->connected = 0;
    lq_add(L_WARNING, "GameClient session %d: no answer for 3 s, disconnected", s->id);
  }
  if (dt > 0) s->since_send += dt;
  if (s->since_send >= (s->connected ? 0.05f : 0.25f)) {
    s->since_send = 0;
    b[0] = s->connected ? 'P' : 'H';
    memcpy(b + 1, &t, 8);
    send(s->fd, b, s->connected ? 9 : 1, MSG_DONTWAIT);
  }
}

uint32_t dll_get_server_frame(void) { return cur ? cur->frame : 0; }
float dll_get_rtt(void) { return cur ? cur->rtt : 0; }
int dll_is_connected(void) { return cur && cur->connected; }
void dll_out_process(void) {} /* datagrams go out as they are made */

int dll_next_packet(int32_t *meta, unsigned char *nbuf) { (void)meta, (void)nbuf; return 0; }

void dll_send_cmd(int32_t cmd, const unsigned char *buf, int32_t length, int32_t isReliable) {
  unsigned char b[11 + 511];
  uint16_t len = length < 0 || !buf ? 0 : length > 511 ? 511 : (uint16_t)length;
  if (!cur || cur->fd < 0) return;
  b[0] = 'C';
  memcpy(b + 1, &cmd, 4), memcpy(b + 5, &isReliable, 4), memcpy(b + 9, &len, 2), memcpy(b + 11, buf, len);
  send(cur->fd, b, 11u + len, MSG_DONTWAIT);
}

void dll_close(void) {
  if (!cur) return;
  if (cur->fd >= 0) send(cur->fd, "B", 1, MSG_DONTWAIT), close(cur->fd);
  lq_add(L_DEBUG, "GameClient session %d closed", cur->id);
  memset(cur, 0, sizeof *cur);
  cur = 0;
}

/* Config-table and text look-ups: the stand-in has no tables, so each writes an empty string. */
int dbc_typename(const char *type, const char *name, char *buf) { (void)type, (void)name; if (buf) buf[0] = 0; return 0; }
int dbc_guid_id(const char *type, uint32_t id, char *buf) { (void)type, (void)id; if (buf) buf[0] = 0; return 0; }
int lz_text(uint32_t guid, uint32_t locale, char *buf) { (void)guid, (void)locale; if (buf) buf[0] = 0; return 0; }

/* FNV-1a over the zero-terminated input (at most its 2048 bytes). */
uint32_t sfh(const unsigned char *buf) {
  uint32_t h = 2166136261u;
  for (int i = 0; buf && i < 2048 && buf[i]; i++) h = (h ^ buf[i]) * 16777619u;
  return h;
}
