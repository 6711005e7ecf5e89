/* Stand-in for the native GameServer library (bindings: ServerRebaseDLL.cs, driven by ServerDLL in
   CommVCS.cs). It listens for the GameClient stand-in on the UDP address and port dll_start gets and
   counts frames as it is pulsed. Datagrams (host byte order, loopback only):
   client 'H' -> server 'W' u32 frame;  client 'P' f64 ms -> server 'Q' f64 ms (echoed) u32 frame;
   client 'C' i32 cmd, i32 reliable, u16 length, bytes (counted and logged);  client 'B' (leaving). */
#include "hstclog.h"

static int sv_fd = -1;
static uint32_t sv_frame, sv_cmds;
static char sv_root[256];

void dll_set_log_prefix(const char *p) { lq_set_prefix(p); }
void dll_set_files_root(const char *p) { cpy(sv_root, p, sizeof sv_root); }
int dll_get_log_msg(unsigned char *buf) { return lq_take(buf); }
int dll_get_gizmos(unsigned char *buf) { (void)buf; return 0; }

void dll_stop(void) {
  if (sv_fd < 0) return;
  close(sv_fd);
  sv_fd = -1;
  lq_add(L_DEBUG, "GameServer stopped at frame %u after %u cmds", sv_frame, sv_cmds);
}

void dll_start(const char *ip, int port, int instanceId, int missionID) {
  char a[17];
  struct sockaddr_in sa = {.sin_family = AF_INET, .sin_port = htons((uint16_t)port)};
  dll_stop();
  cpy(a, ip, sizeof a);
  sv_frame = sv_cmds = 0;
  if (port <= 0 || port > 65535 || inet_pton(AF_INET, a, &sa.sin_addr) != 1) {
    lq_add(L_ERROR, "GameServer: bad address %s:%d", a, port);
    return;
  }
  sv_fd = socket(AF_INET, SOCK_DGRAM | SOCK_NONBLOCK | SOCK_CLOEXEC, 0);
  if (sv_fd < 0 || bind(sv_fd, (struct sockaddr *)&sa, sizeof sa) < 0) {
    lq_add(L_ERROR, "GameServer: cannot listen on %s:%d: %s", a, port, strerror(errno));
    if (sv_fd >= 0) close(sv_fd);
    sv_fd = -1;
    return;
  }
  lq_add(L_DEBUG, "GameServer listening on %s:%d (instance %d, mission %d)", a, port, instanceId, missionID);
}

void dll_pulse(void) {
  unsigned char b[16 + 511], r[13];
  struct sockaddr_in from;
  socklen_t fl;
  ssize_t n;
  if (sv_fd < 0) return;
  sv_frame++;
  while (fl = sizeof from, (n = recvfrom(sv_fd, b, sizeof b, 0, (struct sockaddr *)&from, &fl)) > 0) {
    char who[32], a[INET_ADDRSTRLEN];
    size_t rl = 0;
    snprintf(who, sizeof who, "%s:%u", inet_ntop(AF_INET, &from.sin_addr, a, sizeof a), ntohs(from.sin_port));
    if (b[0] == 'H') {
      r[0] = 'W', memcpy(r + 1, &sv_frame, 4), rl = 5;
      lq_add(L_DEBUG, "GameServer: hello from %s at frame %u", who, sv_frame);
    } else if (b[0] == 'P' && n >= 9) {
      r[0] = 'Q', memcpy(r + 1, b + 1, 8), memcpy(r + 9, &sv_frame, 4), rl = 13;
    } else if (b[0] == 'C' && n >= 11) {
      int32_t cmd, rel;
      uint16_t len;
      memcpy(&cmd, b + 1, 4), memcpy(&rel, b + 5, 4), memcpy(&len, b + 9, 2);
      if (len != n - 11)
        lq_add(L_WARNING, "GameServer: cmd %d from %s says %u bytes, carries %d", cmd, who, len, (int)n - 11);
      else
        lq_add(L_DEBUG, "GameServer: cmd %d (%u bytes%s) from %s, %u so far", cmd, len,
               rel ? ", reliable" : "", who, ++sv_cmds);
    } else if (b[0] == 'B') {
      lq_add(L_DEBUG, "GameServer: %s left", who);
    }
    if (rl) sendto(sv_fd, r, rl, 0, (struct sockaddr *)&from, fl);
  }
}
