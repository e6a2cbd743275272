/* Stand-in for KeyLib32.dll, the licence library the launcher calls by ordinal. It always refuses:
 * the licence store opens, but the copy check answers 0, so the program runs in demo mode. No key,
 * setting or date makes it answer otherwise. Mapped in with the Mono dllmap in DalraRio.exe.config. */
#include <stdint.h>

#define PP_SUCCESS 1
#define PP_FAILURE 0

int pp_lfopen(const char *file, int flags, int type, const char *password, int *handle) { *handle = 1; return PP_SUCCESS; }
int pp_copycheckth(int handle, int action, int comp_num, int threshold) { return PP_FAILURE; }
int pp_getvarnum(int handle, int var_no, int *value) { *value = 0; return PP_SUCCESS; }
int pp_getvardate(int handle, int var_no, int *m, int *d, int *y) { *m = *d = *y = 0; return PP_FAILURE; }
int pp_getvarchar(int handle, int var_no, char **buffer) { return PP_FAILURE; }
int pp_compno(int algs, const char *file, const char *drive) { return 0; }
int pp_bittest(int field, int bit) { return 0; }
int pp_validate(int handle) { return 0; }
int pp_expired(int handle) { return 1; }
