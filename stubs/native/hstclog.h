/* Shared by the GameClient and GameServer stand-ins: the log queue that dll_get_log_msg empties, in
   the HSTC record layout LogParser reads (one byte DEBUG_LOG=1, ERROR_LOG=2, WARNING_LOG=3, then a
   zero-terminated UTF-8 string). A mutex guards it: the server is pulsed from its own thread. */
#include <pthread.h>
#include <stdarg.h>
#include <stdio.h>
#include <string.h>
#include <stdint.h>
#include <errno.h>
#include <unistd.h>
#include <arpa/inet.h>
#include <sys/socket.h>

enum { L_DEBUG = 1, L_ERROR = 2, L_WARNING = 3 };
/* dll_get_log_msg's buffer is declared as 1024 bytes, but ClientCore and ServerDLL pass a default
   netbuf_s (256 bytes), so one call hands out at most 256 bytes of whole records; lines are cut to
   LQ_LINE bytes so every record fits. */
#define LQ_OUT 256
#define LQ_LINE 200
static pthread_mutex_t lq_mu = PTHREAD_MUTEX_INITIALIZER;
static char lq_buf[16384], lq_prefix[256];
static int lq_len;

/* Copies a zero-terminated string of at most max-1 bytes; never reads past the terminator. */
static void cpy(char *d, const char *s, size_t max) {
  size_t n = s ? strnlen(s, max - 1) : 0;
  memcpy(d, s, n);
  d[n] = 0;
}

static void lq_add(int kind, const char *fmt, ...) {
  char line[LQ_LINE + 1];
  va_list ap;
  pthread_mutex_lock(&lq_mu);
  int n = snprintf(line, sizeof line, "%s", lq_prefix);
  if (n > LQ_LINE) n = LQ_LINE;
  va_start(ap, fmt);
  vsnprintf(line + n, sizeof line - n, fmt, ap);
  va_end(ap);
  n = strlen(line);
  if (n == LQ_LINE) /* don't end on half a UTF-8 character */
    while (n > 0 && ((unsigned char)line[n] & 0xC0) == 0x80) n--;
  line[n] = 0;
  if (lq_len + n + 2 <= (int)sizeof lq_buf) { /* a full queue drops new lines */
    lq_buf[lq_len++] = (char)kind;
    memcpy(lq_buf + lq_len, line, n + 1);
    lq_len += n + 1;
  }
  pthread_mutex_unlock(&lq_mu);
}

static int lq_take(unsigned char *out) {
  int n = 0, r;
  if (!out) return 0;
  pthread_mutex_lock(&lq_mu);
  while (n < lq_len && n + (r = 2 + (int)strlen(lq_buf + n + 1)) <= LQ_OUT) n += r;
  memcpy(out, lq_buf, n);
  memmove(lq_buf, lq_buf + n, lq_len - n);
  lq_len -= n;
  pthread_mutex_unlock(&lq_mu);
  return n;
}

static void lq_set_prefix(const char *p) {
  pthread_mutex_lock(&lq_mu);
  cpy(lq_prefix, p, sizeof lq_prefix);
  pthread_mutex_unlock(&lq_mu);
}
